using System;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// One step of a visual sequence, read from an element named for a SequenceTagTypes kind (such as
/// UnitAnim or Sound). Its attributes, with defines resolved, are kept by name.
/// </summary>
public class FSeqTag : GenericData
{
    protected Dictionary<string, string> mProperties = new Dictionary<string, string>();

    /// <summary>
    /// Returns null for an element that names no known tag kind.
    /// </summary>
    public static FSeqTag CreateFromXml(XmlElement element, FVisSequenceDef parent)
    {
        FSeqTag tag = Create(element);
        if (tag == null)
        {
            return null;
        }
        foreach (XmlAttribute attribute in element.Attributes)
        {
            tag.SetProperty(attribute.Name, element.GetAttribStr(attribute.Name, parent));
        }
        return tag;
    }

    /// <summary>
    /// Returns null for an element that names no known tag kind or that fails to load.
    /// </summary>
    public static FSeqTag CreateFromXml2(XmlElement element, IResolveDefines defineResolver)
    {
        FSeqTag tag = Create(element);
        if (tag == null || !tag.LoadXml2(element, defineResolver))
        {
            return null;
        }
        return tag;
    }

    protected static FSeqTag Create(XmlElement element)
    {
        SequenceTagTypes tagType;
        if (element == null || !Enum.TryParse(element.Name, out tagType) || tagType == SequenceTagTypes.Unknown)
        {
            return null;
        }
        return new FSeqTag();
    }

    public override bool SetProperty(string propName, string value)
    {
        mProperties[propName] = value;
        return true;
    }

    public FSeqTag DeepCopy()
    {
        return DeepCopy2() as FSeqTag;
    }

    public override GenericData DeepCopy2()
    {
        FSeqTag tag = base.DeepCopy2() as FSeqTag;
        tag.mProperties = new Dictionary<string, string>(mProperties);
        return tag;
    }
}
