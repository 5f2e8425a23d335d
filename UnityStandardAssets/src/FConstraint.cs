/// <summary>
/// Holds one layout constraint: which side of this node is tied to which side of another node, and
/// the offset between them. It only stores values.
/// </summary>
public class FConstraint
{
	public FNode.Sides Side
	{
		get;
		set;
	}

	public FNode Constraint
	{
		get;
		set;
	}

	public FNode.Sides ConstraintSide
	{
		get;
		set;
	}

	public float ConstraintOffset
	{
		get;
		set;
	}

	public FConstraint(FNode.Sides _side, FNode _constraint, FNode.Sides _constraintSide, float _constraintOffset)
	{
		this.Side = _side;
		this.Constraint = _constraint;
		this.ConstraintSide = _constraintSide;
		this.ConstraintOffset = _constraintOffset;
	}
}
