/*
 * Server channel sink that turns request streams into MyMessage objects and shortens the object
 * URI. For callers of enQRecvQ, it rewrites the method to enQHighPQ or enQLowPQ depending on the
 * client IP's priority. It then passes a method call to the next sink and serializes the reply it
 * gets back. As a context-bound object marked ContextLogAndValidate, it runs inside its own
 * context, and GetPriority and Logger read that context's property. Only synchronous processing is
 * supported, because both asynchronous members throw.
 */
using System;
using System.Collections;
using System.Threading;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Contexts;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization;
using System.IO;
using MyFormatters;

namespace ServerInterceptor
{
	[ContextLogAndValidate]
	public class MyServerFormatterSink: ContextBoundObject, IServerChannelSink
    {
		IServerChannelSink _NextChannelSink;

		public MyServerFormatterSink(IServerChannelSink snk)
		{
			_NextChannelSink = snk;
		}

        public IDictionary Properties
        {
            get { return null; }
        }

        public IServerChannelSink NextChannelSink
        {
            get { return _NextChannelSink; }
        }

        public Stream GetResponseStream(IServerResponseChannelSinkStack sinkStack,
            object state,
            IMessage msg,
            ITransportHeaders headers)
        {
            throw new NotSupportedException();
        }

        public void AsyncProcessResponse(IServerResponseChannelSinkStack sinkStack,
                object state, IMessage msg, ITransportHeaders headers, Stream stream)
        {
            throw new NotSupportedException();
        }

        public ServerProcessing ProcessMessage(IServerChannelSinkStack sinkStack,
            IMessage requestMsg,
            ITransportHeaders requestHeaders,
            Stream requestStream,
            out IMessage responseMsg,
            out ITransportHeaders responseHeaders,
            out Stream responseStream)
        {
            // The out parameters must be assigned before any path leaves the method, and the next
            // sink overwrites them.
            responseMsg = null;
            responseHeaders = null;
            responseStream = null;

            // This selector is used only to serialize the response; the request is deserialized
            // with no selector.
            RemotingSurrogateSelector rss = new RemotingSurrogateSelector();

            MyFormatter fmt = new MyFormatter();
            fmt.SurrogateSelector = null;
            fmt.Context = new StreamingContext(StreamingContextStates.Other);

            MyMessage msg = (MyMessage)fmt.Deserialize(requestStream);

            String uri = (String)msg.Properties["__Uri"];
            int lastSlash = uri.LastIndexOf("/");
            if (lastSlash != -1)
            {
                uri = uri.Substring(lastSlash);
                msg.Properties["__Uri"] = uri;
            }

            try
            {
                // If the header is missing, Convert.ToString(null) gives "", which matches no
                // entry and so counts as low priority.
                String ClientIP = Convert.ToString(requestHeaders["__IPAddress"]);
                bool IspriorityHigh = GetPriority(ClientIP);
                // Only enQRecvQ is rerouted; every other method keeps its original name, even
                // though its priority is looked up too.
                if ((String)msg.Properties["__MethodName"] == "enQRecvQ")
                    if (IspriorityHigh)
                    {
                        msg.Properties["__MethodName"] = "enQHighPQ";
                        Logger("Client IP = " + ClientIP + " ; Client Priority = High.");
                    }
                    else
                    {
                        msg.Properties["__MethodName"] = "enQLowPQ";
                        Logger("Client IP = " + ClientIP + " ; Client Priority = Low.");
                    }
            }
            catch (Exception) { }
            IMessage reqMsg = msg.ConvertMyMessagePropertiesToMethodCall();


            // The stream argument is null because the request has already been deserialized into
            // reqMsg.
            ServerProcessing spres = _NextChannelSink.ProcessMessage(
                sinkStack, reqMsg, requestHeaders,
                null, out responseMsg,
                out responseHeaders, out responseStream);

            // The reply is serialized here only when the next sink finished synchronously and
            // returned a message without a stream.
            if (spres == ServerProcessing.Complete)
                if ((responseMsg != null) && (responseStream == null))
                {
                    // The sink stack is asked for a stream first, and a MemoryStream is used if it
                    // supplies none.
                    responseStream = sinkStack.GetResponseStream(responseMsg, responseHeaders);

                    if (responseStream == null)
                        responseStream = new MemoryStream();

                    // RemotingSurrogateSelector serializes MarshalByRefObject values in the reply
                    // as object references rather than copies.
                    fmt.SurrogateSelector = rss;
                    fmt.Serialize(responseStream, responseMsg);
                }
            return spres;
        }

        // Logs the given message
        public void Logger(string data)
        {
            // The property is found only in the context created for this object by
            // ContextLogAndValidateAttribute.
            Context ctx = Thread.CurrentContext ;
            ContextLogAndValidateProperty prop =
                (ContextLogAndValidateProperty)ctx.GetProperty("ContextLogAndValidateProperty");
            prop.LogMessage(data);
        }

        // ClientIP is passed into Validate.xml to get the value for that IP
        public bool GetPriority(String ClientIP)
        {

            Context ctx = Thread.CurrentContext;
            ContextLogAndValidateProperty prop =
                (ContextLogAndValidateProperty)ctx.GetProperty("ContextLogAndValidateProperty");
            string val = prop.getValue(ClientIP);
            if (val == "1") // high
                return true;
            return false;
        }
	}
}
