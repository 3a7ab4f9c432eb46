/*
 * Round-trips calls of a MessageReceiver proxy through MyFormatter in memory, in both directions,
 * and checks what the caller sees. LoopbackProxy serializes each call to a MyMessage and turns it
 * back into a MethodCall for a server function. It then serializes that function's reply and
 * rebuilds it against the caller's original call.
 */
using System;
using System.IO;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Serialization;
using MyFormatters;
using RemoteQueue;
using Xunit;

namespace BackEnd.Tests
{
    public class MyFormattersTests
    {
        /// <summary>
        /// Sends each call of a MessageReceiver proxy through MyFormatter the way the client and
        /// server sinks do, with the reply that the given server function makes.
        /// </summary>
        class LoopbackProxy : RealProxy
        {
            readonly Func<MethodCall, IMessage> server;

            public LoopbackProxy(Func<MethodCall, IMessage> server) : base(typeof(MessageReceiver))
            {
                this.server = server;
            }

            public override IMessage Invoke(IMessage msg)
            {
                // The original call is kept because the reply is rebuilt against it, so the return
                // type of the caller's method decides the result, not the server's.
                MethodCall mcall = new MethodCall(msg);
                MethodCall received = Send(mcall).ConvertMyMessagePropertiesToMethodCall();
                return Send(server(received)).ConvertMyMessagePropertiesToMethodResponse(mcall);
            }

            static MyMessage Send(IMessage msg)
            {
                MyFormatter formatter = new MyFormatter();
                // Writing uses the RemotingSurrogateSelector and a Remoting context; the selector
                // is cleared before reading back, so the MyMessage is read with none.
                formatter.SurrogateSelector = new RemotingSurrogateSelector();
                formatter.Context = new StreamingContext(StreamingContextStates.Remoting);
                MemoryStream stream = new MemoryStream();
                formatter.Serialize(stream, msg);
                stream.Position = 0;
                formatter.SurrogateSelector = null;
                return (MyMessage)formatter.Deserialize(stream);
            }

            public MessageReceiver Receiver
            {
                get { return (MessageReceiver)GetTransparentProxy(); }
            }
        }

        [Fact]
        public void CallReadBackConvertsToTheSameMethodCall()
        {
            MethodCall received = null;
            // This reply has no return value and no out arguments, as for a void call, and the
            // lambda keeps the call that the server saw.
            new LoopbackProxy(call => { received = call; return new ReturnMessage(null, null, 0, null, call); })
                .Receiver.enQRecvQ("hello");

            Assert.Equal("enQRecvQ", received.MethodName);
            Assert.Equal(new object[] { "hello" }, received.Args);
        }

        [Fact]
        public void VoidCallAcceptsTheBoolReplyOfThePriorityQueue()
        {
            // The server runs enQHighPQ, which returns bool, in place of the void enQRecvQ.
            new LoopbackProxy(call => new ReturnMessage(true, new object[0], 0, null, call))
                .Receiver.enQRecvQ("hello");
        }

        [Fact]
        public void FailedCallThrowsTheServersException()
        {
            // The exception travels under __Exception and is rebuilt as a failed ReturnMessage,
            // which the proxy throws with its message unchanged.
            LoopbackProxy proxy = new LoopbackProxy(
                call => new ReturnMessage(new InvalidOperationException("refused"), call));

            Exception e = Assert.Throws<InvalidOperationException>(() => proxy.Receiver.enQRecvQ("hello"));
            Assert.Equal("refused", e.Message);
        }
    }
}
