/*
 * Plays one multi-section sprite animation across the children of GO, where each child holds its
 * own FAnimator and all children show the same FAnim2DEntry, chosen by animation type and the
 * current facing. PlayAnim gets one FAnimation per section from FAnimationManager, applies flip,
 * material and rotation, starts every animator and then lays the sections side by side along x.
 * Section 0 is the reference: only it receives the tag responder, and its Playing, Loop, type,
 * action and frame stand for the whole controller. Update advances all animators or, once section
 * 0 stops, starts the next queued animation. GO must be set before playing, because assigning it
 * builds the Animators array.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[SaveVersion(0)]
public class FAnimationController : IAnim2DTagResponder, ISaveRef
{
	protected FAnim2DDef mAnimDef;

	protected GameObject mGo;

	/// <summary>
	/// Invoked with the entry's ObstructionSize x and z after each PlayAnim that starts every
	/// section.
	/// </summary>
	public Action<int, int> OnObstructionSizeChange;

	/// <summary>
	/// Pending animations, started one per stop of section 0 by Update; a PlayAnim that is not from
	/// the queue clears it unless it repeats the animation that is already playing.
	/// </summary>
	protected Queue<FAnimStartData> mAnimQueue = new Queue<FAnimStartData>();

	/// <summary>
	/// Objects registered per tag; all of them are destroyed and forgotten at the start of each
	/// PlayAnim that passes its lookups.
	/// </summary>
	protected Dictionary<FAnimTag, GameObject> mAnimSpawnedAttachments = new Dictionary<FAnimTag, GameObject>();

	protected FAnim2DEntry.AnimFacing mFacing = FAnim2DEntry.AnimFacing.Down;

	public string UnitName { get; set; }

	public FAnim2DEntry.AnimFacing Facing
	{
		get
		{
			return mFacing;
		}
		set
		{
			SetFacing(value);
		}
	}

	public FAnim2DDef AnimDef
	{
		get
		{
			return mAnimDef;
		}
		set
		{
			SetAnimDef(value);
		}
	}

	public GameObject GO
	{
		get
		{
			return mGo;
		}
		set
		{
			mGo = value;
			// Rebuilds AnimatorObjects and Animators from the new object's children.
			UpdateAnimationObjects();
		}
	}

	/// <summary>
	/// The full constructor sets this to the controller itself; PlayAnim hands it to section 0
	/// only.
	/// </summary>
	public IAnim2DTagResponder TagResponder { get; set; }

	public GameObject[] AnimatorObjects { get; protected set; }

	public FAnimator[] Animators { get; protected set; }

	/// <summary>
	/// Leaves GO, AnimDef and TagResponder unset; LoadInternal later restores only the name,
	/// facing, definition and queue.
	/// </summary>
	public FAnimationController()
	{
	}

	public FAnimationController(string unitName, FAnim2DDef animDef, GameObject go)
	{
		UnitName = unitName;
		// GO is assigned before AnimDef so the animator arrays exist by the time the definition is
		// set.
		GO = go;
		AnimDef = animDef;
		TagResponder = this;
	}

	public void SetAnimDef(FAnim2DDef animDef)
	{
		// A null definition is ignored and the previous one is kept.
		if (!(animDef == null))
		{
			mAnimDef = animDef;
		}
	}

	protected void UpdateAnimationObjects()
	{
		// With a null GO the previous arrays stay as they were.
		if (!(GO == null))
		{
			int childCount = GO.transform.childCount;
			AnimatorObjects = new GameObject[childCount];
			Animators = new FAnimator[childCount];
			for (int i = 0; i < childCount; i++)
			{
				AnimatorObjects[i] = GO.transform.GetChild(i).gameObject;
				// Adds an FAnimator to a child that lacks one, so every child becomes a section.
				Animators[i] = FUtil.GetOrCreateComponent<FAnimator>(AnimatorObjects[i]);
			}
		}
	}

	/// <summary>
	/// Resolves the name to a type ID (negative means unknown) and plays with resetAnimation left
	/// true.
	/// </summary>
	public bool PlayAnim(string animType, int actionID, bool loop = true, int? startFrame = null, bool fireTags = true)
	{
		int animTypeID = FAnim2DDefManager.GetAnimTypeID(animType);
		if (animTypeID < 0)
		{
			return false;
		}
		return PlayAnim(animTypeID, actionID, loop, startFrame, fromQueue: false, fireTags);
	}

	public bool PlayAnim(int animType, int actionID, bool loop = true, int? startFrame = null, bool fromQueue = false, bool fireTags = true, bool resetAnimation = true)
	{
		if (GO == null || AnimDef == null || Animators == null || Animators.Length == 0)
		{
			return false;
		}
		bool flag = false;
		if (IsAnimating())
		{
			// True when the request matches section 0's current type and loop flag; in that case
			// the queue is kept below.
			flag = animType == Animators[0].CurrentAnimTypeID && loop == Animators[0].Loop;
		}
		if (AnimDef.GetAnimSet(animType) == null)
		{
			return false;
		}
		FAnim2DSet animSet = AnimDef.GetAnimSet(animType);
		if (animSet == null)
		{
			return false;
		}
		// Passes true, the same flag HasAnimation forwards as findNearestFacing.
		FAnim2DEntry animEntryByFacing = animSet.GetAnimEntryByFacing(mFacing, true);
		if (animEntryByFacing == null)
		{
			return false;
		}
		if (!fromQueue && HasAnimsInQueue() && !flag)
		{
			ClearQueue();
		}
		ClearAnimSpawnedAttachments();
		// Every section's animation is fetched before any animator changes, so one missing section
		// returns false with no section restarted, though the queue and attachments above are
		// already cleared.
		FAnimation[] array = new FAnimation[Animators.Length];
		for (int i = 0; i < Animators.Length; i++)
		{
			array[i] = FAnimationManager.GetOrCreateAnimation(UnitName, animEntryByFacing, i);
			if (array[i] == null)
			{
				return false;
			}
		}
		for (int j = 0; j < Animators.Length; j++)
		{
			Animators[j].LogicDriven = AnimDef.LogicDriven;
			Animators[j].FireTags = fireTags;
			if (Animators[j].SpriteRenderer != null)
			{
				Animators[j].SpriteRenderer.flipX = animEntryByFacing.FlipX;
				Animators[j].SpriteRenderer.flipY = animEntryByFacing.FlipY;
				Animators[j].SpriteRenderer.material = animEntryByFacing.SpriteMaterial;
			}
			Animators[j].transform.localEulerAngles = new Vector3(0f, 0f, animEntryByFacing.Rotation);
			Animators[j].CurrentAnimTypeID = animType;
			// Only section 0 gets the responder, so tags and sounds fire once rather than once per
			// section.
			Animators[j].Play(array[j], actionID, (j == 0) ? TagResponder : null, loop, startFrame, resetAnimation);
		}
		// Runs after Play so each section's current frame bounds are the ones measured.
		PositionSectionRenderers();
		if (OnObstructionSizeChange != null)
		{
			OnObstructionSizeChange(animEntryByFacing.ObstructionSize.x, animEntryByFacing.ObstructionSize.z);
		}
		return true;
	}

	public bool HasAnimation(string name, bool findNearestFacing)
	{
		int animTypeID = FAnim2DDefManager.GetAnimTypeID(name);
		if (animTypeID < 0)
		{
			return false;
		}
		if (AnimDef.GetAnimSet(animTypeID) == null)
		{
			return false;
		}
		if (AnimDef.GetAnimSet(animTypeID).GetAnimEntryByFacing(mFacing, findNearestFacing) == null)
		{
			return false;
		}
		return true;
	}

	public bool QueueAnim(string animType, bool loop = true)
	{
		int animTypeID = FAnim2DDefManager.GetAnimTypeID(animType);
		if (animTypeID < 0)
		{
			return false;
		}
		return QueueAnim(animTypeID, loop);
	}

	/// <summary>
	/// Checks only that the type has a set; the facing entry is checked when Update plays it.
	/// </summary>
	public bool QueueAnim(int animType, bool loop = true, int? startFrame = null)
	{
		if (GO == null || AnimDef == null)
		{
			return false;
		}
		if (AnimDef.GetAnimSet(animType) == null)
		{
			return false;
		}
		FAnimStartData item = new FAnimStartData
		{
			AnimType = animType,
			Loop = loop,
			StartFrame = startFrame
		};
		mAnimQueue.Enqueue(item);
		return true;
	}

	public bool HasAnimsInQueue()
	{
		return mAnimQueue.Count > 0;
	}

	public void ClearQueue()
	{
		mAnimQueue.Clear();
	}

	public void SetFacing(FAnim2DEntry.AnimFacing facing, bool force = false)
	{
		// True when the facing changes or force is set.
		bool num = mFacing != facing || force;
		mFacing = facing;
		if (num && Animators != null && Animators.Length != 0 && Animators[0].CurrentAnimTypeID >= 0 && Animators[0].Playing)
		{
			// Restarts the current animation for the new facing at the same frame and with the
			// same loop and tag settings; resetAnimation false keeps timer, speed and loop count,
			// and because type and loop match, the queue is kept.
			PlayAnim(Animators[0].CurrentAnimTypeID, Animators[0].CurrentAnimActionID, Animators[0].Loop, Animators[0].CurrentFrame, fromQueue: false, Animators[0].FireTags, resetAnimation: false);
		}
	}

	public bool IsAnimating()
	{
		if (Animators == null || Animators.Length == 0)
		{
			return false;
		}
		return Animators[0].Playing;
	}

	/// <summary>
	/// Clearing Loop lets each section finish its current cycle, hold its last frame, fire its end
	/// tag and stop.
	/// </summary>
	public void EndCurrentLoop()
	{
		if (Animators == null || Animators.Length == 0 || !Animators[0].Playing)
		{
			return;
		}
		FAnimator[] animators = Animators;
		foreach (FAnimator obj in animators)
		{
			obj.Loop = false;
		}
	}

	/// <summary>
	/// FAnimator.Stop moves past the last frame, so each section ends on its next frame advance
	/// rather than immediately.
	/// </summary>
	public void StopCurrentAnimation()
	{
		if (Animators == null || Animators.Length == 0 || !Animators[0].Playing)
		{
			return;
		}
		FAnimator[] animators = Animators;
		foreach (FAnimator fAnimator in animators)
		{
			fAnimator.Stop();
		}
	}

	public bool ValidateAnimationObjects()
	{
		if (Animators == null || Animators.Length == 0)
		{
			return false;
		}
		for (int i = 0; i < Animators.Length; i++)
		{
			// AnimatorObjects is indexed by Animators' length; both are built together in
			// UpdateAnimationObjects.
			if (AnimatorObjects[i] == null)
			{
				return false;
			}
			if (Animators[i].SpriteRenderer == null)
			{
				return false;
			}
		}
		return true;
	}

	protected void PositionSectionRenderers()
	{
		if (!ValidateAnimationObjects())
		{
			return;
		}
		// Total width of all sections' current frames; any section without an animation stops the
		// layout with positions unchanged.
		float num = 0f;
		FAnimator[] animators = Animators;
		foreach (FAnimator fAnimator in animators)
		{
			if (fAnimator.CurrentAnimation == null)
			{
				return;
			}
			num += fAnimator.CurrentAnimation.Frames[fAnimator.CurrentFrame].bounds.size.x;
		}
		// Starts at minus half the total width so the row is centred on the parent.
		float num2 = num / 2f - num;
		int num3 = Animators.Length;
		FAnim2DEntry animEntry = Animators[0].CurrentAnimation.AnimEntry;
		int num4 = 0;
		int num5 = num3;
		int num6 = 1;
		// With FlipX the sections are laid out from last to first, mirroring their order.
		if (animEntry.FlipX)
		{
			num4 = num3 - 1;
			num5 = -1;
			num6 = -1;
		}
		for (int j = num4; j != num5; j += num6)
		{
			FAnimator fAnimator2 = Animators[j];
			float x = fAnimator2.CurrentAnimation.Frames[fAnimator2.CurrentFrame].bounds.extents.x;
			// Each centre is placed half its own width past the previous edge. Example: widths 2
			// and 4 give a start of -3 and centres -2 and 1; flipped, section 1 sits at -1 and
			// section 0 at 2.
			num2 += x;
			Vector3 localPosition = AnimatorObjects[j].transform.localPosition;
			AnimatorObjects[j].transform.localPosition = new Vector3(num2, localPosition.y, localPosition.z);
			num2 += x;
		}
	}

	/// <summary>
	/// Returns early unless section 0 is playing or an animation is queued. A queued animation
	/// starts once section 0 has stopped playing.
	/// </summary>
	public void Update(float deltaTime)
	{
		if (Animators == null || Animators.Length == 0 || (!Animators[0].Playing && mAnimQueue.Count == 0))
		{
			return;
		}
		if (!IsAnimating() && mAnimQueue.Count > 0)
		{
			FAnimStartData fAnimStartData = mAnimQueue.Dequeue();
			// The queued animation reuses section 0's last action ID, and fromQueue keeps the rest
			// of the queue; no frame advance happens this call.
			PlayAnim(fAnimStartData.AnimType, Animators[0].CurrentAnimActionID, fAnimStartData.Loop, fAnimStartData.StartFrame, fromQueue: true);
			return;
		}
		FAnimator[] animators = Animators;
		foreach (FAnimator fAnimator in animators)
		{
			fAnimator.UpdateInternal(deltaTime);
		}
	}

	public void FireEndTag(FAnimation animation, int actionID)
	{
	}

	public void FireLoopTag(FAnimation animation, int actionID)
	{
	}

	public void FireTag(FAnimation animation, FAnimTag tag, int actionID)
	{
		AnimTagTypes tagType = tag.TagType;
		if (tagType == AnimTagTypes.Sound)
		{
			FAnimTagSound fAnimTagSound = tag as FAnimTagSound;
			if (fAnimTagSound != null)
			{
				// A non-empty SoundSetNameVO is used in preference to SoundSetName; tags of other
				// types are not acted on here.
				string soundSetNameVO = (!string.IsNullOrEmpty(fAnimTagSound.SoundSetNameVO)) ? fAnimTagSound.SoundSetNameVO : fAnimTagSound.SoundSetName;
				if (!string.IsNullOrEmpty(soundSetNameVO))
				{
					FApp.SoundManager.PlaySoundSet(soundSetNameVO);
				}
			}
		}
	}

	public void SaveInternal(FSavegameWriter writer)
	{
		// Writes name, facing, definition name (null without a definition) and queue; LoadInternal
		// must read in the same order.
		writer.WriteNullableString(UnitName);
		writer.WriteEnum(mFacing);
		if (mAnimDef != null)
		{
			writer.WriteNullableString(mAnimDef.Name);
		}
		else
		{
			writer.WriteNullableString(null);
		}
		FSaveRef.WriteRefQueue(writer, mAnimQueue);
	}

	public void LoadInternal(FSavegameReader reader)
	{
		UnitName = reader.ReadNullableString();
		mFacing = reader.ReadEnum(FAnim2DEntry.AnimFacing.None);
		string text = reader.ReadNullableString();
		// The definition is found again by name; GO and the animators are not restored and must be
		// assigned again.
		mAnimDef = FAnim2DDefManager.GetAnimDef(text);
		mAnimQueue = FSaveRef.ReadRefQueue<FAnimStartData>(reader);
	}

	protected void ClearAnimSpawnedAttachments()
	{
		foreach (GameObject value in mAnimSpawnedAttachments.Values)
		{
			// Unity's Destroy takes effect at the end of the frame, while the dictionary is
			// emptied at once.
			UnityEngine.Object.Destroy(value);
		}
		mAnimSpawnedAttachments.Clear();
	}

	public void AddAnimSpawnedAttachment(FAnimTag tag, GameObject go)
	{
		// A second object for the same tag replaces the first in the dictionary, and only objects
		// still in it are destroyed by ClearAnimSpawnedAttachments.
		mAnimSpawnedAttachments[tag] = go;
	}

	public bool HasSpawnedAttachmentForTag(FAnimTag tag)
	{
		return mAnimSpawnedAttachments.ContainsKey(tag);
	}

	public void ExtendTimeToNextFrameForImpact()
	{
		if (Animators == null || Animators.Length == 0)
		{
			return;
		}
		FAnimator[] animators = Animators;
		foreach (FAnimator fAnimator in animators)
		{
			fAnimator.ExtendTimeToNextFrameForImpact();
		}
	}

	public Bounds CalculateBounds()
	{
		if (Animators == null || Animators.Length == 0)
		{
			return default(Bounds);
		}
		Vector3 center = Vector3.zero;
		float num = 0f;
		float num2 = 0f;
		float num3 = 0f;
		if (Animators[0].CurrentAnimation == null)
		{
			return default(Bounds);
		}
		// Height and depth come from section 0 alone, while width is the sum of all sections, e.g.
		// widths 2 and 4 give 6; the centre is the average of the frame bound centres.
		Bounds bounds = Animators[0].CurrentAnimation.Frames[Animators[0].CurrentFrame].bounds;
		num2 = bounds.size.y;
		num3 = bounds.size.z;
		FAnimator[] animators = Animators;
		foreach (FAnimator fAnimator in animators)
		{
			if (fAnimator.CurrentAnimation == null)
			{
				return default(Bounds);
			}
			Bounds bounds2 = fAnimator.CurrentAnimation.Frames[fAnimator.CurrentFrame].bounds;
			num += bounds2.size.x;
			center += bounds2.center;
		}
		center /= (float)Animators.Length;
		return new Bounds(center, new Vector3(num, num2, num3));
	}

	public void SetAnimSpeed(float speed)
	{
		if (Animators == null || Animators.Length == 0)
		{
			return;
		}
		FAnimator[] animators = Animators;
		foreach (FAnimator fAnimator in animators)
		{
			fAnimator.SetAnimSpeed(speed);
		}
	}

	public void SetSortOrder(int order)
	{
		if (Animators != null && Animators.Length != 0)
		{
			int num = Animators.Length;
			for (int i = 0; i < num; i++)
			{
				// Every section gets the same order.
				Animators[i].SpriteRenderer.sortingOrder = order;
			}
		}
	}

	public void UpdateSortOrder(float overallYOffset, float[] sortYOffset = null)
	{
		if (Animators != null && Animators.Length != 0)
		{
			int num = Animators.Length;
			for (int i = 0; i < num; i++)
			{
				GameObject gameObject = AnimatorObjects[i];
				SpriteRenderer spriteRenderer = Animators[i].SpriteRenderer;
				if (!(gameObject == null) && !(spriteRenderer == null))
				{
					Vector3 position = gameObject.transform.position;
					// The sort position is each section's world position shifted up by the overall
					// offset and by that section's own offset, if the array has one; a two-entry
					// array on three sections leaves the third with only the overall offset.
					position.y += overallYOffset;
					if (sortYOffset != null && i < sortYOffset.Length)
					{
						position.y += sortYOffset[i];
					}
					spriteRenderer.sortingOrder = FWorld.SortingOrderForPos(position);
				}
			}
		}
	}

	public bool HasValidSpriteRenderers()
	{
		if (Animators == null || Animators.Length == 0)
		{
			return false;
		}
		FAnimator[] animators = Animators;
		foreach (FAnimator fAnimator in animators)
		{
			if (fAnimator.SpriteRenderer == null)
			{
				return false;
			}
		}
		return true;
	}
}
