// Stand-in for the Unity engine: Renderer, a holder of materials, sorting and shadow settings
// (draws nothing).
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] mMaterials = new Material[0];
		bool mInstanced;
		string mSortingLayerName = "Default";
		// Replaced, never changed in place, so a copied renderer does not share later changes.
		Dictionary<string, object> mBlockProperties = new Dictionary<string, object>();

		public bool enabled { get; set; } = true;
		public int sortingOrder { get; set; }
		public bool receiveShadows { get; set; } = true;
		public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
		public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
		public int lightmapIndex { get; set; } = -1;
		public Vector4 lightmapScaleOffset { get; set; } = new Vector4(1f, 1f, 0f, 0f);

		public string sortingLayerName
		{
			get { return mSortingLayerName; }
			set { mSortingLayerName = string.IsNullOrEmpty(value) ? "Default" : value; }
		}

		public int sortingLayerID
		{
			get { return SortingLayer.NameToID(mSortingLayerName); }
			set { mSortingLayerName = SortingLayer.IDToName(value); }
		}

		// Nothing is drawn, so the renderer covers only its own position.
		public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

		public Material sharedMaterial
		{
			get { return mMaterials.Length > 0 ? mMaterials[0] : null; }
			set
			{
				if (mMaterials.Length == 0)
					mMaterials = new Material[1];
				mMaterials[0] = value;
				mInstanced = false;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])mMaterials.Clone(); }
			set { mMaterials = value != null ? (Material[])value.Clone() : new Material[0]; mInstanced = false; }
		}

		// As the engine does, reading material(s) gives this renderer its own copies once.
		public Material[] materials
		{
			get
			{
				if (!mInstanced)
				{
					for (int i = 0; i < mMaterials.Length; ++i)
					{
						if (mMaterials[i] != null)
						{
							mMaterials[i] = new Material(mMaterials[i]);
							mMaterials[i].name += " (Instance)";
						}
					}
					mInstanced = true;
				}
				return (Material[])mMaterials.Clone();
			}
			set { mMaterials = value != null ? (Material[])value.Clone() : new Material[0]; mInstanced = true; }
		}

		public Material material
		{
			get { Material[] mats = materials; return mats.Length > 0 ? mats[0] : null; }
			set
			{
				if (mMaterials.Length == 0)
					mMaterials = new Material[1];
				mMaterials[0] = value;
			}
		}

		public void GetPropertyBlock(MaterialPropertyBlock properties)
		{
			properties.mProperties = new Dictionary<string, object>(mBlockProperties);
		}

		public void SetPropertyBlock(MaterialPropertyBlock properties)
		{
			mBlockProperties = properties != null ? new Dictionary<string, object>(properties.mProperties) : new Dictionary<string, object>();
		}
	}
}
