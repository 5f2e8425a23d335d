using System;
using System.Collections.Generic;
using System.Xml;


/// <summary>
/// Orders the target unit to do work on another unit. Units are chosen
/// based on the specified tag. If more than one unit is located with 
/// the target tag, one and only one is chosen. If Randomize is true, 
/// then the unit is chosen at random, otherwise, the first is returned.
/// </summary>
public class FEffectWorkOnUnit : FEffect<FContext>
{
  public string TargetTag { get; protected set; }
  public bool Randomize { get; protected set; }


  public override bool LoadXml(XmlElement root)
  {
    if (!base.LoadXml(root))
      return false;

    // Both attributes default to their current values; TargetTag stays null when never set.
    TargetTag = root.GetAttrib("TargetTag", TargetTag);
    Randomize = root.GetAttrib("Randomize", Randomize);
    return true;
  }

  protected override void DeepCopyData(FEffect<FContext> effect)
  {
    base.DeepCopyData(effect);

    FEffectWorkOnUnit targetClassEffect = (FEffectWorkOnUnit)effect;
    targetClassEffect.TargetTag = TargetTag;
    targetClassEffect.Randomize = Randomize;
  }

  public override bool Apply(FContext context)
  {
    if (context == null || context.Target == null || context.World == null)
      return false;

    List<FUnit> units = new List<FUnit>();
    // Searches only units visible to the context's player that match TargetTag.
    context.World.GetUnitsByTags(context.Player, null, new FTargetTags(TargetTag), null, false, units);
    if (units.Count <= 0)
      return false;

    // Without Randomize the first unit found is always used.
    int index = 0;
    if (Randomize)
      index = FRandom.Generic.RangeIntExclusive(0, units.Count);

    // A null result from DoWork means the order was refused and the effect fails.
    if (context.Target.DoWork(context.World.GetAndIncrementNextCommandID(), units[index]) == null)
      return false;

    return true;
  }
}
