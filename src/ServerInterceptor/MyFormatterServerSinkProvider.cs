/*
 * Adds MyServerFormatterSink to a server sink chain, placed in front of whatever sink the next
 * provider builds.
 */
using System.Collections;
using System.Runtime.Remoting.Channels;

namespace ServerInterceptor
{
	public class MyFormatterServerSinkProvider :IServerFormatterSinkProvider
    {
        IServerChannelSinkProvider _Next;

		public MyFormatterServerSinkProvider()
		{
		}

		/// <summary>
		/// Both properties and providerData are ignored.
		/// </summary>
		public MyFormatterServerSinkProvider(IDictionary properties,
			ICollection providerData)
		{
		}

		public IServerChannelSink CreateSink( IChannelReceiver channel )
		{
			// CreateSink needs Next to be set first, because _Next is used here without a null
			// check. The next sink is built first so the new sink can wrap it.
			IServerChannelSink next= _Next.CreateSink( channel ); 
			IServerChannelSink sink=new MyServerFormatterSink( next);
			
			return sink;
		}

        public void GetChannelData(IChannelDataStore channelData)
        {
            if (_Next != null)
                _Next.GetChannelData(channelData);
        }

        public IServerChannelSinkProvider Next
        {
            get { return _Next; }
            set { _Next = value; }
        }
    
    }
}
