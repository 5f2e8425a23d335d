public class FMoveParameters
{
	public int CommandID { get; set; } = -1;

	public bool Patrol { get; set; }

	public bool Wander { get; set; }

	public bool Follow { get; set; }

	public bool Steering { get; set; }

	public bool Leash { get; set; }

	public bool SubtileEndpoint { get; set; }

	public bool IgnoreObstructionRadius { get; set; }

	public bool CollideWithUnits { get; set; } = true;

	public bool CanWalk { get; set; } = true;

	public bool CanRun { get; set; } = true;

	/// <summary>
	/// Negative means no run distance was set.
	/// </summary>
	public float RunDistance { get; set; } = -1f;

	public bool ZeroOutMaxRangeIfNotInRangeAtStart { get; set; }

	/// <summary>
	/// Only command, steering, leash and patrol must match; the other flags may differ between
	/// compatible parameters. A null argument is never compatible.
	/// </summary>
	public bool IsCompatible(FMoveParameters other)
	{
		if (other == null)
		{
			return false;
		}
		if (other.CommandID != CommandID)
		{
			return false;
		}
		if (other.Steering != Steering)
		{
			return false;
		}
		if (other.Leash != Leash)
		{
			return false;
		}
		if (other.Patrol != Patrol)
		{
			return false;
		}
		return true;
	}
}
