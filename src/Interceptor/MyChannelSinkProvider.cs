using System;
using System.Collections;
using System.Runtime.Remoting.Channels;

namespace Interceptor
{
	/// <summary>
	/// Client channel sink provider that puts a MyChannelSink in front of the sink made by the next
	/// provider in the chain.
	/// </summary>
	public class MyChannelSinkProvider: IClientChannelSinkProvider
	{
		private IClientChannelSinkProvider next = null;

		public MyChannelSinkProvider(IDictionary properties, ICollection providerData)
		{
		}

		public IClientChannelSink CreateSink(IChannelSender channel, string url, object remoteChannelData)
		{
			return new MyChannelSink(next.CreateSink(channel, url, remoteChannelData));
		}

		public IClientChannelSinkProvider Next
		{
			get { return next; }
			set { next = value; }
		}
	}
}
