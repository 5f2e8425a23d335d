// Stand-in for the Unity engine: Rendering.RenderTargetIdentifier, names a render target.
using UnityEngine;

namespace UnityEngine.Rendering
{
	/// <summary>
	/// Holds only a builtin type or a name ID, with no mip or slice.
	/// </summary>
	public struct RenderTargetIdentifier
	{
		BuiltinRenderTextureType mType;
		int mNameID;

		public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type)
		{
			return new RenderTargetIdentifier { mType = type, mNameID = -1 };
		}

		public static implicit operator RenderTargetIdentifier(int nameID)
		{
			return new RenderTargetIdentifier { mNameID = nameID };
		}

		public override string ToString()
		{
			return mNameID >= 0 ? "ID " + mNameID : mType.ToString();
		}
	}
}
