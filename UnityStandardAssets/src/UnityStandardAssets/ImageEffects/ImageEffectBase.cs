using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	/// <summary>
	/// Base of the camera image effects: holds the effect's shader and a material made from it on
	/// first use, which goes away when the effect is switched off.
	/// </summary>
	public class ImageEffectBase : MonoBehaviour
	{
		public Shader shader;

		private Material mMaterial;

		protected Material material
		{
			get
			{
				if (mMaterial == null)
				{
					mMaterial = new Material(shader);
				}
				return mMaterial;
			}
		}

		protected virtual void OnDisable()
		{
			if (mMaterial != null)
			{
				Destroy(mMaterial);
				mMaterial = null;
			}
		}
	}
}
