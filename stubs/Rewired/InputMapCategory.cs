// Stand-in for Rewired.InputMapCategory: a named category that controller maps belong to.
namespace Rewired
{
	public class InputMapCategory
	{
		public int id { get; internal set; }
		public string name { get; internal set; }
		public string descriptiveName { get; internal set; }
		public bool userAssignable { get; internal set; } = true;
	}
}
