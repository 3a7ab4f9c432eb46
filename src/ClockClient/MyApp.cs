namespace MyAppli
{
	using System;
	using System.Runtime.Remoting;

	class MyApp
	{
		static void Main()
		{
			// Show header and receive input.
			Console.WriteLine("Client:\n=======\n");
			Console.WriteLine("Server IP = localhost.");
			Console.WriteLine("\nEnter server's port number:\n");
			String portNum = Console.ReadLine();

			// Next, configure the remoting properties from the config file.
			try
			{
				RemotingConfiguration.Configure("TheClient.exe.Config");
				// Register the server-activated objects
  				RemotingConfiguration.RegisterWellKnownClientType(
					typeof(Clock), "tcp://localhost:" + portNum + "/Clock.binary" );			}
			catch (Exception e)
			{
				/* 
				If the runtime can't find the configuration file,
				or if the configuration file has any data validation errors,
				then the runtime will throw an exception here.
				*/
				Console.WriteLine(e.Message + "\n\nUNABLE to set up client. Exiting!");
				// Without the registration, new Clock() would build a local object rather than a
				// proxy, so the client stops.
				return;
			}

			// The GetCurrentTime call will activate the server-activated
			// remote object.
			Clock	ck = new Clock();

			// Creating the Clock does not contact the server; the first method call does, so
			// connection failures surface here.
			try
			{
				Console.WriteLine("\nCurrent Time at the server: " + ck.GetCurrentTime());
			}
			catch(Exception e)
			{
				Console.WriteLine("\n\tREMOTE ACTIVATION FAILURE.\n\t" + e.Message);
			}

			Console.WriteLine("\n\nPress <Enter> to terminate client.");
			// Keeps the console window open so the result can be read.
			Console.ReadLine();
		}
	}
}
