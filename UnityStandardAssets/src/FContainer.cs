/// <summary>
/// A node that only groups other nodes.
/// </summary>
public class FContainer : FNode
{
	public FContainer(string name) : base(name)
	{
	}
}
