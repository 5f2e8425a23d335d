/*
 * Static registry of named colours, filled from XML files or Set calls; a later entry with the
 * same name overwrites an earlier one. It also builds colour-tag markup by hex or by name,
 * including signed stat deltas for comparing a value against its default.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class FColorNames
{
    protected static Dictionary<string, Color> mColors = new Dictionary<string, Color>();

    public static void AddColorsXml(string filename)
    {
        XmlElement root = FUtil.LoadXmlAsset(filename);
        if (root == null)
        {
            return;
        }

        foreach (XmlElement crd in root.Elements())
        {
            string name = crd.GetAttrib("Name");
            string hexString = crd.GetAttrib("Hex");
            // Entries without a Hex attribute are skipped.
            if (!string.IsNullOrEmpty(hexString))
            {
                Color c = FUtil.ColorFromHex(hexString);
                mColors[name] = c;
            }
        }
    }

    public static void Set(string name, Color color)
    {
        mColors[name] = color;
    }

    public static void Set(string name, string hex)
    {
        mColors[name] = FUtil.ColorFromHex(hex);
    }

    /// <summary>
    /// Unknown names fall back to white; TryGet lets callers tell a missing name apart.
    /// </summary>
    public static Color Get(string name)
    {
        Color c;
        if (!mColors.TryGetValue(name, out c))
        {
            return Color.white;
        }

        return c;
    }

    public static bool TryGet(string name, out Color color)
    {
        return mColors.TryGetValue(name, out color);
    }

    public static string CreateCompareString(int currentValue, int defaultValue)
    {
        return (currentValue.ToString() + CreateCompareStringDelta(currentValue, defaultValue));
    }

    /// <summary>
    /// Equal values give an empty string, so CreateCompareString returns just the number. Current 7
    /// with default 5 gives " (+2)" tagged UI.BetterStat. Current 3 with default 5 gives " (-2)"
    /// tagged UI.WorseStat, where the minus comes from the negative difference itself.
    /// </summary>
    public static string CreateCompareStringDelta(int currentValue, int defaultValue)
    {
        if (currentValue == defaultValue)
        {
            return "";
        }

        string s = "";
        if (currentValue < defaultValue)
        {
            s = ColorizeWithColorName(" (" + (currentValue - defaultValue).ToString() + ")", "UI.WorseStat");
        }
        else
        {
            s = ColorizeWithColorName(" (+" + (currentValue - defaultValue).ToString() + ")", "UI.BetterStat");
        }

        return s;
    }

    public static string ColorizeWithHex(string r, string colorString)
    {
        return "<color hex='" + colorString + "'>" + r + "</color>";
    }

    public static string ColorizeWithColorName(string r, string colorString)
    {
        return "<color name='" + colorString + "'>" + r + "</color>";
    }
}
