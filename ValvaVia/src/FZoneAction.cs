/*
 * Base component that attaches a subclass's enter and exit handlers to one zone's unit listeners.
 */
using UnityEngine;

// base class for actions you do upon a unit entering/exiting a zone
public abstract class FZoneAction : MonoBehaviour
{
	protected FZone mZone;

	/// <summary>
	/// Unhooks from the old zone before hooking the new one, so only one zone drives this action. A
	/// null zone just unhooks.
	/// </summary>
	public void SetZone(FZone zone)
	{
		RemoveHooks();
		mZone = zone;
		AddHooks();
	}

	protected virtual void AddHooks()
	{
		if(mZone == null)
		{
			return;
		}
		
        mZone.AddOnUnitEnterListener(OnUnitEnter);
        mZone.AddOnUnitExitListener(OnUnitExit);
    }
	
	protected virtual void RemoveHooks()
	{
		if(mZone == null)
		{
			return;
		}
		
        mZone.RemoveOnUnitEnterListener(OnUnitEnter);
        mZone.RemoveOnUnitExitListener(OnUnitExit);
    }

	protected abstract void OnUnitExit(FUnit unit);
    protected abstract void OnUnitEnter(FUnit unit);
}
