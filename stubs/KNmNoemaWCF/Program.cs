// Stand-in for the application server, which can't be had here: hosts KNmNoemaService at
// net.tcp://localhost:PORT/IKNmNoemaWCF until the process is ended.
using System;
using System.ServiceModel;
using System.Threading;
using KNmNoemaBD.ServiceReference;

namespace KNmNoemaWCF
{
    public static class Program
    {
        public static ServiceHost Open(int port)
        {
            ServiceHost host = new ServiceHost(typeof(KNmNoemaService));
            host.AddServiceEndpoint(typeof(IKNmNoemaWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + port + "/IKNmNoemaWCF");
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            Open(int.Parse(args[0]));
            Console.WriteLine("KNmNoemaWCF stand-in listening on net.tcp://localhost:" + args[0] + "/IKNmNoemaWCF");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
