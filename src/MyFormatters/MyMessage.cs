using System;
using System.Collections;
using System.Reflection;
using System.Runtime.Remoting.Messaging;

namespace MyFormatters
{
    /// <summary>
    /// Serializable copy of a remoting message's properties (__Uri, __MethodName, __Args, ... for a
    /// call; __Return, __OutArgs, ... for a reply). A failed reply also carries its exception under
    /// __Exception.
    /// </summary>
    [Serializable]
    public class MyMessage
    {
        const string ExceptionKey = "__Exception";

        public IDictionary Properties = new Hashtable();

        public MyMessage(IMessage msg)
        {
            foreach (DictionaryEntry entry in msg.Properties)
                Properties[entry.Key] = entry.Value;

            IMethodReturnMessage reply = msg as IMethodReturnMessage;
            if (reply != null && reply.Exception != null)
                Properties[ExceptionKey] = reply.Exception;
        }

        public MethodCall ConvertMyMessagePropertiesToMethodCall()
        {
            ArrayList headers = new ArrayList();
            foreach (DictionaryEntry entry in Properties)
                headers.Add(new Header((string)entry.Key, entry.Value));
            return new MethodCall((Header[])headers.ToArray(typeof(Header)));
        }

        /// <summary>
        /// Builds the reply to the caller's own call: the server may have run another method than
        /// the one called (enQRecvQ becomes enQHighPQ or enQLowPQ), so a void call gets no return
        /// value.
        /// </summary>
        public IMethodReturnMessage ConvertMyMessagePropertiesToMethodResponse(IMethodCallMessage mcall)
        {
            Exception fault = (Exception)Properties[ExceptionKey];
            if (fault != null)
                return new ReturnMessage(fault, mcall);

            object ret = Properties["__Return"];
            MethodInfo method = mcall.MethodBase as MethodInfo;
            if (method != null && method.ReturnType == typeof(void))
                ret = null;

            object[] outArgs = (object[])Properties["__OutArgs"];
            return new ReturnMessage(ret, outArgs, outArgs == null ? 0 : outArgs.Length,
                (LogicalCallContext)Properties["__CallContext"], mcall);
        }
    }
}
