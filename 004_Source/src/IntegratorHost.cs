/*
 * Hosts a WCF service over net.tcp. IntegratorService is exposed under the IPSCSpotCrudeSvc
 * contract at the given address plus the service name, and is opened as soon as the object is
 * built. Message size, timeouts and the serializer object-graph limit are raised to their maximums
 * to carry large data. Disposing the object shuts the host down.
 */
namespace Belnelia.Integration.Pims.Integrator
{
    #region "Using Directives"

    using System;
    using System.ServiceModel;
    using System.ServiceModel.Description;
    using System.Windows.Forms;
    using BelneLia.Enterprise.Integration.ServiceClient;
    using PSCAssayContract;

    #endregion

    internal class IntegratorHost:  IDisposable
    {
        #region "Internal Variables"
        private ServiceHost _svchost;
        #endregion

        #region "Constructors"

        internal IntegratorHost(string server, Uri address, string serviceName)
        {

            // The name is appended straight after AbsoluteUri with no separator added, so the
            // address needs to end with "/" for the name to become its own path segment.
            Uri baseAddress = new Uri(address.AbsoluteUri + serviceName);

            try
            {
                _svchost = new ServiceHost(typeof(IntegratorService), baseAddress);
                NetTcpBinding tcpBinding = new NetTcpBinding(SecurityMode.Transport);
                tcpBinding.Security.Transport.ClientCredentialType = TcpClientCredentialType.Windows;
                // Need to increase size of the max message size due to high volume of data 
                tcpBinding.MaxReceivedMessageSize = int.MaxValue;
                // Both timeouts are set to TimeSpan.MaxValue, so idle sessions and slow transfers
                // are not cut off.
                tcpBinding.ReceiveTimeout = TimeSpan.MaxValue;
                tcpBinding.SendTimeout = TimeSpan.MaxValue;

                // The empty relative address makes the endpoint listen at the base address itself.
                ServiceEndpoint se = _svchost.AddServiceEndpoint(typeof(IPSCSpotCrudeSvc),tcpBinding, string.Empty);
                // Need to increase the object graph to a large enough value , greater then 65, due to high amount of data
                foreach (OperationDescription op in se.Contract.Operations)
                {
                    DataContractSerializerOperationBehavior dataContractBehavior =
                        op.Behaviors.Find<DataContractSerializerOperationBehavior>() as DataContractSerializerOperationBehavior;
                    if (dataContractBehavior != null)
                    {
                        dataContractBehavior.MaxItemsInObjectGraph = int.MaxValue;
                    }
                }

                //Open the ServiceHost to create listeners and start listening for messages
                _svchost.Open();

            }

            catch (Exception ex)
            {
                // Failures are only shown in a message box; the constructor returns normally and
                // the host may be left unopened.
                MessageBox.Show(ex.Message, "PSCSpotCrudeSvc Host");
            }
        }
        #endregion



        #region "IDisposable Implementation"

        public void Dispose()
        {  
            if (_svchost != null)
            {
                // A host that is already closed is skipped; otherwise disposing closes it and
                // stops its listeners.
                if (_svchost.State != CommunicationState.Closed)
                {
                    ((IDisposable)_svchost).Dispose();
                }
            } 
        }
        #endregion
    }
}
