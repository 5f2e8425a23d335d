/// <summary>
/// One resolution tier: a screen-length limit, display and resource scales, and an asset suffix.
/// </summary>
public class FResolutionLevel
{
	public float MaxLength;

	public float DisplayScale;

	public float ResourceScale;

	public string ResourceSuffix;
}
