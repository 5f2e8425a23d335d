/*
 * Prompt logic chunk parameters: LoadCustomData builds an FProtoPrompt from the chunk's Prompt
 * child element, and DeepCopy adds a deep copy of it to the base clone.
 */
using System.Xml;
using UnityEngine;

// This class represents Prompt parameters for a single logic chunk
[SaveVersion(0)]
public class FProtoLogicChunkPrompt : FProtoLogicChunk
{
    public FProtoPrompt Prompt { get; protected set; }

    // Constructors
    public FProtoLogicChunkPrompt() : base()
    {
    }

    public override void LoadCustomData(XmlElement root)
    {
        // Without a Prompt child element, Prompt stays null.
        XmlElement node = root.GetChild("Prompt");
        if (node == null)
        {
            return;
        }

        Prompt = new FProtoPrompt();
        if (Prompt == null)
        {
            return;
        }

        Prompt.LoadXml(node);            
    }

    public override FProtoLogicChunk DeepCopy()
    {
        FProtoLogicChunkPrompt clone = base.DeepCopy() as FProtoLogicChunkPrompt;
        if (clone == null)
        {
            return null;
        }

        // A null Prompt stays null in the clone.
        clone.Prompt = (Prompt != null) ? Prompt.DeepCopy() : null;
        return clone;
    }
}
