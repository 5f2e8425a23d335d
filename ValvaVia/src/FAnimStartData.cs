/// <summary>
/// Holds information about an animation system's start, which is saved and used
/// to resume an AnimationSystem in the state it was saved in.  Mostly used by
/// the Hack animation, but could be useful for resuming anything depending on
/// state of animation.
/// </summary>
[SaveVersion(0)]
public class FAnimStartData : ISaveRef
{
  public int AnimType { get; set; }
  public bool Loop { get; set; }
  /// <summary>
  /// Null means no saved frame to resume from.
  /// </summary>
  public int? StartFrame { get; set; }

  /// <summary>
  /// Reads must follow the same order as the writes: type, loop, then the nullable start frame.
  /// </summary>
  public void SaveInternal(FSavegameWriter writer)
  {
    writer.Write(AnimType);
    writer.Write(Loop);
    writer.Write(StartFrame);
  }

  public void LoadInternal(FSavegameReader reader)
  {
    AnimType = reader.ReadInt();
    Loop = reader.ReadBool();
    StartFrame = reader.ReadNullableInt();
  }
}
