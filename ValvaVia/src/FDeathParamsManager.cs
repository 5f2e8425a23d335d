/*
 * Static registry of death parameter sets, filled from data files through an FDataFileList that
 * calls LoadXml on each file's root. Each child element becomes an entry indexed both by name and
 * by position, and the position is its ID. An element with a Parent attribute starts as a copy of
 * that named entry. DefaultParams is looked up by the name "Default" after each added file until
 * one supplies it.
 */
using TorneVik;
using System.Collections.Generic;
using System.Xml;

public class FDeathParamsManager
{
  public static FDeathParams DefaultParams { get; protected set; }

  protected static Dictionary<string, FDeathParams> mDeathParamsByName = new Dictionary<string, FDeathParams>();
  protected static List<FDeathParams> mDeathParamsByID = new List<FDeathParams>();
  protected static FDataFileList mDataFiles = new FDataFileList("FDeathParamsManager", LoadXml);

  //----------------------

  public static bool AddDeathParams( string filename )
  {
    mDataFiles.AddCanonicalFile(filename);

    if (DefaultParams == null)
      DefaultParams = Get("Default");

    return true;
  }

  public static bool LoadXml(XmlElement root )
  {
    // loads individual items
    var item_list = root.Elements();
    foreach (var item in item_list)
    {
      FDeathParams items = null;

      // The ID equals the entry's index in mDeathParamsByID, because both tables are only added to
      // together below.
      int new_id = mDeathParamsByID.Count;

      // check for parent creation
      var parent = item.GetAttrib("Parent", "");
      if (string.IsNullOrEmpty(parent) == false)
      {
        var found_parent = Get(parent);
        // A parent must already be loaded, either earlier in this file or in an earlier file; an
        // element naming an unknown parent is skipped.
        if (found_parent == null)
          continue;

        items = found_parent.DeepCopy(new_id);
      }

      // fall through to default creation
      if (items == null)
        items = new FDeathParams(new_id);

      if (items.LoadXml(item) && items.Name != null && !mDeathParamsByName.ContainsKey(items.Name))
      {
        mDeathParamsByID.Add(items);
        // Items with a duplicate Name, or with no Name attribute (a null Name), are skipped
        // before either table is changed.
        mDeathParamsByName.Add(items.Name, items);
      }
    }

    return true;
  }

  public static FDeathParams Get( string name )
  {
    return mDeathParamsByName.Get(name);
  }

  public static void Clear()
  {
    // Leaves DefaultParams and the data file list as they are.
    mDeathParamsByName.Clear();
    mDeathParamsByID.Clear();
  }

  public static FDataFileList GetDataFiles()
  {
    return mDataFiles;
  }
}
