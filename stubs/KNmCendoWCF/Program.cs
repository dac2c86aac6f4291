// Stand-in for the application service behind IKNmCendoWCF: hosts the stand-in service over
// net.tcp on this machine, at net.tcp://127.0.0.1:PORT/KNmCendoWCF.
using System;
using System.ServiceModel;
using System.Threading;
using KNmCendoBD.ServiceReference;
//----------------------------------------------------------------------------------------------
//----------------------------------------------------------------------------------------------
namespace KNmCendoWCF
{
    public static class Program
    {
        /// <summary>
        /// Opens the service on the port; the tests call it to host the service in their process.
        /// </summary>
        public static ServiceHost Open(int port)
        {
            ServiceHost host = new ServiceHost(typeof(Service));
            host.AddServiceEndpoint(typeof(IKNmCendoWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://127.0.0.1:" + port + "/KNmCendoWCF");
            host.Open();
            return host;
        }
        //----------------------------------------------------------------------------------------------
        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8523;
            Open(port);
            Console.WriteLine("KNmCendoWCF stand-in listening on net.tcp://127.0.0.1:" + port + "/KNmCendoWCF");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
