/*
 * Defines achievements loaded from XML that each listen for one kind of game event and report
 * themselves to FAchievementManager.Complete when the event meets their criteria. The base LoadXml
 * reads the shared Name and platform ID, then calls the virtual LoadXmlInternal, where each
 * subclass reads its own attributes and subscribes its handler. Each subclass subscribes only
 * after its own checks pass, so an achievement that fails validation never receives events.
 */
using System.Collections.Generic;
using System.Xml;

using ValvaVia;

public abstract class FAchievement
{
  public string Name { get; protected set; }

  public FAchievementPlatformID PlatformID { get; protected set; }

  
  /// <summary>
  /// Name and the platform ID are checked first, so a failure returns false before LoadXmlInternal
  /// runs and before any event subscription happens.
  /// </summary>
  public bool LoadXml(XmlElement root)
  {
    Name = root.GetAttrib("Name");
    if (string.IsNullOrEmpty(Name))
    {
      root.Fail("Achievement is missing Name field");
      return false;
    }

    // This is null when no platform manager is set or when the platform ID's own XML load fails;
    // either case rejects the achievement.
    PlatformID = FAchievementManager.CreateAchievementPlatformID(root);
    if (PlatformID == null)
      return false;

    return LoadXmlInternal(root);
  }

  /// <summary>
  /// The default accepts any element. Subclasses override it to read their attributes and hook
  /// their event.
  /// </summary>
  public virtual bool LoadXmlInternal(XmlElement root)
  {
    return true;
  }
}

public class FAchievementCompleteQuest : FAchievement
{
  /// <summary>
  /// A set, so a quest named both by the QuestName attribute and by a Quest child element is stored
  /// only once.
  /// </summary>
  public HashSet<FProtoQuest> ProtoQuests { get; protected set; } = new HashSet<FProtoQuest>();
  public bool RequireNGP;


  public override bool LoadXmlInternal(XmlElement root)
  {
    // Quests may come from the QuestName attribute, from Quest child elements, or from both, and
    // all of them are merged into ProtoQuests.
    string questName = root.GetAttrib("QuestName");
    if (!string.IsNullOrEmpty(questName))
      AddQuest(questName, root);

    // The current field value (false) is the default, so the attribute is optional.
    RequireNGP = root.GetAttrib("RequireNGP", RequireNGP);

    foreach (XmlElement element in root.Elements())
    {
      if (element.Name == "Quest")
      {
        questName = element.GetAttrib("Name");
        AddQuest(questName, element);
      }
    }

    if (ProtoQuests.Count <= 0)
    {
      root.Fail("No quests specified");
      return false;
    }

    // The handler is subscribed only once at least one quest is present.
    FPlayerQuestManager.QuestCompletedAction += OnQuestCompleted;

    return true;
  }


  /// <summary>
  /// Example: with quests A and B listed, completing A alone returns inside the loop because B is
  /// not done yet. Completing B later finds both done and reports the achievement.
  /// </summary>
  protected void OnQuestCompleted(int questDBID)
  {
    FProtoQuest completedProto = FMeta.QuestManager.GetProtoQuestByDBID(questDBID);
    if (completedProto == null)
      return;

    // only interested in quests we've specified
    if (!ProtoQuests.Contains(completedProto))
      return;

    if (RequireNGP)
    {
      // player needs to be in NGP
      if (FApp.PlayerMeta == null || !FApp.PlayerMeta.IsNewGamePlus)
        return;
    }

    // With a single listed quest, the Contains check above already proves it is the one just
    // completed.
    if (ProtoQuests.Count > 1)
    {
      // we need to have completed all the quests listed
      FPlayerQuestManager questManager = FApp.PlayerMeta?.PlayerQuestManager;
      if (questManager == null)
        return;

      foreach (FProtoQuest proto in ProtoQuests)
      {
        if (!questManager.HasCompletedQuest(proto))
          return;
      }
    }
    
    FAchievementManager.Complete(this);
  }


  protected void AddQuest(string questName, XmlElement element)
  {
    FProtoQuest quest = FMeta.QuestManager.GetProtoQuest(questName, true);
    if (quest == null)
    {
      element.Fail("ProtoQuest " + questName + " does not exist");
    }
    ProtoQuests.Add(quest);
  }
}

public class FAchievementCraftItem : FAchievement
{
  /// <summary>
  /// -1 means no tag filter.
  /// </summary>
  public int TagID { get; protected set; } = -1;


  public override bool LoadXmlInternal(XmlElement root)
  {
    string tagName = root.GetAttrib("Tag");
    // Tag is optional here. Without it, the first crafted item of any kind completes the
    // achievement.
    if (!string.IsNullOrEmpty(tagName))
    {
      TagID = FSimTagManager.GetTagID(tagName);
      if (TagID < 0)
      {
        root.Fail("'" + tagName + "' is not a valid tag name");
        return false;
      }
    }

    FCraftingManager.OnCraftedAction += OnCraftedItem;
    return true;
  }


  protected void OnCraftedItem(FProtoUnit item)
  {
    if (TagID >= 0 &&
        !item.IsTag(TagID))
      return;   // item does not meet our requirements

    FAchievementManager.Complete(this);
  }
}

public class FAchievementHacking : FAchievement
{
  public int TagID { get; protected set; } = -1;


  public override bool LoadXmlInternal(XmlElement root)
  {
    string tagName = root.GetAttrib("Tag");
    if (string.IsNullOrEmpty(tagName))
    {
      root.Fail("No Tag specified");
      return false;
    }

    TagID = FSimTagManager.GetTagID(tagName);
    if (TagID < 0)
    {
      root.Fail("'" + tagName + "' is not a valid tag name");
      return false;
    }

    // The handler is registered only when the tag resolves.
    FPromptHackingMinigame.AddOnHackingComplete(OnHackingComplete);
    return true;
  }


  protected void OnHackingComplete(FUnit unit, ePromptBoolResult success)
  {
    if (success != ePromptBoolResult.Success)
      return;   // did not successfully hack

    // Both a successful hack and a target carrying the tag are required.
    if (unit == null || !unit.IsTag(TagID))
      return;   // unit does not meet our requirements

    FAchievementManager.Complete(this);
  }
}

public class FAchievementInventoryCount : FAchievement
{
  public int TagID { get; protected set; }
  public int Count { get; protected set; }


  public override bool LoadXmlInternal(XmlElement root)
  {
    string tagName = root.GetAttrib("Tag");
    if (string.IsNullOrEmpty(tagName))
    {
      root.Fail("No Tag specified");
      return false;
    }
    
    TagID = FSimTagManager.GetTagID(tagName);
    if (TagID < 0)
    {
      root.Fail("'" + tagName + "' is not a valid tag name");
      return false;
    }

    // The -1 default makes a missing Count fail the check below, the same as zero or a negative
    // value.
    Count = root.GetAttrib("Count", -1);
    if (Count <= 0)
    {
      root.Fail("Invalid count");
      return false;
    }


    FPlayerMeta.AddOnInventoryChanged(OnInventoryChanged);

    return true;
  }


  protected void OnInventoryChanged(FInventory inventory, FProtoUnit item, int amount, bool fromLoad)
  {
    // Inventory restored from a save is ignored, so loading a game does not report the
    // achievement.
    if (fromLoad)
      return;

    if (!item.IsTag(TagID))
      return;   // don't care about these

    // This compares the total held across the tag, not the amount changed. Example: with Count 3
    // and 2 tagged items held, gaining 1 makes the total 3 and reports the achievement.
    if (inventory.GetQuantityByTag(TagID) < Count)
      return;   // not enough items yet

    // if it gets to this point, we've gotten enough items, so win!
    FAchievementManager.Complete(this);
  }
}
