using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a session channel of contract T to the application server at
    /// net.tcp://valueA:valueB/KNmRpateWCF (valueA the host, valueB the TCP port).
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), "net.tcp://" + valueA + ":" + valueB + "/KNmRpateWCF");
            Channel = factory.CreateChannel();
        }
    }
}
