/*
 * Holds the volume and pitch ranges and 3D attenuation settings read from a sound XML element, and
 * returns a random volume or pitch within its range scaled by a parent value.
 */
using System.Xml;
using UnityEngine;

public class FSoundPlaybackInfo
{
    public float MinVolume = 1;
    public float MaxVolume = 1;
    public float MinPitch = 1;
    public float MaxPitch = 1;

    public float MinAttenuateDistance = 1;
    public float MaxAttenuateDistance = 1.5f;
    public bool InWorld = true;

    /// <summary>
    /// A single Volume attribute sets both bounds, then MinVolume or MaxVolume override one side,
    /// so Volume="0.5" MaxVolume="0.8" gives 0.5 to 0.8. Reversed bounds are swapped, and pitch
    /// follows the same rules.
    /// </summary>
    public void LoadXml(XmlElement xmlRoot)
    {
        float zVolume;
        if(FParse.TryParseFloat(xmlRoot.GetAttribute("Volume"), out zVolume))
        {
            MinVolume = zVolume;
            MaxVolume = zVolume;
        }
        MinVolume = xmlRoot.GetAttrib("MinVolume", MinVolume);
        MaxVolume = xmlRoot.GetAttrib("MaxVolume", MaxVolume);

        if (MinVolume > MaxVolume)
            FCoreUtil.Swap(ref MinVolume, ref MaxVolume);

        float zPitch;
        if (FParse.TryParseFloat(xmlRoot.GetAttribute("Pitch"), out zPitch))
        {
            MinPitch = zPitch;
            MaxPitch = zPitch;
        }
        MinPitch = xmlRoot.GetAttrib("MinPitch", MinPitch);
        MaxPitch = xmlRoot.GetAttrib("MaxPitch", MaxPitch);

        if (MinPitch > MaxPitch)
            FCoreUtil.Swap(ref MinPitch, ref MaxPitch);

        InWorld = xmlRoot.GetAttrib("InWorld", InWorld);
        // Missing attenuation attributes reset to 1.5 and 1 rather than keeping the current
        // values.
        MaxAttenuateDistance = xmlRoot.GetAttrib("MaxAttenuateDistance", 1.5f);
        MinAttenuateDistance = xmlRoot.GetAttrib("MinAttenuateDistance", 1f);
    }

    public float GetVolume(float parentVolume)
    {
        return FRandom.Generic.RangeFloat(MinVolume, MaxVolume) * parentVolume;
    }

    public float GetPitch(float parentPitch)
    {
        return FRandom.Generic.RangeFloat(MinPitch, MaxPitch) * parentPitch;
    }
}
