using System.ServiceModel;
//----------------------------------------------------------------------------------------------
//----------------------------------------------------------------------------------------------
namespace KactusDiscovery
{
    /// <summary>
    /// Opens a session channel of contract T to the service serviceName at baseAddress, for
    /// example net.tcp://127.0.0.1:8523 and KNmCendoWCF.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string baseAddress, string serviceName)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress(baseAddress + "/" + serviceName));
            Channel = factory.CreateChannel();
        }
    }
}
