using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Channel to the Kactus app server: valueA is its host name, valueB its port.
    /// </summary>
    public class ServiceWrapper<T>
    {
        private readonly ChannelFactory<T> factory;

        public ServiceWrapper(string valueA, string valueB)
        {
            var binding = new NetTcpBinding(SecurityMode.None);
            factory = new ChannelFactory<T>(binding, new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name));
        }

        public T Channel
        {
            // Every read creates a new channel.
            get { return factory.CreateChannel(); }
        }
    }
}
