/*
 * Visual and animation side of a unit. Animation queries read only the first animator of
 * mAnimController. The animation runner calls FireTag, FireLoopTag and FireEndTag, which pass each
 * callback to the AI, its logic chunks and the unit action with the matching ID; FireTag also
 * handles a tag itself when no action owns it. Damage and outline flashes are queues of timed
 * colour entries that the Update methods drain, and outline colours reach the sprite materials
 * through SetMaterialColor. Off-screen quest markers are kept per camera in OffScreenMarkers,
 * created on demand and cleaned up whenever the unit should not show one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class FUnit : FVisObject, FGOTreeItemInterface, IAnim2DTagResponder, IEntity, ISimTagContainer, ISaveRef
{
	/// <summary>
	/// Returns "" when any link from controller to the first animator's current animation is
	/// missing. If the type ID has no registered name, it returns "Type:" plus the ID. Otherwise it
	/// returns the plain type name, or when decorated is true, the def name, type name and
	/// animation name joined by colons: A, B and C give "A:B:C".
	/// </summary>
	public string GetCurrentAnimName(bool decorated = false)
	{
		if (mAnimController == null)
		{
			return "";
		}
		if (mAnimController.AnimDef == null)
		{
			return "";
		}
		if (mAnimController.Animators == null)
		{
			return "";
		}
		if (mAnimController.Animators.Length == 0)
		{
			return "";
		}
		if (mAnimController.Animators[0].CurrentAnimation == null)
		{
			return "";
		}
		string animTypeByID = FAnim2DDefManager.GetAnimTypeByID(mAnimController.Animators[0].CurrentAnimTypeID);
		if (string.IsNullOrEmpty(animTypeByID))
		{
			return "Type:" + mAnimController.Animators[0].CurrentAnimTypeID;
		}
		if (!decorated)
		{
			return animTypeByID;
		}
		return mAnimController.AnimDef.Name + ":" + animTypeByID + ":" + mAnimController.Animators[0].CurrentAnimation.Name;
	}

	/// <summary>
	/// Returns -1 when there is no first animator, so callers can tell "no animation" apart from
	/// frame 0.
	/// </summary>
	public int GetCurrentAnimFrame()
	{
		if (mAnimController == null)
		{
			return -1;
		}
		if (mAnimController.Animators == null)
		{
			return -1;
		}
		if (mAnimController.Animators.Length == 0)
		{
			return -1;
		}
		return mAnimController.Animators[0].CurrentFrame;
	}

	/// <summary>
	/// Asks the FAnim2DRunner component on GO rather than mAnimController, so it can answer even
	/// when the controller is null.
	/// </summary>
	public string GetCurrentAnimNamePrintable()
	{
		if (GO == null)
		{
			return "";
		}
		FAnim2DRunner component = GO.GetComponent<FAnim2DRunner>();
		if (component == null)
		{
			return "";
		}
		return component.GetCurrentAnimNamePrintable();
	}

	/// <summary>
	/// Returns -1 as the "no animator" value.
	/// </summary>
	public int GetAnimationActionID()
	{
		if (mAnimController == null)
		{
			return -1;
		}
		if (mAnimController.Animators == null)
		{
			return -1;
		}
		if (mAnimController.Animators.Length == 0)
		{
			return -1;
		}
		return mAnimController.Animators[0].CurrentAnimActionID;
	}

	/// <summary>
	/// Returns 0 when there is no animator to read.
	/// </summary>
	public float GetAnimationSpeed()
	{
		if (mAnimController == null)
		{
			return 0f;
		}
		if (mAnimController.Animators == null)
		{
			return 0f;
		}
		if (mAnimController.Animators.Length == 0)
		{
			return 0f;
		}
		return mAnimController.Animators[0].AnimSpeed;
	}

	/// <summary>
	/// The speed is applied only while the first animator is still playing the given action ID, so
	/// a request tied to any other action has no effect.
	/// </summary>
	public void SetAnimationSpeed(int actionID, float speed)
	{
		if (mAnimController == null)
		{
			return;
		}
		if (mAnimController.Animators == null)
		{
			return;
		}
		if (mAnimController.Animators.Length == 0)
		{
			return;
		}
		if (mAnimController.Animators[0].CurrentAnimActionID != actionID)
		{
			return;
		}
		mAnimController.SetAnimSpeed(speed);
	}

	/// <summary>
	/// The AI and every logic chunk see each tag first. If a unit action owns actionID, it handles
	/// the tag and the built-in handling below is skipped. Tag types not listed in the switch are
	/// ignored.
	/// </summary>
	public override void FireTag(FAnimation animation, FAnimTag tag, int actionID)
	{
		if (mAI != null)
		{
			mAI.FireTag(animation, tag, actionID);
			for (int i = 0; i < mAI.LogicChunks.Count; i++)
			{
				mAI.LogicChunks[i].FireTag(animation, tag, actionID);
			}
		}
		FUnitAction action = GetAction(actionID);
		if (action != null)
		{
			action.HandleTag(tag);
			return;
		}
		switch (tag.TagType)
		{
		case AnimTagTypes.Sound:
		{
			if (!(tag is FAnimTagSound fAnimTagSound))
			{
				break;
			}
			// The voice-over set is used only when voice-over is enabled in player data and the
			// tag names one; otherwise the plain sound set is used.
			string text = ((!FApp.PlayerData.EnableVO || string.IsNullOrEmpty(fAnimTagSound.SoundSetNameVO)) ? fAnimTagSound.SoundSetName : fAnimTagSound.SoundSetNameVO);
			// A oneshot tag records HasPlayed on the tag object itself, so later fires of that
			// same tag instance stay silent.
			if (!string.IsNullOrEmpty(text) && (!fAnimTagSound.Oneshot || !fAnimTagSound.HasPlayed))
			{
				fAnimTagSound.HasPlayed = true;
				PlaySoundSet(text);
			}
			break;
		}
		case AnimTagTypes.ImpactEffect:
			if (tag is FAnimTagImpactEffect fAnimTagImpactEffect)
			{
				FVisObject fVisObject = ProcessImpactEffectTag(fAnimTagImpactEffect, this);
				// A tracked effect replaces whatever mTrackedEffect held before.
				if (fAnimTagImpactEffect.Track)
				{
					mTrackedEffect = fVisObject;
				}
			}
			break;
		case AnimTagTypes.Spawn:
			if (tag is FAnimTagSpawn spawnTag)
			{
				ProcessSpawnTag(spawnTag, this);
			}
			break;
		case AnimTagTypes.SetBone:
			if (tag is FAnimTagSetBone animTag2)
			{
				ProcessSetBoneTag(animTag2);
			}
			break;
		case AnimTagTypes.BreakBreakables:
			if (tag is FAnimTagBreakBreakables fAnimTagBreakBreakables)
			{
				ProcessBreakBreakablesTag(fAnimTagBreakBreakables);
			}
			break;
		case AnimTagTypes.KnockAwayUnits:
			if (tag is FAnimTagKnockAwayUnits fAnimTagKnockAwayUnits)
			{
				ProcessKnockAwayUnitsTag(fAnimTagKnockAwayUnits);
			}
			break;
		}
	}

	/// <summary>
	/// Every breakable unit within tag.Radius is pushed away on the flattened XZ direction and
	/// takes 1 damage. Nearer units fly farther: falloff is 1 - distance/Radius, and the distance
	/// is a random 1–2 plus falloff*3. With radius 4 at distance 1, falloff is 0.75, giving 3.25 to
	/// 4.25. Afterwards, if the first control action is a death action, its loot drops. The method
	/// returns true whenever the tag and World exist, even when no unit was hit.
	/// </summary>
	public bool ProcessBreakBreakablesTag(FAnimTagBreakBreakables tag)
	{
		if (tag == null)
		{
			return false;
		}
		if (World == null)
		{
			return false;
		}
		List<FUnit> list = new List<FUnit>();
		World.GetUnitsInArea(base.SimPosition, tag.Radius, list, (FUnit x) => x.IsTag(FSimTagManager.BreakableTagID));
		foreach (FUnit item in list)
		{
			Vector3 vector = item.SimPosition - base.SimPosition;
			// Height is removed so the push stays horizontal. A unit at the same XZ point gets a
			// zero direction after Normalize.
			vector.y = 0f;
			float num = 1f - vector.magnitude / tag.Radius;
			vector.Normalize();
			float knockbackDist = FRandom.Generic.RangeFloat(1f, 2f) + num * 3f;
			item.DoKnockBack(ID, 1f, vector, knockbackDist, 10f);
			item.TakeDamage(this, FDamageTypeManager.DefaultDamageTypeID, 1f);
		}
		(GetFirstControlAction() as FUnitActionDeath)?.DropLoot();
		return true;
	}

	/// <summary>
	/// Knocks back every unit in the radius that passes the optional target-tag filter. The push is
	/// proportional to the current distance: a unit 3 away with DistanceMultiplier 2 is pushed 6.
	/// Strength and Velocity come straight from the tag.
	/// </summary>
	public bool ProcessKnockAwayUnitsTag(FAnimTagKnockAwayUnits tag)
	{
		if (tag == null)
		{
			return false;
		}
		if (World == null)
		{
			return false;
		}
		// The list is borrowed from a pool and returned in the finally block, so it goes back even
		// if a knockback throws.
		List<FUnit> list = FListPool<FUnit>.Get();
		try
		{
			// Stays null when the tag names no target tags, and that null is what the filter
			// passes to IsTags.
			FTargetTags targetTags = null;
			if (!string.IsNullOrEmpty(tag.TargetTags))
			{
				targetTags = new FTargetTags(tag.TargetTags);
			}
			World.GetUnitsInArea(base.SimPosition, tag.Radius, list, (FUnit u) => u.IsTags(null, null, targetTags));
			foreach (FUnit item in list)
			{
				Vector3 vector = item.SimPosition - base.SimPosition;
				vector.y = 0f;
				float magnitude = vector.magnitude;
				vector.Normalize();
				float knockbackDist = magnitude * tag.DistanceMultiplier;
				item.DoKnockBack(ID, tag.Strength, vector, knockbackDist, tag.Velocity);
			}
		}
		finally
		{
			FListPool<FUnit>.Release(list);
		}
		return true;
	}

	/// <summary>
	/// Returns null for OnTarget tags, so each detach handler below then does nothing; otherwise it
	/// returns this unit's own GO.
	/// </summary>
	protected GameObject GetTargetGO(FAnimTagDetachSkinnedAttachmentBase tag)
	{
		if (tag.OnTarget)
		{
			return null;
		}
		FVisObject fVisObject = this;
		return fVisObject.GO;
	}

	/// <summary>
	/// Detaches only the first child with the tag's name, and only if that child carries a skeleton
	/// tracker. It moves to the Gibs layer.
	/// </summary>
	public void ProcessDetachSkinnedAttachmentTag(FAnimTagDetachSkinnedAttachment tag)
	{
		GameObject targetGO = GetTargetGO(tag);
		if (targetGO == null)
		{
			return;
		}
		GameObject gameObject = targetGO.FindFirstChild(tag.Name);
		if (gameObject == null)
		{
			return;
		}
		FSkeletonRemapTracker component = gameObject.GetComponent<FSkeletonRemapTracker>();
		if (component == null)
		{
			return;
		}
		component.Detach(targetGO, FPhysicsLayers.GetLayerIndex(Layers.Gibs));
	}

	/// <summary>
	/// Detaches every tracker under the target that carries any of the tag's names.
	/// </summary>
	public void ProcessDetachSkinnedAttachmentsByTagTag(FAnimTagDetachSkinnedAttachmentsByTag tag)
	{
		GameObject targetGO = GetTargetGO(tag);
		if (targetGO == null)
		{
			return;
		}
		FSkeletonRemapTracker[] componentsInChildren = targetGO.GetComponentsInChildren<FSkeletonRemapTracker>();
		if (componentsInChildren == null)
		{
			return;
		}
		FSkeletonRemapTracker[] array = componentsInChildren;
		foreach (FSkeletonRemapTracker fSkeletonRemapTracker in array)
		{
			if (fSkeletonRemapTracker.HasAnyTag(tag.TagNames))
			{
				fSkeletonRemapTracker.Detach(targetGO, FPhysicsLayers.GetLayerIndex(Layers.Gibs));
			}
		}
	}

	/// <summary>
	/// Detaches tag.Count randomly chosen trackers, with the rules of the overload below.
	/// </summary>
	public void ProcessDetachSkinnedAttachmentsTag(FAnimTagDetachSkinnedAttachments tag)
	{
		GameObject targetGO = GetTargetGO(tag);
		if (!(targetGO == null))
		{
			DetachSkinnedAttachments(targetGO, tag.Count);
		}
	}

	/// <summary>
	/// Detaches all trackers on this unit's own GO, since a count of -1 means all.
	/// </summary>
	public void DetachSkinnedAttachments(Action<GameObject> postDetachAction = null)
	{
		DetachSkinnedAttachments(GO, -1, postDetachAction);
	}

	/// <summary>
	/// Detaches random trackers without repeats. A negative count means all; otherwise the count is
	/// capped at the number found. Each detached object is handed to postDetachAction and then
	/// queued with World for removal, so World must be set whenever any tracker exists.
	/// </summary>
	public void DetachSkinnedAttachments(GameObject targetGO, int count, Action<GameObject> postDetachAction = null)
	{
		if (targetGO == null)
		{
			return;
		}
		FSkeletonRemapTracker[] componentsInChildren = targetGO.GetComponentsInChildren<FSkeletonRemapTracker>();
		if (componentsInChildren == null)
		{
			return;
		}
		int num = count;
		if (num < 0)
		{
			num = componentsInChildren.Length;
		}
		else
		{
			num = Math.Min(count, componentsInChildren.Length);
		}
		int num2 = componentsInChildren.Length;
		// Swap-remove selection: after picking a slot, the last still-attached entry moves into it
		// and the live range shrinks. With 4 trackers and count 2, picking slot 1 moves tracker 3
		// there, and the second pick is made among slots 0 to 2.
		for (; num > 0; num--)
		{
			int index = FRandom.Generic.RangeIntExclusive(0, num2);
			componentsInChildren[index].Detach(targetGO, FPhysicsLayers.GetLayerIndex(Layers.Gibs));
			postDetachAction?.Invoke(componentsInChildren[index].gameObject);
			World.QueueDetachedSkinnedAttachmentForRemoval(componentsInChildren[index].gameObject);
			componentsInChildren[index] = componentsInChildren[num2 - 1];
			num2--;
		}
	}

	/// <summary>
	/// The AI and logic chunks are notified before the owning action handles the loop.
	/// </summary>
	public override void FireLoopTag(FAnimation animation, int actionID)
	{
		if (mAI != null)
		{
			mAI.FireLoopTag(animation, actionID);
			for (int i = 0; i < mAI.LogicChunks.Count; i++)
			{
				mAI.LogicChunks[i].FireLoopTag(animation, actionID);
			}
		}
		FUnitAction action = GetAction(actionID);
		if (action != null)
		{
			action.HandleLoopTag();
		}
	}

	/// <summary>
	/// The order is the reverse of the loop tag: the owning action handles the end first, then the
	/// AI and its logic chunks.
	/// </summary>
	public override void FireEndTag(FAnimation animation, int actionID)
	{
		FUnitAction action = GetAction(actionID);
		if (action != null)
		{
			action.HandleEndTag();
		}
		if (mAI != null)
		{
			mAI.FireEndTag(animation, actionID);
			for (int i = 0; i < mAI.LogicChunks.Count; i++)
			{
				mAI.LogicChunks[i].FireEndTag(animation, actionID);
			}
		}
	}

	/// <summary>
	/// Replaces any pending flashes with on/off pairs that speed up as the remaining time falls.
	/// Pairs last 0.33s each half while at least 3s remain, 0.2s while at least 2s remain, 0.1s
	/// while at least 1s remains, then 0.05s until the time drops below zero. For 3.5s: one 0.33
	/// pair leaves 2.84, three 0.2 pairs leave 1.64, four 0.1 pairs leave 0.84, and 0.05 pairs
	/// finish it. The last loop also runs at exactly 0, so the schedule can slightly overrun. A
	/// negative duration adds nothing.
	/// </summary>
	public void StartSelfDestructFlash(float duration)
	{
		StopDamageFlash();
		float num = 0.33f;
		while (duration >= 3f)
		{
			mDamageFlashes.Add(new FUnit.FFlashParameters(num, cSelfDestructFlashOnColor));
			duration -= num;
			mDamageFlashes.Add(new FUnit.FFlashParameters(num));
			duration -= num;
		}
		num = 0.2f;
		while (duration >= 2f)
		{
			mDamageFlashes.Add(new FUnit.FFlashParameters(num, cSelfDestructFlashOnColor));
			duration -= num;
			mDamageFlashes.Add(new FUnit.FFlashParameters(num));
			duration -= num;
		}
		num = 0.1f;
		while (duration >= 1f)
		{
			mDamageFlashes.Add(new FUnit.FFlashParameters(num, cSelfDestructFlashOnColor));
			duration -= num;
			mDamageFlashes.Add(new FUnit.FFlashParameters(num));
			duration -= num;
		}
		num = 0.05f;
		while (duration >= 0f)
		{
			mDamageFlashes.Add(new FUnit.FFlashParameters(num, cSelfDestructFlashOnColor));
			duration -= num;
			mDamageFlashes.Add(new FUnit.FFlashParameters(num));
			duration -= num;
		}
		mDamageFlashTimer = 0f;
	}

	/// <summary>
	/// The queue is cleared even when the prototype suppresses the flash, so a running
	/// self-destruct schedule is cancelled either way.
	/// </summary>
	public void StartDamageFlash()
	{
		StopDamageFlash();
		if (!mProtoUnit.SuppressDamageFlash)
		{
			mDamageFlashes.Add(new FUnit.FFlashParameters(0.15f, new Color(0.7f, 0.2f, 0.2f)));
			mDamageFlashTimer = 0f;
		}
	}

	/// <summary>
	/// A head entry with negative duration is held and never expires. Leftover time carries over,
	/// so one large step can consume several entries. For example, entries of 0.1 and 0.1 with a
	/// step of 0.25 remove both and leave the timer at 0.05.
	/// </summary>
	protected void UpdateDamageFlash(float deltaTime)
	{
		if (mDamageFlashes.Count > 0 && mDamageFlashes[0].Duration >= 0f)
		{
			mDamageFlashTimer += deltaTime;
			while (mDamageFlashes.Count > 0 && mDamageFlashTimer >= mDamageFlashes[0].Duration)
			{
				mDamageFlashTimer -= mDamageFlashes[0].Duration;
				mDamageFlashes.RemoveAt(0);
			}
		}
	}

	public void StopDamageFlash()
	{
		mDamageFlashes.Clear();
	}

	/// <summary>
	/// Five 0.1s entries alternate dimming yellows with the off colour. The first colour is applied
	/// at once because UpdateOutlineFlash only sets it on the next update.
	/// </summary>
	public void StartOutlineFlash()
	{
		StopOutlineFlash();
		mOutlineFlashes.Add(new FUnit.FFlashParameters(0.1f, new Color(1f, 1f, 0.2f)));
		mOutlineFlashes.Add(new FUnit.FFlashParameters(0.1f, cOutlineFlashOffColor));
		mOutlineFlashes.Add(new FUnit.FFlashParameters(0.1f, new Color(0.8f, 0.8f, 0.2f)));
		mOutlineFlashes.Add(new FUnit.FFlashParameters(0.1f, cOutlineFlashOffColor));
		mOutlineFlashes.Add(new FUnit.FFlashParameters(0.1f, new Color(0.6f, 0.6f, 0.2f)));
		mOutlineFlashTimer = 0f;
		SetMaterialColor("_OutlineColor", mOutlineFlashes[0].Color);
	}

	/// <summary>
	/// Unlike the damage flash, this sets the material colour on every call while entries exist:
	/// the head colour, or the off colour once the queue empties. The -1 duration entries from
	/// TurnOnOutline and TurnOffOutline hold their colour until the queue is cleared.
	/// </summary>
	protected void UpdateOutlineFlash(float deltaTime)
	{
		if (mOutlineFlashes.Count <= 0)
		{
			return;
		}
		if (mOutlineFlashes[0].Duration >= 0f)
		{
			mOutlineFlashTimer += deltaTime;
			while (mOutlineFlashes.Count > 0 && mOutlineFlashTimer >= mOutlineFlashes[0].Duration)
			{
				mOutlineFlashTimer -= mOutlineFlashes[0].Duration;
				mOutlineFlashes.RemoveAt(0);
			}
		}
		if (mOutlineFlashes.Count > 0)
		{
			SetMaterialColor("_OutlineColor", mOutlineFlashes[0].Color);
		}
		else
		{
			SetMaterialColor("_OutlineColor", cOutlineFlashOffColor);
		}
	}

	/// <summary>
	/// Every early exit removes all markers. The exits are: no map marker, no world, the world map
	/// on stage, no GO, a prototype without the quest marker tag, the unit missing from the active
	/// quest's marker list, a conversation, or an active chapter-title camera. In co-op, each
	/// camera gets its own marker while the unit is off that camera, and only that camera's marker
	/// is removed when the unit is on it. In solo, being on screen clears everything.
	/// </summary>
	protected void UpdateOffScreenMarkers(float deltaTime)
	{
		if (DungeonMapMarker == null)
		{
			ClearAllOffScreenMarkers();
			return;
		}
		if (World == null)
		{
			ClearAllOffScreenMarkers();
			return;
		}
		if (FApp.HUD.PageWorldMap != null && FApp.HUD.PageWorldMap.OnStage)
		{
			ClearAllOffScreenMarkers();
			return;
		}
		if (GO == null || !ProtoUnit.IsTag(FSimTagManager.QuestInWorldMarkerID))
		{
			ClearAllOffScreenMarkers();
			return;
		}
		FPlayerQuestManager questManager = FApp.GetQuestManager();
		// If the quest managers are missing or the active quest is not found, the list check is
		// skipped and the unit keeps its marker.
		if (questManager != null && ValvaVia.FMeta.QuestManager != null)
		{
			FProtoQuest protoQuestByDBID = ValvaVia.FMeta.QuestManager.GetProtoQuestByDBID(questManager.ActiveQuestDBID);
			if (protoQuestByDBID != null)
			{
				bool flag = false;
				foreach (FDungeonMapMarkerInfo dungeonMapMarkerUnit in protoQuestByDBID.DungeonMapMarkerUnits)
				{
					// Matching is by UniqueName, so the quest's marker entries must use the unit's
					// unique name.
					if (dungeonMapMarkerUnit.Name == UniqueName)
					{
						flag = true;
						break;
					}
				}
				if (!flag)
				{
					ClearAllOffScreenMarkers();
					return;
				}
			}
		}
		if (FApp.PageWorld != null && FApp.PageWorld.IsInConversation)
		{
			ClearAllOffScreenMarkers();
			return;
		}
		if (FPageWorld.ChapterTitleCamera != null && FPageWorld.ChapterTitleCamera.activeInHierarchy)
		{
			ClearAllOffScreenMarkers();
			return;
		}
		if (World.CoopCamerasActive)
		{
			for (int i = 0; i < World.CoopCameras.Count; i++)
			{
				Camera camera = World.CoopCameras[i].Camera;
				if (!World.IsUnitOnScreen(camera, this))
				{
					FSprite offScreenMarker = GetOffScreenMarker(camera);
					if (offScreenMarker != null)
					{
						// Co-op viewports use a tighter horizontal limit (0.85) than solo (0.9). A
						// side-quest tag selects the side-quest sprite set.
						PositionUpdateOffScreenMarker(offScreenMarker, camera, ProtoUnit.IsTag(FSimTagManager.SideQuestInWorldMarkerTagID), 0.85f);
					}
				}
				else if (OffScreenMarkers != null && camera != null && OffScreenMarkers.ContainsKey(camera))
				{
					FSprite fSprite = OffScreenMarkers[camera];
					if (fSprite != null)
					{
						FNode.Cleanup(fSprite);
					}
					OffScreenMarkers.Remove(camera);
				}
			}
		}
		else if (World.SoloCamera != null)
		{
			if (!World.IsUnitOnScreen(World.SoloCamera.Camera, this))
			{
				FSprite offScreenMarker2 = GetOffScreenMarker(World.SoloCamera.Camera);
				if (offScreenMarker2 != null)
				{
					PositionUpdateOffScreenMarker(offScreenMarker2, World.SoloCamera.Camera, ProtoUnit.IsTag(FSimTagManager.SideQuestInWorldMarkerTagID), 0.9f);
				}
			}
			else
			{
				ClearAllOffScreenMarkers();
			}
		}
	}

	/// <summary>
	/// Applies the same hide conditions as UpdateOffScreenMarkers except the quest-list check, and
	/// it only animates markers that already exist. Each marker gets two parallel sequences: after
	/// a 0.5s delay, its scale grows to 2 and returns to 1, and its additive tint rises to light
	/// grey and back to black, each step taking 0.5s.
	/// </summary>
	public void FlashOffscreenMarkers()
	{
		if (DungeonMapMarker == null)
		{
			return;
		}
		if (OffScreenMarkers == null)
		{
			return;
		}
		if (World == null)
		{
			return;
		}
		if (FApp.HUD.PageWorldMap != null && FApp.HUD.PageWorldMap.OnStage)
		{
			return;
		}
		if (GO == null || !ProtoUnit.IsTag(FSimTagManager.QuestInWorldMarkerID))
		{
			return;
		}
		if (FApp.PageWorld != null && FApp.PageWorld.IsInConversation)
		{
			return;
		}
		if (FPageWorld.ChapterTitleCamera != null && FPageWorld.ChapterTitleCamera.activeInHierarchy)
		{
			return;
		}
		foreach (FSprite value in OffScreenMarkers.Values)
		{
			float num = 0.5f;
			float duration = 0.5f;
			FEntityActionSequence action = new FEntityActionSequence(new FEntityActionDelay(num, false), new FEntityActionTweenPropertyToFloat(duration, "Scale", 2f, GoEaseType.QuadIn), new FEntityActionTweenPropertyToFloat(duration, "Scale", 1f, GoEaseType.QuadOut));
			FEntityActionSequence action2 = new FEntityActionSequence(new FEntityActionDelay(num, false), new FEntityActionTweenPropertyToColor(duration, "AdditiveTintColor", new Color(0.75f, 0.75f, 0.75f, 0f), GoEaseType.QuadIn), new FEntityActionTweenPropertyToColor(duration, "AdditiveTintColor", new Color(0f, 0f, 0f, 0f), GoEaseType.QuadOut));
			value.AddAction(action);
			value.AddAction(action2);
		}
	}

	/// <summary>
	/// Updates every co-op camera when co-op cameras are active, otherwise the solo camera.
	/// </summary>
	protected void UpdateBossCameras()
	{
		if (World.CoopCamerasActive)
		{
			for (int i = 0; i < World.CoopCameras.Count; i++)
			{
				UpdateBossCamera(World.CoopCameras[i]);
			}
		}
		else
		{
			UpdateBossCamera(World?.SoloCamera);
		}
	}

	/// <summary>
	/// Only units with the boss-camera tag take part. A living boss registers itself if it is not
	/// already the camera's boss. A boss that is no longer alive clears the camera only if it is
	/// the current boss, so another boss already on that camera is left alone.
	/// </summary>
	protected void UpdateBossCamera(FCameraHelper camera)
	{
		if (camera == null)
		{
			return;
		}
		if (IsTag(FSimTagManager.BossCameraTagID))
		{
			bool flag = camera.BossUnit == this;
			if (IsAliveAndWell)
			{
				if (!flag)
				{
					camera.SetBossUnit(this);
				}
			}
			else if (flag)
			{
				camera.ClearBossUnit();
			}
		}
	}

	/// <summary>
	/// Creates the dictionary and a marker for the camera on first use. A lookup that yields null
	/// is replaced by a fresh marker.
	/// </summary>
	protected FSprite GetOffScreenMarker(Camera camera)
	{
		FSprite fSprite = null;
		if (OffScreenMarkers != null)
		{
			fSprite = OffScreenMarkers.Get(camera);
		}
		if (fSprite == null)
		{
			fSprite = CreateOffScreenMarker();
			if (OffScreenMarkers == null)
			{
				OffScreenMarkers = new Dictionary<Camera, FSprite>();
			}
			OffScreenMarkers[camera] = fSprite;
		}
		return fSprite;
	}

	/// <summary>
	/// Builds the sprite file name from a prefix and the direction: an errand quest facing UpRight
	/// gives "SidequestOffScreenArrowUpRight.png". None and any unlisted direction give the prefix
	/// plus "Marker.png".
	/// </summary>
	private string GetOffScreenSprite(bool isErrandQuest, FInputManager.InputDir dir)
	{
		string spriteName = (isErrandQuest ? "SidequestOffScreen" : "OffScreen");
		switch (dir)
		{
		case FInputManager.InputDir.Right:
			return spriteName + "ArrowRight.png";
		case FInputManager.InputDir.UpRight:
			return spriteName + "ArrowUpRight.png";
		case FInputManager.InputDir.DownRight:
			return spriteName + "ArrowDownRight.png";
		case FInputManager.InputDir.Left:
			return spriteName + "ArrowLeft.png";
		case FInputManager.InputDir.UpLeft:
			return spriteName + "ArrowUpLeft.png";
		case FInputManager.InputDir.DownLeft:
			return spriteName + "ArrowDownLeft.png";
		case FInputManager.InputDir.Up:
			return spriteName + "ArrowUp.png";
		case FInputManager.InputDir.Down:
			return spriteName + "ArrowDown.png";
		default:
			return spriteName + "Marker.png";
		}
	}

	/// <summary>
	/// num and num2 are the viewport's half width and height in screen units, num3 and num4 its
	/// screen offset, and num5 the larger half extent. The direction from camera to unit is
	/// flattened to XY, and acos of its dot with right gives an angle from 0 to π. The sign of y
	/// picks the upper or lower half, which is cut into 45° sectors: (0.6, 0.8) gives about 0.93
	/// rad, within [π/8, 3π/8), so UpRight. A zero direction gives π/2 and picks Up.
	/// </summary>
	protected void PositionUpdateOffScreenMarker(FSprite marker, Camera camera, bool isErrandQuest, float widthScaleFactor)
	{
		Vector3 position = camera.transform.position;
		float num = Futile.Screen.HalfWidth * camera.rect.width;
		float num2 = Futile.Screen.HalfHeight * camera.rect.height;
		float num3 = Futile.Screen.Width * camera.rect.x;
		float num4 = Futile.Screen.Height * camera.rect.y;
		float num5 = ((num > num2) ? num : num2);
		Vector3 vector = GO.transform.position - position;
		vector.z = 0f;
		vector.Normalize();
		float num6 = (float)Math.Acos(Vector3.Dot(vector, Vector3.right));
		string text = GetOffScreenSprite(isErrandQuest, FInputManager.InputDir.None);
		if (vector.y >= 0f)
		{
			if (num6 >= 0f && num6 < (float)Math.PI / 8f)
			{
				text = GetOffScreenSprite(isErrandQuest, FInputManager.InputDir.Right);
			}
			else if (num6 >= (float)Math.PI / 8f && num6 < 3f * (float)Math.PI / 8f)
			{
				text = GetOffScreenSprite(isErrandQuest, FInputManager.InputDir.UpRight);
			}
			else if (num6 >= 3f * (float)Math.PI / 8f && num6 < 5f * (float)Math.PI / 8f)
			{
				text = GetOffScreenSprite(isErrandQuest, FInputManager.InputDir.Up);
			}
			else if (num6 >= 5f * (float)Math.PI / 8f && num6 < 7f * (float)Math.PI / 8f)
			{
				text = GetOffScreenSprite(isErrandQuest, FInputManager.InputDir.UpLeft);
			}
			else
			{
				text = GetOffScreenSprite(isErrandQuest, FInputManager.InputDir.Left);
			}
		}
		else if (num6 >= 0f && num6 < (float)Math.PI / 8f)
		{
			text = GetOffScreenSprite(isErrandQuest, FInputManager.InputDir.Right);
		}
		else if (num6 >= (float)Math.PI / 8f && num6 < 3f * (float)Math.PI / 8f)
		{
			text = GetOffScreenSprite(isErrandQuest, FInputManager.InputDir.DownRight);
		}
		else if (num6 >= 3f * (float)Math.PI / 8f && num6 < 5f * (float)Math.PI / 8f)
		{
			text = GetOffScreenSprite(isErrandQuest, FInputManager.InputDir.Down);
		}
		else if (num6 >= 5f * (float)Math.PI / 8f && num6 < 7f * (float)Math.PI / 8f)
		{
			text = GetOffScreenSprite(isErrandQuest, FInputManager.InputDir.DownLeft);
		}
		else
		{
			text = GetOffScreenSprite(isErrandQuest, FInputManager.InputDir.Left);
		}
		marker.SetSprite(text);
		// The direction is stretched to the larger half extent and then clamped. With half sizes
		// of 960 by 540 and a factor of 0.9, x is limited to ±864, while y stops at 486 upward and
		// at -329.4 downward.
		vector *= num5;
		float num7 = num * widthScaleFactor;
		if (vector.x > num7)
		{
			vector.x = num7;
		}
		else if (vector.x < 0f - num7)
		{
			vector.x = 0f - num7;
		}
		float num8 = num2 * 0.9f;
		float num9 = num2 * 0.61f;
		if (vector.y > num8)
		{
			vector.y = num8;
		}
		else if (vector.y < 0f - num9)
		{
			vector.y = 0f - num9;
		}
		float leftMargin = 0f;
		// Adding the half width moves the origin from the centre to the viewport's left edge.
		// Subtracting half the marker size makes this the marker's top-left corner, and num3
		// shifts it into the viewport.
		float x = vector.x + num - cOffScreenMarkerSize * 0.5f + num3;
		// The notch margin applies only in the top band above 0.61 of the half height. The left
		// check runs second, so it wins when both notches match. leftMargin is subtracted from the
		// vertical coordinate passed to DockInside.
		if (FApp.PageWorld != null && vector.y > num9)
		{
			if (x > FApp.PageWorld.TopNotchRight)
			{
				leftMargin = FApp.PageWorld.TopMarginNotchRight;
			}
			if (!FInputManager.GamepadMode && x < FApp.PageWorld.TopNotchLeft)
			{
				leftMargin = FApp.PageWorld.TopMarginNotchLeft;
			}
		}
		marker.DockInside(FApp.HUD.UIStage, FNode.InnerDock.TopLeft, cOffScreenMarkerSize, cOffScreenMarkerSize, x, vector.y + num2 - cOffScreenMarkerSize * 0.5f + num4 - leftMargin);
	}

	/// <summary>
	/// Cleans up each sprite node, then empties the dictionary but keeps it for reuse.
	/// </summary>
	public void ClearAllOffScreenMarkers()
	{
		if (OffScreenMarkers != null && OffScreenMarkers.Count > 0)
		{
			foreach (FSprite value in OffScreenMarkers.Values)
			{
				FNode.Cleanup(value);
			}
			OffScreenMarkers.Clear();
		}
	}

	/// <summary>
	/// Resets the material colour only when something was queued, so calling it on an empty queue
	/// does not touch materials.
	/// </summary>
	public void StopOutlineFlash()
	{
		if (mOutlineFlashes.Count > 0)
		{
			mOutlineFlashes.Clear();
			SetMaterialColor("_OutlineColor", cOutlineFlashOffColor);
		}
	}

	/// <summary>
	/// Does nothing when the unit should be loot-highlighted. If both players had the outline, the
	/// held colour becomes the other player's outline colour; otherwise it is transparent white.
	/// The colour is worked out before this player's flag is cleared, and the -1 duration keeps it
	/// until the queue is cleared.
	/// </summary>
	public void TurnOffOutline(FPlayer forPlayer)
	{
		Color endColor = new Color(1f, 1f, 1f, 0f);
		if (forPlayer == null)
		{
			return;
		}
		if (ShouldBeLootHighlighted())
		{
			return;
		}
		StopOutlineFlash();
		if (mSoloPlayerOutline && mCoopPlayerOutline)
		{
			if (forPlayer.ID == World.SoloPlayerID)
			{
				endColor = World.GetPlayer(World.CoopPlayerID).OutlineColor;
			}
			else if (forPlayer.ID == World.CoopPlayerID)
			{
				endColor = World.GetPlayer(World.SoloPlayerID).OutlineColor;
			}
		}
		if (forPlayer.ID == World.SoloPlayerID)
		{
			mSoloPlayerOutline = false;
		}
		else if (forPlayer.ID == World.CoopPlayerID)
		{
			mCoopPlayerOutline = false;
		}
		mOutlineFlashes.Add(new FUnit.FFlashParameters(-1f, endColor));
		mOutlineFlashTimer = 0f;
		SetMaterialColor("_OutlineColor", mOutlineFlashes[0].Color);
	}

	/// <summary>
	/// Does nothing if this player already has the outline. If the other player already has it, the
	/// shared colour parsed from FConfig.BothPlayerHoverColor is used; otherwise this player's own
	/// outline colour. The default yellow remains only when forPlayer matches neither player ID.
	/// </summary>
	public void TurnOnOutline(FPlayer forPlayer)
	{
		Color color = new Color(1f, 1f, 0.2f);
		if (forPlayer == null)
		{
			return;
		}
		if ((forPlayer.ID == World.SoloPlayerID && mSoloPlayerOutline) || (forPlayer.ID == World.CoopPlayerID && mCoopPlayerOutline))
		{
			return;
		}
		StopOutlineFlash();
		if (mSoloPlayerOutline || mCoopPlayerOutline)
		{
			ColorUtility.TryParseHtmlString(FConfig.BothPlayerHoverColor, out var color2);
			color = color2;
		}
		else if (forPlayer.ID == World.SoloPlayerID)
		{
			color = World.GetPlayer(World.SoloPlayerID).OutlineColor;
		}
		else if (forPlayer.ID == World.CoopPlayerID)
		{
			color = World.GetPlayer(World.CoopPlayerID).OutlineColor;
		}
		if (forPlayer.ID == World.SoloPlayerID)
		{
			mSoloPlayerOutline = true;
		}
		else if (forPlayer.ID == World.CoopPlayerID)
		{
			mCoopPlayerOutline = true;
		}
		mOutlineFlashes.Add(new FUnit.FFlashParameters(-1f, color));
		mOutlineFlashTimer = 0f;
		SetMaterialColor("_OutlineColor", mOutlineFlashes[0].Color);
	}

	public void StopFlashing()
	{
		StopDamageFlash();
		StopOutlineFlash();
	}

	/// <summary>
	/// Needs GO with a "Vis" child. It gathers the SpriteRenderer material of each animator object,
	/// and if any is null it returns before colouring any, so all of them change or none.
	/// Renderer.material gives a per-renderer instance, and each is registered with
	/// FMaterialCleanupHelper against GO before its colour is set.
	/// </summary>
	public void SetMaterialColor(string colorName, Color color)
	{
		if (!(GO == null))
		{
			if (!(GO.transform.Find("Vis") == null))
			{
				Material[] array = new Material[mAnimController.Animators.Length];
				if (array.Length == 0)
				{
					return;
				}
				for (int i = 0; i < array.Length; i++)
				{
					Material material = mAnimController.AnimatorObjects[i].GetComponent<SpriteRenderer>().material;
					if (material == null)
					{
						return;
					}
					array[i] = material;
				}
				Material[] array2 = array;
				foreach (Material material2 in array2)
				{
					FMaterialCleanupHelper.TrackMaterialForCleanup(GO, material2);
					material2.SetColor(colorName, color);
				}
			}
		}
	}

	/// <summary>
	/// Returns null when there is no GO, the name is empty or no bone is found. A bone without
	/// FMultiBone is returned as is. A multibone with no bones returns null; otherwise the chooser
	/// picks the index, and the random chooser is used when none is given.
	/// </summary>
	public Transform FindBoneRecursive(string boneName, Func<FMultiBone, int> multiBoneChooser = null)
	{
		if (GO == null)
		{
			return null;
		}
		if (string.IsNullOrEmpty(boneName))
		{
			return null;
		}
		Transform transform = GO.FindBoneRecursive(boneName);
		if (transform == null)
		{
			return null;
		}
		FMultiBone component = transform.GetComponent<FMultiBone>();
		if (component == null)
		{
			return transform;
		}
		if (component.Bones.Length < 1)
		{
			return null;
		}
		if (multiBoneChooser == null)
		{
			multiBoneChooser = FMultiBoneHelpers.MultiboneChooserRandom;
		}
		int index = multiBoneChooser(component);
		return component.Bones[index];
	}

	/// <summary>
	/// Picks the bone nearest SimPosition, and ties keep the earlier index. It returns -1 for an
	/// empty list, which FindBoneRecursive never passes.
	/// </summary>
	public int MultiboneChooserClosest(FMultiBone multiBone)
	{
		int result = -1;
		float num = float.MaxValue;
		for (int i = 0; i < multiBone.Bones.Length; i++)
		{
			float num2 = Vector3.Distance(base.SimPosition, multiBone.Bones[i].position);
			if (num2 < num)
			{
				num = num2;
				result = i;
			}
		}
		return result;
	}

	/// <summary>
	/// Forwards the event to every non-null action in list order.
	/// </summary>
	public void NotifyEvent(FSimID sourceID, string eventString)
	{
		for (int i = 0; i < mActionList.Count; i++)
		{
			FUnitAction fUnitAction = mActionList[i];
			if (fUnitAction != null)
			{
				fUnitAction.NotifyEvent(sourceID, eventString);
			}
		}
	}

	/// <summary>
	/// Plays at VisPosition rather than SimPosition. It returns true when the sound manager returns
	/// a sound object.
	/// </summary>
	public bool PlaySoundSet(string soundSetName, float volume = 1f, float pitch = 1f, bool looping = false, bool selfDestruct = true)
	{
		return FApp.SoundManager.PlaySoundSetAtPoint(soundSetName, VisPosition, volume, pitch, looping, selfDestruct) != null;
	}
}
