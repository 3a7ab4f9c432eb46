using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Threading;

namespace RemoteQueue {

  /// <summary>
  /// The queues are static, so every instance, including each one created for a remote caller,
  /// shares the same two queues. The static members are not reached through a remote proxy, so only
  /// local code can take messages or read counts.
  /// </summary>
  public class MessageReceiver : MarshalByRefObject {
    private static Queue HighPQ = new Queue();
    private static Queue LowPQ = new Queue();

    public static int HighPQ_Count {
      get {
        // Read under the same lock that enqueue and dequeue take, so the count is a consistent
        // snapshot.
        Monitor.Enter(MessageReceiver.HighPQ);
        int cnt = MessageReceiver.HighPQ.Count;
        Monitor.Exit(MessageReceiver.HighPQ);
        return cnt;
      }
    }

    public static int LowPQ_Count {
      get {
        Monitor.Enter(MessageReceiver.LowPQ);
        int cnt = MessageReceiver.LowPQ.Count;
        Monitor.Exit(MessageReceiver.LowPQ);
        return cnt;
      }
    }

    //---- HighPQ ------
    public bool enQHighPQ(string Msg) {
      // Returns false only if Enqueue throws, and the finally block always releases the lock.
      bool theResult = false;
      Monitor.Enter(MessageReceiver.HighPQ);
      try {
        MessageReceiver.HighPQ.Enqueue(Msg);
        theResult = true;
      }
      catch {
        theResult = false;
      }
      finally {
        Monitor.Exit(MessageReceiver.HighPQ);
      }
      return theResult;
    }

    /// <summary>
    /// Blocks with no timeout, polling every 100 ms until a message is present. Returns the
    /// message, or "ErrorX!" if Dequeue throws.
    /// </summary>
    public static string deQHighPQ() {
      while (true) {
        // check whether HighPQ is empty or not under its lock
        // ,and if it is empty, go to sleep for 100millisec
        Monitor.Enter(MessageReceiver.HighPQ);
        if (MessageReceiver.HighPQ.Count == 0) {
          Monitor.Exit(MessageReceiver.HighPQ);
          Thread.Sleep(100);
        }
        else {
          break;
        }
      }
      string reply = "";
      try {
        // deQ message (msg) from HighPQ
        reply = (string)HighPQ.Dequeue();
      }
      catch {
        // on any exception return with error symbol
        reply = "ErrorX!";
      }
      finally {
        // exit from critical section
        Monitor.Exit(MessageReceiver.HighPQ);
      }


      return reply;
    }
    
    //----- LowPQ -------
    public bool enQLowPQ(string Msg) {
      bool theResult = false;
      Monitor.Enter(MessageReceiver.LowPQ);
      try {
        MessageReceiver.LowPQ.Enqueue(Msg);
        theResult = true;
      }
      catch {
        theResult = false;
      }
      finally {
        Monitor.Exit(MessageReceiver.LowPQ);
      }
      return theResult;
    }

    /// <summary>
    /// Same waiting and return rules as deQHighPQ, applied to the low-priority queue.
    /// </summary>
    public static string deQLowPQ() {
      while (true) {
        // check whether LowPQ is empty or not under its lock
        // ,and if it is empty, go to sleep for 100millisec
        Monitor.Enter(MessageReceiver.LowPQ);
        if (MessageReceiver.LowPQ.Count == 0) {
          Monitor.Exit(MessageReceiver.LowPQ);
          Thread.Sleep(100);
        }
        else {
          break;
        }
      }
      string reply = "";
      try {
        // deQ message (msg) from LowPQ
        reply = (string)LowPQ.Dequeue();
      }
      catch {
        // on any exception return with error symbol
        reply = "ErrorX!";
      }
      finally {
        // exit from critical section
        Monitor.Exit(MessageReceiver.LowPQ);
      }


      return reply;
    }

    //------ recvQ ---------
    public void enQRecvQ(string Msg) {
      // Echoes the notice to the console only and stores nothing.
      Console.WriteLine(Msg);
    }
  }

}
