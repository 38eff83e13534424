using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the net.tcp channel to the application server for contract T, at
    /// net.tcp://{host}:{port}/{contract name}. Nothing is opened here: the first call opens it.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; }

        public ServiceWrapper(string host, string port)
        {
            var address = new EndpointAddress($"net.tcp://{host}:{port}/{typeof(T).Name}");
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), address).CreateChannel();
        }
    }
}
