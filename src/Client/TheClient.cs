/*
 * Console client that reads a server IP and port, gets a remoting proxy to a MessageReceiver at an
 * HTTP address built from them, then sends each typed line to it through enQRecvQ until the user
 * types "xxx". A setup failure ends the program, while a failed send is only reported.
 */
using System;
using System.Runtime.Remoting;
using RemoteQueue;

namespace Client
{
    public class TheClient
    {
        static void Main()
        {
            Console.WriteLine("Client:\n=======\n\n");
            Console.WriteLine("Enter Server's IP address.");
            string ip = Console.ReadLine();
            Console.WriteLine("\nEnter Server's Port number.");
            string port = Console.ReadLine();
            MessageReceiver Receiver;
            string Message;

            try
            {
                // Loads settings from the config file before the proxy is built; any exception
                // here or in GetObject makes Main return before the message loop.
                RemotingConfiguration.Configure("TheClient.exe.config");
                Type ServerType = typeof(MessageReceiver);
                // The address joins the entered ip and port with the MessageReceiver path as
                // typed, with no validation.
                Receiver = (MessageReceiver)Activator.GetObject(ServerType, "http://" + ip + ":" + port + "/MessageReceiver");
            }
            catch (Exception ex)
            {
                Console.WriteLine("\n\nUnable to set up client.\n" + ex.Message + "\n\nExiting...");
                return;
            }

            Console.WriteLine("\n\nClient configured to access server at - " + ip + ":" + port + "\n\n");

            while (true)
            {
                Console.WriteLine("\nEnter Message. Enter <xxx> to quit.");
                Message = Console.ReadLine();
                // Only an exact, case-sensitive "xxx" quits; any other line, including an empty
                // one, is sent.
                if (Message == "xxx")
                {
                    Console.WriteLine("\n\nQuitting...\n\n");
                    break;
                }

                try
                {
                    Receiver.enQRecvQ(Message);  // all magic to remoting framework is here!
                }
                catch (Exception ex)
                {
                    // The loop keeps going, so the next message tries the same proxy again.
                    Console.WriteLine("\n\nConnection to server lost...\n" + ex.Message + "\n");
                }
            }
        }
    }
}
