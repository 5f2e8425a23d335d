/*
 * Holds tunable game-wide values, seeded by the initializers below and overwritten from a settings
 * XML. LoadXml walks the root's child elements and, by element name, reads the matching attributes
 * into fields. Each read passes the field's current value as its fallback, so an attribute that is
 * left out keeps the value already there. The DifficultyInfo element also carries Easy, Normal and
 * Hard children, which FDifficultySpecifics objects parse, and GetDifficultySpecifics maps a
 * difficulty level to one of those three.
 */
using UnityEngine;
using System.Xml;

/// <summary>
/// Holds per-difficulty cooldown values; FGameVariables keeps one instance each for Easy, Normal
/// and Hard.
/// </summary>
public class FDifficultySpecifics
{
    public float MedkitCooldown { get; protected set; }
    public float CoffeeCooldown { get; protected set; }

    /// <summary>
    /// A null element returns false and leaves both values alone. Attributes missing from the
    /// element keep their current values, which start at 0.
    /// </summary>
    public bool LoadXml(XmlElement root)
    {
        if (root == null)
            return false;
        
        MedkitCooldown = root.GetAttrib("MedkitCooldown", MedkitCooldown);
        CoffeeCooldown = root.GetAttrib("CoffeeCooldown", CoffeeCooldown);

        return true;
    }
}

public class FGameVariables
{
    protected string mFilename;
    /// <summary>
    /// These initializers are the values in force until LoadXml runs, and whenever the XML leaves
    /// the attribute out.
    /// </summary>
    public float GemsPerMinute = 10000000f;
    public int MaxDailyGold = 2000;
    public int DuelChestWinBonusPoints = 10;
    public float CelebrateTime = 0.1f;
    public float FirstInputBlock = 0.5f;
    public float SecondInputBlock = 0.2f;
    public int MaxMoney = 9999;
    public float GlobalDamageMultiplier = 1f;
    public float BuddyDamageMultiplier = 1f;
    public bool ClickHoldAutoAttack = false;
    public float AutoAttackInterval = 0.1f;
    public bool CollectCombatResourcesAtMax = false;
    public bool AltSteeringAlongObstructions = false;
    public bool PatherWaypointSmoothing = false;
    public float TargetFacingPriorityBonusMultiplier = 1f;
    public float TargetFacingPriorityBonusExponent = 1f;
    public float TargetProximityPriorityBonusMultiplier = 1f;
    public float TargetProximityPriorityBonusExponent = 1f;
    public float VerticalScreenSpaceHintingBonusRange = 0f;
    public float EasyHealthMultiplier = 0.75f;
    public float EasyDamageMultiplier = 0.75f;
    public float HardHealthMultiplier = 1.25f;
    public float HardDamageMultiplier = 1.25f;

    /// <summary>
    /// All three instances are created up front, so GetDifficultySpecifics returns a usable object
    /// even when the XML has no DifficultyInfo element.
    /// </summary>
    public FDifficultySpecifics DifficultySpecificsEasy = new FDifficultySpecifics();
    public FDifficultySpecifics DifficultySpecificsNormal = new FDifficultySpecifics();
    public FDifficultySpecifics DifficultySpecificsHard = new FDifficultySpecifics();

    // Camera Parameters
    public float CameraLerpMultiplier { get; set; }
    /// <summary>
    /// Like CameraLerpMultiplier, the camera properties have no initializer, so they keep their
    /// type's default value until a CameraParameters element sets them.
    /// </summary>
    public float CamScrollMultiplier { get; set; }
    public float CamScrollLerpMultiplier { get; set; }
    public FPoint2 CamZoneBounds { get; set; }
    public FPoint2 CamZoneBoundsWidescreen { get; set; }

    // Time Score
    public float TimeScoreDecayPerSecond { get; protected set; }

    /// <summary>
    /// Unknown element names are skipped. A section that appears twice is applied twice, so its
    /// later values win. This method always returns true.
    /// </summary>
    public bool LoadXml(XmlElement root)
    {
        foreach (XmlNode child in root.ChildNodes)
        {
            if (child.NodeType == XmlNodeType.Element)
            {
                XmlElement element = child as XmlElement;
                if (child.Name == "CameraParameters")
                {
                    CameraLerpMultiplier = element.GetAttrib("CameraLerpMultiplier", CameraLerpMultiplier);
                    CamZoneBounds = element.GetAttrib("CamZoneBounds", CamZoneBounds);
                    CamZoneBoundsWidescreen = element.GetAttrib("CamZoneBoundsWidescreen", CamZoneBoundsWidescreen);
                    CamScrollMultiplier = element.GetAttrib("CamScrollMultiplier", CamScrollMultiplier);
                    CamScrollLerpMultiplier = element.GetAttrib("CamScrollLerpMultiplier", CamScrollLerpMultiplier);
                }
                else if(child.Name == "ConversionRates")
                {
                    GemsPerMinute = element.GetAttrib("GemsPerMinute", GemsPerMinute);
                }
                else if (child.Name == "GoldTrickle")
                {
                    MaxDailyGold = element.GetAttrib("MaxDailyGold", MaxDailyGold);
                }
                else if (child.Name == "DuelChests")
                {
                    // The XML attribute here is WinBonusPoints, which differs from the field name.
                    DuelChestWinBonusPoints = element.GetAttrib("WinBonusPoints", DuelChestWinBonusPoints);
                }
                else if (child.Name == "PickupCelebration")
                {
                    CelebrateTime = element.GetAttrib("CelebrateTime", CelebrateTime);
                }
                else if (child.Name == "ConversationDialog")
                {
                    FirstInputBlock = element.GetAttrib("FirstInputBlock", FirstInputBlock);
                    SecondInputBlock = element.GetAttrib("SecondInputBlock", SecondInputBlock);
                }
                else if (child.Name == "MaxMoney")
                {
                    // The value comes from the Amount attribute of the MaxMoney element.
                    MaxMoney = element.GetAttrib("Amount", MaxMoney);
                }
                else if (child.Name == "Combat")
                {
                    GlobalDamageMultiplier = element.GetAttrib("GlobalDamageMultiplier", GlobalDamageMultiplier);
                    BuddyDamageMultiplier = element.GetAttrib("BuddyDamageMultiplier", BuddyDamageMultiplier);
                    ClickHoldAutoAttack = element.GetAttrib("ClickHoldAutoAttack", ClickHoldAutoAttack);
                    AutoAttackInterval = element.GetAttrib("AutoAttackInterval", AutoAttackInterval);
                }
                else if (child.Name == "Loot")
                {
                    CollectCombatResourcesAtMax = element.GetAttrib("CollectCombatResourcesAtMax", CollectCombatResourcesAtMax);
                }
                else if (child.Name == "Movement")
                {
                    AltSteeringAlongObstructions = element.GetAttrib("AltSteeringAlongObstructions", AltSteeringAlongObstructions);
                    PatherWaypointSmoothing = element.GetAttrib("PatherWaypointSmoothing", PatherWaypointSmoothing);
                }
                else if (child.Name == "Targeting")
                {
                    TargetFacingPriorityBonusMultiplier = element.GetAttrib("TargetFacingPriorityBonusMultiplier", TargetFacingPriorityBonusMultiplier);
                    TargetFacingPriorityBonusExponent = element.GetAttrib("TargetFacingPriorityBonusExponent", TargetFacingPriorityBonusExponent);
                    TargetProximityPriorityBonusMultiplier = element.GetAttrib("TargetProximityPriorityBonusMultiplier", TargetProximityPriorityBonusMultiplier);
                    TargetProximityPriorityBonusExponent = element.GetAttrib("TargetProximityPriorityBonusExponent", TargetProximityPriorityBonusExponent);
                    VerticalScreenSpaceHintingBonusRange = element.GetAttrib("VerticalScreenSpaceHintingBonusRange", VerticalScreenSpaceHintingBonusRange);
                }
                else if (child.Name == "DifficultyInfo")
                {
                    // These multipliers are attributes of the DifficultyInfo element itself; the
                    // per-level cooldowns come from its child elements below.
                    EasyHealthMultiplier = element.GetAttrib("EasyHealthMultiplier", EasyHealthMultiplier);
                    EasyDamageMultiplier = element.GetAttrib("EasyDamageMultiplier", EasyDamageMultiplier);
                    HardHealthMultiplier = element.GetAttrib("HardHealthMultiplier", HardHealthMultiplier);
                    HardDamageMultiplier = element.GetAttrib("HardDamageMultiplier", HardDamageMultiplier);

                    // Child elements other than Easy, Normal and Hard are ignored.
                    foreach (XmlNode childDifficulty in child.ChildNodes)
                    {
                        if (childDifficulty.NodeType == XmlNodeType.Element)
                        {
                            XmlElement elementDifficulty = childDifficulty as XmlElement;
                            if (childDifficulty.Name == "Easy")
                            {
                                // elementDifficulty is non-null here because only element nodes
                                // reach this point, so LoadXml returns true in each of these three
                                // branches.
                                DifficultySpecificsEasy.LoadXml(elementDifficulty);
                            }
                            else if (childDifficulty.Name == "Normal")
                            {
                                DifficultySpecificsNormal.LoadXml(elementDifficulty);
                            }
                            else if (childDifficulty.Name == "Hard")
                            {
                                DifficultySpecificsHard.LoadXml(elementDifficulty);
                            }
                        }
                    }
                }
            }
        }

        return true;
    }

    public FDifficultySpecifics GetDifficultySpecifics(FWorld.GameDifficultyLevel difficultyLevel)
    {
        switch(difficultyLevel)
        {
            // The default label shares the Standard case, so any level other than Easy or Hard
            // gets the Normal settings.
            default:
            case FWorld.GameDifficultyLevel.Standard:                
                return DifficultySpecificsNormal;

            case FWorld.GameDifficultyLevel.Easy:
                return DifficultySpecificsEasy;
                
            case FWorld.GameDifficultyLevel.Hard:
                return DifficultySpecificsHard;
        }
    }
}
