/*
 * Layer names numbered from zero; TriggerVolume is obsolete but keeps its slot, so later values
 * don't shift.
 */
using System;

public enum Layers
{
	Default,
	TransparentFX,
	IgnoreRaycast,
	Water,
	UI,
	Ground,
	Hero,
	Unit,
	UnitLoose,
	[Obsolete]
	TriggerVolume,
	Obstacles,
	Gibs,
	Refract,
	ActionTrigger,
	ViewBlocker,
	HitsGroundOnly,
	IgnoreUnitCollisions
}
