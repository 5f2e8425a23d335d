using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

// Various gameobject-specific helper functions
public static class FGameObjectExtensions
{
	public const float cLDRCutoff = 2f;

	// Traverses the object's hierarchy to find its parent GameObject
	public static GameObject GetParentGameObject(this GameObject obj)
	{
		if (obj.transform.parent == null)
			return null;
		return obj.transform.parent.gameObject;
	}
	
	public static bool HasAncestorStrict(this GameObject obj, GameObject ancestor)
	{
		GameObject parent = obj.GetParentGameObject();
		while (parent != null)
		{
			if (parent == ancestor)
				return true;
			parent = parent.GetParentGameObject();
		}
		return false;
	}
	
	public static bool HasAncestor(this GameObject obj, GameObject ancestor)
	{
		GameObject go = obj;
		while (go != null)
		{
			if (go == ancestor)
				return true;
			go = go.GetParentGameObject();
		}
		return false;
	}
	
	public static void PlayParticleSystemsAndTrailsRecursive(this GameObject obj)
	{
		ParticleSystem ps = obj.GetComponent<ParticleSystem>();
		if (ps != null)
		{
			// Play follows Simulate so the system starts already one small step in, with the
			// children included by the true flag.
			ps.Simulate(0.005f, true); // Simulate one frame to avoid a visible pop
			ps.Play(true);
		}
		for (int i = 0; i < obj.transform.childCount; ++i)
		{
			PlayParticleSystemsAndTrailsRecursive(obj.transform.GetChild(i).gameObject);
		}
	}
	
	public const int cParticleLifetimeMaxCount = 500; // Required 500 length array -- cannot resize.
	/// <summary>
	/// Shared scratch buffer for all calls; this only works because every caller runs on the main
	/// thread and finishes with it before returning.
	/// </summary>
	public static ParticleSystem.Particle[] sParticleTemp = new ParticleSystem.Particle[cParticleLifetimeMaxCount];
	
	/// <summary>
	/// Stops emission on this object and all descendants. Objects with a trail are unparented, so
	/// the loop below works on their children before they move.
	/// </summary>
	public static void StopParticleSystemsAndTrailsRecursive(this GameObject obj, float capParticleLifetime = -1)
	{
		ParticleSystem ps = obj.GetComponent<ParticleSystem>();
		if (ps != null)
		{
			ps.Stop();
			
			// A negative cap (the default) means stop emitting but let live particles and trails
			// run out naturally; zero ends them at once.
			if (capParticleLifetime >= 0 && ps.particleCount > 0)
			{
				// GetParticles fills at most sParticleTemp.Length entries, so any particles beyond
				// 500 keep their lifetime and are dropped by SetParticles below.
				int count = ps.GetParticles(sParticleTemp); // Note: this is a fixed-size array; currently 500
				if (count > 0)
				{
					for (int i = 0; i < count; ++i)
					{
						if (sParticleTemp[i].remainingLifetime > capParticleLifetime)
							sParticleTemp[i].remainingLifetime = capParticleLifetime;
					}
					// Only the first count entries are written back, so the system keeps the same
					// particles with shortened lifetimes.
					ps.SetParticles(sParticleTemp, count);
				}
			}
		}
		TrailRenderer trail = obj.GetComponent<TrailRenderer>();
		if (null != trail)
		{
			// Detaching lets the trail finish fading in world space after its parent moves or is
			// destroyed; autodestruct then removes it once the trail is empty.
			obj.transform.parent = null;
			trail.autodestruct = true;
			if (capParticleLifetime >= 0 && capParticleLifetime < trail.time)
				trail.time = capParticleLifetime;
		}
		// Children are visited from last to first, so a child that unparents itself does not shift
		// any child still to be visited.
		for (int i = obj.transform.childCount - 1; i >= 0; --i)
		{
			StopParticleSystemsAndTrailsRecursive(obj.transform.GetChild(i).gameObject, capParticleLifetime);
		}
	}
	
	/// <summary>
	/// With includeStopped false only systems that are playing restart, so effects that have
	/// already finished stay quiet.
	/// </summary>
	public static void ResetParticleSystemsRecursive(this GameObject obj, bool includeStopped)
	{
		if (obj == null)
			return;
		ParticleSystem ps = obj.GetComponent<ParticleSystem>();
		if (ps)
		{
			if (includeStopped || ps.isPlaying)
			{
				// Stop then Clear drops all live particles, and Play(true) restarts this system
				// and its children from an empty state.
				ps.Stop();
				ps.Clear();
				ps.Play(true);
			}
		}
		for (int i = 0; i < obj.transform.childCount; ++i)
		{
			ResetParticleSystemsRecursive(obj.transform.GetChild(i).gameObject, includeStopped);
		}
	}
	
	/// <summary>
	/// Same as ResetParticleSystemsRecursive, and also empties any trail so no old streak connects
	/// to the new position.
	/// </summary>
	public static void ResetParticleSystemsAndTrailsRecursive(this GameObject obj, bool includeStopped = true)
	{
		if (obj == null)
			return;
		ParticleSystem ps = obj.GetComponent<ParticleSystem>();
		if (ps)
		{
			if (includeStopped || ps.isPlaying)
			{
				ps.Stop();
				ps.Clear();
				ps.Play(true);
			}
		}
		TrailRenderer tr = obj.GetComponent<TrailRenderer>();
		if (tr != null)
		{
			tr.Clear();
		}
		
		for (int i = 0; i < obj.transform.childCount; ++i)
		{
			ResetParticleSystemsAndTrailsRecursive(obj.transform.GetChild(i).gameObject, includeStopped);
		}
	}
	
	// Needed to break a link between visibility and intensity
	public static void StopLightAnimationsRecursive(this GameObject obj)
	{
		Light light = obj.GetComponent<Light>();
		if (light != null)
		{
			Animation anim = obj.GetComponent<Animation>();
			if (anim != null)
			{
				anim.Stop();
			}
		}
		for (int i = 0; i < obj.transform.childCount; ++i)
		{
			StopLightAnimationsRecursive(obj.transform.GetChild(i).gameObject);
		}
	}
	
	public static void FadeLightRecursive(this GameObject obj, float ratio)
	{
		Light light = obj.GetComponent<Light>();
		if (light != null)
		{
			// Scales the current intensity, so repeated calls compound; for example 0.5 twice
			// leaves a quarter of the intensity.
			light.intensity *= ratio;
		}
		for (int i = 0; i < obj.transform.childCount; ++i)
		{
			FadeLightRecursive(obj.transform.GetChild(i).gameObject, ratio);
		}
	}
	
	// Returns true if the specified animation has finished.
	public static bool HasAnimEnded(this GameObject obj, string animName, float endTolerance = 0.01f)
	{
		Animation anim = obj.GetComponent<Animation>();
		if (anim == null)
			return true;
		// The missing component and disabled or unknown states all count as ended, so callers
		// waiting on a missing animation never wait forever.
		AnimationState state = obj.GetComponent<Animation>()[animName];
		if (state == null)
			return true;
		if (!state.enabled)
			return true;
		// With the default 0.01 tolerance, a normalized time of 0.99 or more counts as ended.
		if ((state.normalizedTime + endTolerance) >= 1.0f)
			return true;
		return false;
	}
	
	// GameObject - Play a specified animation, including on all recursive children.
	public static float PlayAnimRecursive(this GameObject gameObj, string animName, float speed = 1.0f, bool crossfade = true, float startAnimTimeNormalized = -1.0f)
	{
		// Each level searches its own subtree with GetComponentInChildren, so one Animation can be
		// started several times, once from each ancestor above it.
		float ret = gameObj.PlayAnim(animName, speed, crossfade, startAnimTimeNormalized);
		for (int i = 0; i < gameObj.transform.childCount; ++i)
		{
			float tmp = PlayAnimRecursive(gameObj.transform.GetChild(i).gameObject, animName, speed, crossfade, startAnimTimeNormalized);
			if (tmp > ret)
				ret = tmp;
		}
		// Returns the longest duration found in the subtree, so the caller can wait for the
		// slowest animation.
		return ret;
	}
	
	// GameObject - Play the specified animation on the base animation component.
	// Applies the specified speed and start time.
	public static float PlayAnim(this GameObject gameObj, string animName, float speed = 1.0f, bool crossfade = true, float startAnimTimeNormalized = -1.0f, float crossfadeTime = 0.5f)
	{
		if (gameObj == null) return 0f;
		if (null == animName || animName.Length <= 0) return 0f;
		// Uses the first Animation found in this object or its children, not one on every child.
		Animation anim = gameObj.GetComponentInChildren<Animation>();
		if (anim == null) return 0f;
		AnimationState state = anim[animName];
		if (state == null) return 0f;
		// Setting time on a state that is not enabled is skipped; a later normalized start time
		// still overrides this reset.
		if (state.enabled) // Ignore error of time on disabled animation
			state.time = 0f; // start at beginning
		if (startAnimTimeNormalized >= 0f) state.normalizedTime = startAnimTimeNormalized;
		// Playing length scaled by speed; for example a 2 s clip at speed 2 returns 1 s. A speed
		// of zero gives infinity.
		float ret = state.length / speed;
		if (crossfade && anim.isPlaying)
		{
			// The crossfade is capped at half the scaled clip length, so a 0.4 s clip at speed 1
			// fades over 0.2 s instead of 0.5 s.
			float fadeTime = 0.5f * state.length / speed;
			if (fadeTime < crossfadeTime) crossfadeTime = fadeTime;
			anim.CrossFade(animName, crossfadeTime, PlayMode.StopAll);
		}
		else
		{
			anim.Play(animName);
		}
		// Speed is written after Play or CrossFade, so the new state starts with the requested
		// speed.
		if (Mathf.Abs(speed - state.speed) > FMath.Epsilon) // Don't set speed unless it is different (assumes !enabled -> default of 1)
			state.speed = speed;
		return ret;
	}
	
	// GameObject - Return the length in seconds of the specified animation state, when playing at the given speed.
	public static float GetAnimLength(this GameObject gameObj, string animName, float speed = 1.0f)
	{
		if (gameObj == null) return 0f;
		if (null == animName || animName.Length <= 0) return 0f;
		Animation anim = gameObj.GetComponentInChildren<Animation>();
		if (anim == null) return 0f;
		AnimationState state = anim[animName];
		if (state == null) return 0f;
		// Same division by speed as PlayAnim, so a zero speed gives infinity.
		return (state.length / speed);
	}
	
	public static float GetAnimClipLength(this GameObject gameObj, string animName, float speed = 1.0f)
	{
		if (gameObj == null) return 0f;
		if (null == animName || animName.Length <= 0) return 0f;
		Animation anim = gameObj.GetComponentInChildren<Animation>();
		if (anim == null) return 0f;
		AnimationState state = anim[animName];
		if (state == null) return 0f;
		// Reads the clip's own length rather than the state length.
		return (state.clip.length / speed);
	}
	
	// GameObject - Set the animation speed for all animation components on this gameobject, or any children recursively.
	public static void SetAnimSpeed(this GameObject gameObj, float speed)
	{
		// Every Animation state, Animator, UV animator and particle system in the subtree gets the
		// same speed, so effects keep pace with animations.
		gameObj.ApplyFunctionRecursive(
			(go) =>
			{
				Animation anim = go.GetComponent<Animation>();
				if (anim != null)
				{
					foreach (AnimationState state in anim)
					{
						state.speed = speed;
					}
				}
				Animator animator = go.GetComponent<Animator>();
				if (animator != null)
				{
					animator.speed = speed;
				}
				FAnimateUVOffset animUV = go.GetComponent<FAnimateUVOffset>();
				if (animUV != null)
				{
					animUV.AnimSpeed = speed;
				}
				// To make up for emission speed matching animation
				ParticleSystem ps = go.GetComponent<ParticleSystem>();
				if (ps != null)
				{
					ParticleSystem.MainModule main = ps.main;
					main.simulationSpeed = speed;
				}
			}
		);
	}
	
	/// <summary>
	/// Sets every state in each Animation to the same absolute time, whatever its length. Animator
	/// speed is not changed here.
	/// </summary>
	public static void SetAnimTimeAndSpeed(this GameObject gameObj, float time, float speed)
	{
		gameObj.ApplyFunctionRecursive(
			(go) =>
			{
				Animation anim = go.GetComponent<Animation>();
				if (anim != null)
				{
					foreach (AnimationState state in anim)
					{
						state.speed = speed;
						state.time = time;
					}
				}
				FAnimateUVOffset animUV = go.GetComponent<FAnimateUVOffset>();
				if (animUV != null)
				{
					animUV.AnimSpeed = speed;
				}
				// To make up for emission speed matching animation
				ParticleSystem ps = go.GetComponent<ParticleSystem>();
				if (ps != null)
				{
					ParticleSystem.MainModule main = ps.main;
					main.simulationSpeed = speed;
				}
			}
		);
	}

	// GameObject - Set the animation time to a specific normalized value (0 to 1)
	public static void SetAnimNormalizedTime(this GameObject gameObj, string animName, float normalizedAnimTime)
	{
		if (gameObj == null)
			return;
		if (null == animName || animName.Length <= 0) return;
		// Only states with this name are moved, on every Animation in the subtree; objects without
		// it are left as they are.
		gameObj.ApplyFunctionRecursive(
			(go) =>
			{
				Animation anim = go.GetComponent<Animation>();
				if (anim == null)
					return;
				AnimationState state = anim[animName];
				if (state == null)
					return;
				state.normalizedTime = normalizedAnimTime;
			}
		);
	}
	
	// Calling Sample on an animation component will evaluate the animation curves and apply
	//  them to the gameObject. You can then access the new transformations or other animated
	//  properties without waiting a frame.
	public static void PrimeAnimation(this GameObject gameObj)
	{
		// Only Animation components on this object are sampled, not those on its children.
		Animation[] animations = gameObj.GetComponents<Animation>();
		foreach (Animation animation in animations)
		{
			animation.Sample();
		}
	}
	
	// GameObject - Search first for 0th level children named 'name'
	public static GameObject FindFirstChild(this GameObject parent, string name)
	{
		// Transform.Find also accepts a slash-separated path, so a name containing '/' matches a
		// deeper child.
		Transform trans = parent.transform.Find(name);
		if (trans == null)
			return null;
		return trans.gameObject;
	}
	
	// GameObject - Search first for children, via a recursive search, named 'name'
	public static GameObject FindFirstRecursive(this GameObject parent, string name)
	{
		// Depth-first: a match deep under an earlier child wins over a direct child that comes
		// later.
		for (int i = 0; i < parent.transform.childCount; ++i)
		{
			GameObject child = parent.transform.GetChild(i).gameObject;
			if (child.name == name)
				return child;
			GameObject ret = child.FindFirstRecursive(name);
			if (ret != null)
			{
				return ret;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Does not test the parent itself. Results come depth-first, in sibling order.
	/// </summary>
	public static List<GameObject> FindAllRecursive(this GameObject parent, string name)
	{
		var results = new List<GameObject>();
		for (int i = 0; i < parent.transform.childCount; ++i)
		{
			GameObject child = parent.transform.GetChild(i).gameObject;
			if (child.name == name)
			{
				results.Add(child);
			}
			
			results.AddRange(child.FindAllRecursive(name));
		}
		return results;
	}
	
	// GameObject - Search first for 0th level children of the given layer
	public static GameObject FindFirstChildOnLayer(this GameObject parent, int layer)
	{
		for (int i = 0; i < parent.transform.childCount; ++i)
		{
			GameObject child = parent.transform.GetChild(i).gameObject;
			if (child.layer == layer)
				return child;
		}
		return null;
	}
	
	// GameObject - Search parent for a child recursively named 'name', but only where the heirarchy matches the prefab's heirarchy
	//  Useful on instanced objects where the original children can be misnamed but the prefab will have the correct heirarchy
	public static GameObject FindFirstRecursiveMatchingPrefab(this GameObject parent, string name, GameObject prefab)
	{
		// A child is followed only if the prefab has a direct child with the same name at that
		// level; unmatched branches are skipped entirely.
		for (int i = 0; i < parent.transform.childCount; ++i)
		{
			GameObject child = parent.transform.GetChild(i).gameObject;
			// When siblings share a name, the prefab's first child with that name is used for the
			// comparison.
			GameObject equivPrefabChild = prefab.FindFirstChild(child.name);
			if (equivPrefabChild == null)
				continue;
			if (child.name == name)
			{
				return child;
			}
			GameObject ret = child.FindFirstRecursiveMatchingPrefab(name, equivPrefabChild);
			if (ret != null)
			{
				return ret;
			}
		}
		return null;
	}
	
	// GameObject - Recursively reset materials after an instancing operation, while MaterialIsInstanced was false.
	// This is needed since although Unity resets shared materials, it also resets any references to instanced materials (can be a major bug!),
	// so for proper results, instanced materials should only be used temporarily, and reset back to sharedMaterials afterwards.
	public static void ResetMaterialsRecursive(this GameObject obj, GameObject prefab)
	{
		// The loop assumes the prefab has at least as many children, in the same order, as obj.
		if (prefab == null) return;
		Renderer renderer = obj.GetComponent<Renderer>();
		if (renderer != null)
		{
			// Assigns the prefab's shared materials back, dropping any per-object copies made
			// earlier.
			renderer.materials = prefab.GetComponent<Renderer>().sharedMaterials;
		}
		for (int i = 0; i < obj.transform.childCount; ++i)
		{
			GameObject child = obj.transform.GetChild(i).gameObject;
			GameObject childPrefab = prefab.transform.GetChild(i).gameObject;
			child.ResetMaterialsRecursive(childPrefab);
		}
	}
	
	// GameObject - Recursively set all materials' render queues.
	public static void SetMaterialRenderQueueRecursive(this GameObject obj, int renderQueue, int newLayer = -1)
	{
		if (newLayer >= 0)
			obj.layer = newLayer;
		Renderer renderer = obj.GetComponent<Renderer>();
		if (renderer != null)
		{
			// Reading renderer.materials gives this renderer its own copies, which are then
			// registered so they can be freed later.
			Material[] mats = renderer.materials; // should use Materials, since we should be changing instanced materials always in this loop (so we don't overwrite common shared materials)
			for (int i = 0; i < mats.Length; ++i)
			{
				mats[i].renderQueue = renderQueue;
				FMaterialCleanupHelper.TrackMaterialForCleanup(obj, mats[i]);
			}
		}
		for (int i = 0; i < obj.transform.childCount; ++i)
		{
			obj.transform.GetChild(i).gameObject.SetMaterialRenderQueueRecursive(renderQueue, newLayer);
		}
	}
	
	public static void SetMaterialMiscRecursive(this GameObject obj, Color color, Color tintColor, int newRenderQueue = -1, int newLayer = -1)
	{
		if (newLayer >= 0)
			obj.layer = newLayer;
		Renderer renderer = obj.GetComponent<Renderer>();
		if (renderer != null)
		{
			Material[] mats = renderer.materials; // should use Materials, since we should be changing instanced materials always in this loop (so we don't overwrite common shared materials)
			for (int i = 0; i < mats.Length; ++i)
			{
				FMaterialCleanupHelper.TrackMaterialForCleanup(obj, mats[i]);
				if (newRenderQueue >= 0)
					mats[i].renderQueue = newRenderQueue;
				mats[i].color = color;
				mats[i].SetColor("_AdditiveTintColor", tintColor);
			}
		}
		for (int i = 0; i < obj.transform.childCount; ++i)
		{
			obj.transform.GetChild(i).gameObject.SetMaterialMiscRecursive(color, tintColor, newRenderQueue, newLayer);
		}
	}
	
	public static void SetMaterialTintColorRecursive(this GameObject obj, Color tintColor)
	{
		Renderer renderer = obj.GetComponent<Renderer>();
		if (renderer != null)
		{
			Material[] mats = renderer.materials; // should use Materials, since we should be changing instanced materials always in this loop (so we don't overwrite common shared materials)
			for (int i = 0; i < mats.Length; ++i)
			{
				FMaterialCleanupHelper.TrackMaterialForCleanup(obj, mats[i]);
				mats[i].SetColor("_AdditiveTintColor", tintColor);
			}
		}
		for (int i = 0; i < obj.transform.childCount; ++i)
		{
			obj.transform.GetChild(i).gameObject.SetMaterialTintColorRecursive(tintColor);
		}
	}
	
	// GameObject - Recursively replace a specific texture (preserving tiling/offset details)
	public static void ReplaceTextureRecursive(this GameObject obj, string oldTexture, string newTexture)
	{
		Texture newTex = FAssetBundleManager.Get<Texture>(newTexture);
		if (newTex == null) return;
		obj.ReplaceTextureRecursive(oldTexture, newTex);
	}
	
	public static void ReplaceTextureRecursive(this GameObject obj, string oldTexture, Texture newTexture)
	{
		Renderer renderer = obj.GetComponent<Renderer>();
		if (renderer != null)
		{
			Material[] mats = renderer.materials; // should use Materials, since we should be changing instanced materials always in this loop (so we don't overwrite common shared materials)
			for (int i = 0; i < mats.Length; ++i)
			{
				FMaterialCleanupHelper.TrackMaterialForCleanup(obj, mats[i]);
				// Matches on the texture asset name only; tiling and offset stay on the material,
				// so they are kept.
				if (mats[i].mainTexture != null && mats[i].mainTexture.name == oldTexture)
				{
					mats[i].mainTexture = newTexture;
				}
			}
		}
		for (int i = 0; i < obj.transform.childCount; ++i)
		{
			obj.transform.GetChild(i).gameObject.ReplaceTextureRecursive(oldTexture, newTexture);
		}
	}
	
	public static void ReplaceMaterialRecursive(this GameObject obj, string oldMaterial, string newMaterial)
	{
		Material mat = FAssetBundleManager.Get<Material>(newMaterial);
		if (mat == null) return;
		obj.ReplaceMaterialRecursive(oldMaterial, mat);
	}
	
	public static void ReplaceMaterialRecursive(this GameObject obj, string oldMaterial, Material newMaterial)
	{
		Renderer renderer = obj.GetComponent<Renderer>();
		if (renderer != null)
		{
			Material[] mats = renderer.materials; // should use Materials, since we should be changing instanced materials always in this loop (so we don't overwrite common shared materials)
			bool dirty = false;
			for (int i = 0; i < mats.Length; ++i)
			{
				FMaterialCleanupHelper.TrackMaterialForCleanup(obj, mats[i]);
				string matName = mats[i].name;
				// Instanced material copies carry this suffix in their name, so it is stripped
				// before comparing with the asset name.
				const string instanceSuffix = " (Instance)";
				int instanceIdx = matName.IndexOf(instanceSuffix);
				if (instanceIdx >= 0)
					matName = matName.Remove(instanceIdx);
				if (matName == oldMaterial)
				{
					// No need to try to destroy previous instance, because the instantiation was added to the cleanup list
					mats[i] = newMaterial;
					dirty = true;
				}
			}
			if (dirty)
			{
				// renderer.materials returns a copy of the array, so changed slots only take
				// effect when the array is assigned back.
				renderer.materials = mats;
			}
		}
		for (int i = 0; i < obj.transform.childCount; ++i)
		{
			obj.transform.GetChild(i).gameObject.ReplaceMaterialRecursive(oldMaterial, newMaterial);
		}
	}
	
	// GameObject - Get the bone at the given 'path', where the path for a bone at /top/mid/bot
	//   would be 'mid/bot'. Assumes no trailing '/'.
	// Returns null if there is no bone at the given path.
	public static GameObject GetBoneAtPath(this GameObject obj, string bonePath)
	{
		if (String.IsNullOrEmpty(bonePath))
			return null;
		Transform curTransform = obj.transform;
		// Each segment must match a direct child by exact name at that level; an empty segment
		// such as one from '//' never matches.
		string[] arr = bonePath.Split('/');
		foreach (string curName in arr)
		{
			bool found = false;
			// When several children share a name, the first one in sibling order is followed.
			for (int i = 0; i < curTransform.childCount; ++i)
			{
				Transform child = curTransform.GetChild(i);
				if (child.name == curName)
				{
					curTransform = child;
					found = true;
					break;
				}
			}
			if (!found)
				return null;
		}
		return curTransform.gameObject;
	}
	
	// GameObject - Find or create a path, where the path for a bone at /top/mid/bot
	//   would be 'mid/bot'. Assumes no trailing '/'.
	// Returns null if the path was not valid or otherwise could not be created.
	public static GameObject GetOrCreateBone(this GameObject obj, string bonePath)
	{
		if (String.IsNullOrEmpty(bonePath))
			return null;
		Transform curTransform = obj.transform;
		string[] arr = bonePath.Split('/');
		foreach (string curName in arr)
		{
			bool doCreate = true;
			for (int i = 0; i < curTransform.childCount; ++i)
			{
				Transform child = curTransform.GetChild(i);
				if (child.name == curName)
				{
					curTransform = child;
					doCreate = false;
					break;
				}
			}
			if (doCreate)
			{
				// Missing segments are created as empty children with an identity local transform,
				// so the rest of the path is built under them.
				curTransform = curTransform.gameObject.CreateEmptyGO(curName);
			}
		}
		return curTransform.gameObject;
	}
	
	public static Transform CreateEmptyGO(this GameObject obj, string name)
	{
		// The new object is parented after it is created, so its local values are set afterwards
		// to place it exactly at the parent.
		Transform newBone = new GameObject(name).transform;
		newBone.parent = obj.transform;
		newBone.localPosition = Vector3.zero;
		newBone.localRotation = Quaternion.identity;
		newBone.localScale = Vector3.one;
		return newBone;
	}
	
	// GameObject - Add an attachment to a bone on a object; keeps the originals rotation of the attachment
	public static void AddAttachment(this GameObject obj, GameObject attachment)
	{
		obj.transform.AddAttachment(attachment.transform);
	}
	
	public static void AddAttachment(this GameObject obj, Transform attachment)
	{
		obj.transform.AddAttachment(attachment);
	}
	
	// Attaches a skinned mesh to be animated along side an already-skinned object.
	// Handles remapping of the bones for the newly attached object, to use its parent's skeleton.
	// AddHierarchySkinned adds an entire hierarchy of skinned components, remapping their local bones but retaining a local hierarchy.
	public static void AddSkinnedAttachment(this GameObject obj, GameObject attachmentInstance, string attachToMeshName = null, string remapTagName = null, List<string> destinationBoneOverrides = null)
	{
		// The search skips obj's own components and walks inactive children, so an attachment with
		// no skinned mesh below its root is ignored.
		if (null == attachmentInstance.GetComponentInChildrenWithInactive<SkinnedMeshRenderer>())
		{
			return;
		}
		// The mesh to bind to is chosen in order: the explicit name, then the slot's mesh name,
		// then the first skinned mesh that holds the slot's first bone.
		if (!FCoreUtil.Valid(attachToMeshName))
		{
			FSlotBoneNames slotNames = obj.GetComponent<FSlotBoneNames>();
			if (null != slotNames)
				attachToMeshName = slotNames.GetSlotMeshName(remapTagName);
		}
		if (!FCoreUtil.Valid(attachToMeshName))
		{
			FSlotBoneNames slotNames = obj.GetComponent<FSlotBoneNames>();
			if (null != slotNames)
			{
				List<string> boneNames = slotNames.GetBoneNamesForSlot(remapTagName);
				if (boneNames.Count > 0)
				{
					string firstBone = boneNames[0]; // We could be a weapon set or parts of multiple meshes, but since we're first-bone matching only that just needs to be some bone in the set
					SkinnedMeshRenderer[] renderers = obj.GetComponentsInChildren<SkinnedMeshRenderer>();
					foreach (var renderer in renderers)
					{
						if (null != FUtil.FindBone(firstBone, renderer.bones))
						{
							attachToMeshName = renderer.name;
							break;
						}
					}
				}
			}
		}
		// A null name matches the first skinned mesh found anywhere below obj.
		SkinnedMeshRenderer dest = obj.GetComponentInChildrenWithInactive<SkinnedMeshRenderer>(attachToMeshName);
		if (dest == null)
		{
			return;
		}
		
		// Bones required for the remap come from the attachment's own slot data, if it has any for
		// this tag.
		List<string> reqBones = null;
		if (!String.IsNullOrEmpty(remapTagName))
		{
			FSlotBoneNames slotBonesComp = attachmentInstance.GetComponent<FSlotBoneNames>();
			if (null != slotBonesComp)
			{
				reqBones = slotBonesComp.GetBoneNamesForSlot(remapTagName);
			}
		}
		// The attachment is parented before remapping, so its renderers are under obj when their
		// bones are moved to obj's skeleton.
		obj.AddAttachment(attachmentInstance);
		SkinnedMeshRenderer[] sources = attachmentInstance.GetComponentsInChildren<SkinnedMeshRenderer>();
		
		FSkeletonRemapTracker skeletonTracker = FUtil.GetOrCreateComponent<FSkeletonRemapTracker>(attachmentInstance);
		foreach (var source in sources)
		{
			// Each source gets a mesh rebuilt for the destination skeleton; it is registered for
			// cleanup on the attachment so it is freed with it.
			FSkeletonRemapInfo remapInfo = FSkeletonRemap.CreateSkeletonRemap(source, dest, skeletonTracker, reqBones, destinationBoneOverrides);
			source.rootBone = remapInfo.RootBone;
			source.bones = remapInfo.BoneList;
			source.sharedMesh = remapInfo.RemapMesh;
			attachmentInstance.AddCleanupObject(remapInfo.RemapMesh);
		}
	}
	
	// GameObject - Add an attachment to named child on a object; keeps the originals rotation of the attachment
	// Assigns to a named child if found, but falls back on a generic slot bone if not found; or places it above the model if all else fails
	public static GameObject AddAttachment(this GameObject obj, string attachToChildName, GameObject attachment)
	{
		// Lookup order: the named child, then the first slot bone from FSlotBoneNames, then half a
		// unit above obj with no parenting.
		GameObject attachTo = obj.FindFirstRecursive(attachToChildName);
		if (attachTo == null)
		{
			attachTo = TryGetFallbackBone(obj, attachToChildName, true);
			if (attachTo == null)
			{
				attachment.transform.position = obj.transform.position + new Vector3(0f, 0.5f, 0f); // Attach above head, just to avoid it being typical for it to crash or not show up from a mis-spelling
				// In the fallback case the attachment itself is returned, still unparented.
				return attachment;
			}
		}
		attachTo.AddAttachment(attachment);
		return attachTo;
	}
	
	/// <summary>
	/// logOnFallback is accepted but not used in this method.
	/// </summary>
	public static GameObject TryGetFallbackBone(GameObject obj, string originalBoneName, bool logOnFallback)
	{
		GameObject attachTo = null;
		FSlotBoneNames slotBones = obj.GetComponent<FSlotBoneNames>();
		if (slotBones != null)
		{
			string newBoneName = slotBones.GetFirstSlotBone();
			if (FCoreUtil.Valid(newBoneName))
			{
				attachTo = obj.FindFirstRecursive(newBoneName);
			}
		}
		return attachTo;
	}
	
	// Attaches a specified prefab to a specified non-instanced parent, with remapping of any materials and textures
	public static GameObject AddAttachment(this GameObject obj, string attachToChildName, string attachmentPrefabName, GameObject basePrefab = null, bool usePrefabPosition = false)
	{
		GameObject attachPrefab = null;
		if (usePrefabPosition)
			attachPrefab = FUtil.ClonePrefabUsePrefabPos(attachmentPrefabName);
		else
			attachPrefab = FUtil.ClonePrefab(attachmentPrefabName);
		if (attachPrefab == null)
			return null;
		GameObject attachObj;
		// A base prefab narrows the search to branches that also exist in it; an empty child name
		// attaches to obj itself.
		if (basePrefab != null)
			attachObj = obj.FindFirstRecursiveMatchingPrefab(attachToChildName, basePrefab);
		else if (String.IsNullOrEmpty(attachToChildName))
			attachObj = obj;
		else
			attachObj = obj.FindFirstRecursive(attachToChildName);
		// If no attach point is found the clone is returned as null but stays in the scene,
		// unparented.
		if (attachObj == null)
			return null;
		attachObj.AddAttachment(attachPrefab);
		return attachPrefab;
	}
	
	// Attaches a skinned mesh to be animated along side an already-skinned object.
	// Handles remapping of the bones for the newly attached object, to use its parent's skeleton.
	public static GameObject AddSkinnedAttachment(this GameObject obj, string attachmentPrefabName, string attachToMeshName = null, string remapTagName = null, List<string> destinationBones = null)
	{
		GameObject attachPrefab = FUtil.LoadPrefab(attachmentPrefabName);
		if (attachPrefab == null) return null;
		GameObject attachInstance = attachPrefab.Clone();
		obj.AddSkinnedAttachment(attachInstance, attachToMeshName, remapTagName, destinationBones);
		return attachInstance;
	}
	
	public static GameObject Clone(this GameObject obj, Vector3 position = default(Vector3))
	{
		// Keeps the source's world rotation; with the default argument the clone is placed at the
		// world origin.
		return (GameObject)GameObject.Instantiate(obj, position, obj.transform.rotation);
	}
	
	public static GameObject Clone(this GameObject obj, Vector3 position, Quaternion rotation)
	{
		// The extra rotation is applied on top of the source rotation instead of replacing it.
		return (GameObject)GameObject.Instantiate(obj, position, rotation * obj.transform.rotation);
	}
	
	// Scans for a component of the given type, including scanning inactive objects.
	// If name is not null, then it does an exact name match on the objects where that type was found.
	// Slower than normal, and should be avoided in frequently-called code.
	public static T GetComponentInChildrenWithInactive<T>(this GameObject parent, string name = null) where T : Component
	{
		// Only descendants are searched, never parent itself, and the search is depth-first in
		// sibling order.
		for (int i = 0; i < parent.transform.childCount; ++i)
		{
			GameObject child = parent.transform.GetChild(i).gameObject;
			T ct = child.GetComponent<T>();
			if (ct != null)
			{
				// A component whose object has the wrong name does not stop the search; its
				// children are still checked.
				if (name == null || name == child.name)
					return ct;
			}
			T ret = child.GetComponentInChildrenWithInactive<T>(name);
			if (ret != null)
			{
				return ret;
			}
		}
		return null;
	}

	// GameObject - Set the alpha value on a gameobject and all of its children
	// This is very useful for fading something out with its materials
	public static void SetAlphaRecursive(this GameObject obj, float alpha, bool affectParticlesOrTrails = true, bool affectProjectors = false)
	{
		// Children are processed first, so an early return below on this object still leaves every
		// child updated.
		for (int i = 0; i < obj.transform.childCount; ++i)
		{
			obj.transform.GetChild(i).gameObject.SetAlphaRecursive(alpha, affectParticlesOrTrails, affectProjectors);
		}
		if (affectProjectors)
		{
			Projector proj = obj.GetComponent<Projector>();
			if (proj != null)
			{
				Material mat;
				// The marker component records that this projector's material is already its own
				// copy, so later calls reuse it instead of copying again.
				if (obj.GetComponent<FProjectorMaterialIsUnique>() == null)
				{
					obj.AddComponent<FProjectorMaterialIsUnique>(); // So that the destruction management in FProjectorTerrainTexture works fine
					mat = new Material(proj.material);          // Make a unique instance!
					proj.material = mat;
					FMaterialCleanupHelper.TrackMaterialForCleanup(obj, mat);
				}
				else
				{
					mat = proj.material;
				}
				if (mat.HasProperty("_Color"))
				{
					Color newColor = mat.color;
					newColor.a = alpha;
					mat.color = newColor;
				}
			}
		}
		Renderer renderer = obj.GetComponent<Renderer>();
		if (renderer == null)
			return;
		// With particles and trails excluded, renderers on those objects keep their alpha.
		if (!affectParticlesOrTrails)
		{
			ParticleSystem ps = obj.GetComponent<ParticleSystem>();
			if (ps != null)
				return;
			TrailRenderer tr = obj.GetComponent<TrailRenderer>();
			if (tr != null)
				return;
		}
		Material[] mats = renderer.materials; // should use Materials, since we should be changing instanced materials always in this loop (so we don't overwrite common shared materials)
		for (int i = 0; i < mats.Length; ++i)
		{
			FMaterialCleanupHelper.TrackMaterialForCleanup(obj, mats[i]);
			if (mats[i].HasProperty("_Color"))
			{
				// This reads another copy of the array from renderer.materials to get the original
				// colour; only the alpha is changed.
				Color newColor = renderer.materials[i].color;
				newColor.a = alpha;
				mats[i].color = newColor;
			}
		}
	}

	public static void SetColorRecursive(this GameObject obj, Color color)
	{
		for (int i = 0; i < obj.transform.childCount; ++i)
		{
			obj.transform.GetChild(i).gameObject.SetColorRecursive(color);
		}
		Renderer renderer = obj.GetComponent<Renderer>();
		if (renderer == null)
			return;
		Material[] mats = renderer.materials; // should use Materials, since we should be changing instanced materials always in this loop (so we don't overwrite common shared materials)
		for (int i = 0; i < mats.Length; ++i)
		{
			FMaterialCleanupHelper.TrackMaterialForCleanup(obj, mats[i]);
			if (mats[i].HasProperty("_Color"))
			{
				mats[i].color = color;
			}
		}
	}
	
	// GameObject - Set a material color property by name with special option to set only materials with a specified name
	//  This also uses the utility functions to avoid known crash bugs with coloring shared materials
	public static void SetMaterialColorRecursive(this GameObject obj, string name, Color color, string materialName = null)
	{
		for (int i = 0; i < obj.transform.childCount; ++i)
		{
			obj.transform.GetChild(i).gameObject.SetMaterialColorRecursive(name, color, materialName);
		}
		Renderer renderer = obj.GetComponent<Renderer>();
		if (renderer != null)
		{
			Material[] mats = renderer.materials; // should use Materials, since we should be changing instanced materials always in this loop (so we don't overwrite common shared materials)
			for (int i = 0; i < mats.Length; ++i)
			{
				FMaterialCleanupHelper.TrackMaterialForCleanup(obj, mats[i]);
				// Contains is used because the name of a per-object copy has extra text after the
				// asset name.
				if (materialName == null || mats[i].name.Contains(materialName))
					FUtil.SafeSetColor(mats[i], name, color);
			}
		}
	}
	
	// GameObject - Set a material float property by name. Does not limit to materialName, since a single value is used.
	//  This also uses the utility functions to avoid known crash bugs with coloring shared materials
	public static void SetMaterialFloatRecursive(this GameObject obj, string name, float val)
	{
		for (int i = 0; i < obj.transform.childCount; ++i)
		{
			obj.transform.GetChild(i).gameObject.SetMaterialFloatRecursive(name, val);
		}
		Renderer renderer = obj.GetComponent<Renderer>();
		if (renderer != null)
		{
			Material[] mats = renderer.materials; // should use Materials, since we should be changing instanced materials always in this loop (so we don't overwrite common shared materials)
			for (int i = 0; i < mats.Length; ++i)
			{
				FMaterialCleanupHelper.TrackMaterialForCleanup(obj, mats[i]);
				FUtil.SafeSetFloat(mats[i], name, val);
			}
		}
	}

	public static void SetColorXformRecursive(this GameObject obj, Color xform1, Color xform2, Color xform3)
	{
		for (int i = 0; i < obj.transform.childCount; ++i)
		{
			obj.transform.GetChild(i).gameObject.SetColorXformRecursive(xform1, xform2, xform3);
		}
		Renderer renderer = obj.GetComponent<Renderer>();
		if (renderer != null)
		{
			Material[] mats = renderer.materials; // should use Materials, since we should be changing instanced materials always in this loop (so we don't overwrite common shared materials)
			for (int i = 0; i < mats.Length; ++i)
			{
				FMaterialCleanupHelper.TrackMaterialForCleanup(obj, mats[i]);
				FUtil.SafeSetColor(mats[i], "_Xform1", xform1);
				FUtil.SafeSetColor(mats[i], "_Xform2", xform2);
				FUtil.SafeSetColor(mats[i], "_Xform3", xform3);
			}
		}
	}
	
	// Assigns the same material to all child objects
	public static void DebugSetMaterialRecursive(this GameObject obj, Material mat)
	{
		for (int i = 0; i < obj.transform.childCount; ++i)
		{
			GameObject child = obj.transform.GetChild(i).gameObject;
			child.DebugSetMaterialRecursive(mat);
		}
		Renderer renderer = obj.GetComponent<Renderer>();
		if (renderer != null)
		{
			// Replaces every slot with one material, so a renderer with several slots is left with
			// only one.
			renderer.materials = new Material[] { mat };
		}
	}

	// Util property used only to set the material color for a decoration that has a default material assigned
	public static Color? GetMaterialColorRecursive(this GameObject obj, string name, bool useProjectors = false)
	{
		Renderer renderer = obj.GetComponent<Renderer>();
		if (renderer != null)
		{
			// Even this read creates per-object copies, so they are tracked for cleanup like the
			// setters do.
			Material[] mats = renderer.materials; // should use Materials, since we should be changing instanced materials always in this loop (so we don't overwrite common shared materials)
			for (int i = 0; i < mats.Length; ++i)
			{
				FMaterialCleanupHelper.TrackMaterialForCleanup(obj, mats[i]);
				if (mats[i].HasProperty(name))
					return mats[i].GetColor(name);
			}
		}
		if (useProjectors)
		{
			Projector proj = obj.GetComponent<Projector>();
			if (proj != null)
			{
				Material mat = proj.material;
				if (mat.HasProperty(name))
					return mat.GetColor(name);
			}
		}
		for (int i = 0; i < obj.transform.childCount; ++i)
		{
			// Children are always searched with projectors included, whatever this call was given.
			Color? ret = obj.transform.GetChild(i).gameObject.GetMaterialColorRecursive(name, true);
			if (ret.HasValue)
				return ret;
		}
		return null;
	}

	public static void AddCleanupObject(this GameObject obj, UnityEngine.Object cleanupObj)
	{
		// One FCleanupHelper per object, created the first time it is needed, collects everything
		// that must be freed with it.
		FCleanupHelper cleanup = obj.GetComponent<FCleanupHelper>();
		if (cleanup == null)
		{
			cleanup = obj.AddComponent<FCleanupHelper>();
		}
		cleanup.AddCleanupObject(cleanupObj);
	}
	
	public static void SetRendererEnabledRecursive(this GameObject obj, bool enable)
	{
		for (int i = 0; i < obj.transform.childCount; ++i)
		{
			obj.transform.GetChild(i).gameObject.SetRendererEnabledRecursive(enable);
		}
		Renderer renderer = obj.GetComponent<Renderer>();
		if (renderer != null)
		{
			renderer.enabled = enable;
		}
	}

	
	public static void GetObjectsAndMaterialsRecursive(this GameObject obj, ref List<GameObject> outObjects, ref List<Material> outMaterials)
	{
		outObjects.Add(obj);
		Renderer renderer = obj.GetComponent<Renderer>();
		if (renderer != null)
		{
			Material[] mats = renderer.materials; // should use Materials, since we should be changing instanced materials always here
			for (int i = 0; i < mats.Length; ++i)
			{
				FMaterialCleanupHelper.TrackMaterialForCleanup(obj, mats[i]);
			}
			// The added materials are the renderer's own copies, not its shared assets.
			outMaterials.AddRange(mats);
		}
		for (int i = 0; i < obj.transform.childCount; ++i)
		{
			obj.transform.GetChild(i).gameObject.GetObjectsAndMaterialsRecursive(ref outObjects, ref outMaterials);
		}
	}

	public static void GetSharedMaterialsRecursive(this GameObject obj, ref List<Material> outMaterials, bool ignoreParticles = false)
	{
		Renderer renderer = obj.GetComponent<Renderer>();
		if (renderer != null)
		{
			// With ignoreParticles only mesh and skinned-mesh renderers count, so particle, trail
			// and line renderers are skipped.
			if (!ignoreParticles || renderer is SkinnedMeshRenderer || renderer is MeshRenderer)
			{
				Material[] mats = renderer.sharedMaterials;
				outMaterials.AddRange(mats);
			}
		}
		for (int i = 0; i < obj.transform.childCount; ++i)
		{
			obj.transform.GetChild(i).gameObject.GetSharedMaterialsRecursive(ref outMaterials, ignoreParticles);
		}
	}
	
	public static void SetMaterialMiscRecursive(this GameObject obj, int renderQueue, Color color, Color tintColor, int newLayer = -1)
	{
		if (newLayer >= 0)
			obj.layer = newLayer;
		Renderer renderer = obj.GetComponent<Renderer>();
		if (renderer != null)
		{
			Material[] mats = renderer.materials; // should use Materials, since we should be changing instanced materials always in this loop (so we don't overwrite common shared materials)
			for (int i = 0; i < mats.Length; ++i)
			{
				FMaterialCleanupHelper.TrackMaterialForCleanup(obj, mats[i]);
				mats[i].renderQueue = renderQueue;
				mats[i].color = color;
				mats[i].SetColor("_AdditiveTintColor", tintColor);
			}
		}
		for (int i = 0; i < obj.transform.childCount; ++i)
		{
			obj.transform.GetChild(i).gameObject.SetMaterialMiscRecursive(renderQueue, color, tintColor, newLayer);
		}
	}
	
	// GameObject - Allows a given function action to by applied to all children bottom-up
	public static void ApplyFunctionRecursive(this GameObject obj, Action<GameObject> function)
	{
		for (int i = 0; i < obj.transform.childCount; ++i)
		{
			obj.transform.GetChild(i).gameObject.ApplyFunctionRecursive(function);
		}
		// Runs on the children before the parent, so the root is handled last.
		function(obj);
	}
	
	// GameObject - Set the layer for this gameobject, and for all of its children recursively
	public static void SetLayerRecursive(this GameObject obj, int layer)
	{
		obj.layer = layer;
		for (int i = 0; i < obj.transform.childCount; ++i)
		{
			GameObject child = obj.transform.GetChild(i).gameObject;
			child.SetLayerRecursive(layer);
		}
	}
	
	// GameObject - Find a bone with the given bone name, recursively checking all GameObject's for a Transform with that name (and means at that moment).
	public static Transform FindBoneRecursive(this GameObject obj, string name)
	{
		return FUtil.FindBoneRecursive(name, obj.transform);
	}
	
	// Make any changes to materials on a cloned avatar's materials to make them more appropriate for UI rendering
	public static void SetupForUILighting(this GameObject root)
	{
		root.ApplyFunctionRecursive(
			(obj) =>
			{
				Renderer renderer = obj.GetComponent<Renderer>();
				if (renderer != null)
				{
					renderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
					renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
					renderer.receiveShadows = false;
				}
			}
		);
		// Must run after the renderer loop; it also copies each material and caps its emission.
		root.HackSetLDREmissionRecursive();
	}
	
	public static string GetPathToGameObject(this GameObject gameObject, GameObject root)
	{
		if (gameObject == root)
		{
			return gameObject.name;
		}
		
		// Walks up to root and stops after adding its name; if root is not an ancestor the path
		// goes all the way to the scene root.
		StringBuilder pathBuilder = new StringBuilder(gameObject.name);
		
		Transform parentTransform = gameObject.transform.parent;
		while (parentTransform != null)
		{
			// Prepending separator then name builds "root/mid/leaf" from the leaf upwards.
			pathBuilder.Insert(0, "/");
			pathBuilder.Insert(0, parentTransform.gameObject.name);
			if (parentTransform.gameObject == root)
			{
				break;
			}
			parentTransform = parentTransform.parent;
		}
		
		return pathBuilder.ToString();
	}
	
	public static void IgnoreCollisionRecursive(this GameObject gameObject, GameObject ignoreObject, bool ignore = true)
	{
		if (gameObject == null || ignoreObject == null)
		{
			return;
		}
		
		// GetComponentsInChildren includes this object and returns an empty array, not null, when
		// none are found, so the null checks never end the call.
		Collider[] gameObjectColliders = gameObject.GetComponentsInChildren<Collider>();
		if (gameObjectColliders == null)
		{
			return;
		}
		
		Collider[] ignoreColliders = ignoreObject.GetComponentsInChildren<Collider>();
		if (ignoreColliders == null)
		{
			return;
		}
		
		for (int colliderIdx = 0; colliderIdx < gameObjectColliders.Length; colliderIdx++)
		{
			for (int ignoreIdx = 0; ignoreIdx < ignoreColliders.Length; ignoreIdx++)
			{
				// Every pair of colliders is set, so the cost is the product of the two collider
				// counts.
				Physics.IgnoreCollision(gameObjectColliders[colliderIdx], ignoreColliders[ignoreIdx], ignore);
			}
		}
	}
	
	public static AnimationState GetHighestWeightedAnimationState(this GameObject gameObject)
	{
		Animation anim = gameObject.GetComponentInChildren<Animation>();
		if (anim == null)
		{
			return null;
		}
		
		AnimationState highestWeightedAnimationState = null;
		
		// Starting below any real weight makes sure the first enabled state is taken, even at
		// weight zero.
		float highestWeight = float.MinValue;
		foreach (AnimationState animState in anim)
		{
			// Only enabled states count; on equal weights the first one found stays selected.
			if (animState.enabled && animState.weight > highestWeight)
			{
				highestWeight = animState.weight;
				
				highestWeightedAnimationState = animState;
			}
		}
		
		return highestWeightedAnimationState;
	}
	
	public static float GetHighestWeightedAnimationTime(this GameObject gameObject)
	{
		AnimationState highestWeightedAnimationState = GetHighestWeightedAnimationState(gameObject);
		if (highestWeightedAnimationState == null)
		{
			return 0.0f;
		}
		
		return highestWeightedAnimationState.time;
	}
	
	public static float GetHighestWeightedAnimationTimeNormalized(this GameObject gameObject)
	{
		AnimationState highestWeightedAnimationState = GetHighestWeightedAnimationState(gameObject);
		if (highestWeightedAnimationState == null)
		{
			return 0.0f;
		}
		
		return highestWeightedAnimationState.normalizedTime;
	}
	
	// Reduce max value of emission colors to 2 to avoid clamping to 5 
	public static void HackSetLDREmissionRecursive(this GameObject obj)
	{
		Renderer rend = obj.GetComponent<Renderer>();
		if (rend != null)
		{
			Material[] mats = rend.materials;
			for (int i = 0; i < mats.Length; ++i)
			{
				FMaterialCleanupHelper.TrackMaterialForCleanup(obj, mats[i]);
				if (mats[i].HasProperty("_EmissionColor"))
				{
					Color oldEmit = (Color)mats[i].GetColor("_EmissionColor");
					// Scales the RGB vector down to length 2 while keeping its hue; for example
					// (3,4,0) of length 5 becomes (1.2,1.6,0).
					float emitLen = Mathf.Sqrt(oldEmit.r * oldEmit.r + oldEmit.g * oldEmit.g + oldEmit.b * oldEmit.b);
					if (emitLen > cLDRCutoff)
					{
						float mul = cLDRCutoff / emitLen;
						// The rebuilt colour uses the default alpha of 1, so the old emission
						// alpha is lost.
						Color newEmit = new Color(mul * oldEmit.r, mul * oldEmit.g, mul * oldEmit.b);
						mats[i].SetColor("_EmissionColor", newEmit);
					}
				}
			}
		}
		for (int i = 0; i < obj.transform.childCount; ++i)
		{
			obj.transform.GetChild(i).gameObject.HackSetLDREmissionRecursive();
		}
	}
	
	public static bool IsFlippedHolderObject(this GameObject obj)
	{
		if (obj == null)
			return false;
		return (obj.name.EndsWith("holder"));
	}
	
	
	
	public static void IgnoreCollisionsForTime(this GameObject gameObject, GameObject ignoreObject, float ignoreTime)
	{
		FUnityServices.Start(DoIgnoreCollisionsForTime(gameObject, ignoreObject, ignoreTime));
	}
	
	private static IEnumerator DoIgnoreCollisionsForTime(GameObject gameObject, GameObject ignoreObject, float ignoreTime)
	{
		// Collisions are ignored at once and restored after the delay; colliders added in the
		// meantime are not affected.
		gameObject.IgnoreCollisionRecursive(ignoreObject);
		
		yield return new WaitForSeconds(ignoreTime);
		
		gameObject.IgnoreCollisionRecursive(ignoreObject, false);
	}
	
	public static void ChangeLayerForTime(this GameObject gameObject, int tempLayer, float ignoreTime)
	{
		FUnityServices.Start(DoChangeLayerForTime(gameObject, tempLayer, ignoreTime));
	}
	
	private static IEnumerator DoChangeLayerForTime(GameObject gameObject, int tempLayer, float ignoreTime)
	{
		// Store child layers so we can reset them afterwards
		Transform[] transforms = gameObject.GetComponentsInChildren<Transform>();
		// originalLayers is filled in the same order as transforms, so the indices line up when
		// the layers are restored.
		List<int> originalLayers = new List<int>();
		
		for (int transformIdx = 0; transformIdx < transforms.Length; transformIdx++)
		{
			GameObject transformGameObject = transforms[transformIdx].gameObject;
			
			int origLayer = transformGameObject.layer;
			originalLayers.Add(origLayer);
			transformGameObject.layer = tempLayer;
		}
		
		yield return new WaitForSeconds(ignoreTime);
		
		for (int transformIdx = 0; transformIdx < transforms.Length; transformIdx++)
		{
			// Objects destroyed during the wait compare equal to null and are skipped.
			if (transforms[transformIdx] == null)
			{
				continue;
			}
			
			GameObject transformGameObject = transforms[transformIdx].gameObject;
			if (transformGameObject == null)
			{
				continue;
			}
			
			transformGameObject.layer = originalLayers[transformIdx];
		}
	}
	
	/// <summary>
	/// Does not check go itself, only its ancestors, nearest first.
	/// </summary>
	public static T GetComponentInParents<T>(this GameObject go) where T : Component
	{
		Transform parent = go.transform.parent;
		while (parent != null)
		{
			T component = parent.gameObject.GetComponent<T>();
			if (component != null)
			{
				return component;
			}
			
			parent = parent.parent;
		}
		
		return null;
	}
	
	/// <summary>
	/// Collects matches from go and then each ancestor, nearest first, adding them to results; the
	/// return value is always null.
	/// </summary>
	public static T GetComponentsInSelfAndParents<T>(this GameObject go, ref List<T> results) where T : Component
	{
		Transform ownTransform = go.transform;
		while (ownTransform != null)
		{
			T component = ownTransform.gameObject.GetComponent<T>();
			if (component != null)
			{
				results.Add(component);
			}
			
			ownTransform = ownTransform.parent;
		}
		
		return null;
	}
	
	public static void SetKinematicRecursive(this GameObject rootGO, bool kinematic)
	{
		rootGO.ApplyFunctionRecursive(
			(go) =>
			{
				Rigidbody rb = go.GetComponent<Rigidbody>();
				if (rb == null)
					return;
				
				rb.isKinematic = kinematic;
			}
		);
	}
	
	public static void DestroyComponents<T>(this GameObject go) where T : Component
	{
		T[] components = go.GetComponents<T>();
		// GetComponents returns an empty array rather than null, so this check never returns
		// early.
		if (components == null)
			return;
		
		for (int componentIndex = 0; componentIndex < components.Length; componentIndex++)
		{
			// Destroy takes effect at the end of the frame, so the components still exist for the
			// rest of this frame.
			UnityEngine.Object.Destroy(components[componentIndex]);
		}
	}
	
	public static void DestroyComponentsImmediate<T>(this GameObject go) where T : Component
	{
		T[] components = go.GetComponents<T>();
		if (components == null)
			return;
		
		for (int componentIndex = 0; componentIndex < components.Length; componentIndex++)
		{
			UnityEngine.Object.DestroyImmediate(components[componentIndex]);
		}
	}
}
