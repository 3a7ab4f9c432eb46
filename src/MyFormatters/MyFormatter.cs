using System;
using System.IO;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace MyFormatters
{
    /// <summary>
    /// Formatter of the interceptor sinks: a remoting message is written as a MyMessage holding
    /// the message's properties, in the bytes of the BinaryFormatter, with the SurrogateSelector
    /// and Context set here.
    /// </summary>
    public class MyFormatter : IFormatter
    {
        public ISurrogateSelector SurrogateSelector { get; set; }

        public StreamingContext Context { get; set; }

        public SerializationBinder Binder { get; set; }

        public void Serialize(Stream serializationStream, object graph)
        {
            CreateBinaryFormatter().Serialize(serializationStream, new MyMessage((IMessage)graph));
        }

        public object Deserialize(Stream serializationStream)
        {
            return CreateBinaryFormatter().Deserialize(serializationStream);
        }

        BinaryFormatter CreateBinaryFormatter()
        {
            return new BinaryFormatter(SurrogateSelector, Context) { Binder = Binder };
        }
    }
}
