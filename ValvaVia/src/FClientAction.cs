/*
 * Parses one client action record from an XML element into typed properties, and rejects the
 * record once a required attribute is missing, empty, too long or unparseable. LoadXml fills the
 * properties in order: DBID and key, then Name and DisplayName, then Category, then the type that
 * belongs to that category. It logs and returns false at the first failed check, so a failed
 * object is left partly filled. The category decides which extra attribute is read: FTUE steps and
 * meta-game events each need their own enum, a few categories need nothing, and any other category
 * is refused.
 */
using UnityEngine;
using System.Xml;
using Rewired;

public class FClientAction
{
    public int DBID { get; set; }
    public string ClientActionKey { get; set; }
    public string Name { get; set; }
    public string DisplayName { get; set; }
    public FClientActionCategory Category { get; set; }
    public FFTUEStepType FTUEStepType { get; set; }
    public FMetaGameActionType MetaGameActionType { get; set; }

    public bool LoadXml(XmlElement root)
    {
        // -1 is passed as the default, so a result of -1 fails the check below, as does 0 or any
        // other negative DBID.
        DBID = root.GetAttrib("DBID", -1);
        if (DBID <= 0)
        {
            FCoreUtil.Error("FClientAction.DBID is <= 0!");
            return false;
        }
        // The key is the DBID as text, so DBID 42 gives ClientActionKey "42".
        ClientActionKey = DBID.ToString();

        Name = root.GetAttrib("Name", "");
        if (string.IsNullOrEmpty(Name))
        {
            FCoreUtil.Error("FClientAction.Name is null or empty!");
            return false;
        }

        DisplayName = root.GetAttrib("DisplayName", "");
        if (string.IsNullOrEmpty(DisplayName))
        {
            FCoreUtil.Error("FClientAction.DisplayName is null or empty!");
            return false;
        }
        // A DisplayName of up to 30 characters passes; a 31-character one is refused.
        if (DisplayName.Length > 30)
        {
            FCoreUtil.Error("FClientAction.DisplayName {0} must be < 30 characters due to redshift limit, but is {1} characters!",
                DisplayName, DisplayName.Length);
            return false;
        }
     
        // The default "None" parses to FClientActionCategory.None, which the check after parsing
        // rejects, so a usable category attribute is in effect required.
        string clientActionCategoryName = root.GetAttrib("Category", "None");
        if (string.IsNullOrEmpty(clientActionCategoryName))
        {
            FCoreUtil.Error("FClientAction.clientActionCategoryName is null or empty!");
            return false;
        }
        FClientActionCategory catEnum = FClientActionCategory.None;
        if (!FEnum.TryParse(clientActionCategoryName, ref catEnum))
        {
            FCoreUtil.Error("FClientAction.clientActionCategoryName {0} could not be parsed to an FClientActionCategory!",
                clientActionCategoryName);
            return false;
        }
        Category = catEnum;

        if (Category == FClientActionCategory.None)
        {
            FCoreUtil.Error("FClientAction.Category == FClientActionCategory.None!");
            return false;
        }

        // Both type fields are reset first, so categories that do not read them leave them at
        // None.
        FTUEStepType = FFTUEStepType.None;
        MetaGameActionType = FMetaGameActionType.None;

        if (Category == FClientActionCategory.FTUEStep)
        {
            // Unlike Category, the default "None" is accepted here, so an FTUE step may load with
            // FTUEStepType None.
            string ftueEnumString = root.GetAttrib("FTUEStepType", "None");
            if (string.IsNullOrEmpty(ftueEnumString)) {
                FCoreUtil.Error("FClientAction.ftueStepType is null or empty!");
                return false;
            }

            FFTUEStepType ftueStepTypeEnum = FFTUEStepType.None;
            if (!FEnum.TryParse(ftueEnumString, ref ftueStepTypeEnum))
            {
                FCoreUtil.Error("FClientAction.FTUEStepType {0} could not be parsed to an FFTUEStepType!", ftueEnumString);
                return false;
            }
            FTUEStepType = ftueStepTypeEnum;
        }
        else if (Category == FClientActionCategory.MetaGameEvent)
        {
            string metaGameEventEnumString = root.GetAttrib("MetaGameActionType", "None");
            if (string.IsNullOrEmpty(metaGameEventEnumString))
            {
                FCoreUtil.Error("FClientAction.metaGameActionType is null or empty!");
                return false;
            }

            FMetaGameActionType metaGameActionTypeEnum = FMetaGameActionType.None;
            if (!FEnum.TryParse(metaGameEventEnumString, ref metaGameActionTypeEnum))
            {
                FCoreUtil.Error("FClientAction.MetaGameActionType {0} could not be parsed to an FMetaGameActionType!", metaGameEventEnumString);
                return false;
            }
            MetaGameActionType = metaGameActionTypeEnum;
        }
        else if (Category == FClientActionCategory.DynamicHint
            || Category == FClientActionCategory.TechEvent)
        {
            //no constraints here
        }
        else if(
             Category == FClientActionCategory.PostDragError
             || Category == FClientActionCategory.SummonCardError
             || Category == FClientActionCategory.ShowError
            )
        {

        }
        else
        {
            // Any category not handled above fails the load, so a new category value needs its own
            // branch here before records that use it can load.
            FCoreUtil.Error("FClientAction.Category is unsupported type!");
            return false;
        }
     
        return true;
    }
}
