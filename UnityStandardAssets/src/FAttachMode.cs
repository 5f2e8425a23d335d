/// <summary>
/// How a spawned effect is placed: left in the world, following a unit, or at a position taken
/// from the unit or its attack target. Parsed by name from the AttachMode attribute of a spawn tag.
/// </summary>
public enum FAttachMode
{
	None,
	World,
	UnitRelative,
	UnitRelativeAsOutsider,
	UnitRelativeAsVictim,
	UnitRelativeAsPerpetrator,
	UnitRelativeAsPrimary,
	VisPosition,
	SimPosition,
	AttackTarget,
}
