using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Records skinned meshes and rigid attachments on a model part so Detach can later turn it into a
/// standalone physics object. Detach destroys this component, so tracking only matters before that
/// call.
/// </summary>
public class FSkeletonRemapTracker : MonoBehaviour
{
	// Track a Skinned Mesh Renderer and save its current state
	public void TrackSkin(SkinnedMeshRenderer skin)
	{
		FRemapSkinEntry skinEntry = new FRemapSkinEntry();
		skinEntry.Skin = skin;
		skinEntry.OriginalRootBone = skin.rootBone;
		// The original root bone and bone list are kept per entry; Detach reads the current
		// rootBone instead, so these are only a record.
		skinEntry.OriginalBoneList = skin.bones;

		mSkinEntries.Add (skinEntry);
	}
	
	
	// Record the original parent of attachments that are children of this Skeleton Remap Tracker
	public void TrackRigidAttachment(Transform attachment, Transform originalParent)
	{
		// Assigning by key means tracking the same attachment twice keeps only the latest original
		// parent.
		mRigidAttachments[attachment] = originalParent;
	}
	
	// Detach the object from its parent and drop it into the game scene
    public void Detach(GameObject ignoreCollisionsObject = null, int newPhysicsLayer = -1, UnityEngine.Transform newParent = null) {
		// Unparenting happens first so the lossyScale read below reflects the new parent (or
		// world), not the old skeleton.
		transform.parent = newParent;

		// reparent the rigid attachments to this object
		foreach(var attachment in mRigidAttachments) {
			attachment.Key.parent = transform;
		}
		
		
		// unSkin each SkinnedMeshRenderer
		// baking previous skinning state to mesh output
		// remove the original SkinnedMeshRenderer
		foreach(FRemapSkinEntry skinEntry in mSkinEntries) {
			if (skinEntry.Skin == null) {
				continue;
			}
			
			// BakeMesh freezes the current pose into a new mesh; the skin is destroyed afterwards,
			// so the pose can no longer animate.
			Mesh mesh = new Mesh();
			skinEntry.Skin.BakeMesh(mesh);
			
			Transform origRootBone = skinEntry.Skin.rootBone;
			if (origRootBone != null) {
				// negative scale causes the output skin mesh to have inverted triangles
				// this checks for a negative scale and attempts to flip the triangles
				// to attempt to fix the problem.
				if (origRootBone.lossyScale.x < 0) {
					int [] mtris = mesh.triangles;
					// Swapping the first and third index of each triangle reverses its winding,
					// e.g. (0,1,2) becomes (2,1,0), turning faces back outward.
					for (int i = 0, s = mtris.Length / 3; i < s; i++) {
						FCoreUtil.Swap (ref mtris[i*3], ref mtris[i*3+2]);
					}
					mesh.triangles = mtris;
				}
			}
			
			GameObject obj = skinEntry.Skin.gameObject;
			
			// add mesh filter and renderer to the gameobject that previously only had a Skinned Mesh Renderer
			obj.AddComponent<MeshFilter>().mesh = mesh;
			// fix the non-uniform scale created by removing skinning information from a skeleton
			obj.transform.localScale = new Vector3(1/this.transform.lossyScale.x, 1/this.transform.lossyScale.y, 1/this.transform.lossyScale.z);
			
			MeshRenderer rend = obj.AddComponent<MeshRenderer>();
			rend.materials = skinEntry.Skin.materials;
			
			// Materials are copied before the skin is destroyed; reading them after Destroy would
			// fail.
			GameObject.Destroy(skinEntry.Skin);
		}
		
		// add rigidbodies to whole model
		// and ignore any collisions involving other game objects
		Rigidbody rigidbody = transform.gameObject.GetOrCreateComponent<Rigidbody>();
		// Forced non-kinematic even when the Rigidbody already existed, so the debris always falls
		// under physics.
		rigidbody.isKinematic = false;
		
		if (ignoreCollisionsObject != null) {
			transform.gameObject.IgnoreCollisionRecursive(ignoreCollisionsObject);
		}
		
		// set physics layer stuff
		if (newPhysicsLayer >= 0) {
			transform.gameObject.SetLayerRecursive(newPhysicsLayer);
		}
		
		// add tracking debris
		FDebrisTracker.AddItem(transform.gameObject);
		
		// destroy this component
		GameObject.Destroy(this);
    }
	
	public void AddTag (string tag)
	{
		mTags.Add (tag);
	}

	public bool HasTag (string tag)
	{
		return mTags.Contains (tag);
	}
	
	/// <summary>
	/// Returns false for an empty list; stops at the first match.
	/// </summary>
	public bool HasAnyTag (List<string> tags)
	{
		foreach (string tag in tags)
		{
			if (mTags.Contains(tag)) return true;
		}

		return false;
	}
	
	
	
	// transform -> original parent
	protected Dictionary<Transform, Transform> mRigidAttachments = new Dictionary<Transform, Transform>();
	// skins
	protected List<FRemapSkinEntry> mSkinEntries = new List<FRemapSkinEntry>();
	// set of string tags (used for skinned attachment detections during collision)
	protected HashSet<string> mTags = new HashSet<string>();
	
}

public static class FSkeletonRemapTrackerExtensions
{
	/// <summary>
	/// Does nothing when the object has no tracker, so tags are silently dropped.
	/// </summary>
	public static void AddSkinnedAttachmentTag(this GameObject obj, string tag)
	{
		FSkeletonRemapTracker remapTracker = obj.GetComponent<FSkeletonRemapTracker>();
		if (remapTracker == null) {
			return;
		}

		remapTracker.AddTag(tag);
	}
}
