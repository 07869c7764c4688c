/*
 * Base class for an integration between PIMS and AFAM. Each instance keeps its own local
 * directory, path to Results.mdb, measurement basis, server address and integration type. Most
 * data properties (cases, periods, results, units, assays and the completion flags) pass straight
 * through to the static AtIntegratorAssay.Config, so every instance reads and writes the same
 * shared state. The connection, proxy, XML-conversion and send operations return false or do
 * nothing at this level. The class also provides file logging under the local directory, a TCP
 * port probe, and a small OleDb layer in which each call sets, opens, uses and closes one static
 * connection, showing any failure in a message box.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using Belnelia.Integration.Pims.Integrator.Properties;
using PSCAssayContract;
using PSCCase;
using PSCMessageContract;
using Integration=Belnelia.Integration.Pims;
using System.Threading;

namespace Belnelia.Integration.Pims.Integrator
{
    /// <summary>
    ///     AT Assay Integration
    /// </summary>
    public class AtIntegrator
    {
        /// <summary>
        /// Assay through CrudeDistUnits take the implicit values 0 to 4, while Undefined is set to
        /// 999 so it stays apart from that sequence.
        /// </summary>
        public enum IntegrationType
        {
            Assay,
            KPI,
            Microcut,
            Buy,
            CrudeDistUnits, 
            Undefined=999
        } ;

        /// <summary>
        /// Mass and Volume take 0 and 1, and Unknown is fixed at 999, the same way as
        /// IntegrationType.Undefined.
        /// </summary>
        public enum MeasurementBasis
        {
            Mass,
            Volume,
            Unknown = 999
        } ;


        /// <summary>
        /// Static, so it is shared by every instance. Each ConnectionSet call replaces it, which
        /// means database helpers running on different instances all work on the same connection
        /// object.
        /// </summary>
        private static IDbConnection dbConnection;

        #region Constructors



        /// <summary>
        /// Leaves every property at its default. DbFullPath stays null, so ConnectionString finds
        /// no file and reports a missing database.
        /// </summary>
        protected AtIntegrator()
        {
        }

        protected AtIntegrator(string localDirectory, MeasurementBasis basis, string ServerAndPort, IntegrationType integrationTypeValue)
        {
            // Copies the formatting culture to the UI culture, so the Resources strings used in
            // messages are looked up for the thread's culture.
            Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture;
            this.IntegrationTypeValue = integrationTypeValue;
            LocalDirectory = localDirectory;
            DbFileName = "Results.mdb";
            // Joins the parts with a backslash, so "C:\Work" becomes "C:\Work\Results.mdb". A
            // directory that already ends in a backslash ends up with a doubled separator.
            DbFullPath = localDirectory + "\\" + DbFileName;
            ModelMeaBasis = basis;
            this.ServerAndPort = ServerAndPort;
        }

        #endregion

        #region Virtual Methods

        /// <summary>
        ///     Test connection between PIMS and AFAM
        /// </summary>
        /// <returns></returns>
        public virtual bool TestConnection()
        {
            // At this level the test always reports failure.
            return false;
        }


        /// <summary>
        /// LoadEndpoint, InitializeProxy, ServiceStart and ServiceStop are empty hooks here: the
        /// bool ones report false and the void ones do nothing.
        /// </summary>
        public virtual bool LoadEndpoint()
        {
            return false;
        }

        public virtual bool InitializeProxy()
        {
            return false;
        }

        public virtual void ServiceStart(string ServerAndPort, string ServiceName, IntPtr parentWindow)
        {
        }

        public virtual void ServiceStop()
        {
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Scans ports downward from startTop to finishBottom inclusive and returns the first port
        /// that accepts a TCP connection, or -1 if none does. For example, with startTop 8005 and
        /// finishBottom 8000, if 8003 is the first to accept, it returns 8003 after three blocking
        /// connect attempts.
        /// </summary>
        public virtual int GetOpenPort(string serverOctet, int startTop, int finishBottom)
        {
            // Precondition: the range is given top first. Equal bounds are allowed and probe a
            // single port.
            if (finishBottom > startTop)
            {
                throw new Exception("Variable startTop should be greater that the variable finishBottom.");
            }
            int port = -1;
            int portCurr = startTop;
            while (portCurr >= finishBottom && port == -1)
            {
                var client = new TcpClient();
                try
                {
                    client.Connect(serverOctet, portCurr);
                    client.Close();
                    port = portCurr;
                }
                catch
                {
                    // Any connect exception moves on to the next lower port, including one caused
                    // by an unresolvable host, so a bad host name simply ends with -1.
                    portCurr--;
                }
            }
            return port;
        }


        /// <summary>
        /// The XML conversion, crude-mode mapping and send operations below all return false at
        /// this level.
        /// </summary>
        public virtual bool ContractToXml(string AssayFileName, string SuppliesFileName, string CrudeDistUnitsFileName, string AssayExcelFileName)
        {
            return false;
        }


        public virtual bool XmlToAssayContract(string AssayFileName)
        {
            return false;
        }
        public virtual bool XmlToCrudeDistUnitsContract(string CrudeDistUnitsFileName)
        {
            return false;
        }

        public virtual bool XmlToSupplyContract(string SuppliesFileName)
        {
            return false;
        }

        public virtual bool XmlToMessageContract(string MessagesFileName)
        {
            return false;
        }

        public virtual bool SetCrudeModesFromAssays()
        {
            return false;
        }

        public virtual bool SetAssaysFromCrudeModes()
        {
            return false;
        }

        public virtual bool Send()
        {
            return false;
        }

        public virtual bool SendTest()
        {
            return false;
        }

        /// <summary>
        /// Must run before OutputMe writes anything, because Logging defaults to false and
        /// StatusLogFilename to null.
        /// </summary>
        protected void InitLogging(string statusFilename)
        {
            Logging = Utilities.IsLogging();
            StatusLogFilename = statusFilename;
        }

        /// <summary>
        /// When logging is on, deletes the previous service log and writes a header line, so each
        /// initialization starts a fresh file.
        /// </summary>
        protected void InitLoggingService(string serviceFilename)
        {
            Logging = Utilities.IsLogging();
            ServiceLogFilename = serviceFilename;
            if (Logging)
            {
                Utilities.DeleteFile(this.LocalDirectory + "\\" + this.ServiceLogFilename);
                Utilities.OutputToFile("Log File for Service Calls Between PIMS and AFAM \n\n", this.LocalDirectory + "\\" + this.ServiceLogFilename);

            }
        }


        protected void OutputMe(string s)
        {
            if (Logging)
            {
                // Argument 2 is the message and argument 1 the newline, giving "<time>
                // <message><newline>". Because argument 0 is already a string, the G format has no
                // effect on it.
                string strToOut = String.Format("{0:G} {2}{1}", DateTime.Now.ToString(), Environment.NewLine, s);
                Utilities.OutputToFile(strToOut, LocalDirectory + "\\" + StatusLogFilename);
            }
        }

        /// <summary>
        /// Same line format as OutputMe, but written to the service log. It writes only after
        /// InitLoggingService has set Logging and the file name.
        /// </summary>
        public void OutputServiceLog(string s)
        {
            if (Logging)
            {
                string strToOut = String.Format("{0:G} {2}{1}", DateTime.Now.ToString(), Environment.NewLine, s);
                Utilities.OutputToFile(strToOut, LocalDirectory + "\\" + ServiceLogFilename);
            }
        }


        #endregion

        #region Public properties



        public IntegrationType IntegrationTypeValue { set; get; }


        /// <summary>
        /// This property and those like it store nothing on the instance. A value set through one
        /// integrator is visible to all the others and to any code that reads
        /// AtIntegratorAssay.Config directly.
        /// </summary>
        public int CurrentSolutionId
        {
            set { AtIntegratorAssay.Config.CurrentSolutionId = value; }
            get { return AtIntegratorAssay.Config.CurrentSolutionId; }
        }


        public string CurrentPeriodId
        {
            set { AtIntegratorAssay.Config.CurrentPeriodId = value; }
            get { return AtIntegratorAssay.Config.CurrentPeriodId; }
        }


        public string ConnectionStringPIMS
        {
            set { AtIntegratorAssay.Config.ConnectionStringPIMS = value; }
            get { return AtIntegratorAssay.Config.ConnectionStringPIMS; }
        }


        public string AFAMLogging
        {
            set { AtIntegratorAssay.Config.AFAMLogging = value; }
            get { return AtIntegratorAssay.Config.AFAMLogging; }
        }

        /// <summary>
        /// The setter does not assign Config.FlowUnit. It appends a "Flow Unit" entry to _units,
        /// creating the Units collection if it is null, while the getter returns Config.FlowUnit.
        /// Setting the property twice adds two entries.
        /// </summary>
        public string FlowUnit
        {
            set
            {
                if (this._units == null)
                    this._units = new Units();
                this._units.Add(new UnitOfMeasure { Name = "Flow Unit", Description = value });
            }
            get { return AtIntegratorAssay.Config.FlowUnit; }
        }


        /// <summary>
        /// Works like FlowUnit: set appends a "Currency Unit" entry to _units, and get reads
        /// Config.CurrencyUnit.
        /// </summary>
        public string CurrencyUnit
        {
            set
            {
                if (this._units == null)
                    this._units = new Units();
                this._units.Add(new UnitOfMeasure { Name = "Currency Unit", Description = value });
            }
            get { return AtIntegratorAssay.Config.CurrencyUnit; }
        }


        /// <summary>
        /// Works like FlowUnit: set appends a "Time Unit" entry to _units, and get reads
        /// Config.TimeUnit.
        /// </summary>
        public string TimeUnit
        {
            set
            {
                if (this._units == null)
                    this._units = new Units();
                this._units.Add(new UnitOfMeasure { Name = "Time Unit", Description = value });
            }
            get { return AtIntegratorAssay.Config.TimeUnit; }
        }


        public string CurrentModelName
        {
            set { AtIntegratorAssay.Config.CurrentModelName = value; }
            get { return AtIntegratorAssay.Config.CurrentModelName; }
        }


        /// <summary>
        /// The underscore-named collection properties from here on also forward to the shared
        /// Config, so they are not per-instance fields.
        /// </summary>
        public Cases _cases
        {
            set { AtIntegratorAssay.Config.Cases = value; }
            get { return AtIntegratorAssay.Config.Cases; }
        }


        public Periods _periods
        {
            set { AtIntegratorAssay.Config.Periods = value; }
            get { return AtIntegratorAssay.Config.Periods; }
        }


        public Results _results
        {
            set { AtIntegratorAssay.Config.Results = value; }
            get { return AtIntegratorAssay.Config.Results; }
        }


        public Units _units
        {
            set { AtIntegratorAssay.Config.Units = value; }
            get { return AtIntegratorAssay.Config.Units; }
        }


        public PropertyCalculators _propCalcs
        {
            set { AtIntegratorAssay.Config.PropCalcs = value; }
            get { return AtIntegratorAssay.Config.PropCalcs; }
        }

        public AssayExcelFiles _assayExcelFiles
        {
            set { AtIntegratorAssay.Config.AssayExcelFiles = value; }
            get { return AtIntegratorAssay.Config.AssayExcelFiles; }
        }


        /// <summary>
        /// Unlike its neighbours, this list is an auto-property held on the instance and is not
        /// shared through Config.
        /// </summary>
        public List<CrudeAssayMode> CrudeModes { get; set; }

        public IEnumerable<EntityBase> _assayLibrary
        {
            set { AtIntegratorAssay.Config.AssayLibrary = value; }
            get { return AtIntegratorAssay.Config.AssayLibrary; }
        }


        public Assays _assays
        {
            set { AtIntegratorAssay.Config.Assays = value; }
            get { return AtIntegratorAssay.Config.Assays; }
        }


        public Messages _messages
        {
            set { AtIntegratorAssay.Config.Messages= value; }
            get { return AtIntegratorAssay.Config.Messages; }
        }

        public Supplies _supplies
        {
            set { AtIntegratorAssay.Config.Supplies = value; }
            get { return AtIntegratorAssay.Config.Supplies; }
        }

        public DistillationUnits _crudeDistillationUnits
        {
            set { AtIntegratorAssay.Config.DistUnits = value; }
            get { return AtIntegratorAssay.Config.DistUnits; }
        }

        /// <summary>
        /// The completion flags are kept in the shared Config, so any instance can set or observe
        /// them.
        /// </summary>
        public bool CrudeEvaluationComplete
        {
            set { AtIntegratorAssay.Config.CrudeEvaluationComplete = value; }
            get { return AtIntegratorAssay.Config.CrudeEvaluationComplete; }
        }

        public bool UpdateAssaysComplete
        {
            set { AtIntegratorAssay.Config.UpdateAssaysComplete = value; }
            get { return AtIntegratorAssay.Config.UpdateAssaysComplete; }
        }

        public bool UpdateAssayExcelFilesComplete
        {
            set { AtIntegratorAssay.Config.UpdateAssayExcelFilesComplete = value; }
            get { return AtIntegratorAssay.Config.UpdateAssayExcelFilesComplete; }
        }

        public bool RefreshDataComplete
        {
            set { AtIntegratorAssay.Config.RefreshDataComplete = value; }
            get { return AtIntegratorAssay.Config.RefreshDataComplete; }
        }

        /// <summary>
        /// Set by the constructor from its basis argument.
        /// </summary>
        public MeasurementBasis ModelMeaBasis { get; set; }

        public string EndpointUri { get; set; }

        public string StatusLogFilename { get; set; }
        public string ServiceLogFilename { get; set; }

        public string LocalDirectory { get; set; }

        public bool Logging { get; set; }

        public string ServerAndPort { get; set; }

        #endregion

        #region Utility functions

        /// <summary>
        /// Puts ServerAndPort into the ServerPortNotFound resource text.
        /// </summary>
        protected string CaptionErrorServerNotFound
        {
            get { return String.Format(Resources.ServerPortNotFound, ServerAndPort); }
        }

        public string MsgConnectionError
        {
            get { return Resources.ConnectionError; }
        }

        public string MsgSuccessfulSubmission
        {
            get { return Resources.SuccesfullyCompleted; }
        }

        public string MsgSuccess
        {
            get { return Resources.Success; }
        }

        #endregion

        #region Database manipulations

        /// <summary>
        /// First part of Connection String which is set from .def, either
        /// </summary>
        /// <returns>out put: bool, true-set successed, false- set failed</returns>
        protected bool ConnectionSet()
        {
            // Reading ConnectionString checks for the file each time. If Results.mdb is missing,
            // its message box appears during this call.
            dbConnection = new OleDbConnection(ConnectionString);
            if (dbConnection.ToString() == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Opens only when the connection is not already Open. A null connection counts as success.
        /// An open failure is shown to the user and returns false instead of throwing.
        /// </summary>
        protected bool ConnectionOpenIf()
        {
            try
            {

                if (dbConnection != null)
                {
                    if (dbConnection.State != ConnectionState.Open)
                    {
                        dbConnection.Open();
                    }
                }
            }
            catch (Exception exc)
            {
                var sb = new StringBuilder();
                sb.AppendFormat(Resources.DatabaseConnectionFailed + "\n\r{0}", exc.Message);
                showMsg(sb.ToString(), Resources.DatabaseProblem);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Failures while closing are shown to the user and return false rather than propagate.
        /// </summary>
        protected bool ConnectionCloseIf()
        {
            try
            {

                if (dbConnection != null)
                {
                    dbConnection.Close();
                }
            }
            catch (Exception exc)
            {
                var sb = new StringBuilder();
                sb.AppendFormat(Resources.DatabaseConnectionCloseFailed + "\n\r{0}", exc.Message);
                showMsg(sb.ToString(), Resources.DatabaseProblem);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Built fresh from DbFullPath on every read. It returns null after showing a message when
        /// the file does not exist.
        /// </summary>
        public string ConnectionString
        {
            get
            {
                string dstConnection;

                if (File.Exists(DbFullPath) == false)
                {
                    var sb = new StringBuilder();
                    sb.AppendFormat(Resources.DatabaseNotExist, DbFullPath);
                    showMsg(sb.ToString(), Resources.DatabaseProblem);
                    return null;
                }
                // Uses the Jet 4.0 OLE DB provider over the .mdb file at DbFullPath.
                dstConnection = "Provider=Microsoft.Jet.OleDb.4.0;Data Source=" + DbFullPath;

                return dstConnection;
            }
        }

        /// <summary>
        /// Builds the INSERT text by joining the names and the values with commas, inserting the
        /// values verbatim, so callers must pass ready-made SQL literals. For example, Cols
        /// {TargetKpiId, col} with Vals {1, 'abc'} produces "(TargetKpiId,col) VALUES (1,'abc')". A
        /// count mismatch throws before the try block, so the caller receives that exception.
        /// </summary>
        protected bool DatabaseInsert(string tablename, List<string> Cols, List<string> Vals)
        {
            if (Cols.Count != Vals.Count)
            {
                throw new Exception(Resources.MismatchColumnsValues);
            }

            if (Cols.Count == 0)
            {
                return false;
            }
            string names = "";
            string values = "";

            var sb = new StringBuilder();
            try
            {
                sb.Append("Insert into " + tablename + " \n");
                sb.Append("(");
                foreach (string col in Cols)
                {
                    names = names + col + ",";
                }
                // Trims the trailing comma left by the loop. This is safe only because an empty
                // list was already rejected above.
                names = names.Substring(0, names.Length - 1);
                sb.Append(names);
                sb.Append(") \n");
                sb.Append("VALUES \n");
                sb.Append(" (");
                foreach (string val in Vals)
                {
                    values = values + val + ",";
                }
                values = values.Substring(0, values.Length - 1);
                sb.Append(values);
                sb.Append(") ");

                if (ConnectionSet())
                {
                    // Its result is ignored. If opening fails, ExecuteNonQuery throws and the
                    // catch block reports the error and returns false.
                    ConnectionOpenIf();

                    IDbCommand dbcmd = null;

                    dbcmd = dbConnection.CreateCommand();
                    dbcmd.CommandText = sb.ToString();
                    dbcmd.ExecuteNonQuery();
                }
                else
                {
                    return false;
                }
            }
            catch (Exception exc)
            {
                showMsg(Resources.Exception + ":\n\r" + exc.Message, Resources.DatabaseProblem);
                return false;
            }
            finally
            {
                // Runs on every path out of the try block, including the false returns, so the
                // shared connection is closed after each insert.
                ConnectionCloseIf();
            }
            return true;
        }

        /// <summary>
        /// Returns an open reader created with CommandBehavior.CloseConnection, so closing the
        /// reader also closes the shared connection. The caller owns the reader and must close it.
        /// </summary>
        protected IDataReader DatabaseSelect(string StmtSelect)
        {
            ConnectionSet();
            ConnectionOpenIf();
            IDbCommand dbcmd = null;
            IDataReader reader = null;
            try
            {
                dbcmd = dbConnection.CreateCommand();
                dbcmd.CommandText = StmtSelect;
                reader = dbcmd.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                return null;
            }
            finally
            {
                // Runs both on success and after the catch returns null. The connection is closed
                // here only when no reader was produced to own it.
                if (reader == null)
                    ConnectionCloseIf();
            }
            return reader;
        }

        /// <summary>
        /// Only "PrTargetKpi" has DDL. Any other name returns false without touching the database.
        /// </summary>
        protected bool DatabaseCreateTable(string tableName)
        {
            string sqlStmt = "";
            switch (tableName)
            {
                case "PrTargetKpi":
                    sqlStmt = DatabaseCreatePrTargetKpi;
                    break;
                default:
                    return false;
            }
            try
            {
                if (ConnectionSet())
                {
                    ConnectionOpenIf();

                    IDbCommand dbcmd = null;

                    dbcmd = dbConnection.CreateCommand();
                    dbcmd.CommandText = sqlStmt;
                    dbcmd.ExecuteNonQuery();
                }
            }
            catch
            {
                return false;
            }
            finally
            {
                ConnectionCloseIf();
            }

            return true;
        }

        /// <summary>
        /// Decides existence by whether "select * from" the table produces a reader, so a missing
        /// file, an open failure or a missing table all give false.
        /// </summary>
        protected bool DatabaseExistTable(string tableName)
        {
            string sqlStmt = "select * from " + tableName;
            IDataReader reader = DatabaseSelect(sqlStmt);
            if (reader == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates the table with two columns: an int TargetKpiId and a Text column named col.
        /// </summary>
        private string DatabaseCreatePrTargetKpi
        {
            get
            {
                return @"
                CREATE TABLE PrTargetKpi
                (   TargetKpiId int,
                    col Text
                )";
            }
        }


        #endregion


        /// <summary>
        /// Shows a modal MessageBox that blocks the calling thread until it is dismissed. Every
        /// database error above is reported this way.
        /// </summary>
        protected void showMsg(string msg, string caption)
        {
            MessageBox.Show(msg, caption);
        }

        /// <summary>
        /// Set by the constructor. Changing it redirects ConnectionString, and so every later
        /// database call, to another file.
        /// </summary>
        public string DbFullPath { get; set; }

        public string DbFileName { get; set; }
    }
}
