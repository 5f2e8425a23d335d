/// <summary>
/// Choosers for FUnit.FindBoneRecursive, giving the index of the bone to use in an FMultiBone.
/// </summary>
public static class FMultiBoneHelpers
{
	/// <summary>
	/// Any of the bones, each with equal chance; -1 when there are none.
	/// </summary>
	public static int MultiboneChooserRandom(FMultiBone multiBone)
	{
		if (multiBone.Bones.Length < 1)
		{
			return -1;
		}
		return FRandom.Generic.RangeIntExclusive(0, multiBone.Bones.Length);
	}
}
