/*
 * Serializes each outgoing remoting call with MyFormatter on the client side and turns the
 * server's reply back into a method response. The provider's CreateSink first asks the provider in
 * Next to build the rest of the channel chain, then wraps that chain in MyClientFormatterSink.
 * Only the synchronous path works. SyncProcessMessage writes a MethodCall to a request stream,
 * hands it to the next channel sink, then reads a MyMessage from the response stream and converts
 * it. The other sink entry points throw NotSupportedException.
 */
using System;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Lifetime;
using System.Collections;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization;
using MyFormatters;


namespace ClientInterceptor
{
    #region MyClientFormatterSink
    public class MyClientFormatterSink : IClientFormatterSink
    {
        // connection with server

        IClientChannelSink _NextChannelSink; 
        /// <summary>
        /// Only ever assigned null, in the constructor, so NextSink reports no following message
        /// sink; calls leave this sink through the channel-sink chain in _NextChannelSink.
        /// </summary>
        IMessageSink _NextMessageSink; 

        public MyClientFormatterSink(IClientChannelSink next)
                                           {  _NextChannelSink = next; 
                                              _NextMessageSink = null; 
                                           }

        /// <summary>
        /// Returning null means this sink exposes no properties to the channel.
        /// </summary>
        public IDictionary Properties
                                           {  get { return null; }  }

        public IClientChannelSink NextChannelSink  { 
            get { return _NextChannelSink; } 
        }

        /// <summary>
        /// The asynchronous and stream-level channel-sink members are not implemented, so the
        /// channel must drive this sink through SyncProcessMessage only.
        /// </summary>
        public void AsyncProcessRequest(IClientChannelSinkStack sinkStack, 
            IMessage msg, ITransportHeaders headers, Stream stream)
                                           { 
                                             throw new NotSupportedException();
                                           }
        public void AsyncProcessResponse(IClientResponseChannelSinkStack sinkStack, 
            Object state, ITransportHeaders headers, Stream stream)
                                           {
                                             throw new NotSupportedException(); 
                                           }

        public Stream GetRequestStream(IMessage msg, ITransportHeaders headers)
                                           {
                                             throw new NotSupportedException();
                                           }
        /// <summary>
        /// As the formatter sink, this sink receives messages rather than streams, so the
        /// stream-based ProcessMessage also just throws.
        /// </summary>
        public void ProcessMessage(IMessage msg,
                                   ITransportHeaders requestHeaders, Stream requestStream,
                                   out ITransportHeaders responseHeaders,
                                   out Stream responseStream)
            {
                throw new NotSupportedException();
            }

        public IMessageSink NextSink { 
            get { return _NextMessageSink; } 
        }
        /// <summary>
        /// Asynchronous and one-way calls that reach this sink fail with NotSupportedException.
        /// </summary>
        public IMessageCtrl AsyncProcessMessage(IMessage msg, IMessageSink replySink)
                                           {
            throw new NotSupportedException();
                                           }
        // passes through to the next sink in the transport sink chain
        public IMessage SyncProcessMessage(IMessage msg)
                                           {
                                             // form request stream
                                             TransportHeaders outHeaders = new TransportHeaders();
                                             // The next sink may supply its own stream for the
                                             // serialized request; when it returns null a
                                             // MemoryStream is used instead, and that is what gets
                                             // passed on, rewound to its start once written.
                                             Stream outStream = _NextChannelSink.GetRequestStream(msg, outHeaders);

                                             if(outStream == null)
                                                 outStream = new MemoryStream();

                                             // The remoting surrogate selector lets the formatter
                                             // write remoting-specific objects in the call, such
                                             // as marshal-by-reference arguments, through
                                             // surrogates.
                                             RemotingSurrogateSelector ss = new RemotingSurrogateSelector();
                                             MyFormatter formatter = new MyFormatter();

                                             formatter.SurrogateSelector = ss;
                                             formatter.Context = new StreamingContext(StreamingContextStates.Remoting);

                                             // The message is wrapped as a MethodCall, and this
                                             // same object is both serialized and passed down the
                                             // chain, so the headers and the stream describe one
                                             // call.
                                             MethodCall mcall = new MethodCall(msg);
                                             formatter.Serialize(outStream, mcall);
                                             // Only a seekable stream is rewound; a non-seekable
                                             // stream from the next sink is passed on at whatever
                                             // position writing left it.
                                             if (outStream.CanSeek) outStream.Position = 0;

                                             // send stream and determine response headers and stream
                                             ITransportHeaders inHeaders = null;
                                             Stream inStream = null;
                                             // The next sink fills inHeaders and inStream;
                                             // inHeaders is not read afterwards.
                                             _NextChannelSink.ProcessMessage(mcall, outHeaders, outStream, out inHeaders, out inStream);
                                             // form response message

                                             formatter.SurrogateSelector = null;
                                             // The surrogate selector is cleared on the line
                                             // above, so the reply is read without remoting
                                             // surrogates; it must deserialize to a MyMessage or
                                             // the cast throws InvalidCastException.
                                             MyMessage response = (MyMessage)formatter.Deserialize(inStream);
                                             // The call is passed in so the converted response can
                                             // be built as the answer to that specific call.
                                             return response.ConvertMyMessagePropertiesToMethodResponse(mcall);
                                           }
        }

    #endregion    

    #region Sink Provider
    public class MyFormatterClientSinkProvider : IClientFormatterSinkProvider
    {
        /// <summary>
        /// This stays null until the remoting channel assigns the next provider through Next.
        /// </summary>
        IClientChannelSinkProvider _Next = null;

        // default constructor is required because class contains a non-default one
        public MyFormatterClientSinkProvider() :  base()
                                                {}

        // constructor takes two arguments as required by the .NET Remoting framework . 
        //The created sink provider constructor can safely ignore both arguments.
        public MyFormatterClientSinkProvider(IDictionary properties, ICollection providerData)
                                                {}
        /// <summary>
        /// CreateSink calls through _Next, so Next must be set before it runs. The downstream chain
        /// is built first, and the new formatter sink is placed in front of it.
        /// </summary>
        public IClientChannelSink CreateSink(IChannelSender channel, string url, object remoteChannelData)
                                                 {

                                                     IClientChannelSink nextSink =
                                                          _Next.CreateSink(channel, url, remoteChannelData);
                                                     IClientChannelSink sink = new MyClientFormatterSink(nextSink);
                                                     return sink;
                                                 }


        /// <summary>
        /// The channel sets this when it chains providers, and CreateSink depends on it.
        /// </summary>
        public IClientChannelSinkProvider Next
                                                {
                                                    get { return _Next; }
                                                    set { _Next = value; }
                                                }

    }
    #endregion
}
