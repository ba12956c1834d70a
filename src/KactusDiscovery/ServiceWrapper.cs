namespace KactusDiscovery
{
    using System.ServiceModel;

    /// <summary>
    /// Abre el canal WCF (net.tcp) hacia el servidor de aplicaciones Kactus, cifrado con TLS: el
    /// servidor se identifica con un certificado para su nombre en el que confía este equipo.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        /// <param name="servidor">Nombre del servidor de aplicaciones.</param>
        /// <param name="puerto">Puerto TCP del servidor de aplicaciones.</param>
        public ServiceWrapper(string servidor, string puerto)
        {
            // TLS only authenticates the server; the client presents no credential at this layer.
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.Transport)
                { Security = { Transport = { ClientCredentialType = TcpClientCredentialType.None } } },
                new EndpointAddress("net.tcp://" + servidor + ":" + puerto + "/" + typeof(T).Name));
            Channel = factory.CreateChannel();
        }
    }
}
