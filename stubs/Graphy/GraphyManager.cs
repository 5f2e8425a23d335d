// Stand-in for Tayx.Graphy.GraphyManager, the frame-rate overlay: a plain holder that keeps
// whether it is shown and draws nothing.
using Tayx.Graphy.Utils;

namespace Tayx.Graphy
{
	public class GraphyManager : G_Singleton<GraphyManager>
	{
		public bool IsActive { get; private set; } = true;

		public void Enable()
		{
			IsActive = true;
		}

		public void Disable()
		{
			IsActive = false;
		}
	}
}
