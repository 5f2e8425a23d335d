/*
 * Holds a named set of death presentation values: an animation, effect names, a fade delay, a tint
 * and a loot flag. The values are filled from an XML element and written to and read from
 * savegames. LoadXml passes each current value as the fallback for its attribute, so a copy made
 * by DeepCopy keeps its parent's values and takes only the attributes the element gives. The save
 * version gates the fields LoadInternal reads. Saves at version 0 leave the effect, fade and tint
 * fields at their defaults.
 */
using TorneVik;
using System;
using System.Xml;
using UnityEngine;

[SaveVersion(1)]
public class FDeathParams : ISaveRef
{
  public FDeathParams() {}

  public FDeathParams( int id )
  {
    ID = id;
  }

  public int ID { get; protected set; }
  public string Name { get; protected set; }
  public bool AllowsLoot { get { return mAllowsLoot; } set { mAllowsLoot = value; } }
      
  // Death FX
  public string DeathAnim { get; protected set; }
  public string DeathStartFX { get; protected set; }
  public string DeathFadeDelayFX { get; protected set; }
  public string OverrideDeathFX { get; protected set; }
  protected bool mAllowsLoot = true;
  public float DeathFadeDelayOverride { get; protected set; } = -1;
  public Color DeathTintColor { get; protected set; } = Color.white;

  public static FDeathParams CreateFromXml( XmlElement root, int id )
  {
    var item = new FDeathParams(id);
    if (item.LoadXml(root) == false)
      return null;
    return item;
  }

  public bool LoadXml( XmlElement root )
  {
    Name = root.GetAttrib("Name", Name);
    DeathAnim = root.GetAttrib("DeathAnim", DeathAnim);
    DeathStartFX = root.GetAttrib("DeathStartFX", DeathStartFX);
    DeathFadeDelayFX = root.GetAttrib("DeathFadeDelayFX", DeathFadeDelayFX);
    OverrideDeathFX = root.GetAttrib("OverrideDeathFX", OverrideDeathFX);
    AllowsLoot = root.GetAttrib("AllowsLoot", AllowsLoot);
    DeathFadeDelayOverride = root.GetAttrib("DeathFadeDelayOverride", DeathFadeDelayOverride);

    var deathTintColor = root.GetAttrib("DeathTintColor");
    // A blank or whitespace-only tint leaves the current tint in place (white, or a parent's tint
    // in a copy); otherwise the text is parsed as a hex color.
    if (string.IsNullOrEmpty(deathTintColor) == false && deathTintColor.Trim().Length > 0)
      DeathTintColor = FUtil.ColorFromHex(deathTintColor);

    // Returns true in every case, so CreateFromXml does not return null through this path.
    return true;
  }

  public FDeathParams DeepCopy( int newID )
  {
    // Copies every loaded value; only the ID changes, to newID.
    return new FDeathParams(newID)
    {
      Name = Name,
      AllowsLoot = AllowsLoot,
      DeathStartFX = DeathStartFX,
      DeathFadeDelayFX = DeathFadeDelayFX,
      DeathAnim = DeathAnim,
      DeathFadeDelayOverride = DeathFadeDelayOverride,
      OverrideDeathFX = OverrideDeathFX,
      DeathTintColor = DeathTintColor,
    };
  }

  public void SaveInternal( FSavegameWriter writer )
  {
    writer.Write(ID);
    writer.WriteNullableString(Name);
    // Field order here must match LoadInternal exactly, because the reader has no field names to
    // go by.
    writer.Write(mAllowsLoot);
    writer.WriteNullableString(DeathAnim);
    writer.WriteNullableString(DeathStartFX);
    writer.WriteNullableString(DeathFadeDelayFX);
    writer.WriteNullableString(OverrideDeathFX);
    writer.Write(DeathFadeDelayOverride);
    writer.Write(DeathTintColor);
  }

  public void LoadInternal( FSavegameReader reader )
  {
    // This is the SaveVersion recorded in the save for this type, not the version of the running
    // code.
    var version = reader.GetVersion(typeof(FDeathParams));
    ID = reader.ReadInt();
    Name = reader.ReadNullableString();
    mAllowsLoot = reader.ReadBool();
    DeathAnim = reader.ReadNullableString();

    // A version 0 save stops after DeathAnim, so the later fields keep their constructor defaults:
    // a fade override of -1 and a white tint.
    if (version > 0)
    {
      DeathStartFX = reader.ReadNullableString();
      DeathFadeDelayFX = reader.ReadNullableString();
      OverrideDeathFX = reader.ReadNullableString();
      DeathFadeDelayOverride = reader.ReadFloat();
      DeathTintColor = reader.ReadColor();
    }
  }

}
