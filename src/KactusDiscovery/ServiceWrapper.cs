using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Crea el canal WCF hacia el servidor de aplicaciones
    /// </summary>
    /// <typeparam name="T">Contrato del servicio</typeparam>
    public class ServiceWrapper<T> where T : class
    {
        /// <summary>
        /// Canal WCF abierto con el servidor
        /// </summary>
        public T Channel { get; private set; }

        /// <summary>
        /// Genera el canal net.tcp con el dominio y el puerto del servidor
        /// </summary>
        /// <param name="domain">El dominio del servidor</param>
        /// <param name="port">El puerto del servidor</param>
        public ServiceWrapper(string domain, string port)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + domain + ":" + port + "/KGnPapaiWCF"));
            Channel = factory.CreateChannel();
        }
    }
}
