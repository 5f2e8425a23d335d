/*
 * Quest definitions are read from XML into FProtoQuest, which keeps quest flags, reminders,
 * map-marker settings and three global triggers for unlock, start and completion, each named from
 * the quest Name. LoadXml reads attributes first, then collects child elements, then builds each
 * trigger from its Unlock, Start or Complete child and adds the effect that unlocks, starts or
 * completes the quest by DBID. When AutoStart or AutoComplete is set, triggers are chained through
 * FEffectActivateTrigger. The Check methods evaluate these triggers against a context, and
 * SetDungeonMapMarkersVisible uses FDungeonMapMarkerInfo requirements to decide which marker units
 * show on the dungeon map. QuestReminder counts calls down before it reveals its map marker.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// Names a unit, looked up by unique name, whose dungeon-map marker depends on a list of
/// requirements that must all pass.
/// </summary>
public class FDungeonMapMarkerInfo
{
    public string Name { get; set; }
    public List<FRequirement<FContext>> Requirements { get; protected set; }

    public FDungeonMapMarkerInfo()
    {
        Name = string.Empty;
        Requirements = new List<FRequirement<FContext>>();
    }

    /// <summary>
    /// Fails when Name is missing or empty, or when any Require child cannot be created or loaded;
    /// a failure partway through leaves the requirements parsed so far in the list. Init runs
    /// before LoadXml on each requirement.
    /// </summary>
    public bool LoadXml(XmlElement root)
    {
        Name = root.GetAttrib("Name");
        if (string.IsNullOrEmpty(Name))
        {
            return false;
        }

        Requirements.Clear();
        foreach (XmlNode child in root.ChildNodes)
        {
            if (child.NodeType == XmlNodeType.Element)
            {
                XmlElement element = child as XmlElement;
                if (element != null && child.Name == "Require")
                {
                    FRequirement<FContext> requirement = FRequirement<FContext>.CreateFromXml(element);
                    if (requirement == null)
                    {
                        return false;
                    }
                    requirement.Init();
                    if (!requirement.LoadXml(element))
                    {
                        return false;
                    }
                    Requirements.Add(requirement);
                }
            }
        }

        return true;
    }

    /// <summary>
    /// All requirements must pass: evaluation stops at the first failure, and an empty list passes.
    /// </summary>
    public bool CheckRequirements(FContext context)
    {
        int numRequirements = Requirements.Count;
        if (numRequirements <= 0)
            return true;

        for (int i = 0; i < numRequirements; ++i)
        {
            if (!Requirements[i].Evaluate(context))
                return false;
        }

        return true;
    }
}

/// <summary>
/// A countdown, measured in CheckWaitTime calls, that reveals a map marker once it runs out and
/// then restarts.
/// </summary>
public class QuestReminder
{
    public int StartWaitTime { get; protected set; }
    public int WaitTime { get; protected set; }
    public string Dialogue { get; protected set; }
    public string MapMarker { get; protected set; }
    protected bool mMapMarkerRevealed;
    /// <summary>
    /// Reading this property calls CheckWaitTime, so each read also advances the countdown. Once
    /// the flag is set, it stays true.
    /// </summary>
    public bool MapMarkerRevealed { get { CheckWaitTime(); return mMapMarkerRevealed; } }

    public QuestReminder()
    {
        StartWaitTime = -1;
        WaitTime = -1;
        Dialogue = "";
        MapMarker = "";
        mMapMarkerRevealed = false;
    }

    /// <summary>
    /// The WaitTime attribute is read with the current WaitTime (-1 by default) as its fallback,
    /// and both StartWaitTime and WaitTime take the result. The reminder is valid only when a wait
    /// time of 0 or more is given and at least one of Dialogue or MapMarker passes FCoreUtil.Valid.
    /// </summary>
    public bool LoadXML(XmlElement root)
    {
        StartWaitTime = root.GetAttrib("WaitTime", WaitTime);
        WaitTime = StartWaitTime;
        Dialogue = root.GetAttrib("Dialogue", Dialogue);
        MapMarker = root.GetAttrib("MapMarker", MapMarker);
        return (WaitTime > -1 && (FCoreUtil.Valid(Dialogue) || FCoreUtil.Valid(MapMarker)));
    }

    /// <summary>
    /// Decrements WaitTime and returns false while it stays above 0. At 0 or below, it resets to
    /// StartWaitTime, marks the marker revealed and returns true. With a wait time of 3, successive
    /// calls return false, false, true, and the cycle then repeats; with 0, the first call drops to
    /// -1 and returns true.
    /// </summary>
    public bool CheckWaitTime()
    {
        WaitTime--;
        if (WaitTime > 0)
        {
            return false;
        }
        WaitTime = StartWaitTime;
        mMapMarkerRevealed = true;
        return true;
    }
}

public class FProtoQuest
{
    public int DBID { get; protected set; }
    public string Name { get; protected set; }
    /// <summary>
    /// Localized text is looked up under keys built from Name, so Name "Rescue" reads
    /// "Quest.Rescue.Name". The two dialogue properties below return the key itself, not the
    /// looked-up text.
    /// </summary>
    public string VisibleName { get { return FLoc.GetString("Quest." + Name + ".Name"); } }
    public string Details { get { return FLoc.GetString("Quest." + Name + ".Details"); } }
    public string LongDetails { get { return FLoc.GetString("Quest." + Name + ".LongDetails"); } }
    public string CollectedDialogue { get { return "Quest." + Name + ".Collected"; } }
    public string AutoCompleteDialogue { get { return "Quest." + Name + ".AutoComplete"; } }
    public string LootTable { get; protected set; }
    public string GiverIcon { get; protected set; }
    public string QuestChain { get; protected set; }
    public string QuestGiver { get; protected set; }
    public bool AutoUnlock { get; protected set; }
    public bool AutoStart { get; protected set; }
    public bool AnnounceStart { get; protected set; }
    public bool AutoComplete { get; protected set; }
    public bool Repeatable { get; protected set; }
    public bool Errand { get; protected set; }
    public string Unlocker { get; protected set; }
    public int Chapter { get; protected set; }
    /// <summary>
    /// Stays null until LoadXml finds a valid Reminder child, so callers must handle null.
    /// </summary>
    public List<QuestReminder> Reminders { get; protected set; }
    public FTrigger UnlockTrigger { get; protected set; }
    public FTrigger StartTrigger { get; protected set; }
    public FTrigger CompleteTrigger { get; protected set; }
    public bool SelectableAsFocusQuest { get; protected set; }
    public List<FDungeonMapMarkerInfo> DungeonMapMarkerUnits { get; protected set; }
    public List<FWorldMapMarkerInfo> WorldMapMarkerUnits { get; protected set; }
    public List<string> DontResetWorlds { get; protected set; }

    /// <summary>
    /// CheckUnlockRequirements and CheckStartRequirements look triggers up in the world by these
    /// derived names.
    /// </summary>
    public string UnlockTriggerName { get { return Name + "_UnlockTrigger"; } }
    public string StartTriggerName { get { return Name + "_StartTrigger"; } }
    public string CompleteTriggerName { get { return Name + "_CompleteTrigger"; } }

    public FProtoQuest()
    {
        DBID = -1;
        Name = "";
        LootTable = "";
        GiverIcon = "";
        Reminders = null;
        AutoComplete = false;
        QuestChain = "";
        Repeatable = false;
        Errand = false;
        QuestGiver = "";
        AutoStart = false;
        AutoUnlock = false;
        AnnounceStart = true;
        Unlocker = "";
        Chapter = -1;
        SelectableAsFocusQuest = true;
        DungeonMapMarkerUnits = new List<FDungeonMapMarkerInfo>();
        WorldMapMarkerUnits = new List<FWorldMapMarkerInfo>();
        DontResetWorlds = new List<string>();
    }

    public static string ParseName(XmlElement root, string defaultValue = "")
    {
        return root.GetAttrib("Name", defaultValue);
    }

    public static int ParseDBID(XmlElement root, int defaultValue = -1)
    {
        return root.GetAttrib("DBID", defaultValue);
    }

    /// <summary>
    /// Current values are passed as the fallbacks for every attribute. ret is never changed, so the
    /// method returns true; bad marker data is reported through element.Error and that entry is
    /// dropped.
    /// </summary>
    public bool LoadXml(XmlElement root)
    {
        bool ret = true;
        XmlElement unlockNode = null;
        XmlElement startNode = null;
        XmlElement completeNode = null;

        Name = ParseName(root, Name);
        DBID = ParseDBID(root, DBID);
        LootTable = root.GetAttrib("Reward", LootTable);
        GiverIcon = root.GetAttrib("GiverIcon", GiverIcon);
        // A GiverIcon that does not contain ".png" anywhere gets the suffix, so "Elder" becomes
        // "Elder.png" while "Elder.png" is left alone.
        if (!string.IsNullOrEmpty(GiverIcon) && !GiverIcon.Contains(".png"))
        {
            GiverIcon += ".png";
        }
        AutoComplete = root.GetAttrib("AutoComplete", AutoComplete);
        // QuestChain falls back to the DBID as text, which is why DBID is read first: DBID 12 with
        // no QuestChain attribute gives "12".
        QuestChain = root.GetAttrib("QuestChain", DBID.ToString());
        Repeatable = root.GetAttrib("Repeatable", Repeatable);
        Errand = root.GetAttrib("Errand", Errand);
        QuestGiver = root.GetAttrib("QuestGiver", QuestGiver);
        AutoStart = root.GetAttrib("AutoStart", AutoStart);
        AutoUnlock = root.GetAttrib("AutoUnlock", AutoUnlock);
        Unlocker = root.GetAttrib("Unlocker", Unlocker);
        Chapter = root.GetAttrib("Chapter", Chapter);
        AnnounceStart = root.GetAttrib("AnnounceStart", AnnounceStart);
        SelectableAsFocusQuest = root.GetAttrib("SelectableAsFocusQuest", SelectableAsFocusQuest);

        // Only the last Unlock, Start or Complete child is kept, because each later one overwrites
        // the node variable. The triggers are built after this loop, when flags such as AutoStart
        // are already known.
        foreach (XmlNode child in root.ChildNodes)
        {
            if (child.NodeType == XmlNodeType.Element)
            {
                XmlElement element = child as XmlElement;
                if (element.Name == "Unlock")
                {
                    unlockNode = element;
                }
                else if (element.Name == "Start")
                {
                    startNode = element;
                }
                else if (element.Name == "Complete")
                {
                    completeNode = element;
                }
                else if (element.Name == "Reminder")
                {
                    QuestReminder reminder = new QuestReminder();
                    if (reminder.LoadXML(element))
                    {
                        if (Reminders == null)
                        {
                            Reminders = new List<QuestReminder>();
                        }
                        Reminders.Add(reminder);
                    }
                }
                else if (element.Name == "DungeonMapMarkerUnit")
                {
                    FDungeonMapMarkerInfo markerInfo = new FDungeonMapMarkerInfo();
                    if (markerInfo.LoadXml(element))
                    {
                        DungeonMapMarkerUnits.Add(markerInfo);
                    }
                    else
                    {
                        element.Error("Bad Data specified for DungeonMapMarkerUnit");
                    }
                }
                else if (element.Name == "WorldMapMarkerUnit")
                {
                    FWorldMapMarkerInfo markerInfo = new FWorldMapMarkerInfo();
                    if (markerInfo.LoadXml(element))
                    {
                        WorldMapMarkerUnits.Add(markerInfo);
                    }
                    else
                    {
                        element.Error("Bad Data specified for WorldMapMarkerUnit");
                    }
                }
                else if (element.Name == "DontResetWorld")
                {
                    string name = element.GetAttrib("Name", "");
                    // Entries with a missing or empty Name are skipped.
                    if (name != "")
                        DontResetWorlds.Add(name);
                }
            }
        }

        // Each trigger is built only while its property is null, so a second LoadXml call on the
        // same object keeps the triggers from the first call.
        if (UnlockTrigger == null)
        {
            FTrigger trigger = new FTrigger();
            if (unlockNode != null)
            {
                trigger.LoadXml(unlockNode);
            }
            trigger.SetName(UnlockTriggerName);
            trigger.SetIsGlobal(true);
            // Every unlock trigger carries FEffectUnlockQuest for this DBID, whether or not an
            // Unlock node was present.
            trigger.Effects.Insert(new FEffectUnlockQuest(DBID, false));

            // With AutoStart, firing the unlock trigger also activates the start trigger by name.
            if (AutoStart)
            {
                trigger.Effects.Add(new FEffectActivateTrigger(StartTriggerName));
            }

            // With AutoUnlock, the trigger stays active and is gated by
            // FRequirementHasUnlockedQuest(DBID, true); otherwise it starts deactivated.
            if (AutoUnlock)
            {
                trigger.Activate();
                trigger.Requirements.Add(new FRequirementHasUnlockedQuest(DBID, true));
            }
            else
            {
                trigger.Deactivate();
            }
            UnlockTrigger = trigger;
        }

        if (StartTrigger == null)
        {
            FTrigger trigger = new FTrigger();
            if (startNode != null)
            {
                trigger.LoadXml(startNode);
            }
            trigger.SetName(StartTriggerName);
            trigger.SetIsGlobal(true);
            trigger.Effects.Insert(new FEffectStartQuest(DBID, false));
            if (AutoComplete)
            {
                trigger.Effects.Add(new FEffectActivateTrigger(CompleteTriggerName));
            }

            // With AutoStart, the start trigger stays active and is gated by
            // FRequirementHasQuest(DBID, true), and the unlock trigger's effect also activates it;
            // otherwise it starts deactivated.
            if (AutoStart)
            {
                FRequirementHasQuest requirement = new FRequirementHasQuest(DBID, true);
                trigger.Requirements.Add(requirement);
            }
            else
            {
                trigger.Deactivate();
            }
            StartTrigger = trigger;
        }
        if (CompleteTrigger == null)
        {
            FTrigger trigger = new FTrigger();
            if (completeNode != null)
            {
                trigger.LoadXml(completeNode);
            }
            trigger.SetName(CompleteTriggerName);
            trigger.SetIsGlobal(true);
            // The complete trigger always starts deactivated; for AutoComplete quests, the start
            // trigger's FEffectActivateTrigger activates it.
            trigger.Deactivate();
            trigger.Effects.Insert(new FEffectCompleteQuest(DBID, false));
            CompleteTrigger = trigger;
        }

        return ret;
    }

    /// <summary>
    /// Returns false when there is no world, and true when the world has no trigger with that name.
    /// Otherwise the answer is the requirement check of the world's trigger, not of the
    /// UnlockTrigger property.
    /// </summary>
    public bool CheckUnlockRequirements(FContext context)
    {
        if (context.World == null)
        {
            return false;
        }

        FTrigger trigger;
        if (!context.World.Triggers.TryGetTrigger(UnlockTriggerName, out trigger))
            return true;
        return (trigger.CheckRequirements(context));
    }

    /// <summary>
    /// Same lookup rules as CheckUnlockRequirements, applied to the start trigger's name.
    /// </summary>
    public bool CheckStartRequirements(FContext context)
    {
        if (context.World == null)
        {
            return false;
        }

        FTrigger trigger;
        if (!context.World.Triggers.TryGetTrigger(StartTriggerName, out trigger))
            return true;

        return (trigger.CheckRequirements(context));
    }

    /// <summary>
    /// Unlike the unlock and start checks, this uses the CompleteTrigger property directly instead
    /// of a world lookup; LoadXml always sets that property.
    /// </summary>
    public bool CheckCompleteRequirements(FContext context)
    {
        if (CompleteTrigger == null)
            return true;

        return CompleteTrigger.CheckRequirements(context);
    }

    /// <summary>
    /// Progress comes from the complete trigger's requirements, and is 0 while no complete trigger
    /// exists.
    /// </summary>
    public float CalculateProgress(FContext context)
    {
        if (CompleteTrigger == null)
            return 0;
        else
            return CompleteTrigger.CalculateRequirementProgress(context);
    }

    /// <summary>
    /// Does nothing without FApp.World, and skips units not found by unique name. A dungeon marker
    /// becomes visible only when visible is true and the marker's requirements pass in a fresh
    /// world context; hiding skips the requirement check.
    /// </summary>
    public void SetDungeonMapMarkersVisible(bool visible)
    {
        if (FApp.World == null)
        {
            return;
        }

        foreach (FDungeonMapMarkerInfo markerInfo in DungeonMapMarkerUnits)
        {
            FUnit unit = FApp.World.GetUnitByUniqueName(markerInfo.Name);
            if (unit != null)
            {
                bool visibilitySet = visible;
                if (visible)
                {
                    FContext testContext = null;
                    if (FApp.World == null)
                        testContext = new FContext();
                    else
                        testContext = FApp.World.CreateContext();

                    if (testContext == null || !markerInfo.CheckRequirements(testContext))
                    {
                        visibilitySet = false;
                    }
                }

                // Units tagged as in-world quest markers get the side-quest icon for errands and
                // the main quest icon otherwise, whether the marker is being shown or hidden.
                if (unit.IsTag(FSimTagManager.QuestInWorldMarkerTagID))
                {
                    if (Errand == true)
                    {
                        unit.DungeonMapIcon = "SideQuestIndicator.png";
                    }
                    else
                    {
                        unit.DungeonMapIcon = "QuestIndicator.png";
                    }
                }

                unit.DungeonMapMarkerVisible = visibilitySet;
            }
        }

        // World-map marker units get the FXQuest prefab attached over their heads when shown, and
        // the overhead attachment removed when hidden; their requirements are not checked here.
        foreach (FWorldMapMarkerInfo markerInfo in WorldMapMarkerUnits)
        {
            FUnit unit = FApp.World.GetUnitByUniqueName(markerInfo.UnitName);
            if (unit != null)
            {
                if (visible)
                {
                    unit.AddOverHeadAttachment("Prefabs/FX/FXQuest");
                }
                else
                {
                    unit.RemoveOverHeadAttachment();
                }
            }
        }
    }

    /// <summary>
    /// Returns an empty string when there is no context or complete trigger; otherwise the complete
    /// trigger builds the requirement detail text using the given prefix.
    /// </summary>
    public string GetCompletionDetails(FContext context, string detailStringPrefix)
    {
        if (context == null || CompleteTrigger == null)
            return "";

        return CompleteTrigger.GetRequirementDetails(context, detailStringPrefix);
    }
}
