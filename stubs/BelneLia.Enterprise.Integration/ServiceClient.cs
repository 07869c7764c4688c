// Stand-in for BelneLia.Enterprise.Integration.ServiceClient: opens a WCF channel to a service address.
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace BelneLia.Enterprise.Integration.ServiceClient
{
    public static class ServiceClientFactory
    {
        // binding by the scheme of the address: net.tcp (transport security, as the Orion services) or http
        public static T CreateChannel<T>(string endpointUri)
        {
            Uri uri = new Uri(endpointUri);
            Binding binding;
            if (uri.Scheme == Uri.UriSchemeNetTcp)
            {
                NetTcpBinding tcpBinding = new NetTcpBinding(SecurityMode.Transport);
                tcpBinding.Security.Transport.ClientCredentialType = TcpClientCredentialType.Windows;
                tcpBinding.MaxReceivedMessageSize = int.MaxValue;
                binding = tcpBinding;
            }
            else
            {
                binding = new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue };
            }
            ChannelFactory<T> factory = new ChannelFactory<T>(binding, new EndpointAddress(uri));
            return factory.CreateChannel();
        }
    }
}
