using System.ServiceModel;

namespace KactusDiscovery
{
	public class ServiceWrapper<T>
	{
		private T channel;

		public ServiceWrapper(string valueA, string valueB)
		{
			ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.Transport), new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/KBiModacWCF"));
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
