/*
 * Opens a client channel of contract T to the KBiModacWCF endpoint at the given server and port,
 * over net.tcp with transport security.
 */
using System.ServiceModel;

namespace KactusDiscovery
{
	public class ServiceWrapper<T>
	{
		private T channel;

		public ServiceWrapper(string servidor, string puerto)
		{
			ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.Transport), new EndpointAddress("net.tcp://" + servidor + ":" + puerto + "/KBiModacWCF"));
			this.channel = factory.CreateChannel();
		}

		public T Channel
		{
			get
			{
				return this.channel;
			}
		}
	}
}
