// PIMS's part, as PIMS does it when it uses the integrator: creates an assay integrator pointed at the Orion
// server, reads assay XML and sends it, starts the callback service, and when its spot-crude evaluation is solved
// (here: the results database is made from the sample SQL script) marks the evaluation complete and prints the
// collected results; then sends a KPI message through a KPI integrator.
// The integrator shows WinForms message boxes; PIMS's user clicks OK; here DialogCloser does (run under Xvfb).
using System;
using System.IO;
using System.Linq;
using Belnelia.Integration.Pims.Integrator;
using Mono.Data.Sqlite;
using PSCAssayContract;

namespace PimsHost
{
    /// <summary>
    /// Console host that drives the assay and KPI integrators from start to end. It returns 2 when
    /// arguments are missing and 0 once a run finishes.
    /// </summary>
    public static class Program
    {
        // PimsHost <orion host:port> <callback host:port> [work folder]
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: PimsHost <orion host:port> <callback host:port> [work folder]");
                return 2;
            }
            string orion = args[0];
            string callback = args[1];
            // The work folder resolves against the current directory, while data is read from
            // beside the executable, so the two can lie far apart.
            string work = Path.GetFullPath(args.Length > 2 ? args[2] : "PimsWork");
            string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            Directory.CreateDirectory(work);

            // Every call that can raise a message box runs inside this block, so DialogCloser is
            // still active for it. It is disposed before Main returns 0.
            using (new DialogCloser(Console.Out))
            {
                // Create the integrator and test the connection
                AtIntegratorAssay integrator = (AtIntegratorAssay)AtIntegratorFactory.CreateIntegrator(
                    AtIntegratorFactory.IntegrationType.Assay, work, AtIntegrator.MeasurementBasis.Volume, orion);
                // The run goes on whether or not the test passes; the result is only printed.
                bool connected = integrator.TestConnection();
                Console.WriteLine("TestConnection: " + connected + " (" + integrator.EndpointUri + ")");

                // Assays from XML, sent to Orion
                bool read = integrator.XmlToAssayContract(Path.Combine(data, "Assays.xml"));
                Console.WriteLine("XmlToAssayContract: " + read + ", " + integrator.CrudeModes.Count + " mode(s), "
                    + integrator.CrudeModes.Sum(m => m.Crudes.Count) + " crude(s)");
                Console.WriteLine("Send: " + integrator.Send());

                // Callback service; PIMS solves the reference and evaluation cases into its results database
                integrator.ServiceStart(callback, "PSCSpotCrudeSvc", IntPtr.Zero);
                string database = Path.Combine(work, "PimsResults.db");
                CreateResultsDatabase(database, Path.Combine(data, "PimsResults.sql"));
                integrator.XmlToSupplyContract(Path.Combine(data, "Supplies.xml"));
                integrator._cases = new PSCCase.Cases { new PSCCase.Case { Id = 1 }, new PSCCase.Case { Id = 2 } };
                integrator.CurrentSolutionId = 1;
                integrator.CurrentModelName = "Volume Sample";
                integrator.CurrentPeriodId = "";
                integrator.ConnectionStringPIMS = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + database;
                // Config is static, so this handler stays attached for the rest of the process. It
                // is added ahead of the next line so the completion code is printed.
                AtIntegratorAssay.Config.ActionCompleted += code => Console.WriteLine("ActionCompleted: " + code);
                // Results are printed straight after this assignment, so the database, cases,
                // solution, model, period and connection string are all set first.
                integrator.CrudeEvaluationComplete = true;
                PrintResults(integrator._results);
                integrator.ServiceStop();

                // A KPI message to Orion
                AtIntegratorKpi kpi = (AtIntegratorKpi)AtIntegratorFactory.CreateIntegrator(
                    AtIntegratorFactory.IntegrationType.KPI, work, AtIntegrator.MeasurementBasis.Volume, orion);
                string message = File.ReadAllText(Path.Combine(data, "Kpi.xml"));
                Console.WriteLine("KPI Send: " + kpi.Send(message) + " (" + kpi.EndpointUri + ")");
            }
            return 0;
        }

        private static void CreateResultsDatabase(string database, string script)
        {
            // File.Delete does nothing when the file is absent, so every run starts from a
            // database built only from the script.
            File.Delete(database);
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + database + ";Enlist=N"))
            {
                connection.Open();
                using (SqliteCommand command = connection.CreateCommand())
                {
                    command.CommandText = File.ReadAllText(script);
                    command.ExecuteNonQuery();
                }
            }
        }

        private static void PrintResults(Results results)
        {
            if (results == null)
            {
                Console.WriteLine("Results: none");
                return;
            }
            foreach (Result result in results)
            {
                Console.WriteLine("Result: " + result.Name + ", case " + result.Case.Name
                    + (string.IsNullOrEmpty(result.Period.Name) ? "" : ", period " + result.Period.Name));
                foreach (CompositeDataValue value in result.Properties)
                {
                    Console.WriteLine("    " + value.Name + " = " + value.Data.Value
                        + (value.Data.Marginal != 0 ? " (marginal " + value.Data.Marginal + ")" : ""));
                }
            }
        }
    }
}
