/*
 * Transform helpers that reparent an object while keeping its local values, and that search a
 * hierarchy depth-first by name. The priority search tries names in order and can fall back to a
 * given default.
 */
using UnityEngine;

public static class FTransformExtensions
{
	/// <summary>
	/// Adds an attachment and preserves its local attributes
	/// </summary>
	public static void AddAttachment(this Transform xform, Transform attachment)
	{
		Vector3 localPos = attachment.localPosition;
		Vector3 localScale = attachment.localScale;
		Quaternion localRot = attachment.localRotation;
		
		// Setting parent keeps the world pose, which changes the local values, so the saved ones
		// are restored afterward.
		attachment.parent = xform;
		
		attachment.localPosition = localPos;
		attachment.localScale = localScale;
		attachment.localRotation = localRot;
	}
	
	public static void AddAttachment(this Transform xform, GameObject attachment)
	{
		xform.AddAttachment(attachment.transform);
	}
	
	public static Transform FindFirstRecursive(this Transform parent, string name)
	{
		for (int i = 0; i < parent.transform.childCount; i++) {
			var child = parent.transform.GetChild(i);
			if (child.name == name) {
				return child;
			}
			
			// A child's whole subtree is searched before its later siblings, so a deeper match can
			// win, and the parent itself is never compared.
			var ret = FindFirstRecursive(child, name);
			if (ret != null) {
				return ret;
			}
		}
		
		return null;
	}
	
	public static Transform FindPriorityMatchRecursive(this Transform parent, params string[] namesToTry)
	{
		// Name order is priority: an earlier name found deep in the tree beats a later name found
		// near the top.
		for (int i = 0; i < namesToTry.Length; i++) {
			var foundBone = FindFirstRecursive(parent, namesToTry[i]);
			if (foundBone != null) {
				return foundBone;
			}
		}
		
		return null;
	}
	
	public static Transform FindPriorityMatchRecursive(this Transform parent, Transform defaultIfNotFound, params string[] namesToTry)
	{
		Transform ret = FindPriorityMatchRecursive(parent, namesToTry);
		if (ret != null) {
			return ret;
		}

		return defaultIfNotFound;
	}
	
}
