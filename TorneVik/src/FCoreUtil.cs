/*
 * Static helpers that need no engine: logging, reflection calls, process and file checks, string
 * conversions, SHA-1, SHA-256 and HMAC hashing, hex conversion and XML documents. Log, Warning and
 * Error format a message and pass it to the matching pair of settable handler fields. SafeInvoke,
 * SHA1HashFile and LoadXmlString catch failures and return null. The hex helpers convert between
 * byte arrays and lower-case text, and SHA1HashToString joins hashing and hex.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

/// <summary>
/// Engine-free helpers: logging through settable handlers, hashing, hex, XML documents, strings.
/// </summary>
public static class FCoreUtil
{
	// Log sinks; the app replaces them. Console ones default to standard output, file ones to nothing.
	public static Action<string> LogHandler = Console.WriteLine;
	public static Action<string> LogWarningHandler = Console.WriteLine;
	public static Action<string> LogErrorHandler = Console.WriteLine;
	/// <summary>
	/// The file handlers stay null until assigned, and Send skips a null handler, so by default a
	/// message goes to the console only.
	/// </summary>
	public static Action<string> LogFileHandler;
	public static Action<string> LogFileWarningHandler;
	public static Action<string> LogFileErrorHandler;

	#region Logging
	/// <summary>
	/// With no arguments the text is returned unchanged, so a message holding literal braces such
	/// as "{x}" does not reach string.Format, which would throw FormatException on it.
	/// </summary>
	static string Format(string format, object[] args)
	{
		if (args == null || args.Length == 0)
			return format;
		return string.Format(format, args);
	}

	/// <summary>
	/// Each message goes first to the console handler and then to the file handler; either may be
	/// null.
	/// </summary>
	static void Send(Action<string> handler, Action<string> fileHandler, string msg)
	{
		if (handler != null)
			handler(msg);
		if (fileHandler != null)
			fileHandler(msg);
	}

	public static void Log(string format, params object[] args)
	{
		Send(LogHandler, LogFileHandler, Format(format, args));
	}

	public static void Warning(string format, params object[] args)
	{
		Send(LogWarningHandler, LogFileWarningHandler, Format(format, args));
	}

	public static void Error(string format, params object[] args)
	{
		Send(LogErrorHandler, LogFileErrorHandler, Format(format, args));
	}
	#endregion

	#region General
	public static bool Valid(string str)
	{
		return !string.IsNullOrEmpty(str);
	}

	public static void Swap<T>(ref T a, ref T b)
	{
		T temp = a;
		a = b;
		b = temp;
	}

	public static T First<T>(IEnumerable<T> items)
	{
		foreach (T item in items)
			return item;
		return default(T);
	}

	public static T[] Concat<T>(T[] first, T[] second)
	{
		T[] result = new T[first.Length + second.Length];
		Array.Copy(first, 0, result, 0, first.Length);
		Array.Copy(second, 0, result, first.Length, second.Length);
		return result;
	}

	public static Guid GenerateRandomGuid()
	{
		return Guid.NewGuid();
	}

	public static string SafeToString(object obj)
	{
		return obj == null ? "" : obj.ToString();
	}

	/// <summary>
	/// Invokes the method, returning null instead of throwing if it fails.
	/// </summary>
	public static object SafeInvoke(MethodInfo method, object target, object[] parameters = null)
	{
		try
		{
			return method.Invoke(target, parameters);
		}
		catch (Exception e)
		{
			// MethodInfo.Invoke wraps an exception thrown by the method in a
			// TargetInvocationException, so the inner exception is logged when present to show the
			// real cause.
			Error("Invoke of {0} failed: {1}", method.Name, e.InnerException ?? e);
			return null;
		}
	}

	public static T GetStaticDelegate<T>(Type type, string methodName, bool logErrors) where T : class
	{
		// FlattenHierarchy with Static also finds public and protected static methods declared on
		// base types. An overloaded name makes GetMethod throw AmbiguousMatchException.
		MethodInfo method = type.GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.FlattenHierarchy);
		if (method == null)
		{
			if (logErrors)
				Error("Static method {0}.{1} not found", type.Name, methodName);
			return null;
		}
		// logErrors also serves as throwOnBindFailure: when true, a signature that does not fit T
		// throws; when false, CreateDelegate returns null.
		return Delegate.CreateDelegate(typeof(T), method, logErrors) as T;
	}

	public static T GetDelegate<T>(object target, string methodName, bool logErrors) where T : class
	{
		MethodInfo method = target.GetType().GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
		if (method == null)
		{
			if (logErrors)
				Error("Method {0}.{1} not found", target.GetType().Name, methodName);
			return null;
		}
		return Delegate.CreateDelegate(typeof(T), target, method, logErrors) as T;
	}

	/// <summary>
	/// Starts a program or opens a file with its associated program.
	/// </summary>
	public static void Execute(string filename, string arguments, bool waitForExit)
	{
		ProcessStartInfo info = new ProcessStartInfo(filename, arguments);
		// Shell execute lets a document path open in its associated program as well as start an
		// executable.
		info.UseShellExecute = true;
		using (Process process = Process.Start(info))
		{
			// Process.Start can return null when no new process is started, so waiting happens
			// only when a process object came back.
			if (waitForExit && process != null)
				process.WaitForExit();
		}
	}

	public static bool IsFileLockedForWrite(string filename)
	{
		try
		{
			// Opening with FileShare.None succeeds only if no other handle is open on the file;
			// the stream is closed again at once.
			using (new FileStream(filename, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
			{
			}
			return false;
		}
		catch (IOException)
		{
			// FileNotFoundException derives from IOException, so a missing file also returns true.
			return true;
		}
	}

	/// <summary>
	/// Copies count bytes from one stream to another.
	/// </summary>
	public static void CopyBytesTo(Stream source, Stream destination, int count)
	{
		// Each pass copies at most 81920 bytes; for count 100000 that is 81920 bytes, then 18080.
		byte[] buffer = new byte[81920];
		while (count > 0)
		{
			int read = source.Read(buffer, 0, Math.Min(buffer.Length, count));
			// A source that ends before count bytes have been copied throws instead of looping
			// forever on zero-length reads.
			if (read <= 0)
				throw new EndOfStreamException();
			destination.Write(buffer, 0, read);
			count -= read;
		}
	}

	public static string MarshalIntPtrToUTF8(IntPtr ptr)
	{
		return Marshal.PtrToStringUTF8(ptr);
	}
	#endregion

	#region Strings
	public static string TrimPrefix(string str, string prefix)
	{
		if (str != null && str.StartsWith(prefix))
			return str.Substring(prefix.Length);
		return str;
	}

	public static string RemovePrefix(string str, string prefix)
	{
		return TrimPrefix(str, prefix);
	}

	public static string EnsureWindowsLineEndings(string str)
	{
		if (str == null)
			return null;
		// Collapsing CRLF to LF first stops existing pairs from becoming CR CR LF: "a\r\nb\nc"
		// becomes "a\r\nb\r\nc".
		return str.Replace("\r\n", "\n").Replace("\n", "\r\n");
	}

	/// <summary>
	/// Drops characters outside the Basic Multilingual Plane (surrogate pairs), where emoji live.
	/// </summary>
	public static string StripEmoji(string str)
	{
		if (str == null)
			return null;
		StringBuilder sb = new StringBuilder(str.Length);
		foreach (char c in str)
		{
			// Each character outside the Basic Multilingual Plane is a high and low surrogate
			// pair, so dropping every surrogate char removes it whole; an unpaired surrogate is
			// dropped as well.
			if (!char.IsSurrogate(c))
				sb.Append(c);
		}
		return sb.ToString();
	}

	public static string EscapeXML(string str)
	{
		if (str == null)
			return null;
		// The ampersand is replaced first, otherwise the ampersands of the entities added later
		// would be escaped again.
		return str.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&apos;");
	}

	public static string UnEscapeXML(string str)
	{
		if (str == null)
			return null;
		// The ampersand is restored last, so "&amp;lt;" becomes "&lt;" and not "<".
		return str.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'").Replace("&amp;", "&");
	}

	public static string DecodeBase64Utf8(string base64)
	{
		if (base64 == null)
			return null;
		// Convert.FromBase64String throws FormatException on text that is not valid Base64; only
		// null is handled here.
		return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
	}
	#endregion

	#region Hashing
	public static byte[] SHA1Hash(byte[] data)
	{
		using (SHA1 sha = SHA1.Create())
			return sha.ComputeHash(data);
	}

	public static byte[] SHA1Hash(string data)
	{
		return SHA1Hash(Encoding.UTF8.GetBytes(data));
	}

	public static byte[] SHA1Hash(Stream stream)
	{
		using (SHA1 sha = SHA1.Create())
			return sha.ComputeHash(stream);
	}

	/// <summary>
	/// Null if the file cannot be read.
	/// </summary>
	public static byte[] SHA1HashFile(string filename)
	{
		try
		{
			using (FileStream stream = File.OpenRead(filename))
				return SHA1Hash(stream);
		}
		catch (Exception)
		{
			return null;
		}
	}

	public static string SHA1HashToString(byte[] data)
	{
		return HexString(SHA1Hash(data));
	}

	public static byte[] SHA256Hash(byte[] data)
	{
		using (SHA256 sha = SHA256.Create())
			return sha.ComputeHash(data);
	}

	public static byte[] SHA256Hash(string data)
	{
		return SHA256Hash(Encoding.UTF8.GetBytes(data));
	}

	public static byte[] HMAC256(byte[] key, string data)
	{
		using (HMACSHA256 hmac = new HMACSHA256(key))
			return hmac.ComputeHash(Encoding.UTF8.GetBytes(data));
	}

	public static byte[] HMAC256(string key, string data)
	{
		return HMAC256(Encoding.UTF8.GetBytes(key), data);
	}

	public static bool CompareByteArrays(byte[] a, byte[] b)
	{
		// Two null arrays count as equal; one null and one non-null do not.
		if (a == null || b == null)
			return a == b;
		if (a.Length != b.Length)
			return false;
		for (int i = 0; i < a.Length; i++)
		{
			if (a[i] != b[i])
				return false;
		}
		return true;
	}

	/// <summary>
	/// Lower-case hex of the first maxBytes bytes (all of them for -1).
	/// </summary>
	public static string HexString(byte[] bytes, int maxBytes = -1)
	{
		if (bytes == null)
			return null;
		// A negative or too-large maxBytes means all bytes. A 20-byte SHA-1 hash gives 40
		// characters, or 8 characters with maxBytes 4.
		int count = (maxBytes < 0 || maxBytes > bytes.Length) ? bytes.Length : maxBytes;
		StringBuilder sb = new StringBuilder(count * 2);
		for (int i = 0; i < count; i++)
			sb.Append(bytes[i].ToString("x2"));
		return sb.ToString();
	}

	/// <summary>
	/// Null if the text is not an even run of hex digits.
	/// </summary>
	public static byte[] BytesFromHexString(string hex)
	{
		// An odd length cannot split into two-digit pairs, so it fails before any parsing.
		if (hex == null || (hex.Length % 2) != 0)
			return null;
		byte[] bytes = new byte[hex.Length / 2];
		for (int i = 0; i < bytes.Length; i++)
		{
			// Each byte comes from the two characters at i*2; "0aFF" gives 0x0A, then 0xFF.
			if (!byte.TryParse(hex.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber, null, out bytes[i]))
				return null;
		}
		return bytes;
	}
	#endregion

	#region Xml
	/// <summary>
	/// Creates a document and returns its root element, with an optional attribute on it.
	/// </summary>
	public static XmlElement CreateXmlDoc(string rootName, string attribName = null, object attribValue = null)
	{
		XmlDocument doc = new XmlDocument();
		XmlElement root = doc.CreateElement(rootName);
		doc.AppendChild(root);
		if (attribName != null)
			root.SetAttribute(attribName, Convert.ToString(attribValue, System.Globalization.CultureInfo.InvariantCulture));
		return root;
	}

	/// <summary>
	/// Returns the document element, or null (with an error logged) if the text does not parse.
	/// </summary>
	public static XmlElement LoadXmlString(string xml)
	{
		try
		{
			XmlDocument doc = new XmlDocument();
			// Only XmlException is caught. The caller gets the root element, and the document
			// stays reachable through its OwnerDocument.
			doc.LoadXml(xml);
			return doc.DocumentElement;
		}
		catch (XmlException e)
		{
			Error("Failed to parse XML: {0}", e.Message);
			return null;
		}
	}
	#endregion
}
