/// <summary>
/// Adds no behaviour to the base AI beyond starting with no think requested.
/// </summary>
[SaveVersion(0)]
public class FUnitAIPlaceableBomb : FUnitAI
{
	public FUnitAIPlaceableBomb()
	{
		mNeedThink = false;
	}
}
