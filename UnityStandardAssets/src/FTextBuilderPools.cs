/// <summary>
/// Shared static pools that supply and take back letter quads, quad groups and quad lines during
/// text building.
/// </summary>
public class FTextBuilderPools
{
	public static FMemoryPoolSimpleLetterQuad FLetterQuadPool = new FMemoryPoolSimpleLetterQuad();

	public static FMemoryPoolSimpleLetterQuadGroup FLetterQuadGroupPool = new FMemoryPoolSimpleLetterQuadGroup();

	public static FMemoryPoolSimpleLetterQuadLine FLetterQuadLinePool = new FMemoryPoolSimpleLetterQuadLine();
}
