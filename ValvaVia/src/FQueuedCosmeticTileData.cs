/// <summary>
/// Holds a proto tile with its integer layer and sorting-layer name.
/// </summary>
public class FQueuedCosmeticTileData
{
    public FProtoTile mProtoTile = null;
    public int mLayer = 0;
    public string mSortingLayer = "";
}
