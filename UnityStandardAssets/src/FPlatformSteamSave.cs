/*
 * Stores save data in Steam remote storage. Every call first rewrites the file name through
 * ConvertName. CanUseRegularFileIO is true only while Steam cloud is off. IsAvailable follows
 * whether the Steam client is valid.
 */
using System;
using System.Linq;
using UnityEngine;

using Steamworks;
using Steamworks.Data;

internal class FPlatformSteamSave : IPlatformSave
{
    public bool CanDelete { get; } = true;
    public bool IsAvailable { get { return SteamClient.IsValid; } }
    public bool CanUseRegularFileIO { get { return SteamRemoteStorage.IsCloudEnabled == false; } }

    public FPlatformSteamSave()
    {
    }

    public bool Delete(string name)
    {
        return SteamRemoteStorage.FileDelete(ConvertName(name));
    }

    public bool Exists(string name)
    {
        return SteamRemoteStorage.FileExists(ConvertName(name));
    }

    public byte[] ReadBytes(string name)
    {
        return SteamRemoteStorage.FileRead(ConvertName(name));
    }

    public bool WriteBytes(string name, byte[] bytes)
    {
        return SteamRemoteStorage.FileWrite(ConvertName(name), bytes);
    }

    /// <summary>
    /// Keeps the first dot-separated part, then joins the remaining parts with underscores after a
    /// single dot. For example, save.data.json becomes save.data_json, and a name with no dot such
    /// as profile becomes "profile." with a trailing dot.
    /// </summary>
    protected static string ConvertName(string path)
    {
        var strList = path.Split('.').ToList();
        if (strList.Count < 1)
            return path;

        var rootName = strList.FirstOrDefault();
        strList.RemoveAt(0);

        return rootName + "." + string.Join("_", strList);
    }
}
