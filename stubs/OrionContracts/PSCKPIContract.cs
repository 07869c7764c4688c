// Stand-in for Orion's PSCKPIContract: the KPI service that takes a KPI document (BPD XML).
using System.ServiceModel;

namespace PSCKPIContract
{
    [ServiceContract(Namespace = "http://www.belnelia.com/namespace/orion/PSCKPIContract")]
    public interface IPSCKPISvc
    {
        [OperationContract] bool SubmitMessage(string xmlBPD);
    }
}
