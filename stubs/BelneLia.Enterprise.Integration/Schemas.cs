// Stand-in for BelneLia.Enterprise.Integration.Schemas: the BPD (business process document) types that the
// PIMS KPI integrator fills, their XML serializer and validators.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace BelneLia.Enterprise.Integration.Schemas
{
    /// <summary>
    /// Serialize writes a value to a string as XML with the framework XmlSerializer. The BPD
    /// classes below map their properties to short element and attribute names through XmlElement,
    /// XmlAttribute and XmlText, with SupplyChain as the root in its own namespace. Several members
    /// start as empty objects or lists, so a new SupplyChain already serializes a Header and can
    /// take accounting boundaries and periods without null checks. Both validators catch
    /// XmlException and return the problems as a list of messages.
    /// </summary>
    public static class XmlSerializer<T>
    {
        public static string Serialize(T value)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StringWriter writer = new StringWriter())
            {
                serializer.Serialize(writer, value);
                return writer.ToString();
            }
        }
    }

    // Checks a BPD document; returns the problems found (an empty list when it reads as XML with a SupplyChain root).
    public class Validator
    {
        public enum xmlSourceType
        {
            FILE,
            STRINGMESSAGE
        }

        public List<string> Start(string source, xmlSourceType sourceType)
        {
            List<string> errors = new List<string>();
            XmlDocument doc = new XmlDocument();
            try
            {
                if (sourceType == xmlSourceType.FILE)
                    doc.Load(source);
                else
                    doc.LoadXml(source);
                if (doc.DocumentElement.LocalName != "SupplyChain")
                    errors.Add("Root element is " + doc.DocumentElement.LocalName + ", expected SupplyChain");
            }
            catch (XmlException ex)
            {
                errors.Add(ex.Message);
            }
            return errors;
        }
    }

    public static class XmlSchemaValidator
    {
        public static ICollection<string> ValidateXmlString(string xml)
        {
            List<string> errors = new List<string>();
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.ValidationEventHandler += (sender, e) => errors.Add(e.Message);
            try
            {
                using (XmlReader reader = XmlReader.Create(new StringReader(xml), settings))
                {
                    while (reader.Read()) { }
                }
            }
            catch (XmlException ex)
            {
                errors.Add(ex.Message);
            }
            return errors;
        }
    }
}

namespace BelneLia.Enterprise.Integration.Schemas.Header
{
    public enum DateTimeQualifierType
    {
        On,
        Before,
        After
    }

    public class UTCDateTimeQualifiedType
    {
        [XmlAttribute("Qualifier")] public DateTimeQualifierType DateTimeQualifier { get; set; }
        [XmlAttribute("Offset")] public string UTCOffset { get; set; }
        [XmlAttribute("TZ")] public string TimeZone { get; set; }
        [XmlAttribute("DST")] public bool DaylightSavingsFlag { get; set; }
        [XmlText] public DateTime Value { get; set; }
    }

    public class DomainNamespaceType
    {
        [XmlAttribute] public string NamespaceID { get; set; }
        [XmlAttribute] public string ConfigurationVersion { get; set; }
    }

    public class SenderInformationType
    {
        [XmlAttribute] public string Sender { get; set; }
        [XmlAttribute] public string SenderDocumentID { get; set; }
        public UTCDateTimeQualifiedType SenderPublishDateTime { get; set; } = new UTCDateTimeQualifiedType();
    }

    public class SecurityType
    {
        [XmlAttribute] public string OriginalSourceContext { get; set; }
        [XmlAttribute] public string PublisherContext { get; set; }
    }

    public class HeaderType
    {
        public DomainNamespaceType DomainNamespace { get; set; } = new DomainNamespaceType();
        public SenderInformationType SenderInformation { get; set; } = new SenderInformationType();
        public SecurityType Security { get; set; } = new SecurityType();
    }
}

namespace BelneLia.Enterprise.Integration.Schemas.Common
{
    public enum StateTypeType
    {
        Actual,
        Planned,
        Yield
    }

    public enum MeasureEconomicTypeType
    {
        Cost,
        Price
    }

    public enum MeasureEconomicAttributeTypeType
    {
        Raw,
        Holding,
        Margin
    }

    public enum MeasureQuantityTypeType
    {
        Mass,
        VolumeRate
    }

    public class UTCDateTimeType
    {
        [XmlText] public DateTime Value { get; set; }
    }

    public class DateTimeRangeType
    {
        [XmlElement("From")] public UTCDateTimeType FromDateTime { get; set; } = new UTCDateTimeType();
        [XmlElement("To")] public UTCDateTimeType ToDateTime { get; set; }
    }

    public class DescriptionType
    {
        [XmlText] public string Value { get; set; }
    }

    public class MeasureQuantityValueType
    {
        [XmlAttribute("Min")] public double Minimum { get; set; }
        [XmlAttribute("Max")] public double Maximum { get; set; }
        [XmlAttribute("UoM")] public string UnitOfMeasure { get; set; }
        [XmlAttribute("MsrTyp")] public MeasureQuantityTypeType MeasureType { get; set; }
        [XmlText] public double Value { get; set; }
    }

    public class MeasureEconomicValueType
    {
        [XmlAttribute("UoM")] public string UnitOfMeasure { get; set; }
        [XmlAttribute("MsrTyp")] public MeasureEconomicTypeType MeasureType { get; set; }
        [XmlAttribute("MsrAttrTyp")] public MeasureEconomicAttributeTypeType MeasureAttributeType { get; set; }
        [XmlText] public double Value { get; set; }
    }

    public class MaterialPropertyType
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlText] public double Value { get; set; }
    }

    public class MaterialPropertiesType
    {
        [XmlElement("MatlProp")] public List<MaterialPropertyType> MaterialPropertyCollection { get; set; }
    }

    public class MaterialQuantitiesType
    {
        [XmlElement("MsrVal")] public List<MeasureQuantityValueType> MeasureValueCollection { get; set; } = new List<MeasureQuantityValueType>();
    }

    public class MeasureEconomicValuesType
    {
        [XmlElement("MsrVal")] public List<MeasureEconomicValueType> MeasureValueCollection { get; set; }
    }

    public class MovementItemType
    {
        [XmlAttribute("SrcID")] public string SourceID { get; set; }
        [XmlAttribute("DestID")] public string DestinationID { get; set; }
        [XmlElement("MatlQtys")] public MaterialQuantitiesType MaterialQuantities { get; set; } = new MaterialQuantitiesType();
        [XmlElement("MatlProps")] public MaterialPropertiesType MaterialProperties { get; set; }
    }

    public class MovementItemsType
    {
        [XmlElement("MvmtItem")] public List<MovementItemType> MovementItemCollection { get; set; } = new List<MovementItemType>();
    }

    public class DemandItemType
    {
        [XmlAttribute("StateTyp")] public StateTypeType StateType { get; set; }
        [XmlAttribute("MatlID")] public string MaterialID { get; set; }
        [XmlAttribute] public string ItemID { get; set; }
        [XmlElement("Desc")] public DescriptionType Description { get; set; }
        [XmlElement("MvmtItems")] public MovementItemsType MovementItems { get; set; } = new MovementItemsType();
        [XmlElement("EconVals")] public MeasureEconomicValuesType EconomicValues { get; set; }
    }
}

namespace BelneLia.Enterprise.Integration.Schemas.SupplyChain
{
    using BelneLia.Enterprise.Integration.Schemas.Common;
    using BelneLia.Enterprise.Integration.Schemas.Header;

    public enum AccountingBoundaryTypeType
    {
        Daily,
        Weekly,
        Monthly
    }

    public class DemandItemsType
    {
        [XmlElement("DemandItem")] public List<DemandItemType> DemandItemCollection { get; set; }
    }

    public class FacilityType
    {
        [XmlAttribute] public string FacilityID { get; set; }
        public DemandItemsType DemandItems { get; set; }
    }

    public class FacilitiesType
    {
        [XmlElement("Facility")] public List<FacilityType> FacilityCollection { get; set; }
    }

    public class PeriodType
    {
        [XmlAttribute] public string PeriodID { get; set; }
        [XmlElement("DTRange")] public DateTimeRangeType DateTimeRange { get; set; } = new DateTimeRangeType();
        public FacilitiesType Facilities { get; set; }
    }

    public class AccountingBoundaryType
    {
        [XmlAttribute] public AccountingBoundaryTypeType Type { get; set; }
        [XmlElement("Period")] public List<PeriodType> PeriodCollection { get; set; } = new List<PeriodType>();
    }

    [XmlRoot(Namespace = "http://www.belnelia.com/namespace/bpd/2008/SupplyChain")]
    public class SupplyChain
    {
        public HeaderType Header { get; set; } = new HeaderType();
        [XmlElement("AccountingBoundary")] public List<AccountingBoundaryType> AccountingBoundaryCollection { get; set; } = new List<AccountingBoundaryType>();
    }
}
