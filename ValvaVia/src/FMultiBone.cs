using UnityEngine;

/// <summary>
/// Placed on a bone that stands for several bones: a lookup of this bone picks one of Bones
/// (FUnit.FindBoneRecursive), e.g. several muzzles or hands to spawn from.
/// </summary>
public class FMultiBone : MonoBehaviour
{
	public Transform[] Bones = new Transform[0];
}
