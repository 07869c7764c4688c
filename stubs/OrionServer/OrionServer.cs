// Stand-in for the Orion server that the PIMS integrator talks to: hosts the endpoint discovery service,
// the assay service and the KPI service over NetTcp on one host (ports port, port+1, port+2), and stores what it
// receives, in memory and as files in a store folder (Assays_<n>.xml, Kpi_<n>.xml).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Threading;
using OrionEndPointDiscoveryContract;
using PSCAssayContract;
using PSCKPIContract;

namespace OrionServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public class OrionServices : IOrionEndPointDiscoverySvc, IPSCAssaySvc, IPSCKPISvc, IDisposable
    {
        private readonly List<ServiceHost> hosts = new List<ServiceHost>();
        private readonly string store;
        private readonly string assayAddress;
        private readonly string kpiAddress;

        public List<Assays> ReceivedAssays { get; } = new List<Assays>();
        public List<string> ReceivedKpiMessages { get; } = new List<string>();

        public OrionServices(string host, int port, string storeDirectory)
        {
            store = storeDirectory;
            Directory.CreateDirectory(store);
            string discoveryAddress = "net.tcp://" + host + ":" + port + "/OrionEndPointSvc";
            assayAddress = "net.tcp://" + host + ":" + (port + 1) + "/PSCAssaySvc";
            kpiAddress = "net.tcp://" + host + ":" + (port + 2) + "/PSCKPISvc";
            Open(typeof(IOrionEndPointDiscoverySvc), discoveryAddress);
            Open(typeof(IPSCAssaySvc), assayAddress);
            Open(typeof(IPSCKPISvc), kpiAddress);
        }

        private void Open(Type contract, string address)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.Transport);
            binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.Windows;
            binding.MaxReceivedMessageSize = int.MaxValue;
            ServiceHost host = new ServiceHost(this, new Uri(address));
            host.AddServiceEndpoint(contract, binding, contract.Name);
            host.Open();
            hosts.Add(host);
            Console.WriteLine("Orion: " + contract.Name + " at " + address + "/" + contract.Name);
        }

        public string GetEndpoint(SvcTypeEnum.SvcType svcType)
        {
            switch (svcType)
            {
                case SvcTypeEnum.SvcType.IPSCAssaySvc:
                    return assayAddress;
                case SvcTypeEnum.SvcType.IPSCKPISvc:
                    return kpiAddress;
                default:
                    throw new FaultException("Unknown service type " + svcType);
            }
        }

        public void SubmitAssays(Assays assays)
        {
            ReceivedAssays.Add(assays);
            string file = Path.Combine(store, "Assays_" + ReceivedAssays.Count + ".xml");
            using (FileStream fs = new FileStream(file, FileMode.Create))
            {
                new DataContractSerializer(typeof(Assays)).WriteObject(fs, assays);
            }
            Console.WriteLine("Orion: received " + (assays == null ? 0 : assays.Count) + " assay mode(s) -> " + file);
        }

        public string GetHelloWorld()
        {
            return "Hello World from Orion";
        }

        public bool SubmitMessage(string xmlBPD)
        {
            ReceivedKpiMessages.Add(xmlBPD);
            string file = Path.Combine(store, "Kpi_" + ReceivedKpiMessages.Count + ".xml");
            File.WriteAllText(file, xmlBPD);
            Console.WriteLine("Orion: received KPI message of " + xmlBPD.Length + " characters -> " + file);
            return true;
        }

        public void Dispose()
        {
            foreach (ServiceHost host in hosts)
            {
                host.Abort();
            }
            hosts.Clear();
        }
    }

    public static class Program
    {
        // OrionServer [host] [port] [store folder] ; stops on Enter (runs on until killed when it has no input)
        public static int Main(string[] args)
        {
            string host = args.Length > 0 ? args[0] : "127.0.0.1";
            int port = args.Length > 1 ? int.Parse(args[1]) : 8731;
            string store = args.Length > 2 ? args[2] : "OrionStore";
            using (new OrionServices(host, port, store))
            {
                Console.WriteLine("Orion: running; Enter stops it");
                if (Console.In.ReadLine() == null)
                {
                    Thread.Sleep(Timeout.Infinite);
                }
            }
            return 0;
        }
    }
}
