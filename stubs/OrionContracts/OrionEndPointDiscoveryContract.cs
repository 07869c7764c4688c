// Stand-in for Orion's OrionEndPointDiscoveryContract: asks the Orion server where each of its services listens.
using System.Runtime.Serialization;
using System.ServiceModel;

namespace OrionEndPointDiscoveryContract
{
    public class SvcTypeEnum
    {
        [DataContract(Namespace = "http://www.belnelia.com/namespace/orion/OrionEndPointDiscoveryContract")]
        public enum SvcType
        {
            [EnumMember] IPSCAssaySvc,
            [EnumMember] IPSCKPISvc
        }
    }

    [ServiceContract(Namespace = "http://www.belnelia.com/namespace/orion/OrionEndPointDiscoveryContract")]
    public interface IOrionEndPointDiscoverySvc
    {
        // base address of the service of the given type; the caller appends "/<contract name>"
        [OperationContract] string GetEndpoint(SvcTypeEnum.SvcType svcType);
    }
}
