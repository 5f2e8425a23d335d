/*
 * Describes a named impact effect read from XML as a list of spawn tags, an optional sound set, an
 * item type and an optional camera shake, and turns it into scene objects or UI nodes. The Spawn
 * methods walk the tags in list order; the first non-null result becomes the root and later
 * results are parented under it, then the sound plays and the shake applies.
 * ProcessSpawnTagOnTarget does the per-tag work: it picks a spawn point, turns the tag offset,
 * creates the object from a prefab clone or a GO tree, and applies lifespan and rotation rules.
 * Static helpers resolve effects by name through FImpactEffectManager, and SaveRef and LoadRef
 * store an effect as its name.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class FImpactEffect
{
	protected string mName;

	protected string mSoundSet;

	protected string mItemType;

	public string SpawnAtOverride;

	/// <summary>
	/// Null until the first Spawn element loads; every method here that reads it checks for null
	/// first.
	/// </summary>
	protected List<FAnimTagSpawn> mSpawnTags;

	/// <summary>
	/// Null unless a CameraShake element was loaded; a later CameraShake element replaces the
	/// earlier one.
	/// </summary>
	protected FCameraShakeParams mCameraShake;

	public string Name
	{
		get
		{
			return mName;
		}
	}

	public string SoundSet
	{
		get
		{
			return mSoundSet;
		}
	}

	public string ItemType
	{
		get
		{
			return mItemType;
		}
	}

	public List<FAnimTagSpawn> SpawnTags
	{
		get
		{
			return mSpawnTags;
		}
	}

	/// <summary>
	/// Spawns relative to the target with a zero fallback position and identity rotation; a valid
	/// spawnAtOverride replaces the tag's named attach point.
	/// </summary>
	public static FVisObject ProcessSpawnTag(FAnimTagSpawn spawn, FVisObject source, FVisObject target, string spawnAtOverride = "")
	{
		return ProcessSpawnTagOnTarget(spawn, source, target, Vector3.zero, Quaternion.identity, spawnAtOverride);
	}

	/// <summary>
	/// Spawns with no source or target, so only the given position, rotation and tag offset decide
	/// placement.
	/// </summary>
	public static FVisObject ProcessSpawnTag(FAnimTagSpawn spawn, Vector3 pos, Quaternion rotation)
	{
		return ProcessSpawnTagOnTarget(spawn, null, null, pos, rotation);
	}

	/// <summary>
	/// Passes the arguments swapped, so the source is placed on as the target and the target acts
	/// as the source.
	/// </summary>
	public static FVisObject ProcessSpawnTagOnSource(FAnimTagSpawn spawnTag, FVisObject source, FVisObject target, Vector3 pos, Quaternion rotation)
	{
		return ProcessSpawnTagOnTarget(spawnTag, target, source, pos, rotation);
	}

	/// <summary>
	/// Builds one spawn tag. Returns null when the tag is null, when a GO tree fails to build, when
	/// the tag spawns a proto unit in an existing world, or when no game object was created.
	/// </summary>
	public static FVisObject ProcessSpawnTagOnTarget(FAnimTagSpawn spawnTag, FVisObject source, FVisObject target, Vector3 pos, Quaternion rotation, string spawnAtOverride = "")
	{
		if (spawnTag == null)
		{
			return null;
		}

		GameObject gameObject = null;
		// Starts as the tag offset and is turned below toward the facing or the source, or
		// mirrored on X for flipped holders.
		Vector3 vector = spawnTag.Offset;
		GameObject gameObject2 = null;
		// The prefab's own rotation, multiplied into the final rotation near the end unless
		// IgnorePrefabRotation is set.
		Quaternion quaternion = Quaternion.identity;
		string text = spawnTag.SpawnAt;
		if (spawnAtOverride.Valid())
		{
			text = spawnAtOverride;
		}
		if (spawnTag.Prefab != null)
		{
			quaternion = spawnTag.Prefab.transform.rotation;
		}
		FVisObject fVisObject;
		// OrientFacing turns the offset from the +X axis to the target's flattened forward; with
		// forward (0,0,1) an offset (1,0,0) becomes (0,0,1). A zero flattened forward leaves the
		// offset unchanged.
		if (spawnTag.OrientFacing && target != null && source != null)
		{
			Vector3 direction = target.Forward;
			direction.y = 0f;
			if (direction.magnitude > 0f)
			{
				vector = Quaternion.FromToRotation(new Vector3(1f, 0f, 0f), direction) * vector;
			}
		}
		else if (spawnTag.OrientAroundY && target != null && source != null)
		{
			// Flattened direction from target to source; the offset is turned so its +X axis
			// points at the source.
			Vector3 vector2 = source.SimPosition - target.SimPosition;
			vector2.y = 0f;
			if (vector2.magnitude > 0f)
			{
				vector2.Normalize();
				vector = Quaternion.FromToRotation(new Vector3(1f, 0f, 0f), vector2) * vector;
			}
		}
		else if (target != null && target.GO.IsFlippedHolderObject())
		{
			// Flipped holders mirror the offset on X, so (0.5, 1, 0) becomes (-0.5, 1, 0).
			vector.x = 0f - vector.x;
		}
		// Only tags with a prefab or GO tree create a game object here; a tag with neither can
		// still create a proto unit further down.
		if (spawnTag.Prefab != null || !string.IsNullOrEmpty(spawnTag.GOTree))
		{
			FUnit fUnit = target as FUnit;
			// UnitRelative lets the unit attach the object at the named point; when the target is
			// not an FUnit, no other branch matches this mode and nothing is created.
			if (spawnTag.AttachMode == FAttachMode.UnitRelative && fUnit != null)
			{
				FGOTreeInstance reinstatedAttachment;
				gameObject = fUnit.AttachGameObject(text, spawnTag.GOTree, spawnTag.PrefabName, false, out reinstatedAttachment, null, null);
				gameObject2 = target.GO;
			}
			else if (spawnTag.AttachMode == FAttachMode.VisPosition || spawnTag.AttachMode == FAttachMode.UnitRelativeAsOutsider || spawnTag.AttachMode == FAttachMode.UnitRelativeAsVictim || spawnTag.AttachMode == FAttachMode.UnitRelativeAsPerpetrator || spawnTag.AttachMode == FAttachMode.UnitRelativeAsPrimary)
			{
				Vector3 victimScale = Vector3.zero;
				// Maps the attach mode to position-only attachment options; VisPosition keeps
				// None.
				FAttachPositionOnly.Options options = FAttachPositionOnly.Options.None;
				if (spawnTag.AttachMode == FAttachMode.UnitRelativeAsOutsider)
				{
					options = FAttachPositionOnly.Options.Outsider;
				}
				if (spawnTag.AttachMode == FAttachMode.UnitRelativeAsVictim)
				{
					options = FAttachPositionOnly.Options.Victim;
				}
				if (spawnTag.AttachMode == FAttachMode.UnitRelativeAsPerpetrator)
				{
					options = FAttachPositionOnly.Options.Perpetrator;
				}
				if (spawnTag.AttachMode == FAttachMode.UnitRelativeAsPrimary)
				{
					options = FAttachPositionOnly.Options.Perpetrator;
				}
				Vector3 position = pos;
				if (target != null)
				{
					// With a target, its impact position replaces the given position; a found
					// named child overrides it again below.
					position = target.GetAttackImpactPosition();
				}
				bool flag = false;
				// When the named child exists, the object spawns at the child plus offset, nudged
				// toward the camera, and is attached position-only to that child.
				if (!string.IsNullOrEmpty(text) && target != null)
				{
					GameObject gameObject3 = target.GO.FindFirstRecursive(text);
					if (gameObject3 != null)
					{
						position = gameObject3.transform.position;
						position += vector;
						if (spawnTag.OffsetTowardCamera > float.Epsilon && FApp.World != null)
						{
							Camera defaultCamera = FApp.World.DefaultCamera;
							if (defaultCamera != null)
							{
								Vector3 vector4 = defaultCamera.transform.position - position;
								vector4.Normalize();
								// Moves the spawn point OffsetTowardCamera units along the unit
								// direction to the camera; values at or below float.Epsilon skip
								// this.
								position += spawnTag.OffsetTowardCamera * vector4;
							}
						}
						if (spawnTag.Prefab != null)
						{
							gameObject = spawnTag.Prefab.Clone(position, rotation);
						}
						else
						{
							FGOTreeInstance fGOTreeInstance = FGOTreeManager.Build(spawnTag.GOTree, target, FRandom.Generic, position);
							if (fGOTreeInstance == null)
							{
								return null;
							}
							gameObject = fGOTreeInstance.Base;
							gameObject.transform.rotation = rotation * fGOTreeInstance.BasePrefab.transform.rotation;
						}
						gameObject.transform.rotation = rotation;
						gameObject3.AddAttachmentPositionOnly(gameObject, spawnTag.OffsetTowardCamera, vector, Vector3.zero, options, spawnTag.ParentRotation, spawnTag.BillboardTrackY, spawnTag.VirtualAttachmentAutoKill);
						gameObject2 = gameObject3;
						flag = true;
					}
				}
				// Fallback when no named child was found; the offset is added to the position only
				// without a target, since with a target it goes into the attachment call.
				if (!flag)
				{
					if (target == null)
					{
						position += vector;
					}
					if (spawnTag.Prefab != null)
					{
						gameObject = spawnTag.Prefab.Clone(position, rotation);
					}
					else
					{
						FGOTreeInstance fGOTreeInstance2 = FGOTreeManager.Build(spawnTag.GOTree, target, FRandom.Generic, position);
						if (fGOTreeInstance2 == null)
						{
							return null;
						}
						gameObject = fGOTreeInstance2.Base;
					}
					gameObject.transform.rotation = rotation;
					if (target != null)
					{
						target.GO.AddAttachmentPositionOnly(gameObject, spawnTag.OffsetTowardCamera, vector, victimScale, options, spawnTag.ParentRotation, spawnTag.BillboardTrackY, spawnTag.VirtualAttachmentAutoKill);
						gameObject2 = target.GO;
					}
				}
			}
			else if (spawnTag.AttachMode == FAttachMode.World || spawnTag.AttachMode == FAttachMode.AttackTarget || spawnTag.AttachMode == FAttachMode.SimPosition)
			{
				// World, AttackTarget and SimPosition place a free, unattached object; with a
				// target the point is its impact position converted from sim to vis space.
				Vector3 vector3 = pos;
				if (target != null)
				{
					vector3 = FWorld.SimToVis(target.GetAttackImpactPosition());
					gameObject2 = target.GO;
				}
				Quaternion quaternion2 = rotation;
				// AttackTarget also copies the target's rotation, or the named child's rotation
				// when that child is found.
				if (target != null && spawnTag.AttachMode == FAttachMode.AttackTarget)
				{
					quaternion2 = target.GetRotation();
				}
				if (spawnTag.AttachMode == FAttachMode.SimPosition && target != null)
				{
					vector3 = FWorld.SimToVis(target.GetAttackImpactPosition());
				}
				if (!string.IsNullOrEmpty(text) && target != null)
				{
					GameObject gameObject4 = target.GO.FindFirstRecursive(text);
					if (gameObject4 != null)
					{
						vector3 = gameObject4.transform.position;
						if (spawnTag.AttachMode == FAttachMode.AttackTarget)
						{
							quaternion2 = gameObject4.transform.rotation;
						}
						gameObject2 = gameObject4;
					}
				}
				// The camera direction is measured from the point before the tag offset is added
				// on the next step.
				if (spawnTag.OffsetTowardCamera > float.Epsilon && FApp.World != null)
				{
					Camera defaultCamera2 = FApp.World.DefaultCamera;
					if (defaultCamera2 != null)
					{
						Vector3 vector5 = defaultCamera2.transform.position - vector3;
						vector5.Normalize();
						vector3 += spawnTag.OffsetTowardCamera * vector5;
					}
				}
				vector3 += vector;
				if (spawnTag.Prefab != null)
				{
					gameObject = spawnTag.Prefab.Clone(vector3, quaternion2);
				}
				else
				{
					FGOTreeInstance fGOTreeInstance3 = FGOTreeManager.Build(spawnTag.GOTree, target, FRandom.Generic, vector3);
					if (fGOTreeInstance3 == null)
					{
						return null;
					}
					gameObject = fGOTreeInstance3.Base;
				}
				gameObject.transform.rotation = quaternion2;
			}
		}
		// A proto unit tag creates a unit at the target's sim position, or at the given position
		// without a target, and returns null even if a game object was created above.
		if (!string.IsNullOrEmpty(spawnTag.ProtoUnitName) && FApp.World != null)
		{
			FProtoUnit protoUnit = FProtoUnitManager.GetProtoUnit(spawnTag.ProtoUnitName);
			if (protoUnit == null)
			{
				return null;
			}
			Vector3 simPos = pos;
			if (target != null)
			{
				simPos = target.SimPosition;
			}
			FApp.World.CreateUnit(protoUnit, protoUnit.DefaultPlayer, simPos, FAnim2DEntry.AnimFacing.DownLeft);
			return null;
		}
		if (gameObject == null)
		{
			return null;
		}
		// The rotation steps below run in order, so later ones win: prefab rotation is multiplied
		// in, then ParentRotation, then UnitRotation overwrite it.
		fVisObject = new FVisObject(FApp.World, gameObject);
		// A negative lifespan leaves the object with no timed fade.
		if (spawnTag.Lifespan >= 0f)
		{
			fVisObject.BeginFadeLifespan(spawnTag.Lifespan, spawnTag.LifespanFadeTime, spawnTag.LifespanLingerTime);
		}
		// Faces the spawned object away from the source on the ground plane.
		if (spawnTag.OrientAroundY && target != null && source != null)
		{
			Vector3 vector6 = Vector3.forward;
			vector6 = fVisObject.SimPosition - source.SimPosition;
			vector6.y = 0f;
			vector6.Normalize();
			fVisObject.SetForward(vector6);
		}
		if (spawnTag.OrientFacing && target != null)
		{
			Vector3 direction2 = target.Forward;
			direction2.y = 0f;
			fVisObject.SetForward(direction2);
		}
		// Appends the prefab rotation captured at the start.
		if (fVisObject != null && !spawnTag.IgnorePrefabRotation)
		{
			fVisObject.GO.transform.rotation = fVisObject.GO.transform.rotation * quaternion;
		}
		if (spawnTag.ParentRotation && gameObject2 != null)
		{
			fVisObject.GO.transform.rotation = gameObject2.transform.rotation;
		}
		if (spawnTag.UnitRotation && target != null)
		{
			fVisObject.GO.transform.rotation = target.GO.transform.rotation;
		}
		// Mirrors every child sprite renderer horizontally.
		if (spawnTag.FlipX)
		{
			SpriteRenderer[] componentsInChildren = fVisObject.GO.GetComponentsInChildren<SpriteRenderer>();
			if (componentsInChildren != null)
			{
				for (int i = 0; i < componentsInChildren.Length; i++)
				{
					componentsInChildren[i].flipX = true;
				}
			}
		}
		return fVisObject;
	}

	/// <summary>
	/// Needs a target; with Attach the target's game object must be active and the result is
	/// parented to it, otherwise a non-zero tag offset shifts the result in world space.
	/// </summary>
	public static FVisObject ProcessImpactEffectTag(FAnimTagImpactEffect tag, FVisObject source, FVisObject target)
	{
		if (tag == null || target == null)
		{
			return null;
		}
		if (tag.Attach)
		{
			if (target.GO == null || !target.GO.activeInHierarchy)
			{
				return null;
			}
		}
		FImpactEffect impactEffect = FImpactEffectManager.GetImpactEffect(tag.ImpactEffectName);
		if (impactEffect == null)
		{
			return null;
		}
		FVisObject result = impactEffect.SpawnOnTarget(source, target);
		if (result != null)
		{
			if (tag.Attach)
			{
				result.GO.transform.SetParent(target.GO.transform);
			}
			else if (tag.Offset != Vector3.zero)
			{
				result.GO.transform.position += tag.Offset;
			}
		}
		return result;
	}

	/// <summary>
	/// Unlike the target version this ignores Attach and Offset and returns nothing.
	/// </summary>
	public static void ProcessImpactEffectTagAtPosition(FAnimTagImpactEffect tag, Vector3 position)
	{
		if (tag == null)
		{
			return;
		}
		FImpactEffect impactEffect = FImpactEffectManager.GetImpactEffect(tag.ImpactEffectName);
		if (impactEffect == null)
		{
			return;
		}
		impactEffect.SpawnAtPosition(position);
	}

	/// <summary>
	/// Every tag spawns at the same point with identity rotation; if the first tags return null, a
	/// later tag can still become the root.
	/// </summary>
	public FVisObject SpawnAtPosition(Vector3 pos)
	{
		FVisObject fVisObject = null;
		if (mSpawnTags != null)
		{
			foreach (FAnimTagSpawn spawnTag in mSpawnTags)
			{
				if (fVisObject == null)
				{
					fVisObject = ProcessSpawnTag(spawnTag, pos, Quaternion.identity);
				}
				else
				{
					FVisObject child = ProcessSpawnTag(spawnTag, pos, Quaternion.identity);
					if (child != null)
					{
						child.GO.transform.SetParent(fVisObject.GO.transform);
					}
				}
			}
		}
		if (mSoundSet.Valid())
		{
			FApp.SoundManager.PlaySoundSetAtPoint(mSoundSet, pos, 1f, 1f, false, true);
		}
		if (mCameraShake != null)
		{
			mCameraShake.Apply(pos);
		}
		return fVisObject;
	}

	/// <summary>
	/// Same as the overload above but passes the rotation to each tag.
	/// </summary>
	public FVisObject SpawnAtPosition(Vector3 pos, Quaternion rotation)
	{
		FVisObject fVisObject = null;
		if (mSpawnTags != null)
		{
			foreach (FAnimTagSpawn spawnTag in mSpawnTags)
			{
				if (fVisObject == null)
				{
					fVisObject = ProcessSpawnTag(spawnTag, pos, rotation);
				}
				else
				{
					FVisObject child = ProcessSpawnTag(spawnTag, pos, rotation);
					if (child != null)
					{
						child.GO.transform.SetParent(fVisObject.GO.transform);
					}
				}
			}
		}
		if (mSoundSet.Valid())
		{
			FApp.SoundManager.PlaySoundSetAtPoint(mSoundSet, pos, 1f, 1f, false, true);
		}
		if (mCameraShake != null)
		{
			mCameraShake.Apply(pos);
		}
		return fVisObject;
	}

	/// <summary>
	/// Sound plays at the target's sim position when the target has no game object or the tag that
	/// made the root (the last tag tried if none did) uses World attach, otherwise at the game
	/// object's position.
	/// </summary>
	public FVisObject SpawnOnTarget(FVisObject source, FVisObject target)
	{
		if (target == null)
		{
			return null;
		}
		FVisObject fVisObject = null;
		FAnimTagSpawn fAnimTagSpawn = null;
		if (mSpawnTags != null)
		{
			foreach (FAnimTagSpawn spawnTag in mSpawnTags)
			{
				if (fVisObject == null)
				{
					fAnimTagSpawn = spawnTag;
					fVisObject = ProcessSpawnTag(spawnTag, source, target);
				}
				else
				{
					FVisObject fVisObject2 = ProcessSpawnTag(spawnTag, source, target);
					if (fVisObject2 != null)
					{
						fVisObject2.GO.transform.SetParent(fVisObject.GO.transform);
					}
				}
			}
		}
		if (mSoundSet.Valid())
		{
			GameObject gO = target.GO;
			if (gO == null || (fAnimTagSpawn != null && fAnimTagSpawn.AttachMode == FAttachMode.World))
			{
				FApp.SoundManager.PlaySoundSetAtPoint(mSoundSet, target.SimPosition, 1f, 1f, false, true);
			}
			else
			{
				FApp.SoundManager.PlaySoundSetAtPoint(mSoundSet, gO.transform.position, 1f, 1f, false, true);
			}
		}
		if (mCameraShake != null)
		{
			mCameraShake.Apply(target.VisPosition);
		}
		// While the world is paused the spawned root is turned off.
		if (FApp.World != null && FApp.World.Paused && fVisObject != null)
		{
			fVisObject.TurnOff();
		}
		return fVisObject;
	}

	/// <summary>
	/// Builds node versions of the tags: a GO tree is used whenever one is set, otherwise the
	/// prefab. A lifespan argument of zero or more overrides each tag's own lifespan.
	/// </summary>
	public FNode SpawnNode(FNode node, float lifespan = -1f)
	{
		if (mSpawnTags == null)
		{
			return null;
		}
		FGameObjectNode fGameObjectNode = null;
		bool flag = false;
		Vector3 position = Vector3.zero;
		foreach (FAnimTagSpawn item in mSpawnTags)
		{
			FGameObjectNode fGameObjectNode2 = null;
			if (item.GOTree != null)
			{
				FGOTreeInstance fGOTreeInstance = FGOTreeManager.Build(item.GOTree, null, FRandom.Generic, Vector3.zero);
				if (fGOTreeInstance == null)
				{
					continue;
				}
				fGameObjectNode2 = new FGameObjectNode(fGOTreeInstance.Base, false, fGOTreeInstance.BasePrefab);
				fGameObjectNode2.Anchor = fGOTreeInstance.AnchorOffset;
				fGameObjectNode2.CanonicalSize = fGOTreeInstance.CanonicalSize;
			}
			else if (item.Prefab != null)
			{
				fGameObjectNode2 = new FGameObjectNode(item.Prefab, true, item.Prefab);
			}
			if (fGameObjectNode2 == null)
			{
				continue;
			}
			if (fGameObjectNode == null)
			{
				fGameObjectNode = fGameObjectNode2;
			}
			else
			{
				fGameObjectNode2.GameObj.transform.parent = fGameObjectNode.GameObj.transform;
			}
			if (node != null)
			{
				// Sorts each node relative to the given node by the tag's UIZOffset.
				fGameObjectNode2.sortZ = node.sortZ + item.UIZOffset;
				bool flag2 = true;
				if (item.SpawnAt != null)
				{
					FGameObjectNode fGameObjectNode3 = node.FindNodeOfType<FGameObjectNode>();
					if (fGameObjectNode3 != null && fGameObjectNode3.GameObj != null)
					{
						GameObject gameObject = null;
						// When the found node has a base prefab the search matches by prefab,
						// otherwise by name alone.
						gameObject = ((!(fGameObjectNode3.BasePrefab != null)) ? fGameObjectNode3.GameObj.FindFirstRecursive(item.SpawnAt) : fGameObjectNode3.GameObj.FindFirstRecursiveMatchingPrefab(item.SpawnAt, fGameObjectNode3.BasePrefab));
						if (gameObject != null)
						{
							flag = true;
							position = gameObject.transform.position;
							// Only X and Y of the found child's position are kept for the node.
							fGameObjectNode2.Position = new Vector2(gameObject.transform.position.x, gameObject.transform.position.y);
							flag2 = false;
						}
					}
				}
				if (flag2)
				{
					fGameObjectNode2.Position = node.Position;
				}
			}
			if (lifespan >= 0f)
			{
				fGameObjectNode2.BeginLifespan(lifespan);
			}
			else if (item.Lifespan >= 0f)
			{
				fGameObjectNode2.BeginLifespan(item.Lifespan);
			}
		}
		// Sound plays at the last attach point found by any tag, or without a position if none was
		// found.
		if (mSoundSet.Valid())
		{
			if (flag)
			{
				FApp.SoundManager.PlaySoundSetAtPoint(mSoundSet, position, 1f, 1f, false, true);
			}
			else
			{
				FApp.SoundManager.PlaySoundSet(mSoundSet);
			}
		}
		if (mCameraShake != null)
		{
			// The shake uses that same point, which stays at the origin when no attach point was
			// found.
			mCameraShake.Apply(position);
		}
		return fGameObjectNode;
	}

	/// <summary>
	/// Unknown elements are skipped, spawn tags whose LoadXml fails are dropped, and later Sound or
	/// Item elements overwrite earlier ones; it always returns true.
	/// </summary>
	public bool LoadXml(XmlElement root)
	{
		mName = root.GetAttrib("Name");
		foreach (XmlNode childNode in root.ChildNodes)
		{
			if (childNode.NodeType == XmlNodeType.Element)
			{
				XmlElement root2 = childNode as XmlElement;
				if (childNode.Name == "Spawn")
				{
					if (mSpawnTags == null)
					{
						mSpawnTags = new List<FAnimTagSpawn>();
					}
					FAnimTagSpawn fAnimTagSpawn = new FAnimTagSpawn();
					if (fAnimTagSpawn.LoadXml(root2))
					{
						mSpawnTags.Add(fAnimTagSpawn);
					}
				}
				else if (childNode.Name == "Sound")
				{
					mSoundSet = root2.GetAttrib("Name", "");
				}
				else if (childNode.Name == "CameraShake")
				{
					mCameraShake = new FCameraShakeParams();
					mCameraShake.LoadXml(root2);
				}
				else if (childNode.Name == "Item")
				{
					mItemType = root2.GetAttrib("Name", "");
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Both this and GetOffset answer from the first spawn tag only.
	/// </summary>
	public bool GetCenteredOnTarget()
	{
		if (mSpawnTags == null || mSpawnTags.Count == 0)
		{
			return false;
		}
		return mSpawnTags[0].AttachMode == FAttachMode.SimPosition;
	}

	public Vector3 GetOffset()
	{
		if (mSpawnTags == null || mSpawnTags.Count == 0)
		{
			return Vector3.zero;
		}
		return mSpawnTags[0].Offset;
	}

	/// <summary>
	/// Writes the name, or null for no effect; LoadRef treats null or empty as no effect and looks
	/// other names up again, so an unknown name loads as null.
	/// </summary>
	public static void SaveRef(FBinWriter writer, FImpactEffect impactEffect)
	{
		writer.Write(impactEffect != null ? impactEffect.Name : null);
	}

	public static FImpactEffect LoadRef(FBinReader reader)
	{
		string text = reader.ReadString();
		if (string.IsNullOrEmpty(text))
		{
			return null;
		}
		return FImpactEffectManager.GetImpactEffect(text);
	}
}
