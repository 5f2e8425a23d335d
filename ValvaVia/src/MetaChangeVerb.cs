/// <summary>
/// Change verbs: Earn to Spend are 1 to 3, then Create jumps to 1000 and later verbs count up from
/// there.
/// </summary>
public enum MetaChangeVerb
{
	None,
	Earn,
	Ensure,
	Spend,
	Create = 1000,
	Remove,
	Unlock,
	Delta,
	Push,
	Pop,
	Set,
	Unset,
	Update,
	Copy,
	Rename
}
