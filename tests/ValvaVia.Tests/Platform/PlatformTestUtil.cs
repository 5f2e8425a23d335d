using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

/// <summary>
/// Shared helpers of the platform tests: the test data folder, reads and writes of non-public
/// statics, waiting on worker threads, XML elements from text, a loopback HTTP server, and a bundle
/// download from it.
/// </summary>
public static class PlatformTestUtil
{
	/// <summary>This folder in the source tree (tests/ValvaVia.Tests/Platform).</summary>
	public static readonly string Folder = SourceFolder();

	static string SourceFolder([CallerFilePath] string path = "")
	{
		return Path.GetDirectoryName(path);
	}

	/// <summary>
	/// The test data under Platform/Resources is one more Resources folder of the engine stand-in
	/// (VALVAVIA_RESOURCES), set before the game reads any resource. Its files sit under
	/// PlatformTests/, a path the game's own data does not use.
	/// </summary>
	[ModuleInitializer]
	internal static void AddTestResources()
	{
		string mine = Path.Combine(Folder, "Resources");
		string others = Environment.GetEnvironmentVariable("VALVAVIA_RESOURCES");
		Environment.SetEnvironmentVariable("VALVAVIA_RESOURCES", string.IsNullOrEmpty(others) ? mine : others + ":" + mine);
	}

	public static object GetStatic(Type type, string name)
	{
		return type.GetField(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);
	}

	public static void SetStatic(Type type, string name, object value)
	{
		FieldInfo field = type.GetField(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
		if (field != null)
		{
			field.SetValue(null, value);
			return;
		}
		type.GetProperty(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).SetValue(null, value);
	}

	public static object CallStatic(Type type, string name, params object[] args)
	{
		return type.GetMethod(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(null, args);
	}

	/// <summary>Polls a condition that worker threads make true, for at most timeoutMs.</summary>
	public static bool WaitFor(Func<bool> condition, int timeoutMs = 10000)
	{
		Stopwatch watch = Stopwatch.StartNew();
		while (!condition())
		{
			if (watch.ElapsedMilliseconds > timeoutMs)
			{
				return false;
			}
			Thread.Sleep(10);
		}
		return true;
	}

	/// <summary>Runs frames until a condition that network or worker threads make true holds.</summary>
	public static bool StepUntil(Func<bool> condition, int timeoutMs = 10000)
	{
		Stopwatch watch = Stopwatch.StartNew();
		while (!condition())
		{
			if (watch.ElapsedMilliseconds > timeoutMs)
			{
				return false;
			}
			UnityEngine.EngineLoop.Step();
			Thread.Sleep(5);
		}
		return true;
	}

	public static XmlElement Xml(string text)
	{
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(text);
		return doc.DocumentElement;
	}

	/// <summary>
	/// A plain HTTP/1.1 server on a loopback port of its own: it answers each GET with the body
	/// given for its path (404 otherwise) and records the paths asked for.
	/// </summary>
	public sealed class LoopbackHttpServer : IDisposable
	{
		readonly TcpListener mListener = new TcpListener(IPAddress.Loopback, 0);
		readonly Dictionary<string, byte[]> mBodies = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
		readonly List<string> mRequests = new List<string>();

		public LoopbackHttpServer()
		{
			mListener.Start();
			Task.Run(AcceptLoop);
		}

		public string RootUrl
		{
			get { return "http://127.0.0.1:" + ((IPEndPoint)mListener.LocalEndpoint).Port + "/"; }
		}

		public void Serve(string path, byte[] body)
		{
			lock (mBodies) mBodies[path] = body;
		}

		public List<string> Requests
		{
			get { lock (mRequests) return new List<string>(mRequests); }
		}

		async Task AcceptLoop()
		{
			while (true)
			{
				TcpClient client;
				try
				{
					client = await mListener.AcceptTcpClientAsync();
				}
				catch (Exception)
				{
					return;
				}
				_ = Task.Run(() => Answer(client));
			}
		}

		void Answer(TcpClient client)
		{
			using (client)
			{
				NetworkStream stream = client.GetStream();
				StreamReader reader = new StreamReader(stream, Encoding.ASCII);
				string requestLine = reader.ReadLine();
				while (!string.IsNullOrEmpty(reader.ReadLine()))
				{
				}
				string path = requestLine == null ? "" : requestLine.Split(' ')[1];
				lock (mRequests) mRequests.Add(path);
				byte[] body;
				lock (mBodies) mBodies.TryGetValue(path, out body);
				string head = body != null
					? "HTTP/1.1 200 OK\r\nContent-Type: application/octet-stream\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n"
					: "HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n";
				byte[] headBytes = Encoding.ASCII.GetBytes(head);
				stream.Write(headBytes, 0, headBytes.Length);
				if (body != null)
				{
					stream.Write(body, 0, body.Length);
				}
				stream.Flush();
			}
		}

		public void Dispose()
		{
			mListener.Stop();
		}
	}

	/// <summary>
	/// A download of a test bundle list's bundles from a loopback server, started as FApp.Init
	/// starts it (FAssetBundleManager.Init, from the manager's state at the game's start). Dispose
	/// stops it and puts the manager's statics, the root URL and the bundle cache back.
	/// </summary>
	public sealed class BundleDownload : IDisposable
	{
		public readonly LoopbackHttpServer Server = new LoopbackHttpServer();
		public readonly string Cache = Path.Combine(FUtil.PersistentDataPath, "AssetBundleCache");
		readonly Dictionary<FieldInfo, object> mStatics = new Dictionary<FieldInfo, object>();
		readonly Dictionary<FieldInfo, Hashtable> mTables = new Dictionary<FieldInfo, Hashtable>();
		readonly string mRootUrl = FConfigCore.AssetBundleRootURL;
		UnityEngine.GameObject mRunner;

		public BundleDownload()
		{
			foreach (FieldInfo field in typeof(FAssetBundleManager).GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
			{
				mStatics[field] = field.GetValue(null);
				if (field.GetValue(null) is IDictionary table)
				{
					mTables[field] = new Hashtable(table);
				}
			}
		}

		public void Start(string list, FAssetBundleManager.LogAssetBundleEventDelegate log)
		{
			FConfigCore.AssetBundleRootURL = Server.RootUrl;
			SetStatic(typeof(FAssetBundleManager), "mState", FAssetBundleManager.States.NeedToDownload);
			SetStatic(typeof(FAssetBundleManager), "mLoadPhase", 0);
			mRunner = new UnityEngine.GameObject("BundleDownloadRunner");
			mRunner.AddComponent<GameFixture.Runner>().StartCoroutine(FAssetBundleManager.Init(list, log));
		}

		public void Dispose()
		{
			UnityEngine.Object.Destroy(mRunner);
			UnityEngine.Object.Destroy(((FAssetBundleManager)GetStatic(typeof(FAssetBundleManager), "mInstance")).gameObject);
			UnityEngine.EngineLoop.Step();
			foreach (KeyValuePair<FieldInfo, object> kept in mStatics)
			{
				if (mTables.TryGetValue(kept.Key, out Hashtable table))
				{
					IDictionary now = (IDictionary)kept.Value;
					now.Clear();
					foreach (DictionaryEntry entry in table)
					{
						now.Add(entry.Key, entry.Value);
					}
				}
				else if (!kept.Key.IsInitOnly && !kept.Key.IsLiteral)
				{
					kept.Key.SetValue(null, kept.Value);
				}
			}
			FConfigCore.AssetBundleRootURL = mRootUrl;
			try { Directory.Delete(Cache, true); } catch (IOException) { }
			Server.Dispose();
		}
	}
}
