/*
 * Builds GameObject trees from named recipes stored as delegates, and can also dry-run those
 * recipes to collect the prefabs and animation definitions they would use. Build resets the shared
 * static state and runs the recipe. The recipe calls helpers such as Base, SkinnedAttachment,
 * ReplaceTexture and TransformColor1, which act on mTempTreeInstance or queue changes. Build then
 * applies the queued changes, starts an animation and clears the state. Every helper first checks
 * mEnumerationMode and, when it is set, only records names or returns. All state is static, so the
 * helpers work only while Build or EnumerateObject is running a recipe.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using UnityEngine;

public partial class FGOTreeManager
{
	/// <summary>
	/// Maps a recipe name to its builder. Define keeps the first builder given for a name and
	/// ignores later ones.
	/// </summary>
	public static Dictionary<string, FGOTreeBuilder> mBuilders = new Dictionary<string, FGOTreeBuilder>();

	/// <summary>
	/// The tree being built. Build sets it before running the recipe and sets it back to null once
	/// the recipe succeeds. Helpers dereference it, so calling them outside a build throws.
	/// </summary>
	public static FGOTreeInstance mTempTreeInstance = null;

	/// <summary>
	/// Set by Base from the prefab's skinned mesh renderer. SkinnedAttachment uses it when the
	/// caller passes no mesh name.
	/// </summary>
	public static string mDefaultMeshName = null;

	public static string mBaseSlotName = null;

	/// <summary>
	/// While true, the base-only settings (Anchor, CanonicalSize, TransformColor*, AnimDef,
	/// Anim2DDef) are ignored, and the *OrBase helpers attach instead of replacing the base. Build
	/// resets it to false.
	/// </summary>
	public static bool mAttachmentPhase = false;

	/// <summary>
	/// World position given to Build. Base places the new clone, or the mirror holder, here.
	/// </summary>
	public static Vector3 mPosition;

	/// <summary>
	/// The three queues below fill up while the recipe runs and are applied after it returns. They
	/// are cleared after being applied or when the recipe throws.
	/// </summary>
	public static List<FReplaceTextureEntry> mTempReplaceTextures = new List<FReplaceTextureEntry>();

	public static List<FReplaceMaterialEntry> mTempReplaceMaterials = new List<FReplaceMaterialEntry>();

	public static List<FTransformColorEntry> mTempTransformColors = new List<FTransformColorEntry>();

	/// <summary>
	/// Cleared at the end of every Build whose recipe finishes without throwing.
	/// </summary>
	public static Dictionary<GameObject, string> mSlotPerGameObject = new Dictionary<GameObject, string>();

	public static FGOTreeItemInterface mTempItem;

	private static Dictionary<string, bool> LOD1Status = new Dictionary<string, bool>();

	/// <summary>
	/// When true, helpers skip all scene work and only record names into the three sets below.
	/// </summary>
	protected static bool mEnumerationMode = false;

	public static HashSet<string> mEnumeratedPrefabs = new HashSet<string>();

	public static HashSet<FAnimDef> mEnumeratedAnimDefs = new HashSet<FAnimDef>();

	public static HashSet<FAnim2DDef> mEnumeratedAnim2DDefs = new HashSet<FAnim2DDef>();

	/// <summary>
	/// Runs the named recipe against an FGOTreeEnumerationItem in enumeration mode and adds the
	/// prefab names and animation definitions it touched to the caller's sets. An unknown name, or
	/// a builder without a method, leaves the sets unchanged.
	/// </summary>
	public static void EnumerateObject(string name, ref HashSet<string> prefabs, ref HashSet<FAnimDef> anims, ref HashSet<FAnim2DDef> anims2d)
	{
		if (!mBuilders.ContainsKey(name))
		{
			return;
		}
		FGOTreeBuilder builder = mBuilders[name];
		if (builder == null || builder.BuildMethod == null)
		{
			return;
		}
		// If the recipe throws, every exception is swallowed and nothing is merged.
		// mEnumerationMode is then switched off again, so later Build calls still work.
		try
		{
			// Cleared first so that only this recipe's names are merged.
			mEnumeratedPrefabs.Clear();
			mEnumeratedAnimDefs.Clear();
			mEnumeratedAnim2DDefs.Clear();
			mEnumerationMode = true;
			FGOTreeEnumerationItem enumerationItem = new FGOTreeEnumerationItem();
			builder.BuildMethod(enumerationItem);
			prefabs.UnionWith(mEnumeratedPrefabs);
			anims.UnionWith(mEnumeratedAnimDefs);
			anims2d.UnionWith(mEnumeratedAnim2DDefs);
			mEnumerationMode = false;
			mEnumeratedPrefabs.Clear();
			mEnumeratedAnimDefs.Clear();
			mEnumeratedAnim2DDefs.Clear();
		}
		catch (Exception)
		{
			mEnumerationMode = false;
			mEnumeratedPrefabs.Clear();
			mEnumeratedAnimDefs.Clear();
			mEnumeratedAnim2DDefs.Clear();
		}
	}

	/// <summary>
	/// Runs once, before the class is first used. It invokes, with no arguments, every static
	/// method of this class marked GOTreeInit, including those in other parts of the partial class.
	/// GetMethods does not guarantee an order, so these methods must not depend on running in any
	/// particular sequence.
	/// </summary>
	static FGOTreeManager()
	{
		MethodInfo[] methods = typeof(FGOTreeManager).GetMethods(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
		int index = 0;
		while (index < methods.Length)
		{
			MethodInfo method = methods[index];
			if (method.GetCustomAttributes(typeof(GOTreeInit), false).Length > 0)
			{
				method.Invoke(null, null);
			}
			index++;
		}
	}

	public static void Define(string name, FGOTreeBuilder.BuildMethodDelegate buildMethod)
	{
		if (mBuilders.Get(name, (FGOTreeBuilder)null) != null)
		{
			return;
		}
		mBuilders.Add(name, new FGOTreeBuilder(buildMethod));
	}

	public static bool BuilderExists(string name)
	{
		return mBuilders.ContainsKey(name);
	}

	public static FGOTreeBuilder GetBuilder(string name)
	{
		return mBuilders.Get(name, (FGOTreeBuilder)null);
	}

	/// <summary>
	/// Loads the prefab, clones it and makes the clone the tree's base. A missing prefab throws,
	/// and Build catches this and destroys the partial tree. With mirrorX, the clone sits inside an
	/// empty holder at mPosition and its X scale is negated: a prefab scale of (1,1,1) becomes
	/// (-1,1,1). Base is then the holder and NonHolderBase the clone. Attachments and bones always
	/// go on NonHolderBase.
	/// </summary>
	public static GameObject Base(string name, bool mirrorX = false, string attachToMeshName = null)
	{
		if (mEnumerationMode)
		{
			mEnumeratedPrefabs.Add(name);
			return null;
		}
		mTempTreeInstance.BasePrefab = FUtil.LoadPrefab(name);
		if (mTempTreeInstance.BasePrefab == null)
		{
			throw new Exception("Can't build GOTree with missing prefab: " + name);
		}
		if (mirrorX)
		{
			mTempTreeInstance.Base = new GameObject();
			mTempTreeInstance.Base.transform.position = mPosition;
			GameObject mirrored = FGameObjectExtensions.Clone(mTempTreeInstance.BasePrefab, new Vector3(0f, 0f, 0f));
			mirrored.transform.parent = mTempTreeInstance.Base.transform;
			mTempTreeInstance.Base.name = mirrored.name + " holder";
			mTempTreeInstance.NonHolderBase = mirrored;
			Vector3 scale = mirrored.transform.localScale;
			mirrored.transform.localScale = new Vector3(-scale.x, scale.y, scale.z);
			mirrored.transform.localPosition = Vector3.zero;
		}
		else
		{
			mTempTreeInstance.Base = FGameObjectExtensions.Clone(mTempTreeInstance.BasePrefab, mPosition);
			mTempTreeInstance.NonHolderBase = mTempTreeInstance.Base;
		}
		// The renderer is looked up on the prefab, not on the clone. If none is found,
		// mDefaultMeshName keeps its earlier value, which is null at the start of a build.
		SkinnedMeshRenderer meshRenderer = FGameObjectExtensions.GetComponentInChildrenWithInactive<SkinnedMeshRenderer>(mTempTreeInstance.BasePrefab, attachToMeshName);
		if (meshRenderer != null)
		{
			mDefaultMeshName = (meshRenderer).name;
		}
		return mTempTreeInstance.Base;
	}

	/// <summary>
	/// The entry's root is the current Base. If Base has not been called yet, the root is null and
	/// Build falls back to NonHolderBase when it applies the entry.
	/// </summary>
	public static void ReplaceTexture(string oldTexture, string newTexture)
	{
		if (mEnumerationMode)
		{
			return;
		}
		GameObject root = mTempTreeInstance.Base;
		mTempReplaceTextures.Add(new FReplaceTextureEntry(root, oldTexture, newTexture, ""));
	}

	public static void ReplaceMaterial(string oldMaterial, string newMaterial)
	{
		if (mEnumerationMode)
		{
			return;
		}
		GameObject root = mTempTreeInstance.Base;
		mTempReplaceMaterials.Add(new FReplaceMaterialEntry(root, oldMaterial, newMaterial, ""));
	}

	public static GameObject EnsureBoneExists(string bonePath)
	{
		if (mEnumerationMode)
		{
			return null;
		}
		return FGameObjectExtensions.GetOrCreateBone(mTempTreeInstance.NonHolderBase, bonePath);
	}

	public static GameObject Attachment(string attachPointName, string attachmentName, bool checkBasePrefabForAttachPoint = true)
	{
		if (mEnumerationMode)
		{
			return null;
		}
		// Passing false for checkBasePrefabForAttachPoint sends null instead of the base prefab.
		return FGameObjectExtensions.AddAttachment(mTempTreeInstance.NonHolderBase, attachPointName, attachmentName, (!checkBasePrefabForAttachPoint) ? null : mTempTreeInstance.BasePrefab, false);
	}

	/// <summary>
	/// Outside the attachment phase, the attachment's prefab becomes the new base, and
	/// attachPointName is not used.
	/// </summary>
	public static GameObject AttachmentOrBase(string attachPointName, string attachmentName)
	{
		if (mEnumerationMode)
		{
			return null;
		}
		if (mAttachmentPhase)
		{
			return Attachment(attachPointName, attachmentName, true);
		}
		return Base(attachmentName, false, null);
	}

	public static GameObject SkinnedAttachmentOrBase(string attachmentName, string attachToMeshName = null)
	{
		if (mEnumerationMode)
		{
			mEnumeratedPrefabs.Add(attachmentName);
			return null;
		}
		if (mAttachmentPhase)
		{
			return SkinnedAttachment(attachmentName, attachToMeshName);
		}
		// attachToMeshName is not used when replacing the base.
		return Base(attachmentName, false, null);
	}

	/// <summary>
	/// Adds a skinned attachment bound to attachToMeshName, or to the base's default mesh when that
	/// is null. A null result returns at once, without tags. Each tag is recorded on the
	/// attachment. When a mesh name is present, the first tag is also registered as a slot bound to
	/// that mesh on NonHolderBase's FSlotBoneNames. For example, tags ("Head","Hat") give slot
	/// "Head".
	/// </summary>
	public static GameObject SkinnedAttachment(string attachmentName, string attachToMeshName, params string[] tags)
	{
		if (mEnumerationMode)
		{
			mEnumeratedPrefabs.Add(attachmentName);
			return null;
		}
		if (attachToMeshName == null)
		{
			attachToMeshName = mDefaultMeshName;
		}
		GameObject attachment = FGameObjectExtensions.AddSkinnedAttachment(mTempTreeInstance.NonHolderBase, attachmentName, attachToMeshName, null, null);
		if (attachment == null)
		{
			return null;
		}
		if (tags != null)
		{
			string[] tagList = tags;
			for (int index = 0; index < tagList.Length; index++)
			{
				string tag = tagList[index];
				FSkeletonRemapTrackerExtensions.AddSkinnedAttachmentTag(attachment, tag);
			}
			if (FCoreUtil.Valid(attachToMeshName) && tags.Length > 0)
			{
				string slotName = tags[0];
				FSlotBoneNames slotBoneNames = FUtil.GetOrCreateComponent<FSlotBoneNames>(mTempTreeInstance.NonHolderBase);
				if (slotBoneNames != null)
				{
					slotBoneNames.AddSlotMeshName(slotName, attachToMeshName);
				}
			}
		}
		return attachment;
	}

	/// <summary>
	/// Records bones for a slot on Base, which is the holder when the base is mirrored. It always
	/// returns null.
	/// </summary>
	public static GameObject SlotBoneNames(string slotName, params string[] boneNameList)
	{
		if (mEnumerationMode)
		{
			return null;
		}
		FSlotBoneNames slotBoneNames = FUtil.GetOrCreateComponent<FSlotBoneNames>(mTempTreeInstance.Base);
		if (slotBoneNames != null)
		{
			slotBoneNames.AddSlotInfo(slotName, boneNameList);
		}
		return null;
	}

	public static void Anchor(float x, float y, float z)
	{
		if (mEnumerationMode)
		{
			return;
		}
		if (mAttachmentPhase)
		{
			return;
		}
		// Stored negated: Anchor(0, 1, 0) gives an AnchorOffset of (0, -1, 0).
		mTempTreeInstance.AnchorOffset = new Vector3(-x, -y, -z);
	}

	public static void CanonicalSize(float x, float y, float z)
	{
		if (mEnumerationMode)
		{
			return;
		}
		if (mAttachmentPhase)
		{
			return;
		}
		mTempTreeInstance.CanonicalSize = new Vector3(x, y, z);
	}

	/// <summary>
	/// The index 1, 2 or 3 is turned into the Xform1, Xform2 or Xform3 names when Build applies the
	/// queue.
	/// </summary>
	public static void TransformColor1(Color color, GameObject root = null)
	{
		if (mEnumerationMode)
		{
			return;
		}
		if (mAttachmentPhase)
		{
			return;
		}
		mTempTransformColors.Add(new FTransformColorEntry(1, color, root));
	}

	public static void TransformColor2(Color color, GameObject root = null)
	{
		if (mEnumerationMode)
		{
			return;
		}
		if (mAttachmentPhase)
		{
			return;
		}
		mTempTransformColors.Add(new FTransformColorEntry(2, color, root));
	}

	public static void TransformColor3(Color color, GameObject root = null)
	{
		if (mEnumerationMode)
		{
			return;
		}
		if (mAttachmentPhase)
		{
			return;
		}
		mTempTransformColors.Add(new FTransformColorEntry(3, color, root));
	}

	/// <summary>
	/// The string overloads convert the text with GetColorByNameOrHex and pass the result to the
	/// Color overload.
	/// </summary>
	public static void TransformColor1(string hexColor, GameObject root = null)
	{
		if (mEnumerationMode)
		{
			return;
		}
		if (mAttachmentPhase)
		{
			return;
		}
		TransformColor1(GetColorByNameOrHex(hexColor), root);
	}

	public static void TransformColor2(string hexColor, GameObject root = null)
	{
		if (mEnumerationMode)
		{
			return;
		}
		if (mAttachmentPhase)
		{
			return;
		}
		TransformColor2(GetColorByNameOrHex(hexColor), root);
	}

	public static void TransformColor3(string hexColor, GameObject root = null)
	{
		if (mEnumerationMode)
		{
			return;
		}
		if (mAttachmentPhase)
		{
			return;
		}
		TransformColor3(GetColorByNameOrHex(hexColor), root);
	}

	public static Color GetColorByNameOrHex(string str)
	{
		if (mEnumerationMode)
		{
			// Returns Color.clear without parsing, so enumeration never depends on the text.
			return Color.clear;
		}
		return FUtil.ColorFromHex(str);
	}

	public static void AnimDef(string animDefName)
	{
		// During enumeration, definitions that are not found are skipped, not recorded as null.
		if (mEnumerationMode)
		{
			FAnimDef animDef = FAnimDefManager.GetAnimDef(animDefName);
			if (animDef != null)
			{
				mEnumeratedAnimDefs.Add(animDef);
			}
			return;
		}
		if (mAttachmentPhase)
		{
			return;
		}
		mTempTreeInstance.AnimDef = FAnimDefManager.GetAnimDef(animDefName);
	}

	public static void Anim2DDef(string anim2DDefName)
	{
		if (mEnumerationMode)
		{
			FAnim2DDef anim2DDef = FAnim2DDefManager.GetAnimDef(anim2DDefName);
			if (anim2DDef != null)
			{
				mEnumeratedAnim2DDefs.Add(anim2DDef);
			}
			return;
		}
		if (mAttachmentPhase)
		{
			return;
		}
		mTempTreeInstance.Anim2DDef = FAnim2DDefManager.GetAnimDef(anim2DDefName);
	}

	/// <summary>
	/// Multiplies the current scale: a factor of 2 on (1,1,1) gives (2,2,2). When the base is
	/// mirrored this scales the holder, so the clone's negated X is kept.
	/// </summary>
	public static void ScaleRelative(float scale)
	{
		if (mEnumerationMode)
		{
			return;
		}
		GameObject baseObject = mTempTreeInstance.Base;
		Vector3 currentScale = baseObject.transform.localScale;
		baseObject.transform.localScale = scale * currentScale;
	}

	public static void ScaleAbsolute(float scale)
	{
		if (mEnumerationMode)
		{
			return;
		}
		// Replaces the scale with a uniform one. When the base is mirrored this changes only the
		// holder.
		mTempTreeInstance.Base.transform.localScale = new Vector3(scale, scale, scale);
	}

	/// <summary>
	/// Returns null during enumeration or for an unknown name; otherwise delegates to the builder
	/// overload.
	/// </summary>
	public static FGOTreeInstance Build(string name, FGOTreeItemInterface item, FRandom random, Vector3 position = default(Vector3), int playAnimType = 0, float startAnimTimeNormalized = 0f)
	{
		if (mEnumerationMode)
		{
			return null;
		}
		FGOTreeBuilder builder = GetBuilder(name);
		if (builder == null)
		{
			return null;
		}
		return Build(builder, item, random, position, playAnimType, startAnimTimeNormalized);
	}

	/// <summary>
	/// Resets the per-build state, runs the recipe, then applies the queued changes and the
	/// animation to the result. If the recipe throws, the partial tree is destroyed, the queues are
	/// cleared and null is returned. DestroyImmediate is used outside play mode, where Destroy is
	/// not allowed.
	/// </summary>
	protected static FGOTreeInstance Build(FGOTreeBuilder builder, FGOTreeItemInterface item, FRandom random, Vector3 position = default(Vector3), int playAnimType = 0, float startAnimTimeNormalized = 0f)
	{
		if (mEnumerationMode)
		{
			return null;
		}
		mTempTreeInstance = new FGOTreeInstance();
		mAttachmentPhase = false;
		mDefaultMeshName = null;
		mTempItem = item;
		mPosition = position;
		mBaseSlotName = null;
		try
		{
			builder.BuildMethod(mTempItem);
		}
		catch (Exception)
		{
			if (mTempTreeInstance != null && mTempTreeInstance.Base != null)
			{
				if (Application.isPlaying)
				{
					UnityEngine.Object.Destroy(mTempTreeInstance.Base);
				}
				else
				{
					UnityEngine.Object.DestroyImmediate(mTempTreeInstance.Base);
				}
			}
			mTempReplaceMaterials.Clear();
			mTempReplaceTextures.Clear();
			mTempTransformColors.Clear();
			return null;
		}
		// A recipe that never calls Base yields an instance with a null Base, which is returned
		// without post-processing.
		FGOTreeInstance instance = mTempTreeInstance;
		if (instance != null && instance.Base != null)
		{
			FTrailScalerHelper.AddTrailScalerRecursive(mTempTreeInstance.NonHolderBase);
			GameObject baseObj = mTempTreeInstance.NonHolderBase;
			if (Application.isPlaying)
			{
				// In play mode, particle systems are reset at the end of the frame, after the
				// tree's components have started.
				FGameUtil.ExecuteAtEndOfFrame(() =>
				{
					FGameObjectExtensions.ResetParticleSystemsRecursive(baseObj, false);
				});
			}
			foreach (FReplaceMaterialEntry materialEntry in mTempReplaceMaterials)
			{
				GameObject materialRoot = materialEntry.Root;
				if (materialRoot == null)
				{
					materialRoot = mTempTreeInstance.NonHolderBase;
				}
				FGameObjectExtensions.ReplaceMaterialRecursive(materialRoot, materialEntry.OldMaterial, materialEntry.NewMaterial);
			}
			mTempReplaceMaterials.Clear();
			foreach (FReplaceTextureEntry textureEntry in mTempReplaceTextures)
			{
				GameObject textureRoot = textureEntry.Root;
				if (textureRoot == null)
				{
					textureRoot = mTempTreeInstance.NonHolderBase;
				}
				FGameObjectExtensions.ReplaceTextureRecursive(textureRoot, textureEntry.OldTexture, textureEntry.NewTexture);
			}
			mTempReplaceTextures.Clear();
			foreach (FTransformColorEntry colorEntry in mTempTransformColors)
			{
				string transformName;
				// Any index other than 1 to 3 is skipped. Index 2, for example, sets the shader
				// property "_Xform2" and broadcasts "SetXform2".
				switch (colorEntry.TransformIndex)
				{
				case 1:
					transformName = "Xform1";
					break;
				case 2:
					transformName = "Xform2";
					break;
				case 3:
					transformName = "Xform3";
					break;
				default:
					continue;
				}
				GameObject colorRoot = colorEntry.Root;
				if (colorRoot == null)
				{
					colorRoot = mTempTreeInstance.NonHolderBase;
				}
				// Material colours are set only in play mode, but the broadcast is sent in both
				// modes.
				if (Application.isPlaying)
				{
					FGameObjectExtensions.SetMaterialColorRecursive(colorRoot, "_" + transformName, colorEntry.TransformColor, null);
				}
				colorRoot.BroadcastMessage("Set" + transformName, colorEntry.TransformColor, SendMessageOptions.DontRequireReceiver);
			}
			mTempTransformColors.Clear();
			// A 3D AnimDef takes precedence over an Anim2DDef. The entry for playAnimType is
			// chosen first, falling back to type 0 if none is found: playAnimType 3 with no entry
			// plays a type-0 animation. Sample applies the first pose at once.
			if (mTempTreeInstance.AnimDef != null)
			{
				bool hasSummon = mTempTreeInstance.AnimDef.HasAnim(FAnimDefManager.GetAnimTypeID("Summon"));
				FAnimEntry animEntry = mTempTreeInstance.AnimDef.SelectForType(playAnimType, random);
				if (animEntry == null && playAnimType != 0)
				{
					animEntry = mTempTreeInstance.AnimDef.SelectForType(0, random);
				}
				if (animEntry != null)
				{
					FGameObjectExtensions.PlayAnimRecursive(mTempTreeInstance.NonHolderBase, animEntry.Name, 1f, false, startAnimTimeNormalized);
					foreach (Animation animation in mTempTreeInstance.NonHolderBase.GetComponentsInChildren<Animation>())
					{
						animation.Sample();
					}
					// When the definition has no Summon animation, the same clip is started again
					// at the end of the frame in play mode.
					if (!hasSummon && Application.isPlaying)
					{
						FPluginRelay.Instance.StartCoroutine(PlayAnimAtEndOfFrame(mTempTreeInstance.NonHolderBase, animEntry.Name, startAnimTimeNormalized));
					}
				}
			}
			else if (mTempTreeInstance.Anim2DDef != null)
			{
				bool hasSummon2D = mTempTreeInstance.Anim2DDef.HasAnim(FAnim2DDefManager.GetAnimTypeID("Summon"));
				FAnim2DEntry anim2DEntry = mTempTreeInstance.Anim2DDef.SelectForType(playAnimType, random);
				if (anim2DEntry == null && playAnimType != 0)
				{
					anim2DEntry = mTempTreeInstance.Anim2DDef.SelectForType(0, random);
				}
				if (anim2DEntry != null)
				{
					FGameObjectExtensions.PlayAnimRecursive(mTempTreeInstance.NonHolderBase, anim2DEntry.Name, 1f, false, startAnimTimeNormalized);
					foreach (Animation animation in mTempTreeInstance.NonHolderBase.GetComponentsInChildren<Animation>())
					{
						animation.Sample();
					}
					if (!hasSummon2D && Application.isPlaying)
					{
						FPluginRelay.Instance.StartCoroutine(PlayAnimAtEndOfFrame(mTempTreeInstance.NonHolderBase, anim2DEntry.Name, startAnimTimeNormalized));
					}
				}
			}
		}
		// Clears the shared state so that the next Build starts fresh.
		mTempTreeInstance = null;
		mTempItem = null;
		mDefaultMeshName = null;
		mBaseSlotName = null;
		mAttachmentPhase = false;
		mSlotPerGameObject.Clear();
		return instance;
	}

	/// <summary>
	/// Waits for the end of the frame before playing. The null check skips targets destroyed in the
	/// meantime.
	/// </summary>
	public static IEnumerator PlayAnimAtEndOfFrame(GameObject target, string anim, float startAnimTimeNormalized)
	{
		yield return new WaitForEndOfFrame();
		if (target != null)
		{
			FGameObjectExtensions.PlayAnimRecursive(target, anim, 1f, false, startAnimTimeNormalized);
		}
	}
}
