/*
 * Runs a background thread that keeps connecting to a TCP host and, every two seconds, sends an
 * 8-byte UTC timestamp, reads 8 bytes back as a timestamp and logs the elapsed milliseconds. Stop
 * sets the volatile flag, signals the wait handle to cut sleeps short, closes the shared client
 * and joins. After any exception the worker waits two seconds and reconnects.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

/// <summary>
/// Measure latency from another service with a lightweight client <-> server over TCP handshake to determine trip times
/// </summary>
public class FPingServerClient
{
	protected Thread mThread;
	protected volatile bool mStopWorker = false;
	protected EventWaitHandle mStopHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
	protected volatile TcpClient mTcpClient;

	protected const int cPacketLength = 8;

	public FPingServerClient(string hostname, int port)
	{
		mThread = new Thread(() => { PingWorker(hostname, port); });
		mThread.Start();
	}


	public void Stop()
	{
		mStopWorker = true;
		mStopHandle.Set();
		// Closing unblocks a worker stuck in Read, which checks the stop flag only after
		// returning.
		mTcpClient?.Close();
		mThread.Join();
	}


	public void PingWorker(string hostname, int port)
	{
		TcpClient tcpClient = null;

		while(!mStopWorker)
		{
			try
			{
				FCoreUtil.Log("Connecting to ping server: " + hostname + ":" + port);
				if(tcpClient != null)
					tcpClient.Close();
				// Kept in the field too so Stop can close it from another thread.
				tcpClient = mTcpClient = new TcpClient(hostname, port);
				DoPing(tcpClient);
			}
			catch(Exception exc)
			{
				FCoreUtil.Log("Ping client exception: " + exc);
				mStopHandle.WaitOne(2000);
			}
		}

		if(tcpClient != null)
			tcpClient.Close();

		FCoreUtil.Log("Ping client stopped");
	}


	public void DoPing(TcpClient tcpClient)
	{
		// 64-bit packet
		byte[] packet = new byte[cPacketLength];
		MemoryStream memStream = new MemoryStream(packet);
		FBinWriter writer = new FBinWriter(memStream);
		FBinReader reader = new FBinReader(memStream);

		while(!mStopWorker)
		{
			writer.Write(DateTime.UtcNow);
			tcpClient.GetStream().Write(packet, 0, cPacketLength);
			// Rewound so the reply fills the same buffer and the reader starts at byte 0.
			memStream.Position = 0;

			int num = cPacketLength;
			while(num > 0 && !mStopWorker)
			{
				// Reads may return fewer bytes; offset 8-num resumes, e.g. 3 then 5.
				int subread = tcpClient.GetStream().Read(packet, cPacketLength-num, num);
				if(subread == 0)
					throw new Exception("Ping packet was cut off");
				num -= subread;
			}

			DateTime serverTime = reader.ReadDateTime();
			FCoreUtil.Log("External ping ms: " + (DateTime.UtcNow-serverTime).TotalMilliseconds);

			memStream.Position = 0;
			mStopHandle.WaitOne(2000);
		}
	}
}
