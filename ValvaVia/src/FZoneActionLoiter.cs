/*
 * On unit enter or exit, passes the zone and FollowDistance to the world's loiter handlers; events
 * are ignored while no world exists.
 */
using UnityEngine;

public class FZoneActionLoiter : FZoneAction
{
	public float FollowDistance;

    protected override void OnUnitEnter(FUnit unit)
    {
		if(FApp.World == null)
		{
			return;
		}
		
        FApp.World.OnUnitEnterLoiterZone(unit, mZone, FollowDistance);
    }

    protected override void OnUnitExit(FUnit unit)
    {
		if(FApp.World == null)
		{
			return;
		}
		
        FApp.World.OnUnitExitLoiterZone(unit, mZone);
    }
}
