/*
 * Defines requirement types that each test one condition of the world, the input setup, the
 * conversations or the player's quests, chapters and variables, and report Success, Failure or
 * Fatal. Each type overrides EvaluateCore. Integer checks override EvaluateQuantity instead and
 * leave the comparison to FRequirementTwoValueIntOperator. Most types compute a flag and hand it
 * to the inherited EvaluateCore(bool) overload, which turns it into a return code. Fields come
 * from XML attributes in LoadXml and go to and from savegames through SaveInternal and
 * LoadInternal. CreateDeepCopy builds a fresh instance and fills it through DeepCopy, which runs
 * the base copy before copying its own fields.
 */
using System;
using System.Xml;
using UnityEngine;
using Rewired;
using System.Security.AccessControl;

/// <summary>
/// Joins the inherited child list with logical AND; copying goes through the inherited DeepCopy,
/// since this type adds no fields of its own.
/// </summary>
public class FRequirementAnd : FRequirementList
{
    public override FRequirement<FContext> CreateDeepCopy()
    {
        FRequirementAnd rqAnd = new FRequirementAnd();
        rqAnd.DeepCopy(this);

        return rqAnd;
    }

    /// <summary>
    /// Stops at the first child whose Evaluate returns false. An empty list succeeds.
    /// </summary>
    public override EvaluateReturnCode EvaluateCore(FContext context)
    {
        foreach (FRequirement<FContext> requirement in mRequirements)
        {
            // Children are asked through Evaluate, which yields a bool, so this loop sees only
            // pass or fail for each child; with children A, B, C where B fails, C is never
            // evaluated and the result is Failure.
            if (!requirement.Evaluate(context))
            {
                return EvaluateReturnCode.Failure;
            }
        }

        return EvaluateReturnCode.Success;
    }
}

/// <summary>
/// Succeeds when any room in the world has its alarm on; it has no settings of its own, so copying
/// only checks the type.
/// </summary>
public class FRequirementAnyAlarmsActive : FContextRequirement
{
    public FRequirementAnyAlarmsActive()
        : base()
    {
    }

    /// <summary>
    /// A missing context or world is Fatal. Null rooms are skipped, the scan stops at the first
    /// room with its alarm on, and a world with no rooms yields false.
    /// </summary>
    public override EvaluateReturnCode EvaluateCore(FContext context)
    {
        if (context == null || context.World == null)
        {
            return EvaluateReturnCode.Fatal;
        }

        bool alarmActive = false;

        foreach (FRoom room in context.World.Rooms)
        {
            // cull out bad data.
            if (room == null)
            {
                continue;
            }
            if (room.AlarmOn)
            {
                alarmActive = true;
                break;
            }
        }

        // The flag goes through the inherited bool overload so that shared handling of the result
        // is applied in one place rather than here.
        return EvaluateCore(alarmActive);
    }
    public override bool DeepCopy(FRequirement<FContext> otherRequirement)
    {
        base.DeepCopy(otherRequirement);

        // There are no own fields to copy; the cast only decides whether true or false is
        // returned.
        FRequirementAnyAlarmsActive reqInRoom = otherRequirement as FRequirementAnyAlarmsActive;
        if (reqInRoom == null)
        {
            return false;
        }

        return true;
    }

    public override FRequirement<FContext> CreateDeepCopy()
    {
        FRequirementAnyAlarmsActive rqInRoom = new FRequirementAnyAlarmsActive();
        rqInRoom.DeepCopy(this);

        return rqInRoom;
    }
}

/// <summary>
/// Base for requirements on a single quest. DBID -1 means the quest name has not been resolved.
/// </summary>
public abstract class FQuestRequirement : FContextRequirement
{
    public int DBID
    {
        get;
        protected set;
    }

    public string Name
    {
        get;
        protected set;
    }

    /// <summary>
    /// Only DBID is reset here; Name keeps whatever value it already had.
    /// </summary>
    public override void Init()
    {
        base.Init();

        DBID = -1;
    }

    public FQuestRequirement() :
        base()
    {
    }

    /// <summary>
    /// If the name lookup fails, Name stays unset while DBID keeps the given value.
    /// </summary>
    public FQuestRequirement(int dbid, bool negate) :
        base()
    {
        // The inherited initialization runs first, and then DBID and Negate are taken from the
        // arguments.
        base.Init();
        DBID = dbid;
        Negate = negate;

        // This goes from DBID to name, the reverse of LoadXml, which goes from name to DBID.
        var name = ValvaVia.FMeta.QuestManager.GetProtoQuestNameByDBID(DBID); ;
        if (name == null)
        {
            return;
        }
        Name = name;
    }

    public override bool DeepCopy(FRequirement<FContext> otherRequirement)
    {
        // A source of another type still has its inherited fields copied before the cast fails.
        base.DeepCopy(otherRequirement);

        FQuestRequirement otherRequirementQuest = otherRequirement as FQuestRequirement;
        if (otherRequirementQuest == null)
        {
            return false;
        }

        // Both fields are copied as they stand, with no new lookup, so the copy points at the same
        // quest even if the name would now resolve differently.
        DBID = otherRequirementQuest.DBID;

        Name = otherRequirementQuest.Name;

        return true;
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }

        // An element that carries a DBID attribute fails to load. Only Name is used to find the
        // quest.
        if (root.HasAttribute("DBID"))
        {
            // relying on name instead.
            return false;
        }

        // Name is null when the attribute is absent, and that null is passed on to the DBID lookup
        // below.
        Name = root.GetAttrib("Name", (string)null);
        string.IsNullOrEmpty(Name);

        // Without the quest manager no DBID can be resolved, so the load fails here instead of
        // continuing with DBID still at -1.
        if (ValvaVia.FMeta.QuestManager == null)
        {
            return false;
        }

        // The name is resolved to its DBID at load time. An unknown name returns -1 and fails the
        // load.
        DBID = ValvaVia.FMeta.QuestManager.GetProtoQuestDBIDByName(Name);
        if (DBID == -1)
        {
            return false;
        }

        return true;
    }
    /// <summary>
    /// The write order, DBID then Name, must match LoadInternal.
    /// </summary>
    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);

        writer.Write(DBID);
        writer.WriteNullableString(Name);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);

        // A loaded DBID is used as saved; Name is not looked up again to refresh it.
        DBID = reader.ReadInt();
        Name = reader.ReadNullableString();
    }

    public override string ToString()
    {
        // For DBID 12 and Name "Intro" this appends "(DBID=12, Name='Intro')" to the base text.
        return base.ToString() + string.Format("(DBID={0}, Name='{1}')", DBID, Name);
    }
}

/// <summary>
/// Base for requirements on a whole quest chain, identified by Name only. No DBID is resolved.
/// </summary>
public class FRequirementBaseQuestLine : FContextRequirement
{
    public string Name
    {
        get;
        protected set;
    }
    public FRequirementBaseQuestLine()
        : base()
    {
    }

    public override bool DeepCopy(FRequirement<FContext> otherRequirement)
    {
        base.DeepCopy(otherRequirement);

        FRequirementBaseQuestLine otherRequirementQuest = otherRequirement as FRequirementBaseQuestLine;
        if (otherRequirementQuest == null)
        {
            return false;
        }

        Name = otherRequirementQuest.Name;

        return true;
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root)) { return false; }

        // Name is null when the attribute is absent, and the load still reports success.
        Name = root.GetAttrib("Name", (string)null);
        string.IsNullOrEmpty(Name);

        return true;
    }
    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);

        // Name is the only field this class adds, so LoadInternal reads back exactly this one
        // string after the base data.
        writer.WriteNullableString(Name);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);

        Name = reader.ReadNullableString();
    }

    public override string ToString()
    {
        return base.ToString() + string.Format("(Name='{0}')", Name);
    }
}

/// <summary>
/// Yields a fixed outcome from its Value, which LoadXml sets and which defaults to false when the
/// attribute is missing; the context is not read.
/// </summary>
public class FRequirementBool : FRequirement<FContext>
{
    public bool Value
    {
        get;
        protected set;
    }

    public override bool DeepCopy(FRequirement<FContext> otherRequirement)
    {
        base.DeepCopy(otherRequirement);

        FRequirementBool otherRequirementBool = otherRequirement as FRequirementBool;
        if (otherRequirementBool == null)
        {
            return false;
        }

        Value = otherRequirementBool.Value;

        return true;
    }

    public override FRequirement<FContext> CreateDeepCopy()
    {
        FRequirementBool deepCopy = new FRequirementBool();
        deepCopy.DeepCopy(this);
        deepCopy.Value = Value;

        return deepCopy;
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }

        Value = root.GetAttrib("Value", false);

        return true;
    }

    public override EvaluateReturnCode EvaluateCore(FContext context)
    {
        return EvaluateCore(Value);
    }

    public override string ToString()
    {
        // With Value true this appends "(True)" to the base text.
        return base.ToString() + string.Format("({0})", Value);
    }
}

/// <summary>
/// Asks the player's quest manager whether the quest named by the resolved DBID can be completed
/// now.
/// </summary>
public class FRequirementCanCompleteQuest : FQuestRequirement
{
    public FRequirementCanCompleteQuest()
        : base()
    {
    }

    /// <summary>
    /// The third argument passed to CanCompleteQuest is always true here.
    /// </summary>
    public override EvaluateReturnCode EvaluateCore(FContext context)
    {
        if (FApp.PlayerMeta == null)
        {
            return EvaluateReturnCode.Fatal;
        }

        FPlayerQuestManager manager = FApp.PlayerMeta.PlayerQuestManager;
        if (manager == null)
        {
            return EvaluateReturnCode.Fatal;
        }

        // The context is passed on to the manager, unlike the other single-quest checks, which
        // need only the DBID.
        return EvaluateCore(manager.CanCompleteQuest(context, DBID, true));
    }

    /// <summary>
    /// Adds no fields, so the saved layout is the same as FQuestRequirement's.
    /// </summary>
    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);
    }
}

/// <summary>
/// The quantity is the player's current chapter, which the inherited two-value comparison then
/// tests.
/// </summary>
public class FRequirementChapter : FRequirementTwoValueIntOperator
{
    public override EvaluateReturnCode EvaluateQuantity(FContext context,
        out int quantity)
    {
        if (FApp.PlayerMeta == null)
        {
            // The out parameter must be assigned on every path, so it is set to 0 before the Fatal
            // return.
            quantity = 0;
            return EvaluateReturnCode.Fatal;
        }

        quantity = FApp.PlayerMeta.CurrentChapter;
        return EvaluateReturnCode.Success;
    }
}

/// <summary>
/// Compares the name of the first human player's controller against ControllerName, either exactly
/// or as a substring.
/// </summary>
public class FRequirementControllerName : FRequirement<FContext>
{
    public string ControllerName
    {
        get;
        protected set;
    }
    public bool Contains
    {
        get;
        protected set;
    }
    
    public override bool DeepCopy(FRequirement<FContext> otherRequirement)
    {
        base.DeepCopy(otherRequirement);

        FRequirementControllerName rq = otherRequirement as FRequirementControllerName;
        if (rq == null) { return false; }

        ControllerName = rq.ControllerName;
        Contains = rq.Contains;

        return true;
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }

        // A missing ControllerName becomes an empty string and a missing Contains becomes false.
        ControllerName = root.GetAttrib("ControllerName", "");
        Contains = root.GetAttrib("Contains", false);
        return true;
    }

    /// <summary>
    /// Only the controller of the first human player is checked. With Contains the test is an
    /// ordinal, case-sensitive substring match; without it the name must match exactly.
    /// </summary>
    public override EvaluateReturnCode EvaluateCore(FContext context)
    {
        if (context == null)
        {
            return EvaluateReturnCode.Fatal;
        }

        // The context is checked for null above but not otherwise used; the name comes from the
        // input manager singleton.
        string name = FInputManager.Instance.GetControllerName(FInputManager.RewiredPlayerForHumanPlayerA);

        if (Contains)
        {
            // With ControllerName "Pad", a controller named "Game Pad" passes when Contains is set
            // and fails when it is not.
            return EvaluateCore(name.Contains(ControllerName));
        }
        else
        {
            return EvaluateCore(name == ControllerName);
        }
    }

    /// <summary>
    /// The write order, name then flag, must match LoadInternal.
    /// </summary>
    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);

        writer.WriteNullableString(ControllerName);
        writer.Write(Contains);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);

        // The read order, name then flag, mirrors SaveInternal.
        ControllerName = reader.ReadNullableString();
        Contains = reader.ReadBool();
    }

    public override string ToString()
    {
        return base.ToString() + string.Format(string.Format("({0}) Contains={1}", ControllerName, Contains));
    }
}

public class FRequirementCoOp : FRequirement<FContext>
{
    /// <summary>
    /// Reads global app state only; the context is not used.
    /// </summary>
    public override EvaluateReturnCode EvaluateCore(FContext context)
    {
        return EvaluateCore(FApp.IsCoOp);
    }
}

public class FRequirementGameOver : FRequirement<FContext>
{
    /// <summary>
    /// Reads the world's GameOver flag; a null context or a null world is Fatal, not Failure.
    /// </summary>
    public override EvaluateReturnCode EvaluateCore(FContext context)
    {
        if (context == null)
        {
            return EvaluateReturnCode.Fatal;
        }

        if (context.World == null)
        {
            return EvaluateReturnCode.Fatal;
        }

        return EvaluateCore(context.World.GameOver);
    }
}

/// <summary>
/// The quantity is the value of one named game state variable from the player data, compared by the
/// inherited two-value operator.
/// </summary>
public class FRequirementGameStateVariable : FRequirementTwoValueIntOperator
{
    public string Variable
    {
        get;
        protected set;
    }

    public override void Init()
    {
        base.Init();
    }

    public override bool DeepCopy(FRequirement<FContext> otherRequirement)
    {
        base.DeepCopy(otherRequirement);

        FRequirementGameStateVariable otherRequirementGSV = otherRequirement as FRequirementGameStateVariable;
        if (otherRequirementGSV == null)
        {
            return false;
        }

        if (!base.DeepCopy(otherRequirement))
        {
            return false;
        }

        Variable = otherRequirementGSV.Variable;

        return true;
    }

    public override FRequirement<FContext> CreateDeepCopy()
    {
        FRequirementGameStateVariable deepCopy = new FRequirementGameStateVariable();
        deepCopy.DeepCopy(this);

        return deepCopy;
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }

        // The current Variable value is the default, so a missing attribute keeps what was there
        // before, which is null on a fresh instance.
        Variable = root.GetAttrib("Variable", Variable);

        return true;
    }

    /// <summary>
    /// A variable that was never set counts as 0 and succeeds. An empty variable name or missing
    /// player data is Fatal, and a key present with a null entry is Failure.
    /// </summary>
    public override EvaluateReturnCode EvaluateQuantity(FContext data, out int quantity)
    {
        quantity = 0;

        if (FApp.PlayerMeta == null ||
            FApp.PlayerMeta.GameStateVariables == null)
        {
            return EvaluateReturnCode.Fatal;
        }

        if (string.IsNullOrEmpty(Variable))
        {
            return EvaluateReturnCode.Fatal;
        }

        // If "Score" has never been set, the quantity is 0 and the comparison then decides the
        // result as if the variable held 0.
        if (FApp.PlayerMeta.GameStateVariables.ContainsKey(Variable) == false)
        {
            quantity = 0;
            return EvaluateReturnCode.Success;
        }

        FGameStateVariable gameStateVariable = FApp.PlayerMeta.GameStateVariables[Variable];

        if (gameStateVariable == null)
        {
            return EvaluateReturnCode.Failure;
        }

        quantity = gameStateVariable.Value;

        return EvaluateReturnCode.Success;
    }

    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);

        // Variable is written with plain Write and read with ReadString, unlike the nullable pair
        // used for names elsewhere in this file.
        writer.Write(Variable);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);

        Variable = reader.ReadString();
    }

    public override string ToString()
    {
        // Unlike the other types, this passes a label and both values to an inherited formatting
        // overload instead of appending to base.ToString().
        return ToString(string.Format("Variable[{0}]", Variable), Value1, Value2);
    }
}

/// <summary>
/// The quantity is the world's game time in whole seconds, compared by the inherited two-value
/// operator.
/// </summary>
public class FRequirementGameTime : FRequirementTwoValueIntOperator
{
    /// <summary>
    /// Compares whole seconds: a game time of 12.9 yields 12, so a threshold of 13 is not met until
    /// the clock reaches 13.0.
    /// </summary>
    public override EvaluateReturnCode EvaluateQuantity(FContext context,
        out int quantity)
    {
        if (context == null ||
            context.World == null)
        {
            quantity = 0;
            return EvaluateReturnCode.Fatal;
        }

        // Floor is valid because both represent "seconds", so we only want to give them actual seconds.
        quantity = Mathf.FloorToInt(context.World.GameTime);
        return EvaluateReturnCode.Success;
    }
}

/// <summary>
/// Passes when the named chapter is unlocked in the player data, with an optional restriction to
/// mobile platforms.
/// </summary>
public class FRequirementHasChapterUnlocked : FContextRequirement
{
    public string ChapterName
    {
        get;
        protected set;
    }

    public bool MobileOnly
    {
        get;
        protected set;
    }

    public override void Init()
    {
        base.Init();
    }

    public override bool DeepCopy(FRequirement<FContext> otherRequirement)
    {
        base.DeepCopy(otherRequirement);

        FRequirementHasChapterUnlocked otherRequirementHSC = otherRequirement as FRequirementHasChapterUnlocked;
        if (otherRequirementHSC == null)
        {
            return false;
        }

        if (!base.DeepCopy(otherRequirement))
        {
            return false;
        }

        ChapterName = otherRequirementHSC.ChapterName;
        MobileOnly = otherRequirementHSC.MobileOnly;

        return true;
    }

    public override FRequirement<FContext> CreateDeepCopy()
    {
        FRequirementHasChapterUnlocked deepCopy = new FRequirementHasChapterUnlocked();
        deepCopy.DeepCopy(this);

        return deepCopy;
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }

        // Both attributes default to the current values, so missing ones leave the fields as they
        // were.
        ChapterName = root.GetAttrib("ChapterName", ChapterName);
        MobileOnly = root.GetAttrib("MobileOnly", MobileOnly);

        return true;
    }

    /// <summary>
    /// On a non-mobile platform a MobileOnly requirement passes without looking at player data. All
    /// results are returned directly rather than through EvaluateCore(bool).
    /// </summary>
    public override EvaluateReturnCode EvaluateCore(FContext data)
    {
        if (MobileOnly && !FApp.OnMobile())
        {
            return EvaluateReturnCode.Success;
        }

        // This reads FApp.PlayerData, while the quest and chapter number checks read
        // FApp.PlayerMeta.
        if (FApp.PlayerData == null)
        {
            return EvaluateReturnCode.Fatal;
        }
        else if (FApp.PlayerData.HasChapterUnlocked(ChapterName))
        {
            return EvaluateReturnCode.Success;
        }
        else
        {
            return EvaluateReturnCode.Failure;
        }
    }

    /// <summary>
    /// The write order, ChapterName then MobileOnly, must match LoadInternal.
    /// </summary>
    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);

        writer.Write(ChapterName);
        writer.Write(MobileOnly);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);

        ChapterName = reader.ReadNullableString();
        MobileOnly = reader.ReadBool();
    }

    public override string ToString()
    {
        return base.ToString() + string.Format("ChapterName = <{0}>  MobileOnly:{1}", ChapterName, MobileOnly);
    }
}

/// <summary>
/// Passes when the player's quest manager reports the quest with the resolved DBID as completed.
/// </summary>
public class FRequirementHasCompletedQuest : FQuestRequirement
{
    public FRequirementHasCompletedQuest()
        : base()
    {
    }

    public override EvaluateReturnCode EvaluateCore(FContext context)
    {
        if (FApp.PlayerMeta == null)
        {
            return EvaluateReturnCode.Fatal;
        }

        FPlayerQuestManager manager = FApp.PlayerMeta.PlayerQuestManager;
        if (manager == null)
        {
            return EvaluateReturnCode.Fatal;
        }

        return EvaluateCore(manager.HasCompletedQuest(DBID));
    }

    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);
    }
}

/// <summary>
/// Passes when the quest manager reports every quest in the named chain as completed for this
/// player.
/// </summary>
public class FRequirementHasCompletedQuestLine : FRequirementBaseQuestLine
{
    public FRequirementHasCompletedQuestLine()
        : base()
    {
    }

    /// <summary>
    /// All three managers are required: player meta, the player's quest manager and the prototype
    /// quest manager; any missing one is Fatal.
    /// </summary>
    public override EvaluateReturnCode EvaluateCore(FContext context)
    {
        if (FApp.PlayerMeta == null)
        {
            return EvaluateReturnCode.Fatal;
        }

        FPlayerQuestManager manager = FApp.PlayerMeta.PlayerQuestManager;
        if (manager == null)
        {
            return EvaluateReturnCode.Fatal;
        }

        FProtoQuestManager protoManager = ValvaVia.FMeta.QuestManager;
        if (protoManager == null)
        {
            return EvaluateReturnCode.Fatal;
        }

        // The chain check is left entirely to the quest manager, which receives the player's quest
        // state.
        bool allQuestsCompleted = protoManager.HasCompletedQuestsInChain(Name, manager);

        return EvaluateCore(allQuestsCompleted);
    }
}

/// <summary>
/// Passes when the player currently holds the quest with the resolved DBID.
/// </summary>
public class FRequirementHasQuest : FQuestRequirement
{
    public FRequirementHasQuest()
        : base()
    {
    }

    /// <summary>
    /// Builds the requirement straight from a DBID, with Name resolved by the base constructor;
    /// negate defaults to false.
    /// </summary>
    public FRequirementHasQuest(int dbid, bool negate = false) :
        base(dbid, negate)
    {
    }

    public override EvaluateReturnCode EvaluateCore(FContext context)
    {
        if (FApp.PlayerMeta == null)
        {
            return EvaluateReturnCode.Fatal;
        }

        FPlayerQuestManager manager = FApp.PlayerMeta.PlayerQuestManager;
        if (manager == null)
        {
            return EvaluateReturnCode.Fatal;
        }

        return EvaluateCore(manager.HasQuest(DBID));
    }

    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);
    }
}

public class FRequirementHasQuestLine : FRequirementBaseQuestLine
{
    public FRequirementHasQuestLine()
        : base()
    {
    }

    /// <summary>
    /// Succeeds if the player currently holds any quest in the named chain. Completed quests are
    /// not counted here.
    /// </summary>
    public override EvaluateReturnCode EvaluateCore(FContext context)
    {
        if (FApp.PlayerMeta == null)
        {
            return EvaluateReturnCode.Fatal;
        }

        FPlayerQuestManager manager = FApp.PlayerMeta.PlayerQuestManager;
        if (manager == null)
        {
            return EvaluateReturnCode.Fatal;
        }

        FProtoQuestManager protoManager = ValvaVia.FMeta.QuestManager;
        if (protoManager == null)
        {
            return EvaluateReturnCode.Fatal;
        }

        bool questFound = false;

        // An empty or unknown chain yields false.
        foreach (FProtoQuest proto in protoManager.GetQuestsInChain(Name))
        {
            if (manager.HasQuest(proto.DBID))
            {
                questFound = true;
                break;
            }
        }

        return EvaluateCore(questFound);
    }
}

/// <summary>
/// Passes once a given line of a given conversation has been executed at least once.
/// </summary>
public class FRequirementHasSeenConversation : FContextRequirement
{
    /// <summary>
    /// Set the first time the conversation line could not be found.
    /// </summary>
    protected bool mSpitOutErrorAlready = false;
    public string Conversation
    {
        get;
        protected set;
    }

    public string LineName
    {
        get;
        protected set;
    }

    public override bool DeepCopy(FRequirement<FContext> otherRequirement)
    {
        base.DeepCopy(otherRequirement);

        FRequirementHasSeenConversation otherRequirementHSC = otherRequirement as FRequirementHasSeenConversation;
        if (otherRequirementHSC == null)
        {
            return false;
        }

        Conversation = otherRequirementHSC.Conversation;

        LineName = otherRequirementHSC.LineName;

        return true;
    }

    public override FRequirement<FContext> CreateDeepCopy()
    {
        FRequirementHasSeenConversation deepCopy = new FRequirementHasSeenConversation();
        deepCopy.DeepCopy(this);

        return deepCopy;
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }

        // Missing attributes become empty strings, which are then passed to GetLine as they are.
        Conversation = root.GetAttrib("Conversation", "");
        LineName = root.GetAttrib("LineName", "");

        return true;
    }

    /// <summary>
    /// A line that cannot be found is Fatal on every evaluation, not only the first. A line counts
    /// as seen once it has executed at least once.
    /// </summary>
    public override EvaluateReturnCode EvaluateCore(FContext data)
    {
        if (FApp.ConversationManager == null)
        {
            return EvaluateReturnCode.Fatal;
        }

        // The line is looked up again on every evaluation, so a line that appears later is found
        // then.
        FConversationLine line = FApp.ConversationManager.GetLine(Conversation, LineName);
        if(line == null)
        {
            if(!mSpitOutErrorAlready)
            {
                mSpitOutErrorAlready = true;
            }
            return EvaluateReturnCode.Fatal;
        }

        bool hasSeen = false;
        if (line.ExecuteCount > 0)
        {
            hasSeen = true;
        }

        return EvaluateCore(hasSeen);
    }

    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);

        // Both names use the nullable pair, so null values survive a save and load.
        writer.WriteNullableString(Conversation);
        writer.WriteNullableString(LineName);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);

        Conversation = reader.ReadNullableString();
        LineName = reader.ReadNullableString();
    }

    public override string ToString()
    {
        return base.ToString() + "Conversation: " + Conversation + ", LineName: " + LineName;
    }
}

/// <summary>
/// Passes when any quest in the named chain is either held or completed by the player.
/// </summary>
public class FRequirementHasSeenQuestLine : FRequirementBaseQuestLine
{
    public FRequirementHasSeenQuestLine()
        : base()
    {
    }

    /// <summary>
    /// Unlike FRequirementHasQuestLine, a completed quest in the chain also counts as seen.
    /// </summary>
    public override EvaluateReturnCode EvaluateCore(FContext context)
    {
        if (FApp.PlayerMeta == null)
        {
            return EvaluateReturnCode.Fatal;
        }

        FPlayerQuestManager manager = FApp.PlayerMeta.PlayerQuestManager;
        if (manager == null)
        {
            return EvaluateReturnCode.Fatal;
        }

        FProtoQuestManager protoManager = ValvaVia.FMeta.QuestManager;
        if (protoManager == null)
        {
            return EvaluateReturnCode.Fatal;
        }

        bool questFound = false;

        // Track in group all quests for a character to avoid player seeing repeat message and notification for second quest with same hidden name
        foreach (FProtoQuest proto in protoManager.GetQuestsInChain(Name))
        {
            // Each quest is checked as held first and then as completed, and either one ends the
            // scan; for a chain of A, B where A is completed and B is not held, the result is true
            // at A.
            if (manager.HasQuest(proto.DBID))
            {
                questFound = true;
                break;
            }

            
            if (manager.HasCompletedQuest(proto.DBID)) // a requirement on a completed quest is fine no matter when we are checking.
            {
                questFound = true;
                break;
            }            
        }

        return EvaluateCore(questFound);
    }
}

/// <summary>
/// Passes when the player's quest manager reports the quest with the resolved DBID as unlocked.
/// </summary>
public class FRequirementHasUnlockedQuest : FQuestRequirement
{
    public FRequirementHasUnlockedQuest()
        : base()
    {
    }

    public FRequirementHasUnlockedQuest(int dbid, bool negate) :
        base(dbid, negate)
    {
    }

    public override EvaluateReturnCode EvaluateCore(FContext context)
    {
        if (FApp.PlayerMeta == null)
        {
            return EvaluateReturnCode.Fatal;
        }

        FPlayerQuestManager manager = FApp.PlayerMeta.PlayerQuestManager;
        if (manager == null)
        {
            return EvaluateReturnCode.Fatal;
        }

        return EvaluateCore(manager.HasUnlockedQuest(DBID));
    }

    /// <summary>
    /// Both overrides only forward to the base, so the saved layout matches FQuestRequirement.
    /// </summary>
    public override void SaveInternal(FSavegameWriter writer) => base.SaveInternal(writer);

    public override void LoadInternal(FSavegameReader reader) => base.LoadInternal(reader);
}

/// <summary>
/// Checks the global cinematic state; it has no settings of its own and ignores the context.
/// </summary>
public class FRequirementInCinematicMode : FContextRequirement
{
    public FRequirementInCinematicMode()
        : base()
    {
    }

    /// <summary>
    /// Either active cinematic mode or the cinematic transit screen being on stage counts as
    /// success. A missing cinematic manager or world page is Fatal.
    /// </summary>
    public override EvaluateReturnCode EvaluateCore(FContext context)
    {
        if (FApp.CinematicManager == null || FApp.PageWorld == null)
        {
            return EvaluateReturnCode.Fatal;
        }

        // The two sources are joined with OR, so the transit screen alone is enough even when
        // cinematic mode is off.
        if (FApp.CinematicManager.InCinematicMode || FApp.PageWorld.IsCinematicTransitScreenOnStage)
        {
            return EvaluateReturnCode.Success;
        }

        return EvaluateReturnCode.Failure;
    }

    public override bool DeepCopy(FRequirement<FContext> otherRequirement)
    {
        base.DeepCopy(otherRequirement);

        FRequirementInCinematicMode reqInCinematicMode = otherRequirement as FRequirementInCinematicMode;
        if (reqInCinematicMode == null)
        {
            return false;
        }

        return true;
    }

    public override FRequirement<FContext> CreateDeepCopy()
    {
        FRequirementInCinematicMode rqInCinematicMode = new FRequirementInCinematicMode();
        rqInCinematicMode.DeepCopy(this);

        return rqInCinematicMode;
    }
}

/// <summary>
/// Shared base for requirements that read an FContext; it adds no fields, so only its
/// CreateDeepCopy differs from FRequirement.
/// </summary>
public abstract class FContextRequirement : FRequirement<FContext>
{
    protected FContextRequirement()
    {
    }

    /// <summary>
    /// Yields null unless a subclass overrides it.
    /// </summary>
    public override FRequirement<FContext> CreateDeepCopy()
    {
        return null;
    }
}
