using System;
using System.Xml;
using System.Runtime.CompilerServices;
using TorneVik;

/// <summary>
/// Static entry point for logging and data loading. Every handler starts unassigned, and a message
/// sent to a null handler is dropped without error.
/// </summary>
public class FSim
{
    /// <summary>
    /// Called to display log messages.
    /// </summary>
    public static Action<string> LogHandler;

    /// <summary>
    /// Called to display warning messages.
    /// </summary>
    public static Action<string> LogWarningHandler;

    /// <summary>
    /// Called to display error messages.
    /// </summary>
    public static Action<string> LogErrorHandler;

    /// <summary>
    /// Called to write log messages to a file.
    /// </summary>
    public static Action<string> LogFileHandler;

    /// <summary>
    /// Called to write warning messages to a file.
    /// </summary>
    public static Action<string> LogFileWarningHandler;

    /// <summary>
    /// Called to write error messages to a file.
    /// </summary>
    public static Action<string> LogFileErrorHandler;

    /// <summary>
    /// Called to write AI log messages.
    /// </summary>
    public static Action<string> LogAIHandler;

    /// <summary>
    /// Can be assigned to read unit client info from an xml element.
    /// </summary>
    public static Func<XmlElement, IClientInfo, IClientInfo> ProtoUnitClientInfoLoader;

    /// <summary>
    /// Can be assigned to read card client info from an xml element.
    /// </summary>
    public static Func<XmlElement, IClientInfo, IClientInfo> ProtoCardClientInfoLoader;

    /// <summary>
    /// Can be assigned to read spell client info from an xml element.
    /// </summary>
    public static Func<XmlElement, IClientInfo, IClientInfo> SpellClientInfoLoader;

    /// <summary>
    /// Registers FSimConfig with the config system; it loads no data files.
    /// </summary>
    public static void Init()
    {
        FConfigSystem.AddClass(typeof(FSimConfig));
    }

    /// <summary>
    /// Adds the TagManager, DamageTypeManager, ProtoUnitManager, PaintingLayerManager, ProtoTileManager and RoomFlickerInfoManager to FApp.
    /// </summary>
    public static void LoadData()
    {
        // This goes only to LogFileHandler, so the start and end markers appear nowhere unless a
        // file handler is assigned.
        LogFile("FSim::LoadData: START.");

        // Each file is loaded into its manager before that manager is registered with FApp, and
        // the managers are handled in this fixed order.
        FSimTagManager.AddTags    ("Tags.xml");
        FApp.AddDataFileManager(typeof(FSimTagManager));

        FDamageTypeManager.AddDamageTypes ("DamageTypes.xml");
        FApp.AddDataFileManager(typeof(FDamageTypeManager));

        // Units and gear share FProtoUnitManager; both files are read before its single
        // registration below.
        FProtoUnitManager.AddProtoUnits("ProtoUnits.xml");
        FProtoUnitManager.AddProtoUnits("ProtoGears.xml");
        FApp.AddDataFileManager(typeof(FProtoUnitManager));

        FPaintingLayerManager.AddPaintingLayers("PaintingLayers.xml");
        FApp.AddDataFileManager(typeof(FPaintingLayerManager));

        FProtoTileManager.AddProtoTiles    ("Tiles.xml");
        FApp.AddDataFileManager(typeof(FProtoTileManager));

        FRoomFlickerInfoManager.AddRoomFlickerInfo("RoomFlickerInfo.xml");
        FApp.AddDataFileManager(typeof(FRoomFlickerInfoManager));

        LogFile("FSim::LoadData: END.");
    }

    /// <summary>
    /// Logs using LogHandler.
    /// </summary>
    public static void Log(string msg)
    {
        // With no handler assigned, the message is discarded.
        if (LogHandler != null)
            LogHandler(msg);
    }

    /// <summary>
    /// Logs using LogHandler.
    /// </summary>
    public static void Log(string format, params object[] args)
    {
        // The string is formatted even when no handler is set, and string.Format throws if the
        // format refers to more arguments than are given.
        Log(string.Format(format, args));
    }

    /// <summary>
    /// Warns using LogWarningHandler.
    /// </summary>
    public static void Warning(string msg)
    {
        if (LogWarningHandler != null)
            LogWarningHandler(msg);
    }

    /// <summary>
    /// Warns using LogWarningHandler.
    /// </summary>
    public static void Warning(string format, params object[] args)
    {
        Warning(string.Format(format, args));
    }

    /// <summary>
    /// Logs an error using LogErrorHandler.
    /// </summary>
    public static void Error(string msg)
    {
        if (LogErrorHandler != null)
            LogErrorHandler(msg);
    }

    /// <summary>
    /// Logs an error using LogErrorHandler.
    /// </summary>
    public static void Error(string format, params object[] args)
    {
        Error(string.Format(format, args));
    }

    /// <summary>
    /// Writes to a file using LogFileHandler.
    /// </summary>
    public static void LogFile(string msg)
    {
        if (LogFileHandler != null)
            LogFileHandler(msg);
    }

    /// <summary>
    /// Writes to a file using LogFileHandler.
    /// </summary>
    public static void LogFile(string format, params object[] args)
    {
        LogFile(string.Format(format, args));
    }

    /// <summary>
    /// Warns to a file using LogFileWarningHandler.
    /// </summary>
    public static void WarningFile(string msg)
    {
        if (LogFileWarningHandler != null)
            LogFileWarningHandler(msg);
    }

    /// <summary>
    /// Warns to a file using LogFileWarningHandler.
    /// </summary>
    public static void WarningFile(string format, params object[] args)
    {
        WarningFile(string.Format(format, args));
    }

    /// <summary>
    /// Writes a file error using LogFileErrorHandler.
    /// </summary>
    public static void ErrorFile(string msg)
    {
        if (LogFileErrorHandler != null)
            LogFileErrorHandler(msg);
    }

    /// <summary>
    /// Writes a file error using LogFileErrorHandler.
    /// </summary>
    public static void ErrorFile(string format, params object[] args)
    {
        ErrorFile(string.Format(format, args));
    }

    /// <summary>
    /// Writes an AI log using LogAIHandler; does nothing while it is unassigned.
    /// </summary>
    public static void LogAI(string msg)
    {
        if (LogAIHandler != null)
            LogAIHandler(msg);
    }

    /// <summary>
    /// Writes an AI log using LogAIHandler.
    /// </summary>
    public static void LogAI(string format, params object[] args)
    {
        LogAI(string.Format(format, args));
    }

    /// <summary>
    /// Reports false rather than failing while FApp.WorldManager is not yet set.
    /// </summary>
    public static bool DoesSimMapExist(string mapName)
    {
        if (FApp.WorldManager == null)
            return false;

        return FApp.WorldManager.GetProtoWorld(mapName) != null;
    }

    /// <summary>
    /// Builds a relative path, so "Forest" gives "Maps/Forest.xml". The name is used as given,
    /// without checks.
    /// </summary>
    public static string GetMapFileName(string mapName)
    {
        return "Maps/" + mapName + ".xml";
    }
}
