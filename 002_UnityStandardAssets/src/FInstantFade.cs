using UnityEngine;

public class FInstantFade : MonoBehaviour
{
	/// <summary>
	/// Does nothing unless InstantFadeLights is set; either branch disables only the Light on this
	/// object, never one on a child.
	/// </summary>
	public void HandleInstantFade()
	{
		if (this.InstantFadeLights)
		{
			if (this.IncludeChildren)
			{
				UnityEngine.Light component = base.GetComponent<UnityEngine.Light>();
				if (component != null)
				{
					component.enabled = false;
					return;
				}
			}
			else
			{
				UnityEngine.Light component2 = base.GetComponent<UnityEngine.Light>();
				if (component2)
				{
					component2.enabled = false;
				}
			}
		}
	}

	public bool IncludeChildren;

	public bool InstantFadeLights;
}
