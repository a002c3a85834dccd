using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the WCF channel to the application server at host and TCP port. The contract
    /// requires a session, which NetTcpBinding provides.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string host, string port)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + host + ":" + port + "/KNmRDeApWCF"));
            Channel = factory.CreateChannel();
        }

        /// <summary>
        /// The channel that CreateChannel returned; it is also an IClientChannel.
        /// </summary>
        public T Channel { get; private set; }
    }
}
