/*
 * Connects the PIMS side to the assay service and moves crude assay data between three shapes: the
 * service's Assays contract, the internal CrudeAssayMode tree held in CrudeModes, and DataContract
 * XML files. Contracts are loaded from XML into fields such as _assays and turned into CrudeModes
 * by GetCrudesModesFromContract. SetCrudesModesFromContract builds the outgoing contract again and
 * can rename DEF properties for the model's measurement basis. Send dumps the modes to a
 * comma-separated status log, discovers the service address through the Orion discovery endpoint,
 * creates the channel once and submits. Separate cached channels to a local data service and to
 * Orion serve testing, and ServiceStart and ServiceStop manage a small listening host.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Windows.Forms;
using Belnelia.Integration.Pims.Integrator.Properties;
using OrionEndPointDiscoveryContract;
using PSCAssayContract;
using PSCMessageContract;
using Message = PSCMessageContract.Message;

namespace Belnelia.Integration.Pims.Integrator
{
    public partial class AtIntegratorAssay : AtIntegrator
    {
        /// <summary>
        /// Incremented by both constructors and decremented by the finalizer, so it counts
        /// instances not yet finalized rather than instances in use.
        /// </summary>
        internal static int instanceCount = 0;
        /// <summary>
        /// Overwritten by each full construction, so it holds the directory of the most recently
        /// built instance.
        /// </summary>
        internal static string sLocalDirectory;
        #region Variables

        /// <summary>
        /// Main channel to the assay service at the discovered EndpointUri. InitializeProxy creates
        /// it once, and every later submission reuses it.
        /// </summary>
        private IPSCAssaySvc proxy;
        /// <summary>
        /// Channel to the address in the EndPointLocal app setting, used by DoAssaysTest.
        /// </summary>
        private IPSCAssaySvc proxyLocal;

        /// <summary>
        /// Channel to the address in the EndPointOrion app setting, created by InitializeProxyOrion
        /// and used by RequestHello.
        /// </summary>
        private IPSCAssaySvc proxyOrion;      // to  Orion IPSCAssaySvc

        /// <summary>
        /// Five minutes; applied only to proxyOrion's operation timeout.
        /// </summary>
        TimeSpan TimeoutForSubmit = new TimeSpan(0, 5, 0); 

        private IntegratorHost host;  // mini service host this integrator will create on startup so the orion can reach it

        #endregion Variables

        #region Constructors

        /// <summary>
        /// Only counts the instance: it skips Initialize and leaves Config.AssayInt and logging
        /// untouched.
        /// </summary>
        public AtIntegratorAssay() { instanceCount++; }

        /// <summary>
        /// AtIntegratorAssay
        /// </summary>
        /// <param name="localDirectory"></param>
        /// <param name="basis"></param>
        /// <param name="ServerAndPort"></param>
        /// <param name="Type"></param>
        public AtIntegratorAssay(string localDirectory, AtIntegrator.MeasurementBasis basis, string ServerAndPort, AtIntegrator.IntegrationType Type)
            : base(localDirectory, basis, ServerAndPort, Type)   // call base class constructor
        { 
            instanceCount++;
            sLocalDirectory = localDirectory;
            // Initialize reads the endpoint app settings first. Config.AssayInt is then pointed at
            // this instance, so a later crude-evaluation completion collects results through it.
            Initialize();
            Config.AssayInt = this;
            Config.LocalDirectory = localDirectory;
            Config.AFAMLogging = "AFAM_Service.log";
            InitLoggingService(Config.AFAMLogging);  
            InitLogging("AssaysPims.csv");

        }

        ~AtIntegratorAssay() { instanceCount--; }

        #endregion  Constructors

        #region Properties

        private string AfamToFilename
        {
            get { return "AssaysToAfam.xml"; }
        }
        
        private string AfamFromFilename
        {
            get { return "AssaysFromAfam.xml"; }     
        }

        /// <summary>
        /// The property name that AdjustPropertyName replaces with a basis-specific name.
        /// </summary>
        private string DEF
        {
            get { return "DEF"; }
        }



        public string CaptionErrorGeneric
        {
            get { return Resources.ProblemSendingAssays; }
        }

        public string CaptionSuccessGeneric
        {
            get  { return Resources.SuccessSendingAssays; }
        }

        public string MsgProxyInitializationError
        {
            get { return Resources.ProxyNotInitialized; }
        }


        /// <summary>
        /// Both filled from app settings by Initialize; AppSettings.Get gives null when the key is
        /// missing.
        /// </summary>
        private string EndpointUriOrion { get; set; }
        private string EndpointUriLocal { get; set; }

        #endregion  // Properties

        #region  Connectivity

        /// <summary>
        /// Delegates to InitializeProxy, so a successful test also leaves the main channel created
        /// and cached.
        /// </summary>
        public override bool TestConnection()
        {
            return InitializeProxy();
        }

        /// <summary>
        /// LoadEndpoint
        /// </summary>
        public override bool LoadEndpoint()
        {
            // Asks the discovery service at ServerAndPort, over TCP with transport security and
            // Windows credentials, for the assay service address. The address is stored in
            // EndpointUri with "/IPSCAssaySvc" appended; any exception shows a message and returns
            // false.
            try
            {
                // create the channel factory
                NetTcpBinding nettcpbinding = new NetTcpBinding(SecurityMode.Transport);
                nettcpbinding.Security.Transport.ClientCredentialType = TcpClientCredentialType.Windows;
                ChannelFactory<IOrionEndPointDiscoverySvc> cf = new ChannelFactory<IOrionEndPointDiscoverySvc>(nettcpbinding,
                    new EndpointAddress("net.tcp://" + ServerAndPort + "/OrionEndPointSvc/IOrionEndPointDiscoverySvc"));

                // create the service channel
                IOrionEndPointDiscoverySvc proxy = cf.CreateChannel();

                // use the service channel to get the endpoint
                string sServiceName = "/IPSCAssaySvc";
                // The local variable named proxy here is the discovery channel. It hides the proxy
                // field, which this method does not touch.
                EndpointUri = proxy.GetEndpoint(SvcTypeEnum.SvcType.IPSCAssaySvc);
                EndpointUri = EndpointUri + sServiceName;            
            }
            catch (Exception ex)
            {
                showMsg(Resources.NoteError + "\n\r\n\r" + ex.Message, CaptionErrorServerNotFound);
                return false;
            }

            return true;
        }


        public override bool InitializeProxy()
        {
            // Discovery runs only while the field is null, and is skipped once a channel exists.
            // If discovery fails, the else branch returns false without trying to create a
            // channel.
            if (proxy == null && LoadEndpoint())
            {
                try
                {
                    // A factory exception is shown to the user and leaves proxy null, so the next
                    // call repeats discovery.
                    proxy = BelneLia.Enterprise.Integration.ServiceClient.ServiceClientFactory.CreateChannel<IPSCAssaySvc>(EndpointUri );
                    return proxy != null;                         
                }
                catch (Exception ex)
                {                 
                    showMsg(Resources.NoteError + "\n\r\n\r" + ex.Message, CaptionErrorGeneric);
                    return false;
                }                
            }
            else
            {
                return (proxy != null);
            }

        }


        public override void ServiceStart(string ServerAndPort, string ServiceName,IntPtr parentWindow)
        {
            Config.ParentWindow = parentWindow;
            this.host = new IntegratorHost("", new Uri("net.tcp://" + ServerAndPort + "/"), ServiceName);
            if (Logging) OutputServiceLog("Start New IntegratorHost(), ServerPort = " + ServerAndPort + ", ServiceName = " + ServiceName);
        }
        /// <summary>
        /// Disposes the host if one was started. The field keeps its reference afterwards, and the
        /// log line is written even when no host existed.
        /// </summary>
        public override void ServiceStop()
        {
            if (this.host != null)
            {
                this.host.Dispose();
            }
            if (Logging) OutputServiceLog("Dispose IntegratorHost()");
        }


        /// <summary>
        /// Initialize
        /// </summary>
        public void Initialize()
        {
            // endpoint to orion
            EndpointUriOrion = ConfigurationManager.AppSettings.Get("EndPointOrion");
            // endpoint to DataSvc_Clt
            EndpointUriLocal = ConfigurationManager.AppSettings.Get("EndPointLocal");
        }



        #endregion   // Connectivity


        #region  Test messages & Contracts


        public void TestMessage()
        {
            string msgText = "Test Message";
            showMsg("Hello from Integrator", msgText);
        }

        /// <summary>
        /// Moves an existing file to a backup named by Path.ChangeExtension, so "assays.xml"
        /// becomes "assays.xml.old" and "data.txt" becomes "data.xml.old". An older backup is
        /// deleted first because File.Move throws when the target exists; a missing source file
        /// does nothing.
        /// </summary>
        public void BackupFile(string Filename)
        {
            string BackupFilename = Path.ChangeExtension(Filename, ".xml.old"); ;
            if (File.Exists(Filename))
            {
                if (File.Exists(BackupFilename))
                {
                    File.Delete(BackupFilename);
                }
                File.Move(Filename, BackupFilename);
            }
        }

        /// <summary>
        /// CreateTestMessageContract
        /// </summary>
        public void CreateTestMessageContract()
        {
            // Builds seven sample messages whose severity cycles with i % 3 through Error, Warning
            // and Info. Indices 0, 3 and 6 are errors, 1 and 4 are warnings, and 2 and 5 are info;
            // the result is written to a fixed path under c:\temp.
            Messages messages = new Messages();
            messages.Sender = "PIMS TEST";
            messages.DateCreated = DateTime.Now;
            int Severity = 0;
            PSCMessageContract.Severity msgSeverity = PSCMessageContract.Severity.Error;
            messages.MessageList = new List<Message>();
            for (int i = 0; i < 7; i++)
            {
                Severity = i % 3;
                Message message = new Message();
                messages.MessageList.Add(message);
                message.MsgRef = i;
                switch (Severity)
                {
                    case 0: msgSeverity = PSCMessageContract.Severity.Error; break;
                    case 1: msgSeverity = PSCMessageContract.Severity.Warning; break;
                    case 2: msgSeverity = PSCMessageContract.Severity.Info; break;
                }
                message.SeverityEnum = msgSeverity;
                message.MessageText = "This is my " + msgSeverity.ToString() + " text";
            }         
            SaveToXml(messages, @"c:\temp\MessageContractData.xml");

        }


        #endregion  // Test Messages & Contracts


        #region    Connect to OrionEndpointDiscovery Service

        /// <summary>
        /// RequestHello
        /// </summary>
        private void RequestHello()
        {
            // Uses the Orion channel, not the discovered main proxy, and shows the service's
            // reply.
            if (InitializeProxyOrion())
            {
                string reply = proxyOrion.GetHelloWorld();
                showMsg(reply, "Hello Message from Proxy");
            }
            else
            {
                showMsg(MsgProxyInitializationError , Resources.InitializationError);
            }
        }

        #endregion

        #region  proxyLocal 

        /// <summary>
        /// Creates the local channel from EndpointUriLocal on the first call and returns the cached
        /// one afterwards. A factory exception is shown and leaves the field null, so the next call
        /// tries again.
        /// </summary>
        public bool InitializeProxyLocal()
        {
            if (proxyLocal == null)
            {
                try
                {                    
                    proxyLocal = BelneLia.Enterprise.Integration.ServiceClient.ServiceClientFactory.CreateChannel<IPSCAssaySvc>(EndpointUriLocal);
                    return proxyLocal != null;                                   
                    
                }
                catch (Exception ex)
                {                   
                    showMsg(Resources.NoteError + "\n\r\n\r" + ex.Message, CaptionErrorGeneric);
                    return false;
                }                
            }
            else
            {
                return (proxyLocal != null);
            }
        }
        #endregion

        #region  proxyOrion

        /// <summary>
        /// Caches its channel the same way as InitializeProxyLocal. It also sets the five-minute
        /// operation timeout through the channel's IContextChannel view before the channel is first
        /// used.
        /// </summary>
        private bool InitializeProxyOrion()
        {
            if (proxyOrion == null)
            {
                try
                {                                                   
                    proxyOrion = BelneLia.Enterprise.Integration.ServiceClient.ServiceClientFactory.CreateChannel<IPSCAssaySvc>(EndpointUriOrion);
                    (proxyOrion as IContextChannel).OperationTimeout = TimeoutForSubmit;                        
                                                                                        
                    return true;
                }
                catch (Exception ex)
                {
                    showMsg(Resources.NoteError + "\n\r\n\r" + ex.Message, CaptionErrorGeneric);
                    return false;
                }
            }
            else
            {
                return (proxyOrion != null);
            }

        }
        #endregion

        #region  Assays 
        override public bool Send()
        {
            // CrudeModes is built from _assays only when absent, so modes already loaded or edited
            // are sent as they are.
            if (CrudeModes == null)
            {
                CrudeModes = GetCrudesModesFromContract(_assays, true);
            }

            // Null or empty modes stop the send with a message; nothing is logged or submitted.
            if (CrudeModes == null || CrudeModes.Count <= 0)
            {
                showMsg(Resources.AssaysEmptyMessage.ToString(), Resources.AssaysEmpty);
                return false;
            }

            return  SubmitAssays();    // there is some results to return
        }

        override public bool SendTest()
        {
            return SubmitAssaysTest();    
        }

        public bool SubmitAssays()
        {
            // LogAssays always returns true, so only DoAssays decides the result.
            LogAssays();   
 
            if (!DoAssays()) return false;

            return true;
        }

        public bool SubmitAssaysTest()
        {
            if (!DoAssaysTest()) return false;

            return true;
        }

        /// <summary>
        /// Writes a readable, comma-separated dump of CrudeModes to the status log when Logging is
        /// on. It reads CrudeModes without a null check, so callers build it first, as Send does.
        /// </summary>
        public bool LogAssays()
        {
            int totalAssays = 0;
            int totalModes = 0;
            int totalCrudes = 0;
            int totalCuts = 0;

            if (Logging)
            {

                // Removes the previous status log before this run writes to it.
                Utilities.DeleteFile(LocalDirectory + "\\" + StatusLogFilename);
                OutputMe("OUTPUTTED ASSAYS BELOW; (viewable in excel)");

                string comma = ",";
                string strT = "";
                string strH = "";
                string strU = "";
                string strV = "";
                char cdel = ',';     // used to strip out de-limiters in description fields so they do not mess up display
                char cspace = ' ';   // replace with a single space
                string colTab = "======";
                string colLine = "===================================================";
                string colLine2 = "===================================================================================================================================";

                // Totals are gathered during this first pass and printed only in the summary at
                // the end.
                totalModes = totalModes + CrudeModes.Count;
                foreach (CrudeAssayMode mode in CrudeModes)
                {
                    strH = strH + colLine2 + Environment.NewLine;
                    // Commas in descriptions are replaced by spaces so that a description cannot
                    // shift the following columns when the log is opened as CSV.
                    strH = strH + comma + mode.Source + comma + mode.Name + comma + "(Table: " + mode.References.ToString() + " )" + comma + mode.Description.Replace(cdel, cspace) + Environment.NewLine;
                    strH = strH + colLine2 + Environment.NewLine;

                    totalCrudes = totalCrudes + mode.Crudes.Count;
                    foreach (Crude crude in mode.Crudes)
                    {
                        strH = strH + Environment.NewLine;  // put a line between start of crude header
                        strH = strH + colTab + comma + "CRUDE:" + comma + crude.Name + comma + crude.Description.Replace(cdel, cspace) + comma + colLine + Environment.NewLine;

                        totalCuts = totalCuts + crude.CrudeCuts.Count;
                        foreach (CrudeCut cuts in crude.CrudeCuts)
                        {
                            strH = strH + "CUT:" + comma + cuts.Name + comma + cuts.Description.Replace(cdel, cspace) + Environment.NewLine;
                            // Each cut produces three parallel rows (PROP names, DESC descriptions
                            // and VALUE numbers) with one column per assay. For example, property1
                            // = 1.2 and property2 = 2.3 give "PROP:,property1,property2," and
                            // "VALUE:,1.2,2.3,", so each value sits under its property.
                            strT = "PROP:" + comma;
                            strU = "DESC:" + comma;
                            strV = "VALUE:" + comma;
                            // Counts every assay line of every cut, so a cut with three properties
                            // adds three.
                            totalAssays = totalAssays + cuts.CrudeAssays.Count;
                            foreach (CrudeAssay assay in cuts.CrudeAssays)
                            {
                                strT = strT + assay.PropertyName + comma;
                                strU = strU + assay.Description.Replace(cdel, cspace) + comma;
                                strV = strV + assay.Value.ToString() + comma;
                            }
                            strH = strH + strT + Environment.NewLine;
                            strH = strH + strU + Environment.NewLine;
                            strH = strH + strV + Environment.NewLine + Environment.NewLine;
                        }
                    }
                    // Each mode's block is written out and the buffer cleared before the next
                    // mode, so the text held in memory never spans more than one mode.
                    Utilities.OutputToFile(strH, LocalDirectory + "\\" + StatusLogFilename);
                    strH = "";
                }  //foreach mode

                // tell it to go once again
                strH = strH + colLine + Environment.NewLine;
                // The second pass writes a summary: the total mode count, then counts per mode,
                // crude and cut, indented by leading empty columns, followed by the totals
                // gathered in the first pass.
                strH = strH + "Total Modes: " + (totalModes).ToString() + " " + Environment.NewLine;
                foreach (CrudeAssayMode mode in CrudeModes)
                {
                    strH = strH + ",Mode " + mode.Name + "(Table: " + mode.References.ToString() + " ): " + mode.Crudes.Count.ToString() + " crudes" + Environment.NewLine;
                    foreach (Crude crude in mode.Crudes)
                    {
                        strH = strH + ",," + crude.Name + ": " + crude.CrudeCuts.Count.ToString() + " cuts" + Environment.NewLine;
                        foreach (CrudeCut cuts in crude.CrudeCuts)
                        {
                            strH = strH + ",,," + cuts.Name + ": " + cuts.CrudeAssays.Count.ToString() + " assays" + Environment.NewLine;

                        }
                    }
                }
                strH = strH + colLine + Environment.NewLine;
                strH = strH + "Total Crudes: " + totalCrudes.ToString() + Environment.NewLine;
                strH = strH + "Total Cuts: " + totalCuts.ToString() + Environment.NewLine;
                strH = strH + "Total Assays: " + totalAssays.ToString() + Environment.NewLine;
                Utilities.OutputToFile(strH, LocalDirectory + "\\" + StatusLogFilename);
                strH = "";

            } // if (Logging)

            return true;
        }

        public bool DoAssays()
        {
             // true makes the outgoing contract use WGT or VOL in place of DEF for cut properties,
             // according to the model's measurement basis.
             bool bAdjustPropertyName = true;

            try
            {
                // The contract is built from CrudeModes before the channel is checked. A
                // conversion error therefore reaches the catch below and is reported the same way
                // as a connection or service error.
                Assays assays = SetCrudesModesFromContract(bAdjustPropertyName);

                if (!InitializeProxy())
                {
                    showMsg(MsgConnectionError, CaptionErrorGeneric);
                    return false;
                }

                // Any exception from the service call lands in the catch and returns false;
                // success is shown only after SubmitAssays returns.
                proxy.SubmitAssays(assays);
                showMsg(MsgSuccessfulSubmission, CaptionSuccessGeneric);
            }
            catch (Exception ex)
            {
                showMsg(Resources.NoteError + "\n\r\n\r" + ex.Message, CaptionErrorGeneric);
                return false;
            }             

            return true;
        }

        /// <summary>
        /// Submits a fixed sample of one mode with two crudes, each with two cuts; each crude's
        /// second cut holds two values both named property1 (11.2 and 12.3). The local channel is
        /// used, so no discovery call is made.
        /// </summary>
        public bool DoAssaysTest()
        {
            try
            {

                Assays assays = new Assays();

                Mode crudeModeTest = new Mode();
                crudeModeTest.Name = "Crude Unit Tag";
                crudeModeTest.Description = "Assay 1";
                crudeModeTest.Source = "PIMS AO";
                crudeModeTest.References = new List<String>() { @"Table Tag(assay1)" };
                PSCAssayContract.Crude crude1 = new PSCAssayContract.Crude();
                crude1.Name = "crude1";
                crude1.Description = "Crude 1";
               
                {
                    // cutSet 1 has 2 cuts, each with a set of 2 properties
                    List<Cut> cutSet1 = new List<Cut>();
                    Cut cut1 = new Cut();
                    cut1.Name = "cut1";
                    cut1.Description = "Cut 1";
                    {
                        // property set 1 has 2 properties
                        List<PSCAssayContract.Property> propertySet1 = new List<PSCAssayContract.Property>();
                        PSCAssayContract.Property property1 = new PSCAssayContract.Property();
                        property1.Name = "property1";
                        property1.Description = "Property 1";
                        property1.Value = 1.2;
                        propertySet1.Add(property1);
                        PSCAssayContract.Property property2 = new PSCAssayContract.Property();
                        property2.Name = "property2";
                        property2.Description = "Property 2";
                        property2.Value = 2.3;
                        propertySet1.Add(property2);
                        cut1.Properties = propertySet1;
                        cutSet1.Add(cut1);                       


                        Cut cut2 = new Cut();
                        cut2.Name = "cut2";
                        cut2.Description = "Cut 2";                       
                        List<PSCAssayContract.Property> propertySet2 = new List<PSCAssayContract.Property>();
                        PSCAssayContract.Property property1a = new PSCAssayContract.Property();
                        property1a.Name = "property1";
                        property1a.Description = "Property 1";
                        property1a.Value = 11.2;
                        propertySet2.Add(property1a);
                        PSCAssayContract.Property property1b = new PSCAssayContract.Property();
                        property1b.Name = "property1";
                        property1b.Description = "Property 1";
                        property1b.Value = 12.3;
                        propertySet2.Add(property1b);
                        cut2.Properties = propertySet2;
                        cutSet1.Add(cut2);                       

                        crude1.Cuts = cutSet1;  
                    }
                }
                
                PSCAssayContract.Crude crude2 = new PSCAssayContract.Crude();
                crude2.Name = "crude2";
                crude2.Description = "Crude 2";                
                {
                    // cutSet 2 has 2 cuts, each with a set of 2 properties
                    List<Cut> cutSet2 = new List<Cut>();
                    Cut cut1 = new Cut();
                    cut1.Name = "cut1";
                    cut1.Description = "Cut 1";                    
                    // property set 2 has 2 properties
                    List<PSCAssayContract.Property> propertySet2 = new List<PSCAssayContract.Property>();
                    PSCAssayContract.Property property1 = new PSCAssayContract.Property();
                    property1.Name = "property1";
                    property1.Description = "Property 1";
                    property1.Value = 1.2;
                    propertySet2.Add(property1);
                    PSCAssayContract.Property property2 = new PSCAssayContract.Property();
                    property2.Name = "property2";
                    property2.Description = "Property 2";
                    property2.Value = 2.3;
                    propertySet2.Add(property2);
                    cut1.Properties = propertySet2;                    
                    cutSet2.Add(cut1);
                    Cut cut2 = new Cut();
                    cut2.Name = "cut3";
                    cut2.Description = "Cut 3"; 
                    // property set 4 has 2 properties
                    List<PSCAssayContract.Property> propertySet4 = new List<PSCAssayContract.Property>();
                    PSCAssayContract.Property property1a = new PSCAssayContract.Property();
                    property1a.Name = "property1";
                    property1a.Description = "Property 1";
                    property1a.Value = 11.2;
                    propertySet4.Add(property1a);
                    PSCAssayContract.Property property1b = new PSCAssayContract.Property();
                    property1b.Name = "property1";
                    property1b.Description = "Property 1";
                    property1b.Value = 12.3;
                    propertySet4.Add(property1b);
                    cut2.Properties = propertySet4;

                    cutSet2.Add(cut2);
                    crude2.Cuts = cutSet2;
                }
                List<PSCAssayContract.Crude> crudeSet = new List<PSCAssayContract.Crude>();
                crudeSet.Add(crude1);
                crudeSet.Add(crude2);
                crudeModeTest.Crudes = crudeSet;

                assays.Add(crudeModeTest);

                if (!InitializeProxyLocal())
                {
                    showMsg(MsgConnectionError + "\n\r\n\r", CaptionErrorGeneric);  
                    return false;
                }

                // use the local proxy to submit to the local DataSvc to enable testing without orion
                // proxy reference saved in config file
                proxyLocal.SubmitAssays(assays);

                showMsg(MsgSuccessfulSubmission, MsgSuccess);
            }
            catch (Exception ex)
            {
                showMsg(Resources.Exception + "\n\r\n\r" + ex.Message, CaptionErrorGeneric);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes the four in-memory contracts to the given files; SaveToXml skips any file name of
        /// length zero. The method returns true whenever no exception escapes.
        /// </summary>
        public override bool ContractToXml(string AssayFileName, string SuppliesFileName, string CrudeDistUnitsFileName,
                                   string AssayExcelFileName)

        {
            SaveToXml(_assays, AssayFileName);
            SaveToXml(_supplies, SuppliesFileName);
            SaveToXml(_crudeDistillationUnits, CrudeDistUnitsFileName);
            SaveToXml(_assayExcelFiles, AssayExcelFileName);

            return true;
        }
        #endregion // Assays

        #region  save contracts

        /// <summary>
        /// SaveToXml
        /// </summary>
        /// <param name="messages"></param>
        /// <param name="Filename"></param>
        public void SaveToXml(Messages messages, string Filename)
        {
            // A zero-length name skips the write, and FileMode.Create replaces any existing file.
            // The other SaveToXml overloads follow the same pattern for their own contract type.
            if (Filename.Length >= 1)
            {
                using (FileStream fs = new FileStream(Filename, FileMode.Create))
                {
                    DataContractSerializer sf = new DataContractSerializer(typeof(PSCMessageContract.Messages));
                    sf.WriteObject(fs, messages);
                    fs.Flush();
                    fs.Close();
                }
            }
        }

        /// <summary>
        /// SaveToXml
        /// </summary>
        /// <param name="distUnits"></param>
        /// <param name="Filename"></param>
        public void SaveToXml(DistillationUnits distUnits, string Filename)
        {
            if (Filename.Length >= 1)
            {
                 using (FileStream fs = new FileStream(Filename, FileMode.Create))
                {
                    DataContractSerializer sf = new DataContractSerializer(typeof(DistillationUnits));
                    sf.WriteObject(fs, distUnits);
                    fs.Flush();
                    fs.Close();
                }
            }
        }

        public void SaveToXml(Assays assays, string Filename)
        {
            if (Filename.Length >= 1)
            {
                using (FileStream fs = new FileStream(Filename, FileMode.Create))
                {
                    DataContractSerializer sf = new DataContractSerializer(typeof(Assays));
                    sf.WriteObject(fs, assays);
                    fs.Flush();
                    fs.Close();
                }
            }
        }

        /// <summary>
        /// SaveToXml
        /// </summary>
        /// <param name="supplies"></param>
        /// <param name="Filename"></param>
        public void SaveToXml(Supplies supplies, string Filename)
        {
            if (Filename.Length >= 1)
            {
                using (FileStream fs = new FileStream(Filename, FileMode.Create))
                {
                    DataContractSerializer sf = new DataContractSerializer(typeof(Supplies));
                    sf.WriteObject(fs, supplies);
                    fs.Flush();
                    fs.Close();
                }
            }
        }

        public void SaveToXml(Results results, string Filename)
        {
            if (Filename.Length >= 1)
            {
                using (FileStream fs = new FileStream(Filename, FileMode.Create))
                {
                    DataContractSerializer sf = new DataContractSerializer(typeof(Results));
                    sf.WriteObject(fs, results);
                    fs.Flush();
                    fs.Close();
                }
            }
        }



        public void SaveToXml(AssayExcelFiles assayExcelFiles, string Filename)
        {
            if (Filename.Length >= 1)
            {
                using (FileStream fs = new FileStream(Filename, FileMode.Create))
                {
                    DataContractSerializer sf = new DataContractSerializer(typeof(AssayExcelFiles));
                    sf.WriteObject(fs, assayExcelFiles);
                    fs.Flush();
                    fs.Close();
                }
            }
        }


        #endregion

        #region   load contracts

        /// <summary>
        /// XmlToMessageContract
        /// </summary>
        /// <param name="MessagesFileName"></param>
        /// <returns>true if loaded</returns>
        public override bool XmlToMessageContract(string MessagesFileName) 
        {
            // Unlike the other loaders, LoadMessage catches every failure, including a missing
            // file. A bad messages file therefore shows a box and yields false instead of
            // throwing.
            bool bRet = true;
            _messages = LoadMessage(MessagesFileName);            
            if (_messages == null)
            {
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// LoadMessage
        /// </summary>
        /// <param name="Filename"></param>
        /// <returns>Messages</returns>
        public Messages LoadMessage(string Filename)
        {
            Messages messages = null;

            try
            {
                using (FileStream fs = new FileStream(Filename, FileMode.Open))
                {
                    DataContractSerializer ds = new DataContractSerializer(typeof(Messages));
                    messages = (Messages) ds.ReadObject(fs);                    
                }
            }
            catch (System.Exception ex)
            {
                // Shown with MessageBox directly rather than showMsg, after which null is returned
                // to the caller.
                MessageBox.Show("In " + Filename + ": " + "\r\n" + ex.Message, "PIMS Integration");
            }

            return messages;
        }




        /// <summary>
        /// XmlToSupplyContract
        /// </summary>
        /// <param name="SuppliesFileName"></param>
        /// <returns>true if loaded</returns>
        public override bool XmlToSupplyContract(string SuppliesFileName)
        {
            // Returns false when LoadSupplies reports a read error. A missing file throws
            // FileNotFoundException from LoadSupplies and is not caught here.
            bool bRet = true;
            _supplies = LoadSupplies(SuppliesFileName);
            if (_supplies == null)
            {
                bRet = false;
            }
            return bRet;
        }


        /// <summary>
        /// Loads distillation units the same way supplies are loaded, returning false only on a
        /// read error.
        /// </summary>
        public override bool XmlToCrudeDistUnitsContract(string CrudeDistUnitsFileName)
        {
            bool bRet = true;
            _crudeDistillationUnits = LoadDistillationUnits(CrudeDistUnitsFileName);
            if (_crudeDistillationUnits == null)
            {
                bRet = false;
            }
            return bRet;
        }



        /// <summary>
        /// XmlToAssayContract
        /// </summary>
        /// <param name="AssayFileName"></param>
        /// <returns>true if loaded</returns>
        public override bool XmlToAssayContract(string AssayFileName)
        {
            bool bRet = true;
            _assays = LoadAssays(AssayFileName);
            bool bAdjustPropertyName = false;
            // LoadAssays returns null on a deserialization error, and GetCrudesModesFromContract
            // turns null into an empty list, so in that case CrudeModes ends up empty, not null.
            CrudeModes = GetCrudesModesFromContract(_assays, bAdjustPropertyName);
            if (CrudeModes == null)
            {
                bRet = false;
            }
            return bRet;
        }




        /// <summary>
        /// LoadSupplies
        /// </summary>
        /// <param name="Filename"></param>
        public Supplies LoadSupplies(string Filename)
        {
            // A missing file throws before the stream opens. Only errors raised while
            // deserializing are caught, shown and turned into a null result.
            if (!File.Exists(Filename)) { throw new System.IO.FileNotFoundException(Resources.FileNotFound, Filename); }

            Supplies supplies = null;

            using (FileStream fs = new FileStream(Filename, FileMode.Open))
            {
                DataContractSerializer ds = new DataContractSerializer(typeof(Supplies));
                try
                {
                    supplies = (Supplies)ds.ReadObject(fs);
                }
                catch (System.Exception ex)
                {
                    MessageBox.Show("In " + Filename + ": " + ex.Message, "PIMS Integration");
                }
            }

            return supplies;
        }


        /// <summary>
        /// LoadDistillationUnits
        /// </summary>
        /// <param name="Filename"></param>
        public DistillationUnits LoadDistillationUnits(string Filename)
        {
            // Same behaviour as LoadSupplies: a missing file throws, and unreadable content shows
            // a box and returns null.
            if (!File.Exists(Filename)) { throw new System.IO.FileNotFoundException(Resources.FileNotFound, Filename); }

            DistillationUnits units = null;

            using (FileStream fs = new FileStream(Filename, FileMode.Open))
            {
                DataContractSerializer ds = new DataContractSerializer(typeof(DistillationUnits));
                try
                {
                    units = (DistillationUnits)ds.ReadObject(fs);
                }
                catch (System.Exception ex)
                {
                    MessageBox.Show("In " + Filename + ": " + ex.Message, "PIMS Integration");
                }
            }

            return units;
        }
        
       /// <summary>
        /// LoadAssays
        /// </summary>
        /// <param name="Filename"></param>
        public Assays LoadAssays(string Filename)
        {
            // Same behaviour as LoadSupplies, for the Assays contract that feeds CrudeModes.
            if (!File.Exists(Filename)) { throw new System.IO.FileNotFoundException(Resources.FileNotFound, Filename); }

            Assays assays = null;

            using (FileStream fs = new FileStream(Filename, FileMode.Open))
            {
                DataContractSerializer ds = new DataContractSerializer(typeof(Assays));
                try
                {
                    assays = (Assays)ds.ReadObject(fs);
                }
                catch (System.Exception ex)
                {
                    MessageBox.Show("In " + Filename + ": " + ex.Message, "PIMS Integration");
                }
            }

            return assays;
        }

 
        /// <summary>
        /// Only the exact name DEF changes: it becomes WGT for a Mass basis and VOL for a Volume
        /// basis. Any other basis or name is returned unchanged, and the ordinal comparison leaves
        /// "def" or "DEFX" as given.
        /// </summary>
        private string AdjustPropertyName(string property)
        {
            string retval = property;
            if (property == DEF)
            {
                switch (ModelMeaBasis)
                {
                    case MeasurementBasis.Mass:
                        retval = @"WGT";
                        break;
                    case MeasurementBasis.Volume:
                        retval = @"VOL";
                        break;
                    default:
                        break;
                }
            }

            return retval;
        }



        /// <summary>
        /// SetCrudeModesFromAssays
        /// </summary>
        /// <returns></returns>
        override public bool SetCrudeModesFromAssays()
        {
            bool bRet = true;

            bool bAdjustPropertyName = false;
            // An empty _assays returns false and keeps whatever CrudeModes held before.
            if (_assays.Count > 0)
            {
                CrudeModes = GetCrudesModesFromContract(_assays, bAdjustPropertyName);

            }
            else
            {
                bRet = false;
            }

            if (CrudeModes == null)
            {
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// GetCrudesModesFromContract
        /// </summary>
        /// <param name="assays"></param>
        /// <param name="bAdjustPropertyName"></param>
        private List<CrudeAssayMode> GetCrudesModesFromContract(Assays assays, bool bAdjustPropertyName )
        {
            // Deep-copies the contract into new internal objects, so later edits to CrudeModes do
            // not touch _assays. Null sub-collections at any level are skipped, and a null assays
            // gives an empty list.
            List<CrudeAssayMode> crudeModes = new List<CrudeAssayMode>();

            // loop through the modes, crudes, cuts and assay lines of the contract
            // and create a list of corresponding CrudeAssayMode as follows:
            //
            // class CrudeAssayMode
            //   List<Crude> Crudes
            // 
            // class Crude
            //   List<CrudeCut> CrudeCuts
            // 
            // class CrudeCut
            //   List<CrudeAssay> CrudeAssays
            //
            // class CrudeAssay
            //   Property Name
            //   Value
            //

            if (assays != null)
            {
                foreach (Mode mode in assays)
                {
                    // The Crudes, CrudeCuts and CrudeAssays lists of the new objects are never
                    // assigned here, only added to, so the types themselves must create them.
                    CrudeAssayMode currentMode = new CrudeAssayMode();
                    currentMode.Name = mode.Name;
                    currentMode.Description = mode.Description;
                    currentMode.Source = mode.Source;
                    currentMode.References = new List<string>();
                    if (mode.References != null)
                    {
                        foreach (string reference in mode.References)
                        {
                            currentMode.References.Add(reference);
                        }
                    }

                    if (mode.Crudes != null)
                    {
                        foreach (PSCAssayContract.Crude crude in mode.Crudes)
                        {
                            Crude currentCrude = new Crude();
                            currentCrude.Name = crude.Name;
                            currentCrude.Description = crude.Description;
                            // Add crude properties to the crude
                            List<Property> currentProperties = new List<Property>();
                            currentCrude.Properties = currentProperties;
                            if (crude.Properties != null)
                            {
                                foreach (PSCAssayContract.Property property in crude.Properties)
                                {
                                    Property currentProperty = new Property();
                                    currentProperty.Name = property.Name;
                                    currentProperty.Description = property.Description;
                                    // Crude-level properties keep their names. Only cut properties
                                    // can be renamed, and only when building the outgoing
                                    // contract.
                                    currentProperty.StringValue = property.StringValue;
                                    currentProperty.Value = property.Value;
                                    currentProperties.Add(currentProperty);
                                }
                            }
                            if (crude.Cuts != null)
                            {
                                foreach (Cut cut in crude.Cuts)
                                {
                                    CrudeCut currentCut = new CrudeCut();
                                    currentCut.Name = cut.Name;
                                    currentCut.Description = cut.Description;
                                    if (cut.Properties != null)
                                    {
                                        foreach (PSCAssayContract.Property property in cut.Properties)
                                        {
                                            CrudeAssay currentAssay = new CrudeAssay();
                                            currentAssay.PropertyName = @property.Name;
                                            currentAssay.Description = @property.Description;
                                            currentAssay.Value = @property.Value;
                                            currentAssay.StringValue = @property.StringValue;
                                            currentCut.CrudeAssays.Add(currentAssay);

                                        }
                                    }
                                    currentCrude.CrudeCuts.Add(currentCut);
                                }
                            }
                            currentMode.Crudes.Add(currentCrude);

                        }
                    }

                    // Each mode is added even when it has no crudes, so the output has one
                    // CrudeAssayMode per contract mode.
                    crudeModes.Add(currentMode);
                }
            }

            return crudeModes;
        }


        /// <summary>
        /// SetAssaysFromCrudeModes
        /// </summary>
        /// <returns></returns>
        override public bool SetAssaysFromCrudeModes()
        {
            bool bRet = true;
            bool bAdjustPropertyName = false;

            // CrudeModes must not be null here. An empty list returns false and leaves _assays as
            // it was.
            if (CrudeModes.Count > 0)
            {
                _assays = SetCrudesModesFromContract(bAdjustPropertyName);
            }
            else
            {
                bRet = false;
            }

            if (_assays == null)
            {
                bRet = false;
            }
  
            return bRet;
        }

        /// <summary>
        /// SetCrudesModesFromContract
        /// </summary>
        /// <returns>
        /// populated crude legacy Contract to send to Orion
        /// </returns>
        private Assays SetCrudesModesFromContract(bool bAdjustPropertyName)
        {
            // Builds a new Assays contract from CrudeModes. A null CrudeModes gives an empty
            // contract, and null inner collections become empty lists, so the result is never
            // null.
            Assays assays = new Assays();

            if (CrudeModes != null)
            {
                foreach (CrudeAssayMode crudeMode in CrudeModes)
                {
                    Mode mode = new Mode();
                    mode.Name = crudeMode.Name;
                    // References is assigned, not copied, so the contract mode and the
                    // CrudeAssayMode share one list.
                    mode.References = crudeMode.References;
                    mode.Description = crudeMode.Description;
                    mode.Source = crudeMode.Source;
                    List<PSCAssayContract.Crude> crudes = new List<PSCAssayContract.Crude>();
                    if (crudeMode.Crudes != null)
                    {
                        foreach (Crude crude in crudeMode.Crudes)
                        {
                            PSCAssayContract.Crude crude1 = new PSCAssayContract.Crude();
                            crude1.Name = crude.Name;
                            crude1.Description = crude.Description;

                            // Add crude properties to the contract
                            List<PSCAssayContract.Property> properties = new List<PSCAssayContract.Property>();
                            if (crude.Properties != null)
                            {
                                foreach (Property property in crude.Properties)
                                {
                                    PSCAssayContract.Property assayProperty1 = new PSCAssayContract.Property();
                                    assayProperty1.Name = property.Name;
                                    assayProperty1.Description = property.Description;
                                    assayProperty1.Value = @property.Value;
                                    assayProperty1.StringValue = @property.StringValue;
                                    properties.Add(assayProperty1);
                                }
                            }

                            crude1.Properties = properties;
                            List<Cut> cuts = new List<Cut>();
                            if (crude.CrudeCuts != null)
                            {
                                foreach (CrudeCut cut in crude.CrudeCuts)
                                {
                                    Cut cut1 = new Cut();
                                    cut1.Name = cut.Name;
                                    cut1.Description = cut.Description;
                                    List<PSCAssayContract.Property> properties1 = new List<PSCAssayContract.Property>();
                                    if (cut.CrudeAssays != null)
                                    {
                                        foreach (CrudeAssay assay in cut.CrudeAssays)
                                        {
                                            PSCAssayContract.Property assayProperty1 = new PSCAssayContract.Property();
                                            // Renaming applies only here, to cut-level properties;
                                            // the crude-level properties above always keep their
                                            // names.
                                            assayProperty1.Name = bAdjustPropertyName ? AdjustPropertyName(assay.PropertyName) : assay.PropertyName;
                                            assayProperty1.Description = assay.Description;
                                            assayProperty1.Value = @assay.Value;
                                            assayProperty1.StringValue = @assay.StringValue;
                                            properties1.Add(assayProperty1);
                                        }
                                    }

                                    cut1.Properties = properties1;
                                    cuts.Add(cut1);
                                }
                            }

                            crude1.Cuts = cuts;
                            crudes.Add(crude1);
                        }
                    }
                    mode.Crudes = crudes;
                    // One contract mode is added per CrudeAssayMode, including modes whose crude
                    // list came out empty.
                    assays.Add(mode);
                }
            }

            return assays;
        }
        #endregion  // load contracts
    }
}
