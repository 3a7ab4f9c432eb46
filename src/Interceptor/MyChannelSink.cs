/*
 * A client-side remoting sink that sits in both the message-sink and channel-sink chains, turning
 * synchronous method calls to one fixed URI into an exception reply and passing everything else to
 * the next sink unchanged.
 */
using System;
using System.IO;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Channels;

namespace Interceptor
{
	internal class MyChannelSink: BaseChannelSinkWithProperties, IMessageSink, IClientChannelSink
	{
		private IClientChannelSink		nextSink = null;
		private IMessageSink			nextMessageSink;

		public MyChannelSink(Object nextSinkInChain)
		{
            // Both fields come from the same next object via `as`, so either stays null if that
            // object lacks the interface.
            nextSink = nextSinkInChain as IClientChannelSink;
			nextMessageSink = nextSinkInChain as IMessageSink;
		}

		public IMessageSink NextSink
		{
            get { return nextMessageSink; }
		}

		public IClientChannelSink NextChannelSink
		{
			get { return nextSink; }
		}
	
		public IMessage SyncProcessMessage(IMessage theMessage)
		{
			IMethodCallMessage reqMessage = theMessage as IMethodCallMessage;
			if(reqMessage != null)
			{
				// This is an exact, case-sensitive string comparison. Only synchronous calls are
				// checked, since AsyncProcessMessage forwards every call.
				if(reqMessage.Uri == "tcp://localhost:2020/Clock.binary")
				{
					// IP is blocked
					// make a exception and return
					Exception ee = new Exception("The IP < " + reqMessage.Uri + " > is blocked.");
					
					// Return a new message to the sender
					return new ReturnMessage(ee, reqMessage);
				}

			}
			// Call the next implementation
            return nextMessageSink.SyncProcessMessage(theMessage);
		}

		public IMessageCtrl AsyncProcessMessage(IMessage theMessage, IMessageSink replySink)
		{
            return nextMessageSink.AsyncProcessMessage(theMessage, replySink);
		}

		public void AsyncProcessRequest(IClientChannelSinkStack sinkStack, IMessage msg, ITransportHeaders headers, Stream stream)
		{
			// Pushing this sink with null state puts it on the reply path, so AsyncProcessResponse
			// runs when the response returns.
			sinkStack.Push( this, null );
			this.nextSink.AsyncProcessRequest( sinkStack, msg, headers, stream );
		}

		public void  AsyncProcessResponse(IClientResponseChannelSinkStack sinkStack, Object state, ITransportHeaders headers, Stream stream)
        {
            // The reply is handed on without changes.
            sinkStack.AsyncProcessResponse(headers, stream);
        }

		public Stream GetRequestStream(IMessage msg, ITransportHeaders headers)
		{			
            return nextSink.GetRequestStream(msg, headers); 
		}
	
		public void ProcessMessage(IMessage msg, ITransportHeaders requestHeaders, Stream requestStream, out ITransportHeaders responseHeaders, out Stream responseStream)
		{
            nextSink.ProcessMessage(msg, requestHeaders, requestStream, out responseHeaders, out responseStream);		
		}
	}
}
