using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Creates the proxy of contract T for the application server valueA (host name) listening on
    /// port valueB, at net.tcp://valueA:valueB/{name of T}. The contract requires a session, which
    /// net.tcp gives.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name));
            Channel = factory.CreateChannel();
        }
    }
}
