/*
 * Opens a debug file through FCoreUtil.Execute. An empty file is created first when none exists,
 * and the open goes ahead even if creating it fails.
 */
using TorneVik;
using System;
using System.IO;
using UnityEngine;

public class FDebugFileEditor
{
  public static void Show( string filename, string saveMethod = null, string cancelMethod = null )
  {
    if (File.Exists(filename) == false)
    {
      try
      {
        File.Create(filename).Close();
      }
      catch (Exception)
      {
      }
    }

    FCoreUtil.Execute(filename, "", false);
  }
}
