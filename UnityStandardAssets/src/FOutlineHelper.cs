/*
 * Registers this component with the outline renderer while enabled, and unregisters it when its
 * outline color turns effectively invisible.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FOutlineHelper : MonoBehaviour 
{
	protected const float cVisibilityThreshold = 0.001f;

	[SerializeField] 
	protected Color mOutlineColor = Color.white;

	public Color OutlineColor
	{
		get { return mOutlineColor; }
		set
		{
			if(mOutlineColor == value)
				return;
			
			mOutlineColor = value;

			// Alpha times summed RGB under 0.001 counts as invisible, so an alpha of 0 always
			// removes it.
			if(mOutlineColor.a * (mOutlineColor.r + mOutlineColor.g + mOutlineColor.b) < cVisibilityThreshold)
				
				FOutlineRenderer.RemoveHelper(this);
			else	
				FOutlineRenderer.AddHelper(this);
		}
	}

	public void OnEnable()
	{ 
		FOutlineRenderer.AddHelper(this);
	}

	public void OnDisable()
	{
		FOutlineRenderer.RemoveHelper(this);
	}
}
