/*
 * Builds logic chunk prototypes from XML. FProtoPinAlias maps an alias name to a chunk name and
 * pin. FProtoLogicChunk.CreateFromXML checks the required attributes, parses the dot-separated
 * input and output pin lists, and clamps the debris trail distances. It then makes the derived
 * prototype named by Type, lets it read its own data and fills the shared fields last. DeepCopy
 * keeps the runtime type and gives the copy its own pin lists.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class FProtoPinAlias
{
    public string Name { get; protected set; } = string.Empty;
    public string ChunkName { get; protected set; } = string.Empty;
    public FPin Pin { get; protected set; }

    private FProtoPinAlias()
    {
        // private construction            
    }

    /// <summary>
    /// Any missing Name or ChunkName, or a Pin that is absent or parses to None, yields null rather
    /// than a partial alias.
    /// </summary>
    public static FProtoPinAlias CreateFromXML(XmlElement root)
    {
        if (root == null)
        {
            return null;
        }

        string alias = root.GetAttrib("Name", string.Empty);
        if (string.IsNullOrEmpty(alias))
        {
            return null;
        }

        string chunkName = root.GetAttrib("ChunkName", string.Empty);
        if (string.IsNullOrEmpty(chunkName))
        {
            return null;
        }

        FPin pin = root.GetAttribEnum<FPin>("Pin", FPin.None);
        if (pin == FPin.None)
        {
            return null;
        }

        FProtoPinAlias protoPinAlias = new FProtoPinAlias()
        {
            Name = alias,
            ChunkName = chunkName,
            Pin = pin
        };

        return protoPinAlias;
    }

    /// <summary>
    /// A null source gives null; otherwise all three fields are copied into a new instance.
    /// </summary>
    public static FProtoPinAlias Clone(FProtoPinAlias other)
    {
        FProtoPinAlias result = null;
        if (other != null)
        {
            result = new FProtoPinAlias();

            result.Name = other.Name;
            result.ChunkName = other.ChunkName;
            result.Pin = other.Pin;
        }

        return result;
    }
}

// This class represents all the parameters for other logic chunks.  It's a bit of a mess, all params are in one place.
public class FProtoLogicChunk
{
    public string Name { get; protected set; } = string.Empty;
    public string Type { get; protected set; } = "None";
    public List<FPin> InputPins { get; protected set; } = new List<FPin>();
    public List<FPin> OutputPins { get; protected set; } = new List<FPin>();
    public bool RoomPowered { get; protected set; }
    public bool RoomAlarmOn { get; protected set; }
    public float DebrisTrailMinDist { get; protected set; } = 1.0f;
    public float DebrisTrailMaxDist { get; protected set; } = 1.0f;
    public string DebrisTrailLootTable { get; protected set; }
    public float SelfDestructCountdown { get; protected set; }

    // Constructors
    public FProtoLogicChunk()
    {
    }

    /// <summary>
    /// Example: InputPins="Activate.Deactivate" and OutputPins="None" give inputs [EnableChunk,
    /// DisableChunk, Activate, Deactivate] and no outputs. Both pin attributes are required, so an
    /// empty list must be written as "None". An unknown token or a repeated pin rejects the whole
    /// element with null, and listing EnableChunk or DisableChunk explicitly counts as a repeat.
    /// </summary>
    public static FProtoLogicChunk CreateFromXML(XmlElement root)
    {
        if (root == null)
        {
            return null;
        }

        string chunkName = root.GetAttrib("Name", string.Empty);
        if (string.IsNullOrEmpty(chunkName))
        {
            return null;
        }

        string type = root.GetAttrib("Type", string.Empty);
        if (string.IsNullOrEmpty(type))
        {
            return null;
        }

        string inputPins = root.GetAttrib("InputPins", string.Empty);
        if (string.IsNullOrEmpty(inputPins))
        {
            return null;
        }

        string outputPins = root.GetAttrib("OutputPins", string.Empty);
        if (string.IsNullOrEmpty(outputPins))
        {
            return null;
        }

        List<FPin> inputPinsList = new List<FPin>();
        // add these automatically so we do not need to specify them in every chunk
        inputPinsList.Add(FPin.EnableChunk); 
        inputPinsList.Add(FPin.DisableChunk);
        {
            string[] inputTokens = inputPins.Split('.');
            for (int i = 0; i < inputTokens.Length; i++)
            {
                FPin inputPin = FEnum.Parse<FPin>(inputTokens[i], FPin.None);
                if (inputPin == FPin.None)
                {
                    // A token that parses to None is skipped only when it is literally "None"; any
                    // other unparsable token is an error.
                    if (inputTokens[i] != "None")
                    {
                        return null;
                    }
                }
                else if (inputPinsList.Contains(inputPin))
                {
                    return null;
                }
                else
                {
                    inputPinsList.Add(inputPin);
                }
            }
        }

        List<FPin> outputPinsList = new List<FPin>();
        {
            string[] outputTokens = outputPins.Split('.');
            for (int i = 0; i < outputTokens.Length; i++)
            {
                FPin outputPin = FEnum.Parse<FPin>(outputTokens[i], FPin.None);
                if (outputPin == FPin.None)
                {
                    if (outputTokens[i] != "None")
                    {
                        return null;
                    }
                }
                else if (outputPinsList.Contains(outputPin))
                {
                    return null;
                }
                else
                {
                    outputPinsList.Add(outputPin);
                }
            }
        }
        
        bool roomPowered = root.GetAttrib("RoomPowered", false);
        bool roomAlarmOn = root.GetAttrib("RoomAlarmOn", false);

        // Min is at least 0.1 and max is at least min; for example 0.05 and 0.08 become 0.1 and
        // 0.1, and with both attributes missing each is 1.0.
        float debrisTrailMinDist = Math.Max(root.GetAttrib("DebrisTrailMinDist", 1.0f), 0.1f);
        float debrisTrailMaxDist = Math.Max(root.GetAttrib("DebrisTrailMaxDist", 1.0f), debrisTrailMinDist);
        
        string debrisTrailLootTable = root.GetAttrib("DebrisTrailLootTable", null);

        string selfDestructFX = root.GetAttrib("SelfDestructFX", null);
        float selfDestructCountdown = root.GetAttrib("SelfDestructCountdown", 0.0f);

        // Create the derived type
        FProtoLogicChunk protoLogicChunk = FDerivedTypeFactory<FProtoLogicChunk>.Create(type);
        if (protoLogicChunk == null)
        {
            protoLogicChunk = new FProtoLogicChunk();
        }
        else
        {
            protoLogicChunk.LoadCustomData(root);
        }

        // These shared fields are set after LoadCustomData, so they win over anything a derived
        // class set there.
        protoLogicChunk.Name = chunkName;
        protoLogicChunk.Type = type;
        protoLogicChunk.InputPins = inputPinsList;
        protoLogicChunk.OutputPins = outputPinsList;
        protoLogicChunk.RoomPowered = roomPowered;
        protoLogicChunk.RoomAlarmOn = roomAlarmOn;
        protoLogicChunk.DebrisTrailMinDist = debrisTrailMinDist;
        protoLogicChunk.DebrisTrailMaxDist = debrisTrailMaxDist;
        protoLogicChunk.DebrisTrailLootTable = debrisTrailLootTable;
        protoLogicChunk.SelfDestructCountdown = selfDestructCountdown;

        return protoLogicChunk;
    }

    public virtual void LoadCustomData(XmlElement root)
    {
    }

    public virtual FProtoLogicChunk DeepCopy()
    {
        Type originalType = GetType();
        // The runtime type needs a public parameterless constructor, or CreateInstance throws.
        FProtoLogicChunk clone = (FProtoLogicChunk)Activator.CreateInstance(originalType);

        clone.Name = Name;
        clone.Type = Type;
        // New lists, so editing a clone's pins never changes the original's.
        clone.InputPins = new List<FPin>(InputPins);
        clone.OutputPins = new List<FPin>(OutputPins);
        clone.RoomPowered = RoomPowered;
        clone.RoomAlarmOn = RoomAlarmOn;
        clone.DebrisTrailMinDist = DebrisTrailMinDist;
        clone.DebrisTrailMaxDist = DebrisTrailMaxDist;
        clone.DebrisTrailLootTable = DebrisTrailLootTable;
        clone.SelfDestructCountdown = SelfDestructCountdown;

        return clone;
    }
}
