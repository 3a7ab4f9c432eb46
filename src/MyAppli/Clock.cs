/*
 * Returns the local time of the process hosting this object as a long time string, logging each
 * request to that host's console.
 */
using System;

namespace MyAppli {
   /// <summary>
   /// Callers in another application domain reach this object through a proxy, so the method runs
   /// and reads the time in the host.
   /// </summary>
   public class Clock : MarshalByRefObject {
      public Clock() {
      }

      public string GetCurrentTime() {
         Console.WriteLine("\nA client has made a request for the current time.\n");
         return DateTime.Now.ToLongTimeString();
      }
   }
}
