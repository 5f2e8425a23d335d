using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

public class PingServerClientTests
{
	[Fact]
	public void PingsAnEchoServerAndStopsPromptly()
	{
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		// Echoes each 8-byte packet back after cDelayMs, as a ping server returns its time
		const int cDelayMs = 150;
		Task server = Task.Run(() =>
		{
			using (TcpClient client = listener.AcceptTcpClient())
			{
				NetworkStream stream = client.GetStream();
				byte[] packet = new byte[8];
				int read;
				while ((read = stream.Read(packet, 0, packet.Length)) > 0)
				{
					Thread.Sleep(cDelayMs);
					stream.Write(packet, 0, read);
				}
			}
		});

		List<string> logs = new List<string>();
		Action<string> oldHandler = FCoreUtil.LogHandler;
		FCoreUtil.LogHandler = msg => { lock (logs) logs.Add(msg); };
		try
		{
			FPingServerClient client = new FPingServerClient("127.0.0.1", port);
			Stopwatch watch = Stopwatch.StartNew();
			while (watch.ElapsedMilliseconds < 5000 && !logs.Exists(m => m.StartsWith("External ping ms")))
				Thread.Sleep(10);

			watch.Restart();
			client.Stop();
			Assert.True(watch.ElapsedMilliseconds < 1000, "Stop took " + watch.ElapsedMilliseconds + " ms");
		}
		finally
		{
			FCoreUtil.LogHandler = oldHandler;
			listener.Stop();
		}

		// The logged latency is the round trip, so at least the server's delay
		double latency;
		lock (logs)
			latency = double.Parse(logs.Find(m => m.StartsWith("External ping ms: ")).Substring("External ping ms: ".Length));
		Assert.InRange(latency, cDelayMs, cDelayMs + 1000);
	}

	[Fact]
	public void StopsWhileTheServerDoesNotReply()
	{
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		FPingServerClient client = new FPingServerClient("127.0.0.1", port);
		// The server takes the connection and never answers, so the client waits on its reply
		using (TcpClient accepted = listener.AcceptTcpClient())
		{
			try
			{
				Thread.Sleep(200);
				Task stop = Task.Run(() => client.Stop());
				Assert.True(stop.Wait(2000), "Stop did not return");
			}
			finally
			{
				listener.Stop();
			}
		}
	}
}
