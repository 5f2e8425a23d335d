// Stand-in for ZipStorer: creates a zip file and adds files or streams to it, stored or deflated;
// the archive is written by System.IO.Compression and finished when the ZipStorer is disposed.
using System;
using System.IO;
using System.IO.Compression;

public class ZipStorer : IDisposable
{
	public enum Compression : ushort
	{
		Store = 0,
	}

	readonly ZipArchive mArchive;

	ZipStorer(ZipArchive archive)
	{
		mArchive = archive;
	}

	/// <summary>Creates (or overwrites) the zip file at filename.</summary>
	public static ZipStorer Create(string filename, string comment)
	{
		ZipArchive archive = new ZipArchive(new FileStream(filename, FileMode.Create, FileAccess.ReadWrite), ZipArchiveMode.Create, false);
		if (!string.IsNullOrEmpty(comment))
			archive.Comment = comment;
		return new ZipStorer(archive);
	}

	public void AddFile(Compression method, string pathname, string filenameInZip, string comment)
	{
		using (FileStream source = new FileStream(pathname, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			AddStream(method, filenameInZip, source, File.GetLastWriteTime(pathname), comment);
	}

	/// <summary>Copies the stream from its current position to its end; the stream stays open.</summary>
	public void AddStream(Compression method, string filenameInZip, Stream source, DateTime modTime, string comment)
	{
		ZipArchiveEntry entry = mArchive.CreateEntry(filenameInZip.Replace('\\', '/'), method == Compression.Store ? CompressionLevel.NoCompression : CompressionLevel.Optimal);
		entry.LastWriteTime = modTime;
		if (!string.IsNullOrEmpty(comment))
			entry.Comment = comment;
		using (Stream target = entry.Open())
			source.CopyTo(target);
	}

	public void Close()
	{
		mArchive.Dispose();
	}

	public void Dispose()
	{
		Close();
	}
}
