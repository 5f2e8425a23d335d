using System.Xml;


/// <summary>
/// Updates quest markers on the map page based on the current quest
/// status.  This is done by calling RefreshActiveQuestMarkers() on
/// the player's quest manager.
/// </summary>
public class FEffectUpdateQuestMarkers : FEffect<FContext>
{
  public FEffectUpdateQuestMarkers() : base() { }


  /// <summary>
  /// Reads no attributes and skips the base loader, so this effect always loads successfully.
  /// </summary>
  public override bool LoadXml(XmlElement root)
  {
    return true;
  }

  protected override void DeepCopyData(FEffect<FContext> effect)
  {
    base.DeepCopyData(effect);
  }



  /// <summary>
  /// Always reports success, even when no quest manager exists and nothing is refreshed.
  /// </summary>
  public override bool Apply(FContext context)
  {
    if (FApp.PlayerMeta != null && FApp.PlayerMeta.PlayerQuestManager != null)
      FApp.PlayerMeta.PlayerQuestManager.RefreshActiveQuestMarkers();

    return true;
  }
}
