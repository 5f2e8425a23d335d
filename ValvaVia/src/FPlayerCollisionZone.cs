/*
 * Watches whether players' control units are inside the volume of its child colliders. Each frame
 * Update tests every control unit in FApp.World against those colliders' bounds, keeps the player
 * IDs currently inside, and calls OnPlayerEnter or OnPlayerExit on each change before OnUpdate.
 * Subclasses override these three hooks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using Rewired;
using FMeta = ValvaVia.FMeta;


public class FPlayerCollisionZone : MonoBehaviour
{
	protected List<int> mPlayerIDsInside = new List<int>();
	protected Collider[] mColliders;
	protected bool mInitialized;

	void Start()
	{
		Init();
	}

	protected virtual void Init()
	{
		this.mInitialized = true;

		// Colliders are forced to triggers.
		this.mColliders = GetComponentsInChildren<Collider>();
		if(this.mColliders == null)
			return;

		foreach(Collider c in this.mColliders)
			if(c.isTrigger == false)
				c.isTrigger = true;
	}

	protected bool IsPositionInBounds(Vector3 pos)
	{
		if(this.mColliders == null)
			return false;

		// Collider.bounds is a world-space axis-aligned box, so rotated colliders cover a larger
		// area than their shape.
		return this.mColliders.Any(c => c.bounds.Contains(pos));
	}

	void Update()
	{
		if(!this.mInitialized)
			Init();

		if(FApp.World != null)
		{
			// With no control units the list is cleared and OnPlayerExit(-1) is called on every
			// such frame.
			if(FApp.World.ControlUnits.Count <= 0)
			{
				mPlayerIDsInside.Clear();
				OnPlayerExit(-1);
			}
			else
			{
				for(int i = 0; i < FApp.World.ControlUnits.Count; i++)
				{
					FUnit curUnit = FApp.World.ControlUnits[i];
					if(curUnit == null)
						continue;

					if(this.mPlayerIDsInside.Contains(curUnit.PlayerID))
					{
						if(!IsPositionInBounds(curUnit.SimPosition))
						{
							this.mPlayerIDsInside.Remove(curUnit.PlayerID);
							OnPlayerExit(curUnit.PlayerID);
						}
					}
					else
					{
						if(IsPositionInBounds(curUnit.SimPosition))
						{
							this.mPlayerIDsInside.Add(curUnit.PlayerID);
							OnPlayerEnter(curUnit.PlayerID);
						}
					}
				}
			}
		}

		OnUpdate(Time.deltaTime);
	}

	protected virtual void OnUpdate(float deltaTime) { }
	protected virtual void OnPlayerEnter(int playerID) { }
	protected virtual void OnPlayerExit(int playerID) { }
}
