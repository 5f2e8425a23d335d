// Stand-in for the Unity engine: MaterialPropertyBlock, a holder of per-renderer properties.
using System.Collections.Generic;

namespace UnityEngine
{
	public class MaterialPropertyBlock
	{
		internal Dictionary<string, object> mProperties = new Dictionary<string, object>();

		public void SetColor(string name, Color value) { mProperties[name] = value; }
		public void SetTexture(string name, Texture value) { mProperties[name] = value; }
	}
}
