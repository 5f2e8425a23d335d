/// <summary>
/// Reports width and height from Extents, running SafeUpdateConstraints before each read.
/// </summary>
public class FDimNode : FNode
{
	public override float Width { get { SafeUpdateConstraints(); return Extents.width; } }
	public override float Height { get { SafeUpdateConstraints(); return Extents.height; } }

	public FDimNode () {}
	public FDimNode (string name) : base(name) {}
}
