// Stand-in for Orion's PSCAssayContract: the assay, supply and result data contracts,
// the Orion assay service (IPSCAssaySvc) and the spot-crude callback service that PIMS hosts (IPSCSpotCrudeSvc).
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace PSCAssayContract
{
    public static class Ns
    {
        public const string Value = "http://www.belnelia.com/namespace/orion/PSCAssayContract";
    }

    [DataContract(Namespace = Ns.Value)]
    [KnownType(typeof(Mode))]
    [KnownType(typeof(Crude))]
    [KnownType(typeof(Cut))]
    [KnownType(typeof(Property))]
    public class EntityBase
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public string Description { get; set; }
    }

    [DataContract(Namespace = Ns.Value)]
    public class Property : EntityBase
    {
        [DataMember] public double Value { get; set; }
        [DataMember] public string StringValue { get; set; }
    }

    [DataContract(Namespace = Ns.Value)]
    public class Cut : EntityBase
    {
        [DataMember] public List<Property> Properties { get; set; }
    }

    [DataContract(Namespace = Ns.Value)]
    public class Crude : EntityBase
    {
        [DataMember] public List<Property> Properties { get; set; }
        [DataMember] public List<Cut> Cuts { get; set; }
        [DataMember] public DataValue Cost { get; set; }
    }

    [DataContract(Namespace = Ns.Value)]
    public class Mode : EntityBase
    {
        [DataMember] public string Source { get; set; }
        [DataMember] public List<string> References { get; set; }
        [DataMember] public List<Crude> Crudes { get; set; }
    }

    [CollectionDataContract(Namespace = Ns.Value, ItemName = "Mode")]
    public class Assays : List<Mode>
    {
    }

    [DataContract(Namespace = Ns.Value)]
    public class Supply : EntityBase
    {
        [DataMember] public List<Crude> Crudes { get; set; }
    }

    [CollectionDataContract(Namespace = Ns.Value, ItemName = "Supply")]
    public class Supplies : List<Supply>
    {
    }

    // Value of a datum; Marginal its marginal value, Fix the fixed quantity it applies to.
    [DataContract(Namespace = Ns.Value)]
    public class DataValue
    {
        [DataMember] public double Value { get; set; }
        [DataMember] public double Marginal { get; set; }
        [DataMember] public double Fix { get; set; }
    }

    [DataContract(Namespace = Ns.Value)]
    public class CompositeDataValue
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public DataValue Data { get; set; }
    }

    [DataContract(Namespace = Ns.Value)]
    public class Case
    {
        [DataMember] public string Name { get; set; }
    }

    [DataContract(Namespace = Ns.Value)]
    public class Period
    {
        [DataMember] public string Name { get; set; }
    }

    [DataContract(Namespace = Ns.Value)]
    public class Result
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public Case Case { get; set; }
        [DataMember] public Period Period { get; set; }
        [DataMember] public List<CompositeDataValue> Properties { get; set; }
    }

    [CollectionDataContract(Namespace = Ns.Value, ItemName = "Result")]
    public class Results : List<Result>
    {
    }

    [DataContract(Namespace = Ns.Value)]
    public class UnitOfMeasure
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public string Description { get; set; }
    }

    [CollectionDataContract(Namespace = Ns.Value, ItemName = "Unit")]
    public class Units : List<UnitOfMeasure>
    {
    }

    [DataContract(Namespace = Ns.Value)]
    public class PropertyCalculators
    {
    }

    [DataContract(Namespace = Ns.Value)]
    public class AssayExcelFiles
    {
    }

    [DataContract(Namespace = Ns.Value)]
    public class DistillationUnits
    {
    }

    [ServiceContract(Namespace = Ns.Value)]
    public interface IPSCAssaySvc
    {
        [OperationContract] void SubmitAssays(Assays assays);
        [OperationContract] string GetHelloWorld();
    }

    // The service PIMS hosts so that Orion can hand it a spot-crude evaluation and take its results.
    [ServiceContract(Namespace = Ns.Value)]
    public interface IPSCSpotCrudeSvc
    {
        [OperationContract] bool SubmitSpotCrudeEvaluation(Supplies supplies, PSCCase.Cases cases);
        [OperationContract] Results GetSpotCrudeResults();
    }
}
