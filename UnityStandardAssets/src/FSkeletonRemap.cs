using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The data needed to draw a source skin on a destination skeleton: a copy of the mesh, a root bone
/// and bones in the source's index order.
/// </summary>
public class FSkeletonRemapInfo
{
	// The mesh to use on the dest.
	public Mesh RemapMesh;

	// The root bone to use on the dest.
	public Transform RootBone;
	
	// A boneList that can be used with the mesh to ensure correct skin calc on dest.
	public Transform[] BoneList;
}

public class FSkeletonRemapPair
{
}

public class FSkeletonRemap
{
	// Return the skeleton info for the dest.
	public static FSkeletonRemapInfo GetSkeletonRemap(SkinnedMeshRenderer source, SkinnedMeshRenderer dest)
	{
		return null;
	}
	
	// Create a remap for the destination boneset.
	public static FSkeletonRemapInfo CreateSkeletonRemap(
		SkinnedMeshRenderer source,
		SkinnedMeshRenderer dest,
		FSkeletonRemapTracker tracker,
		List<string> attachmentBoneOverrides,
		List<string> destinationBoneOverrides)
	{
		if (tracker != null)
			tracker.TrackSkin(source);

		// Initialize the return data.
		FSkeletonRemapInfo returnInfo = new FSkeletonRemapInfo();

		// Start with a mesh copy.
		returnInfo.RemapMesh = GameObject.Instantiate(source.sharedMesh) as Mesh;
		
		// Assign the dest's root bone if we can find the root bone name on it.
		returnInfo.RootBone = FindBoneWithOverrides(source.rootBone.name, dest.bones, attachmentBoneOverrides, destinationBoneOverrides);

		// Iterate through the source bones... make remaps for anything we can,
		Transform[] remappedBones = new Transform[source.bones.Length];
		for (int i = 0; i < source.bones.Length; ++i)
		{
			Transform sourceBone = source.bones[i];
			if (sourceBone == null)
				continue;

			Transform bone = FindBoneWithOverrides(sourceBone.name, dest.bones, attachmentBoneOverrides, destinationBoneOverrides);
			// Entries stay at the same index as source.bones so the mesh's bone weights still line
			// up. Missing matches are left null.
			remappedBones[i] = bone;

			// Go through the source skeleton children - attach any bits to their remapped equivalent.
			for (int childIndex = sourceBone.childCount - 1; childIndex >= 0; --childIndex)
			{
				GameObject childGameobj = sourceBone.transform.GetChild(childIndex).gameObject;
				if (childGameobj == null)
					continue;

				// Children that are skinned bones, or that already exist on the destination, are
				// not moved; only extra rigid attachments are.
				if (source.bones.Contains(childGameobj.transform))
					continue;

				if (FUtil.FindBone(childGameobj.name, dest.bones) != null)
					continue;

				// this is rigidly attached to the skeleton - it needs to go with us.
				if (bone != null)
					bone.AddAttachment(childGameobj.transform);
				
				if (tracker != null)
					tracker.TrackRigidAttachment(childGameobj.transform, sourceBone);
			}

			// Go through this bone, and attach and colliders directly to the bone such
			// that they receive the same world matrix the remapped skeleton provides.
			Collider[] colliders = sourceBone.GetComponents<Collider>();
			if ((bone != null) && (colliders != null) && (colliders.Length > 0))
			{
				// If we are remapping from a negative scale, 
				if (bone.lossyScale.x < 0)
				{
					for (int colliderIndex = 0; colliderIndex < colliders.Length; ++colliderIndex)
					{
						BoxCollider boxCollider = colliders[colliderIndex] as BoxCollider;
						if (boxCollider != null)
						{
							Vector3 size = boxCollider.size;
							if (size.x > 0)
								size.x *= -1;
							boxCollider.size = size;
						}
					}
				}
				
				Transform parent = sourceBone.parent;
				// The source bone is moved under the destination bone with an identity local
				// transform, so its colliders follow the remapped pose. The old parent is recorded
				// so it can be restored.
				sourceBone.parent = bone;
				sourceBone.localPosition = Vector3.zero;
				sourceBone.localRotation = Quaternion.identity;
				sourceBone.localScale = Vector3.one;
				sourceBone.name = "_remap_" + source.name;

				if (tracker != null)
					tracker.TrackRigidAttachment(sourceBone, parent);
			}
			
			// Make sure cloned bones get a unique tag set on them, so we can see
			// if they get destroyed when the clone first/last logic happens.
			if ((bone != null) && (tracker != null))
				tracker.AddTag(bone.name);
		}
		
		returnInfo.BoneList = remappedBones;

		// All done.
		return returnInfo;
	}
	
	protected static Transform FindBoneWithOverrides(string boneName, Transform[] skeleton, List<string> attachmentBoneOverrides, List<string> destinationBoneOverrides)
	{
		// First find the bone override index... the remapper didn't find this bone, so
		// we're going to remap the weights onto the selected bone (probably due to an attachment transfer)
		if ((attachmentBoneOverrides != null) && (destinationBoneOverrides != null))
		{
			if (destinationBoneOverrides.Count > 0)
			{
				// Index i in attachmentBoneOverrides maps to index i modulo the destination list's
				// size. For example, with 3 attachments and 2 destinations, index 2 maps to
				// destination 0.
				int boneIndex = attachmentBoneOverrides.IndexOf(boneName);
				if (boneIndex >= 0)
				{
					// post 5.0.3 - I need this because the bone remap list isn't
					// the same length the attachment remap list is.
					boneIndex %= destinationBoneOverrides.Count;
						
					boneName = destinationBoneOverrides[boneIndex];
				}
			}
		}
		
		return FUtil.FindBone(boneName, skeleton);
	}
}

// one of these isn't created for each attachment - it actually just keeps track of a (sharedMesh, boneset) pair
// and all the actual mesh/transform instances that are being used of that pairing
public class FRemapSkinEntry
{
	/// <summary>
	/// The skin together with its original root bone and bone list, so the pairing can be put back.
	/// </summary>
	public SkinnedMeshRenderer Skin;
	public Transform OriginalRootBone;
	public Transform[] OriginalBoneList;
}
