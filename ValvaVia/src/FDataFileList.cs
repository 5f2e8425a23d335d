/*
 * Tracks the data files that feed one XML load callback and carries them through savegames.
 * AddCanonicalFile loads a file, hands its XML root to the callback given at construction, and
 * records the file and its hash in both a canonical list and a current list. SaveHeader and
 * LoadHeader write and read the current entries' hashes; when the saved hashes differ, LoadHeader
 * swaps in the saved entries. SaveContents and LoadContents must then walk the same entries in the
 * same order, and each loaded text is replayed through the callback. RevertToCanonical reloads
 * every canonical file and rebuilds the current list from it.
 */
using TorneVik;
using System;
using System.Collections.Generic;
using System.Xml;

public class FDataFileList
{
  protected Func<XmlElement, bool> mLoadXmlFunc;
  protected List<FDataFileEntry> mCanonicalFileEntries = new List<FDataFileEntry>();
  /// <summary>
  /// Starts out holding the same entry objects as the canonical list; LoadHeader can replace it
  /// with entries read from a save.
  /// </summary>
  protected List<FDataFileEntry> mCurrentFileEntries = new List<FDataFileEntry>();  // can be patched
  protected string mLoggingName = "FDataFileList";

  public FDataFileList( string loggingName, Func<XmlElement, bool> loadXmlFunc )
  {
    mLoggingName = loggingName;
    mLoadXmlFunc = loadXmlFunc;
  }

  // CANONICAL
  public bool AddCanonicalFile( string filename )
  {
    byte[] hash;
    // A file whose XML does not load, or that the callback rejects, is recorded in neither list.
    if (LoadCanonicalFile(filename, out hash) == false)
      return false;
    
    FDataFileEntry entry = new FDataFileEntry(filename, hash);
    mCanonicalFileEntries.Add(entry);
    // The same entry instance goes into both lists, so the hash update in RevertToCanonical is
    // seen through either list.
    mCurrentFileEntries.Add(entry);

    return true;
  }

  protected bool LoadCanonicalFile( string filename, out byte[] hash )
  {
    XmlElement xml_root = FApp.LoadDataXmlAsset(filename, out hash);
    if (xml_root == null)
      return false;

    if (mLoadXmlFunc(xml_root) == false)
      return false;

    return true;
  }

  public bool IsCanonical()
  {
    // Compares by position, so lists holding the same hashes in a different order count as not
    // canonical.
    return CompareEntryListHashes(mCurrentFileEntries, mCanonicalFileEntries);
  }

  // reverts current files to canonical, performing all fatal data checks
  public bool RevertToCanonical()
  {
    // Cleared first, so if a reload fails partway, the current list holds only the entries
    // reloaded before the failure.
    mCurrentFileEntries.Clear();

    foreach (var canonicalEntry in mCanonicalFileEntries)
    {
      byte[] temp_hash;
      if (LoadCanonicalFile(canonicalEntry.Filename, out temp_hash) == false)
        return false;

      // If the file changed since it was added, the canonical entry takes the new hash, so
      // IsCanonical compares against the latest load.
      if (FCoreUtil.CompareByteArrays(temp_hash, canonicalEntry.Hash) == false)
      {
        canonicalEntry.Hash = temp_hash;
      }

      mCurrentFileEntries.Add(canonicalEntry);
    }

    return true;
  }

  public static bool CompareEntryListHashes( List<FDataFileEntry> list1, List<FDataFileEntry> list2 )
  {
    if (list1.Count != list2.Count)
      return false;

    for (int i = 0; i < list1.Count; ++i)
    {
      if (FCoreUtil.CompareByteArrays(list1[i].Hash, list2[i].Hash) == false)
        return false;
    }

    return true;
  }

  public void SaveHeader( FSavegameWriter writer )
  {
    // The count goes first so LoadHeader knows how many entries to read back.
    writer.Write(mCurrentFileEntries.Count);
    foreach (var entry in mCurrentFileEntries)
      entry.SaveHeader(writer);
  }

  // Loads current file hashes
  // Returns whether the hashes matched
  public bool LoadHeader( FSavegameReader reader )
  {
    var current_list = new List<FDataFileEntry>();

    var num_files = reader.ReadInt();
    for (int i = 0; i < num_files; ++i)
    {
      var entry = new FDataFileEntry();
      entry.LoadHeader(reader);
      current_list.Add(entry);
    }

    // For example, saved hashes [A, B] against current [A, C] do not match, so the saved entries
    // become current and false is returned; the caller then knows the file texts must come from
    // the save.
    var matches = CompareEntryListHashes(current_list, mCurrentFileEntries);
    if (matches == false)
      mCurrentFileEntries = current_list;

    return matches;
  }

  public void SaveContents( FSavegameWriter writer )
  {
    foreach (var entry in mCurrentFileEntries)
    {
      var contents = entry.DataContents;
      // When an entry holds no text, its file is read again from the data asset, so every entry
      // writes exactly one string.
      if (contents == null)
      {
        byte[] hash;
        contents = FApp.LoadDataTextAsset(entry.Filename, out hash);
        FCoreUtil.CompareByteArrays(hash, entry.Hash);
      }
      writer.Write(contents);
    }
  }

  public void LoadContents( FSavegameReader reader )
  {
    foreach (var entry in mCurrentFileEntries)
    {
      // The text is kept on the entry, so a later SaveContents writes it back without reading the
      // asset.
      entry.DataContents = reader.ReadString();
      FCoreUtil.CompareByteArrays(FCoreUtil.SHA1Hash(entry.DataContents), entry.Hash);

      var xml_root = FCoreUtil.LoadXmlString(entry.DataContents);
      // Unlike canonical loading, which returns false, bad text from a save aborts the load with
      // an exception.
      if (xml_root == null)
        throw new FSavegameLoadException();

      if (mLoadXmlFunc(xml_root) == false)
        throw new FSavegameLoadException();
    }
  }

}
