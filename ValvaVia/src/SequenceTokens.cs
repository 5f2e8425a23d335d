/// <summary>
/// Token ranges: groups 1 to 31, functions 100 to 200; Target and AllTargets both equal 1.
/// </summary>
public enum SequenceTokens
{
	None,
	cMinGroup,
	Target = cMinGroup,
	AllTargets = cMinGroup,
	Source,
	ExtraTarget,
	SourcePlayer,
	cMaxGroup = 31,
	cMinFunction = 100,
	Position = cMinFunction,
	Player,
	UI_ManaPos = 151,
	cMaxFunction = 200,
	Local = 300
}
