/// <summary>
/// Implementers receive the tag, loop and end callbacks of an FAnimDef played by an FAnimRunner.
/// </summary>
public interface IAnimTagResponder
{
	void FireTag(FAnimTag tag, int actionID);

	void FireLoopTag(int actionID);

	void FireEndTag(int actionID);
}
