using System;
using System.Threading;
using System.Runtime.Remoting;

namespace Server
{
	public class TheServer
	{
		private RemoteQueue.MessageReceiver MyReceiver;
		/// <summary>
		/// Constructor
		/// </summary>
		public TheServer() 
		{
			// Using the parameterless Constructor of the Remote Object, namely MessageReceiver(), to create an object of type MessageReceiver
			MyReceiver = new RemoteQueue.MessageReceiver();
		}

		public void TF_LowPQ_Process()		// This function is the thread proc meant to process messages in the low priority queue
		{
			while (true)
			{
				// Within this program only this thread dequeues from the low priority queue, so a
				// nonzero count means the dequeue below has an item to take.
				if (RemoteQueue.MessageReceiver.LowPQ_Count==0)  // if there are no message strings in low priority queue.
				{
					// Sleeping 100 ms between checks yields the CPU instead of spinning while the
					// queue is empty.
					Thread.Sleep(100); // caution: busy wait.
					continue;
				}
				else
					Console.WriteLine("\nServer Processing Message: Dequeued string from Low Priority Queue - " + RemoteQueue.MessageReceiver.deQLowPQ());
			}
		}

		public void TF_HighPQ_Process()		// This function is the thread proc meant to process messages in the high priority queue
		{
			while (true)
			{
				// Only this thread dequeues from the high priority queue, so a nonzero count
				// guarantees an item for the dequeue below.
				if (RemoteQueue.MessageReceiver.HighPQ_Count==0)  // if there are no message strings in high priority queue.
				{
					Thread.Sleep(100); // caution: busy wait.
					continue;
				}
				else
					Console.WriteLine("\nServer Processing Message: Dequeued string from High Priority Queue - " + RemoteQueue.MessageReceiver.deQHighPQ());
			}
		}


		static void Main()
		{
			TheServer tS = new TheServer();
			Thread tLowPQ,tHighPQ;
			
			// Setting up the Server ...
			Console.WriteLine("Server:\n=======\n\n");
			Console.WriteLine("press <Enter> to start up server on Port 220.\n");
			Console.ReadLine();
			Console.WriteLine("\nStarting up http service on port 220... \n");
			
			try
			{
				// Channels and published objects come from the config file; any failure returns
				// before the worker threads start.
				RemotingConfiguration.Configure("TheServer.exe.config");
			}
			catch
			{
				Console.WriteLine("\n\nUNABLE to Set up server. Exiting...");
				return;
			}

			Console.WriteLine("\n\nServer set up successfully on port 220.");

			// The thread processing the high priority queue runs at the highest priority, the low one at the lowest.
			
			tHighPQ = new Thread(new ThreadStart(tS.TF_HighPQ_Process));
			// Priority is set before Start so the thread runs at Highest from its first step.
			tHighPQ.Priority = System.Threading.ThreadPriority.Highest; 		
			tHighPQ.Start();			
			
			tLowPQ = new Thread(new ThreadStart(tS.TF_LowPQ_Process));
			tLowPQ.Priority = System.Threading.ThreadPriority.Lowest;
			tLowPQ.Start();		
			
			
			Console.WriteLine("\n\nPress Enter to terminate Server...\n"); 
			Console.ReadLine();
			// The workers loop forever as foreground threads, so without these aborts the process
			// would not exit.
			tLowPQ.Abort();
			tHighPQ.Abort();
		}
	}
}
