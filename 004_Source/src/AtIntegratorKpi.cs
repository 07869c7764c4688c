/*
 * Builds and sends KPI business documents to a KPI service whose address comes from an endpoint
 * discovery service, then writes a row to a local database table. Send checks KpiMessage and calls
 * SubmitKpiBpd, which goes through InitializeProxy and then posts the message; SaveToDb runs only
 * after the service accepts it. InitializeProxy calls LoadEndpoint on first use to fill
 * EndpointUri, and then keeps the created channel in proxy for every later call. Separate helpers
 * turn a list of Kpi objects into a SupplyChain document (header, daily accounting boundary, one
 * period per KPI) and validate such a document, writing the XML and any errors to files.
 */
namespace Belnelia.Integration.Pims.Integrator
{

    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.ServiceModel;
    using System.ServiceModel.Description;
    using System.Text;
    using BelneLia.Enterprise.Integration.Schemas;
    using BelneLia.Enterprise.Integration.Schemas.Common;
    using BelneLia.Enterprise.Integration.Schemas.Header;
    using BelneLia.Enterprise.Integration.Schemas.SupplyChain;
    using BelneLia.Enterprise.Integration.ServiceClient;
    using PSCKPIContract;
    using OrionEndPointDiscoveryContract;
    using Belnelia.Integration.Pims.Integrator.Properties;

    #endregion

    public class AtIntegratorKpi : AtIntegrator
    {
        #region Internal Variables

        /// <summary>
        /// Table name used by SaveToDb, which creates the table on demand, and by GetTargetKpis.
        /// </summary>
        private const string PrTargetKpi = "PrTargetKpi";

        private const string UNDEFINED = "UNDEFINED";
        private const string PIMS_APPENDAGE = "_PIMS";

        /// <summary>
        /// Channel to the KPI service, created by InitializeProxy and reused by all later sends on
        /// this instance; it stays null until creation succeeds.
        /// </summary>
        private IPSCKPISvc proxy;
        private string ValidationErrorsFilename = "TargetKpisBpdErrors.txt";
        /// <summary>
        /// Used as given, so it resolves against the working directory, whereas
        /// ValidationErrorsFilename is joined to LocalDirectory.
        /// </summary>
        private const string XmlOutputFilename = "TargetKpis.xml";
        #endregion

        #region Constructor

        /// <summary>
        /// Hides the initial Constructor and constructs specificaly for the Kpi Integrator
        /// </summary>
        /// <param name="ServerAndPort"></param>
        /// <param name="Type"></param>
        public AtIntegratorKpi(string ServerAndPort, AtIntegrator.IntegrationType Type)
            : base("", MeasurementBasis.Mass, ServerAndPort, Type)
        {
        }

        /// <summary>
        /// Submits caller-supplied XML without reading or changing KpiMessage and without touching
        /// the database; an exception thrown here gives false with no message of its own.
        /// </summary>
        public bool Send(string xmlBPD)
        {
            try
            {
                if (InitializeProxy())
                {
                    return this.proxy.SubmitMessage(xmlBPD);
                }
            }
            catch
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// Unlike the two-argument constructor, this one keeps the caller's local directory and
        /// basis and starts logging to PimsTargetKpis.log.
        /// </summary>
        public AtIntegratorKpi(string localDirectory, AtIntegrator.MeasurementBasis basis, string ServerAndPort, AtIntegrator.IntegrationType Type)
            : base(localDirectory, basis, ServerAndPort, Type)
        {
            this.InitLogging("PimsTargetKpis.log");
        }

        #endregion

        #region Public Methods

        public string CaptionErrorGeneric
        {
            get
            {
                return Resources.ProblemSendingKPIs;
            }
        }

        public override bool Send()
        {
            // KpiMessage must have been set, since its Length is read directly; an empty message
            // warns the user and returns false before any connection is tried.
            if (KpiMessage.Length == 0)
            {
                this.showMsg(Resources.KpiEmptyMessage, Resources.KpisEmpty);
                return false;
            }
            // The && short-circuits, so SaveToDb runs only when the service returned true; the
            // empty case that makes SaveToDb throw is already excluded above.
            return SubmitKpiBpd() && SaveToDb();
        }

        public override bool SendTest()
        {
            // KpiMessage keeps the sample after this call, so a later Send resends it unless it is
            // replaced.
            KpiMessage = KpiMessageTest;
            return Send();
        }

        public override bool TestConnection()
        {
            // Once a proxy is cached this returns true without contacting the server again.
            return InitializeProxy();
        }

        public string KpiMessage { get; set; }

        /// <summary>
        /// Fixed sample SupplyChain document, used only by SendTest, built as one string.
        /// </summary>
        private string KpiMessageTest
        {
            get
            {
                string ret = "<?xml version=\"1.0\" encoding=\"utf-8\" ?> ";
                ret += "<SupplyChain:SupplyChain xmlns:Cmn=\"http://www.belnelia.com/namespace/bpd/2008/Common\" xmlns:Hdr=\"http://www.belnelia.com/namespace/bpd/2008/Header\" xmlns:SupplyChain=\"http://www.belnelia.com/namespace/bpd/2008/SupplyChain\"> ";
                ret += "<SupplyChain:Header> ";
                ret += "<Hdr:DomainNamespace NamespaceID=\"Volume Sample_Pims\" ConfigurationVersion=\"0.0.0\" IDReferenceType=\"ID\" />  ";
                ret += "<Hdr:SenderInformation Sender=\"AtPIMSAdapter\" SenderDocumentID=\"ef18c740-6bab-4712-b61f-b2a8ae09d503\"> ";
                ret += "<Hdr:SenderPublishDateTime Qualifier=\"On\" Offset=\"-05:00:00\" TZ=\"System.CurrentSystemTimeZone\" DST=\"false\">2010-04-16T20:02:51.3641729Z</Hdr:SenderPublishDateTime>  ";
                ret += "</Hdr:SenderInformation> ";
                ret += "<Hdr:Security OriginalSourceContext=\"UNDEFINED\" PublisherContext=\"UNDEFINED\" />  ";
                ret += "<Hdr:BusinessContext BusinessContextID=\"324652551\" BusinessSubContextID=\"1\" BusinessContextType=\"RefineryProductionForecast\" Location=\"Volume Sample\" ApprovalState=\"Approved\" />  ";
                ret += "</SupplyChain:Header> ";
                ret += "<SupplyChain:AccountingBoundary Type=\"Daily\"> ";
                ret += "<SupplyChain:Period PeriodID=\"0\"> ";
                ret += "<Cmn:DTRange> ";
                ret += "<Cmn:From Qualifier=\"On\" DST=\"false\">2009-10-07T05:00:00Z</Cmn:From>  ";
                ret += "<Cmn:To Qualifier=\"On\" DST=\"false\">2009-11-06T06:00:00Z</Cmn:To>  ";
                ret += "</Cmn:DTRange> ";
                ret += "<SupplyChain:Facilities> ";
                ret += "<SupplyChain:Facility FacilityID=\"Volume Sample\"> ";
                ret += "<SupplyChain:SupplyItems> ";
                ret += "<Cmn:SupplyItem StateTyp=\"Actual\" MatlID=\"TEL\" ItemID=\"0\" ModeOfTrans=\"Vessel\"> ";
                ret += "<Cmn:Desc>TEL KGM</Cmn:Desc>  ";
                ret += "<Cmn:MvmtItems> ";
                ret += "<Cmn:MvmtItem SrcID=\"dummySourceId\" DestID=\"dummyDestinationId\"> ";
                ret += "<Cmn:MatlQtys> ";
                ret += "<Cmn:MsrVal Min=\"-INF\" Max=\"INF\" UoM=\"Units\" MsrTyp=\"VolumeRate\" MsrAttrTyp=\"Raw\" AirVacInd=\"Air\">0</Cmn:MsrVal>  ";
                ret += "</Cmn:MatlQtys> ";
                ret += "</Cmn:MvmtItem> ";
                ret += "</Cmn:MvmtItems> ";
                ret += "<Cmn:EconVals> ";
                ret += "<Cmn:MsrVal Min=\"0\" Max=\"0\" UoM=\"Units\" MsrTyp=\"Cost\" MsrAttrTyp=\"Holding\">0.0199500005692244</Cmn:MsrVal>  ";
                ret += "<Cmn:MsrVal Min=\"-INF\" Max=\"INF\" UoM=\"$\" MsrTyp=\"Cost\" MsrAttrTyp=\"Holding\">6</Cmn:MsrVal>  ";
                ret += "<Cmn:MsrVal Min=\"-INF\" Max=\"INF\" UoM=\"$\" MsrTyp=\"Cost\" MsrAttrTyp=\"Margin\">0</Cmn:MsrVal>  ";
                ret += "</Cmn:EconVals> ";
                ret += "</Cmn:SupplyItem> ";
                ret += "</SupplyChain:SupplyItems> ";
                ret += "<SupplyChain:DemandItems> ";
                ret += "<Cmn:DemandItem StateTyp=\"Actual\" MatlID=\"STM\" ItemID=\"0\" ModeOfTrans=\"Vessel\"> ";
                ret += "<Cmn:Desc>Steam MLBS</Cmn:Desc>  ";
                ret += "<Cmn:MvmtItems> ";
                ret += "<Cmn:MvmtItem SrcID=\"dummySourceId\" DestID=\"dummyDestinationId\"> ";
                ret += "<Cmn:MatlQtys> ";
                ret += "<Cmn:MsrVal Min=\"-INF\" Max=\"INF\" UoM=\"BBLS\" MsrTyp=\"VolumeRate\" MsrAttrTyp=\"Raw\" AirVacInd=\"Air\">0</Cmn:MsrVal>  ";
                ret += "</Cmn:MatlQtys> ";
                ret += "</Cmn:MvmtItem> ";
                ret += "</Cmn:MvmtItems> ";
                ret += "<Cmn:EconVals> ";
                ret += "<Cmn:MsrVal Min=\"0\" Max=\"0\" UoM=\"BBLS\" MsrTyp=\"Price\" MsrAttrTyp=\"Holding\">0</Cmn:MsrVal>  ";
                ret += "<Cmn:MsrVal Min=\"-INF\" Max=\"INF\" UoM=\"$\" MsrTyp=\"Price\" MsrAttrTyp=\"Holding\">2</Cmn:MsrVal>  ";
                ret += "<Cmn:MsrVal Min=\"-INF\" Max=\"INF\" UoM=\"$\" MsrTyp=\"Price\" MsrAttrTyp=\"Margin\">-6.99040460586548</Cmn:MsrVal>  ";
                ret += "</Cmn:EconVals> ";
                ret += "</Cmn:DemandItem> ";
                ret += "</SupplyChain:DemandItems> ";
                ret += "</SupplyChain:Facility> ";
                ret += "</SupplyChain:Facilities> ";
                ret += "</SupplyChain:Period> ";
                ret += "</SupplyChain:AccountingBoundary> ";
                ret += "</SupplyChain:SupplyChain>";
                return ret;
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Prepares the connection for the KPI document and
        /// reports a connection problem to the user.
        /// </summary>
        /// <returns></returns>
        private bool SubmitKpiBpd()
        {
            try
            {
                // Unlike Send(string), failures here are shown to the user: a failed connection
                // with MsgConnectionError, an exception with its message text.
                if (!InitializeProxy())
                {
                    this.showMsg(MsgConnectionError + "\n\r\n\r", this.CaptionErrorGeneric);
                    return false;
                }
                // The service's answer is returned as is; a false reply shows no message.
                return this.proxy.SubmitMessage(KpiMessage);
            }
            catch (Exception ex)
            {
                this.showMsg(Resources.Exception + "\n\r\n\r" + ex.Message, this.CaptionErrorGeneric);
                return false;
            }
            return false;
        }

        public override bool LoadEndpoint()
        {
            try
            {
                IOrionEndPointDiscoverySvc endpointDiscoverSvc;
                // The discovery call uses net.tcp with transport security and Windows credentials;
                // ServerAndPort is placed straight into the URI as host and port.
                NetTcpBinding tcpBinding = new NetTcpBinding(SecurityMode.Transport);
                tcpBinding.Security.Transport.ClientCredentialType = TcpClientCredentialType.Windows;

                ChannelFactory<IOrionEndPointDiscoverySvc> myChannelFactory = new ChannelFactory<IOrionEndPointDiscoverySvc>(tcpBinding, new EndpointAddress(new Uri("net.tcp://" + this.ServerAndPort + "/OrionEndPointSvc/IOrionEndPointDiscoverySvc")));
                endpointDiscoverSvc = myChannelFactory.CreateChannel();

                String tail = "/IPSCKPISvc";
                // If discovery returns base address B, EndpointUri becomes B + "/IPSCKPISvc"; the
                // result is also echoed to the console.
                EndpointUri = endpointDiscoverSvc.GetEndpoint(SvcTypeEnum.SvcType.IPSCKPISvc) + tail;
                Console.WriteLine(EndpointUri);
            }
            catch (Exception ex)
            {
                // Any failure, such as an unreachable server or a ServerAndPort that makes the Uri
                // constructor throw, is shown under CaptionErrorServerNotFound and yields false.
                showMsg(Resources.NoteError + "\n\r\n\r" + ex.Message, CaptionErrorServerNotFound);
                return false;
            }
            return true;
        }

        public override bool InitializeProxy()
        {
            // A cached proxy short-circuits to true, so discovery runs once per instance; if
            // creation failed, proxy is still null and the next call repeats discovery.
            if ((object)proxy == null)
            {
                if (LoadEndpoint())
                {
                    try
                    {
                        // The channel is built for the address LoadEndpoint just stored in
                        // EndpointUri.
                        proxy = ServiceClientFactory.CreateChannel<IPSCKPISvc>(EndpointUri);
                        if ((object)proxy == null)
                            return false;
                        else
                            return true;
                    }
                    catch (Exception ex)
                    {
                        showMsg(Resources.NoteError + "\n\r\n\r" + ex.Message, CaptionErrorGeneric);
                        return false;
                    }
                }
            }
            else
            {
                return true;
            }
            // Reached when LoadEndpoint returned false; it has already shown its own message.
            return false;
        }
        public bool SaveToDb()
        {
            // Callers other than Send get an exception here rather than a false return.
            if (KpiMessage.Length == 0)
            {
                throw new Exception(Resources.KpisEmpty + "; cannot save.");
            }

            //Cols
            List<string> listCols = new List<string>();
            //Data
            List<string> listDataString = new List<string>();

            // One row with one column is inserted; the two lists are built in step, one value per
            // column.
            listCols.Add("Col");
            listDataString.Add("'TEST VALUE'");

            // The table is created on the first save if missing, so later saves only insert.
            if (!this.DatabaseExistTable(PrTargetKpi))
            {
                this.DatabaseCreateTable(PrTargetKpi);
            }


            return DatabaseInsert(PrTargetKpi, listCols, listDataString);
        }
        public bool GetTargetKpis()
        {
            // A single space is appended as the where part, so the query has no filter.
            string q = "Select * from PrTargetKpi\n";
            string statuswhere = " ";

            IDataReader dr = this.DatabaseSelect(q + statuswhere);
            // Success means only that DatabaseSelect returned a reader; no rows are read, so an
            // empty table still gives true when a reader comes back.
            if (dr != null)
            {
                return true;
            }
            return false;
        }
        #endregion

        #region Exportable Methods
        #endregion

        #region Log Methods

        #endregion

        #region Properties

        private MeasurementBasis ModelBasis { get; set; }

        #endregion

        /// <summary>
        /// Master method for converting Kpis to xml
        /// </summary>
        /// <param name="KpiList"></param>
        /// <param name="ModelName"></param>
        /// <returns></returns>
        private string KpisToBpdDoc(List<Kpi> KpiList, string ModelName)
        {
            //build empty docs
            SupplyChain sc = new SupplyChain();
            // The header is filled first so that ModelName sets both the namespace and, below,
            // each facility ID.
            FillBpdHeader(sc.Header, ModelName);
            // One daily boundary is created before the loop; each KPI adds its own period to it.
            AccountingBoundaryType acct = GetNewAcctgBoundary();
            PeriodType pd;
            FacilityType fac;
            DemandItemType demItem;
            foreach (Kpi kpi in KpiList)
            {
                // Both ends of each period are today's date, converted by GetNewPeriod.
                pd = GetNewPeriod("PeriodTag", DateTime.Now.ToShortDateString(), DateTime.Now.ToShortDateString());
                pd.Facilities = new FacilitiesType();
                pd.Facilities.FacilityCollection = new List<FacilityType>();

                fac = GetNewFacility(ModelName);
                // Only Sale targets get a demand item; any other TargetKpiType produces a facility
                // with no demand items.
                switch (kpi.Target)
                {
                    case TargetKpiType.Sale:
                        fac.DemandItems = new DemandItemsType();
                        fac.DemandItems.DemandItemCollection = new List<DemandItemType>();
                        demItem = GetDemandItem(kpi, ModelName);
                        fac.DemandItems.DemandItemCollection.Add(demItem);
                        break;
                    default:
                        break;
                }
                pd.Facilities.FacilityCollection.Add(fac);

                acct.PeriodCollection.Add(pd);
                sc.AccountingBoundaryCollection.Add(acct);

            }
            // With an empty list the loop never runs, so no period or boundary is added and the
            // header is serialized without them.
            string bpd = XmlSerializer<SupplyChain>.Serialize(sc);
            return bpd;
        }

        private void BuildBpd()
        {

        }
        private void FillBpdHeader(HeaderType Header, string ModelName)
        {
            // Writes into existing Header sub-objects, so they must be non-null; for example
            // ModelName "Crude1" gives NamespaceID "Crude1_PIMS".
            Header.DomainNamespace.NamespaceID = ModelName + PIMS_APPENDAGE;
            Header.DomainNamespace.ConfigurationVersion = "0.0.0";

            Header.SenderInformation.Sender = "KPIs";
            // Each call gives the document a new GUID as its ID.
            Header.SenderInformation.SenderDocumentID = Guid.NewGuid().ToString();
            Header.SenderInformation.SenderPublishDateTime.DateTimeQualifier = DateTimeQualifierType.On;
            // The offset is the TimeSpan text, for example "-05:00:00" for a zone five hours
            // behind UTC.
            Header.SenderInformation.SenderPublishDateTime.UTCOffset = TimeZone.CurrentTimeZone.GetUtcOffset(TimeZone.CurrentTimeZone.ToLocalTime(DateTime.UtcNow)).ToString();
            Header.SenderInformation.SenderPublishDateTime.TimeZone = TimeZone.CurrentTimeZone.ToString();
            Header.SenderInformation.SenderPublishDateTime.DaylightSavingsFlag = DateTime.UtcNow.IsDaylightSavingTime();
            Header.SenderInformation.SenderPublishDateTime.Value = DateTime.UtcNow;

            Header.Security.OriginalSourceContext = UNDEFINED;
            Header.Security.PublisherContext = UNDEFINED;
        }
        private AccountingBoundaryType GetNewAcctgBoundary()
        {
            // Every boundary built here is daily.
            return new AccountingBoundaryType() { Type = AccountingBoundaryTypeType.Daily };
        }
        private PeriodType GetNewPeriod(string PeriodTag, string DateTimeFrom, string DateTimeTo)
        {
            PeriodType p = new PeriodType();
            p.PeriodID = PeriodTag;
            // The strings are parsed with Convert.ToDateTime under the current culture, and an
            // unparseable one throws FormatException. A short date string parses to local
            // midnight, and ToUniversalTime shifts it: at UTC-05:00, midnight local becomes 05:00
            // UTC on the same day.
            p.DateTimeRange.FromDateTime.Value = Convert.ToDateTime(DateTimeFrom).ToUniversalTime();
            p.DateTimeRange.ToDateTime = new UTCDateTimeType();
            p.DateTimeRange.ToDateTime.Value = Convert.ToDateTime(DateTimeTo).ToUniversalTime();
            return p;
        }
        private FacilityType GetNewFacility(string ModelName)
        {
            return new FacilityType() { FacilityID = ModelName };
        }
        private DemandItemType GetDemandItem(Kpi kpi, string ModelName)
        {
            DemandItemType dItem = new DemandItemType();

            dItem.MaterialID = kpi.Tag;
            // ItemID repeats MaterialID, so both hold kpi.Tag.
            dItem.ItemID = dItem.MaterialID;
            dItem.StateType = StateTypeType.Yield;
            dItem.Description = new DescriptionType();
            dItem.Description.Value = kpi.Comment;

            dItem.EconomicValues = new MeasureEconomicValuesType();
            dItem.EconomicValues.MeasureValueCollection = new List<MeasureEconomicValueType>();

            // value1 is a holding cost that carries the KPI margin; value2 is a cost that carries
            // the KPI value. They are added in that order, value1 first.
            MeasureEconomicValueType value1 = new MeasureEconomicValueType();
            value1.MeasureType = MeasureEconomicTypeType.Cost;
            value1.MeasureAttributeType = MeasureEconomicAttributeTypeType.Holding;
            
            MeasureEconomicValueType value2 = new MeasureEconomicValueType();
            value2.MeasureType = MeasureEconomicTypeType.Cost;

            MovementItemType movItem = new MovementItemType();
            movItem.SourceID = ModelName;
            movItem.DestinationID = "dummyData";
            // GetMaterialProp returns null here, so the movement item gets no material properties.
            List<BelneLia.Enterprise.Integration.Schemas.Common.MaterialPropertyType> MaterialPropList = GetMaterialProp();
            if (MaterialPropList != null)
            {
                movItem.MaterialProperties = new MaterialPropertiesType();
                movItem.MaterialProperties.MaterialPropertyCollection = MaterialPropList;
            }
            
            // The quantity itself is always 0; only the bounds come from the KPI. For example Min
            // 10, Max 50 and ValueUOM "T" give Value 0, Minimum 10, Maximum 50 as a mass measure.
            MeasureQuantityValueType measVal = new MeasureQuantityValueType();
            measVal.Value = 0;
            measVal.Maximum = kpi.Max;
            measVal.Minimum = kpi.Min;
            measVal.UnitOfMeasure = kpi.ValueUOM;
            measVal.MeasureType = MeasureQuantityTypeType.Mass;

            value2.UnitOfMeasure = kpi.ValueUOM;
            value2.Value = kpi.Value;
            value1.UnitOfMeasure = kpi.MarginUOM;
            value1.Value = kpi.Margin;

            movItem.MaterialQuantities.MeasureValueCollection.Add(measVal);

            dItem.MovementItems.MovementItemCollection.Add(movItem);
            dItem.EconomicValues.MeasureValueCollection.Add(value1);
            dItem.EconomicValues.MeasureValueCollection.Add(value2);
            
            return dItem;
        }
        /// <summary>
        /// The new list is always empty, so the check below always turns it into null.
        /// </summary>
        public List<BelneLia.Enterprise.Integration.Schemas.Common.MaterialPropertyType> GetMaterialProp()
        {
            List<MaterialPropertyType> PubList = new List<MaterialPropertyType>();
            if (PubList != null && PubList.Count == 0)
            {
                PubList = null;
            }
            return PubList;
        }

        /// <summary>
        /// Returns true when either validator reported at least one message, and false when both
        /// were clean.
        /// </summary>
        private bool ValidateBpdDoc(string BpdDoc)
        {
            bool retFlag = false;
            // The previous XML output is deleted and replaced with this document.
            Utilities.DeleteFile(XmlOutputFilename);
            Utilities.OutputToFile(BpdDoc, XmlOutputFilename);
            string fileHeader = Environment.NewLine + Environment.NewLine +
                        "================================================================================" + Environment.NewLine +
                        "This file location at: " + ValidationErrorsFilename + Environment.NewLine +
                        "TIMESTAMP: " + string.Format("{0:G}", DateTime.Now.ToString()) +
                        Environment.NewLine +
                        "================================================================================" + Environment.NewLine;
            // Each run appends a separator block with the file name and a timestamp to the error
            // file under LocalDirectory.
            Utilities.OutputToFile(fileHeader, this.LocalDirectory + "\\" + ValidationErrorsFilename);

            //and check the XmlSchemaValidator            
            Validator validator = new Validator();
            // Two independent checks run on the same string, and their messages are combined.
            List<string> lstOut = validator.Start(BpdDoc, Validator.xmlSourceType.STRINGMESSAGE);
            ICollection<string> errors = XmlSchemaValidator.ValidateXmlString(BpdDoc);
            string errStr = "NO ERRORS";
            // A single message from either source makes the result true; schema errors are written
            // first, then the Validator's messages.
            if ((errors.Count + lstOut.Count) >= 1)
            {
                retFlag = true;
                StringBuilder scErrors = new StringBuilder();
                foreach (string err in errors)
                {
                    scErrors.Append(err + Environment.NewLine);
                }
                lstOut.ForEach(s => scErrors.Append(s + Environment.NewLine));
                errStr = scErrors.ToString();
            }
            // The file gets either the collected messages or "NO ERRORS".
            Utilities.OutputToFile(errStr, this.LocalDirectory + "\\" + ValidationErrorsFilename);
            return retFlag;
        }

        /// <summary>
        /// Only Sale changes what KpisToBpdDoc puts into a facility.
        /// </summary>
        public enum TargetKpiType
        {
            Property,
            Purchase,
            Sale,
            Capacity,
            UnitCapacity,
            ProcessCapacity
        }

        /// <summary>
        /// Kind of tag stored in Kpi.Type.
        /// </summary>
        public enum TagType
        {
            Activity,
            Specification,
            Quality
        }


    }
}
