/// <summary>
/// Members number implicitly from zero; inserting or reordering changes their values.
/// </summary>
[SaveEnum]
public enum MathOperator
{
	None,
	LT,
	LTE,
	EQ,
	NEQ,
	GT,
	GTE,
	BET,	//between
	NBT,	//not between
	Equal = EQ,
}
