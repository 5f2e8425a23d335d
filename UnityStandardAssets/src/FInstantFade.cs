using UnityEngine;

public class FInstantFade : MonoBehaviour
{
	/// <summary>
	/// Does nothing unless InstantFadeLights is set; disables the Light on this object, and also
	/// those on its children when IncludeChildren is set.
	/// </summary>
	public void HandleInstantFade()
	{
		if (this.InstantFadeLights)
		{
			if (this.IncludeChildren)
			{
				foreach (UnityEngine.Light component in base.GetComponentsInChildren<UnityEngine.Light>())
				{
					component.enabled = false;
				}
				return;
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
