using System.ServiceModel;


namespace KactusDiscovery
{
    /// <summary>
    /// Opens a net.tcp session channel to the service named after T without its leading I, for
    /// example net.tcp://localhost:8001/KSoIntebWCF for IKSoIntebWCF.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string servidor, string puerto)
        {
            var direccion = new EndpointAddress("net.tcp://" + servidor + ":" + puerto + "/" + typeof(T).Name.Substring(1));
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), direccion);
            Channel = factory.CreateChannel();
        }
    }
}
