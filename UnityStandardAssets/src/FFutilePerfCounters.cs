/// <summary>
/// Counts of render-layer populate calls (PRLI) per node type, for profiling.
/// </summary>
public static class FFutilePerfCounters
{
	public static int FSprite_PRLI;
	public static int FSlicedSprite_PRLI;
	public static int FLabel_PRLI;
}
