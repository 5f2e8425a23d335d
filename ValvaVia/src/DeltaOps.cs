/// <summary>
/// Kinds of change a delta can apply: set, add, multiply or divide, with None as zero; carries
/// SaveEnum.
/// </summary>
[SaveEnum]
public enum DeltaOps
{
	None,
	Set,
	Add,
	Multiply,
	Divide
}
