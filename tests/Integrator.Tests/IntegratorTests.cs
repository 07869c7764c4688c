/*
 * Drive the PIMS assay and KPI integrators end to end. Each test builds an integrator through
 * AtIntegratorFactory in its own temporary folder, may start an OrionServices host on a free
 * loopback port, and checks what that host received, the captions and texts DialogCloser recorded,
 * and the completion actions raised. Evaluation tests take another path: PrepareEvaluation loads
 * assays and supplies from XML, sets the case, solution, model and period fields, and points the
 * PIMS connection at a database built by TestEnv; setting CrudeEvaluationComplete then fills
 * _results. Because ActionCompleted is a static event, the assembly turns off parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using AspenPimsDataSource;
using Belnelia.Integration.Pims.Integrator;
using OrionServer;
using PimsHost;
using PSCAssayContract;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Integrator.Tests
{
    // The integrator as PIMS (examples/PimsHost) joins it: created by AtIntegratorFactory, talking to the Orion
    // stand-in on 127.0.0.1, reading the PIMS results database made from the sample script.
    public class IntegratorTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets a fresh, uniquely named folder under the temp directory for the
        /// Orion store, written XML and the results database, so tests do not share files.
        /// </summary>
        private readonly string folder = TestEnv.NewFolder();
        /// <summary>
        /// Collects every AssayAction raised through ActionCompleted while this instance is
        /// subscribed; the evaluation tests assert exactly one entry.
        /// </summary>
        private readonly List<AtIntegratorAssay.Config.AssayAction> actions = new List<AtIntegratorAssay.Config.AssayAction>();
        /// <summary>
        /// Created per test and disposed in Dispose; its Captions and Texts lists are what the
        /// error-path tests check for the integrator's messages.
        /// </summary>
        private readonly DialogCloser dialogs = new DialogCloser();
        /// <summary>
        /// Stays null until StartOrion runs or a test builds it directly; Dispose only disposes it
        /// when it is set.
        /// </summary>
        private OrionServices orion;
        private string orionAddress;

        public IntegratorTests()
        {
            // xUnit makes a new instance per test, so subscribing here ties the actions list to
            // one test; without the matching unsubscribe in Dispose, the static event would keep
            // feeding earlier instances as well.
            AtIntegratorAssay.Config.ActionCompleted += OnActionCompleted;
        }

        public void Dispose()
        {
            AtIntegratorAssay.Config.ActionCompleted -= OnActionCompleted;
            if (orion != null)
                orion.Dispose();
            dialogs.Dispose();
        }

        private void OnActionCompleted(AtIntegratorAssay.Config.AssayAction code)
        {
            actions.Add(code);
        }

        private void StartOrion()
        {
            // The port is one the OS reported free; orionAddress is the host:port form that
            // CreateIntegrator takes as its server argument.
            int port = TestEnv.FreePort();
            orion = new OrionServices("127.0.0.1", port, Path.Combine(folder, "OrionStore"));
            orionAddress = "127.0.0.1:" + port;
        }

        private AtIntegratorAssay CreateAssayIntegrator(string server)
        {
            return (AtIntegratorAssay)AtIntegratorFactory.CreateIntegrator(AtIntegratorFactory.IntegrationType.Assay,
                folder, AtIntegrator.MeasurementBasis.Volume, server);
        }

        // PIMS's part after its solve: the spot crude, the cases and where the results are
        private AtIntegratorAssay PrepareEvaluation(string database, string periodId = "")
        {
            AtIntegratorAssay integrator = CreateAssayIntegrator("127.0.0.1:1");
            Assert.True(integrator.XmlToAssayContract(TestEnv.Data("Assays.xml")));
            Assert.True(integrator.XmlToSupplyContract(TestEnv.Data("Supplies.xml")));
            // Cases 1 and 2 match the cases the evaluation test submits over the service; the
            // tests that only set CrudeEvaluationComplete rely on these being set directly.
            integrator._cases = new PSCCase.Cases { new PSCCase.Case { Id = 1 }, new PSCCase.Case { Id = 2 } };
            integrator.CurrentSolutionId = 1;
            integrator.CurrentModelName = "Volume Sample";
            integrator.CurrentPeriodId = periodId;
            // A Jet OLEDB provider string with the SQLite file as data source; whether that file
            // exists decides between a normal evaluation and CrudeEvaluationErrorDB.
            integrator.ConnectionStringPIMS = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + database;
            return integrator;
        }

        private static double Value(Results results, string name, string caseName, string property)
        {
            // Finds one number by result name, case name and property name; each Single throws if
            // its match is missing or repeated, so a duplicate result row fails the test.
            return results.Single(r => r.Name == name && r.Case.Name == caseName).Properties.Single(p => p.Name == property).Data.Value;
        }

        [Fact]
        public void TestConnection_FindsTheAssayServiceThroughDiscovery()
        {
            StartOrion();
            AtIntegratorAssay integrator = CreateAssayIntegrator(orionAddress);

            Assert.True(integrator.TestConnection());
            // The endpoint the integrator ends up with is the address Orion's discovery reports
            // for IPSCAssaySvc with the service name appended.
            Assert.Equal(orion.GetEndpoint(OrionEndPointDiscoveryContract.SvcTypeEnum.SvcType.IPSCAssaySvc) + "/IPSCAssaySvc", integrator.EndpointUri);
        }

        [Fact]
        public void Send_OrionReceivesTheAssaysRead()
        {
            StartOrion();
            AtIntegratorAssay integrator = CreateAssayIntegrator(orionAddress);
            Assert.True(integrator.XmlToAssayContract(TestEnv.Data("Assays.xml")));

            Assert.True(integrator.Send());

            // The outer Single asserts one received batch and the inner one a single mode in it.
            Mode mode = orion.ReceivedAssays.Single().Single();
            Assert.Equal(new[] { "ANS", "ARL", "BRT" }, mode.Crudes.Select(c => c.Name));
            Cut cut = mode.Crudes.Single(c => c.Name == "ARL").Cuts.Single(c => c.Name == "HD1");
            // DEF (the model's basis) goes out as VOL for a volume-based model
            Assert.Equal(22.8, cut.Properties.Single(p => p.Name == "VOL").Value);
            Assert.Equal(1.77, cut.Properties.Single(p => p.Name == "SUL").Value);
            // Success is also reported through a dialog whose caption is the integrator's
            // CaptionSuccessGeneric.
            Assert.Contains(integrator.CaptionSuccessGeneric, dialogs.Captions);
        }

        [Fact]
        public void ContractToXml_ReadsBackToTheSameContracts()
        {
            AtIntegratorAssay integrator = CreateAssayIntegrator("127.0.0.1:1");
            Assert.True(integrator.XmlToAssayContract(TestEnv.Data("Assays.xml")));
            Assert.True(integrator.SetAssaysFromCrudeModes());
            string file = Path.Combine(folder, "AssaysOut.xml");

            Assert.True(integrator.ContractToXml(file, "", "", ""));
            List<CrudeAssayMode> before = integrator.CrudeModes;
            Assert.True(integrator.XmlToAssayContract(file));

            // Flattens each mode, crude, cut and property value into one string, so the comparison
            // catches any change of name, value or order; the sample file gives 12 such strings.
            Func<List<CrudeAssayMode>, IEnumerable<string>> flat = modes =>
                from m in modes from c in m.Crudes from k in c.CrudeCuts from a in k.CrudeAssays
                select m.Name + "/" + c.Name + "/" + k.Name + "/" + a.PropertyName + "=" + a.Value;
            Assert.Equal(flat(before), flat(integrator.CrudeModes));
            Assert.Equal(12, flat(integrator.CrudeModes).Count());
        }

        [Fact]
        public void SendTest_LocalServiceReceivesTheTestAssays()
        {
            // This test binds Orion and the integrator to the fixed port 18961, so it needs that
            // port to be free.
            orion = new OrionServices("127.0.0.1", 18961, Path.Combine(folder, "OrionStore"));
            AtIntegratorAssay integrator = CreateAssayIntegrator("127.0.0.1:18961");

            // SendTest sends assays the integrator makes up itself, not data read from XML; the
            // checks below pin their crude and cut names and one value.
            Assert.True(integrator.SendTest());

            Mode mode = orion.ReceivedAssays.Single().Single();
            Assert.Equal(new[] { "crude1", "crude2" }, mode.Crudes.Select(c => c.Name));
            Assert.Equal(new[] { "cut1", "cut3" }, mode.Crudes[1].Cuts.Select(c => c.Name));
            Assert.Equal(12.3, mode.Crudes[0].Cuts[1].Properties[1].Value);
        }

        [Fact]
        public void CrudeEvaluation_OrionCollectsObjectiveAndCrudeActivities()
        {
            string database = TestEnv.CreateResultsDatabase(folder);
            AtIntegratorAssay integrator = PrepareEvaluation(database);
            Supplies supplies = integrator._supplies;
            int port = TestEnv.FreePort();
            // Hosts PSCSpotCrudeSvc inside the integrator on a free loopback port; the client
            // below reaches it over net.tcp with transport security and Windows credentials, and
            // ServiceStop in finally frees the port even when an assertion fails.
            integrator.ServiceStart("127.0.0.1:" + port, "PSCSpotCrudeSvc", IntPtr.Zero);
            try
            {
                NetTcpBinding binding = new NetTcpBinding(SecurityMode.Transport);
                binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.Windows;
                // Raised to int.MaxValue so the results message is not refused by the binding's
                // default size limit.
                binding.MaxReceivedMessageSize = int.MaxValue;
                IPSCSpotCrudeSvc spotCrude = new ChannelFactory<IPSCSpotCrudeSvc>(binding,
                    new EndpointAddress("net.tcp://127.0.0.1:" + port + "/PSCSpotCrudeSvc")).CreateChannel();

                // Orion hands over the spot crude and the cases, PIMS solves and marks the evaluation complete
                Assert.True(spotCrude.SubmitSpotCrudeEvaluation(supplies, new PSCCase.Cases { new PSCCase.Case { Id = 1 }, new PSCCase.Case { Id = 2 } }));
                // Setting this flag is what reads the results database and raises the
                // CrudeEvaluation action, so results are fetched only after it.
                integrator.CrudeEvaluationComplete = true;
                Results results = spotCrude.GetSpotCrudeResults();

                Assert.Equal(AtIntegratorAssay.Config.AssayAction.CrudeEvaluation, Assert.Single(actions));
                Assert.Equal(125000.0, Value(results, "Economic Values", "1", "Objective Function"));
                Assert.Equal(131500.0, Value(results, "Economic Values", "2", "Objective Function"));
                // (131500 + 70.5 * 25 - 125000) / 25 and 131500 - 125000
                Assert.Equal(330.5, Value(results, "Economic Values", "2", "Break-even Price"), 9);
                Assert.Equal(6500.0, Value(results, "Economic Values", "2", "Trade Potential"), 9);
                Assert.Equal(25.0, Value(results, "Crude Activities", "2", "BRT"));
                // only crudes of the assays: natural gas NG is bought too but is not a crude
                Assert.Equal(new[] { "ANS", "ARL", "BRT" },
                    results.Single(r => r.Name == "Crude Activities" && r.Case.Name == "2").Properties.Select(p => p.Name));
                // Capacity limits are checked on their marginal value rather than on Data.Value.
                Assert.Equal(3.1, results.Single(r => r.Name == "Capacity Limits" && r.Case.Name == "2").Properties.Single(p => p.Name == "CCAPCCDU").Data.Marginal);
                Assert.Equal(0.5, Value(results, "Process Limits", "1", "GLIMSULF"));
                Assert.Equal(5.0, Value(results, "Process Limits", "2", "LLIMRVPG"));
            }
            finally
            {
                integrator.ServiceStop();
            }
        }

        [Fact]
        public void KpiSend_OrionReceivesTheMessage()
        {
            StartOrion();
            AtIntegratorKpi kpi = (AtIntegratorKpi)AtIntegratorFactory.CreateIntegrator(AtIntegratorFactory.IntegrationType.KPI,
                folder, AtIntegrator.MeasurementBasis.Volume, orionAddress);
            string message = File.ReadAllText(TestEnv.Data("Kpi.xml"));

            Assert.True(kpi.Send(message));

            // The KPI message must arrive unchanged, and the endpoint used must end with the KPI
            // service name.
            Assert.Equal(message, orion.ReceivedKpiMessages.Single());
            Assert.EndsWith("/IPSCKPISvc", kpi.EndpointUri);
        }

        // The integrator's own KPI message (saving it to Results.mdb afterwards needs OleDb, which Mono lacks)
        [Fact]
        public void KpiSendOfItsMessage_OrionReceivesIt()
        {
            StartOrion();
            AtIntegratorKpi kpi = (AtIntegratorKpi)AtIntegratorFactory.CreateIntegrator(AtIntegratorFactory.IntegrationType.KPI,
                folder, AtIntegrator.MeasurementBasis.Volume, orionAddress);
            kpi.KpiMessage = File.ReadAllText(TestEnv.Data("Kpi.xml"));

            // Record.Exception catches whatever Send throws after delivery, so only the delivery
            // to Orion is asserted.
            Record.Exception(() => kpi.Send());

            Assert.Equal(kpi.KpiMessage, orion.ReceivedKpiMessages.Single());
        }

        // rules and error paths

        [Fact]
        public void NoServer_TestConnectionFailsWithServerNotFound()
        {
            // A port reported free just before, so nothing is expected to listen at this address.
            string server = "127.0.0.1:" + TestEnv.FreePort();
            AtIntegratorAssay integrator = CreateAssayIntegrator(server);

            Assert.False(integrator.TestConnection());
            // The failure shows as a dialog caption naming the server and port exactly as given.
            Assert.Contains("Server and port " + server + " not found", dialogs.Captions);
        }

        [Fact]
        public void NoServer_KpiSendFails()
        {
            AtIntegratorKpi kpi = (AtIntegratorKpi)AtIntegratorFactory.CreateIntegrator(AtIntegratorFactory.IntegrationType.KPI,
                folder, AtIntegrator.MeasurementBasis.Volume, "127.0.0.1:" + TestEnv.FreePort());

            Assert.False(kpi.Send(File.ReadAllText(TestEnv.Data("Kpi.xml"))));
        }

        [Fact]
        public void EmptyAssayList_SendGivesItsMessage()
        {
            StartOrion();
            AtIntegratorAssay integrator = CreateAssayIntegrator(orionAddress);
            Assert.True(integrator.XmlToAssayContract(TestEnv.Data("AssaysEmpty.xml")));

            // An empty assay list makes Send return false before anything reaches Orion.
            Assert.False(integrator.Send());

            Assert.Contains("No Assays", dialogs.Captions);
            Assert.Contains("There are no assays to send to AFAM.", dialogs.Texts);
            Assert.Empty(orion.ReceivedAssays);
        }

        [Fact]
        public void EmptyKpiMessage_SendGivesItsMessage()
        {
            AtIntegratorKpi kpi = (AtIntegratorKpi)AtIntegratorFactory.CreateIntegrator(AtIntegratorFactory.IntegrationType.KPI,
                folder, AtIntegrator.MeasurementBasis.Volume, "127.0.0.1:1");
            kpi.KpiMessage = "";

            Assert.False(kpi.Send());

            Assert.Contains("No KPIs", dialogs.Captions);
        }

        [Fact]
        public void MissingAssayFile_Throws()
        {
            AtIntegratorAssay integrator = CreateAssayIntegrator("127.0.0.1:1");

            // A missing file comes out as FileNotFoundException rather than a false return.
            Assert.Throws<FileNotFoundException>(() => integrator.XmlToAssayContract(Path.Combine(folder, "none.xml")));
        }

        [Fact]
        public void MissingResultsDatabase_EvaluationEndsInDatabaseError()
        {
            AtIntegratorAssay integrator = PrepareEvaluation(Path.Combine(folder, "none.db"));

            // With no database at the path, completion raises CrudeEvaluationErrorDB once and
            // leaves _results empty.
            integrator.CrudeEvaluationComplete = true;

            Assert.Equal(AtIntegratorAssay.Config.AssayAction.CrudeEvaluationErrorDB, Assert.Single(actions));
            Assert.Empty(integrator._results);
        }

        [Fact]
        public void UnsolvedEvaluationCase_EvaluationEndsInSolveError()
        {
            // The appended SQL sets case 2's SolutionStatus to 3, which the evaluation reports as
            // CrudeEvaluationErrorSolve.
            string database = TestEnv.CreateResultsDatabase(folder, "UPDATE PrCase SET SolutionStatus = 3 WHERE CaseID = 2;");
            AtIntegratorAssay integrator = PrepareEvaluation(database);

            integrator.CrudeEvaluationComplete = true;

            Assert.Equal(AtIntegratorAssay.Config.AssayAction.CrudeEvaluationErrorSolve, Assert.Single(actions));
            Assert.Empty(integrator._results);
        }

        [Fact]
        public void PeriodGiven_CrudeActivitiesCarryThePeriod()
        {
            string database = TestEnv.CreateResultsDatabase(folder);
            AtIntegratorAssay integrator = PrepareEvaluation(database, "A");

            integrator.CrudeEvaluationComplete = true;

            Result activities = integrator._results.Single(r => r.Name == "Crude Activities" && r.Case.Name == "1");
            // With CurrentPeriodId "A" the crude activity results carry that period; case 1 holds
            // 60 of ANS in the sample data.
            Assert.Equal("A", activities.Period.Name);
            Assert.Equal(60.0, activities.Properties.Single(p => p.Name == "ANS").Data.Value);
        }

        [Fact]
        public void ReferenceCaseNotBeforeEvaluationCase_IsRejected()
        {
            // Case ids 2 then 1 are rejected by the constructor itself, with a null second
            // argument, so no results database is needed.
            Assert.Throws<ArgumentException>(() =>
                new ObjectiveFunctionDataSrc(new OleDbDataObjectFactory(), null, 1, "Volume Sample", 2, 1, ""));
        }
    }
}
