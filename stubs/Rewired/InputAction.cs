// Stand-in for Rewired.InputAction: one action of the input data (id, name, type, category).
namespace Rewired
{
	public class InputAction
	{
		public int id { get; internal set; }
		public string name { get; internal set; }
		public string descriptiveName { get; internal set; }
		public InputActionType type { get; internal set; }
		public int categoryId { get; internal set; }
	}
}
