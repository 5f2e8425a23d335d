/// <summary>
/// Receives callbacks from an FAnimation for a fired tag, a loop and its end, each carrying an
/// action ID.
/// </summary>
public interface IAnim2DTagResponder
{
    void FireTag(FAnimation animation, FAnimTag tag, int actionID);

    void FireLoopTag(FAnimation animation, int actionID);

    void FireEndTag(FAnimation animation, int actionID);
}
