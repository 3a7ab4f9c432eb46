/*
 * Reads a TCP port from the console, opens and registers a remoting server channel on it, then
 * publishes Clock as a singleton at "Clock.binary". A failure at any step prints a message and
 * ends Main.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
namespace MyAppli
{

class MyApp
{
  static void Main()
  {
    Console.WriteLine("Server:\n=======\n\n");
    Console.WriteLine("Enter Port number to run server.\n");
    int  port;
    try
    {
      // Non-numeric or out-of-range input throws, ending the program.
      port = Convert.ToInt32(Console.ReadLine());
    }
    catch
    {
      Console.WriteLine("Invalid Port number. Exiting.");
      return;
    }
    TcpServerChannel MyServerChannel;
    try
    {
      MyServerChannel = new TcpServerChannel(port);
      // false registers the channel without requiring security.
      ChannelServices.RegisterChannel(MyServerChannel, false);
    }
    catch 
    {
      Console.WriteLine("\n\nUNABLE to run server on port " + port + " . Exiting!");
      return;
    }
    Console.WriteLine("\n\nServer set up successfully on port " + port + "\n\n");
    try
    {
      // Singleton mode shares one Clock instance across all client calls.
      RemotingConfiguration.RegisterWellKnownServiceType (
           typeof (Clock),
           "Clock.binary",
           WellKnownObjectMode.Singleton              );
    }
    catch 
    {
      Console.WriteLine("\n\nUNABLE to Service the remote object. Exiting.");
      return;
    }
    // Returning from Main ends the process, so this read keeps the service up until Enter is
    // pressed.
    Console.ReadLine(); //press enter to shut down
  }
}
}
