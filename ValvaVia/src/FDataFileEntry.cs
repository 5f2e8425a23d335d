/*
 * Describes a data file by name, hash and optional contents. Only the name and hash go into a save
 * header, and LoadHeader reads them back in the same order.
 */
using UnityEngine;
using System;

public class FDataFileEntry
{
	public string Filename { get; set; }
	public string DataContents { get; set; }
	public Byte[] Hash { get; set; }

	public FDataFileEntry()
	{}

	public FDataFileEntry(string filename, Byte[] hash, string dataContents = null)
	{
		Filename = filename;
		Hash = hash;
		DataContents = dataContents;
	}

	public void SaveHeader(FSavegameWriter writer)
	{
		writer.Write(Filename);
		writer.Write(Hash, true);
	}

	public void LoadHeader(FSavegameReader reader)
	{
		Filename = reader.ReadString();
		Hash = reader.ReadByteArray();
	}
}
