/*
 * Stats change verbs Increment or Set, with None as zero.
 */
namespace ValvaVia
{
	public enum StatsChangeVerb
	{
		None,
		Increment,
		Set
	}
}
