/*
 * Draws a range marker on the ground through a Projector, both in the editor and in play. The
 * projector is found or added on first use, and its material is swapped for a per-instance copy so
 * each indicator carries its own shader parameters. Update pushes position and ranges into that
 * copy every frame.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FRangeIndicator : MonoBehaviour 
{
	public float MinRange = 2f;
	public float MaxRange = 10f;
	public float LineWidth = 0.25f;

	protected Material mLocalMaterial = null;
	protected Projector mProjector = null;

	void Awake()
	{
		GetCachedData();
		Update();
	}

	private void GetCachedData()
	{
		if (mProjector == null)
		{
			mProjector = gameObject.GetComponent<Projector>();

			if (mProjector == null)
			{
				mProjector = gameObject.AddComponent<Projector>();
				mProjector.orthographic = true;
				mProjector.nearClipPlane = -10f;
				mProjector.farClipPlane = 10f;
			}
		}

		// The copy keeps the SetVector calls from changing the shared material asset; it is made
		// only once a material has been assigned.
		if (mLocalMaterial == null && mProjector.material != null)
		{
			mLocalMaterial = new Material(mProjector.material);
			mProjector.material = mLocalMaterial;
		}
	}

	void Update () 
	{
		GetCachedData();

		mProjector.orthographicSize = MaxRange;
		if (mLocalMaterial == null)
		{
			return;
		}
		// Packs world x, world z, MinRange and MaxRange into one vector.
		mLocalMaterial.SetVector("_Params", new Vector4(transform.position.x, transform.position.z, MinRange, MaxRange));
		mLocalMaterial.SetVector("_Params2", new Vector4(LineWidth, 0, 0, 0));
	}

	void OnDestroy()
	{
		if (mLocalMaterial != null)
		{
			Destroy(mLocalMaterial);
		}
	}
}
