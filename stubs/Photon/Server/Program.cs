// Stands in for a Photon server: starts the Photon stand-in's LoopbackServer (dotnet run --project stubs/Photon/Server -- --port 4530).
using System;
using System.Threading;
using ExitGames.Client.Photon.LoadBalancing;

public static class Program
{
	public static int Main(string[] args)
	{
		int port = LoadBalancingClient.DEFAULT_PORT;
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--port" && i + 1 < args.Length && int.TryParse(args[i + 1], out port)) i++;
		}

		LoopbackServer server = new LoopbackServer();
		server.Log = Console.WriteLine;
		server.Start(port);
		Console.WriteLine("Photon stand-in server listening on 127.0.0.1:" + server.Port);

		ManualResetEvent stop = new ManualResetEvent(false);
		Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
		AppDomain.CurrentDomain.ProcessExit += (sender, e) => stop.Set();
		stop.WaitOne();
		server.Stop();
		return 0;
	}
}
