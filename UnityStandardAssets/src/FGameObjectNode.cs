/*
 * Puts a Unity GameObject, usually a cloned prefab, into the node tree so it follows the node's
 * screen transform, color and render layer. SetGameObject nests the object under an anchor object
 * inside an inactive holder, and collects the object's children and materials. RedrawInternal then
 * activates the holder and copies the node's screen position, scale and rotation onto it on each
 * redraw. Animation calls go both to the base node and to the GameObject, and disposal queues the
 * holder for destruction.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FGameObjectNode : FNode
{
	protected GameObject mGameObject;

	/// <summary>
	/// Root that is moved and scaled on redraw. Each node creates its own, it survives scene loads,
	/// and it is inactive until the first redraw and again after removal from the stage.
	/// </summary>
	protected GameObject mHolderObject;

	/// <summary>
	/// Sits between the holder and the game object. mAnchor is the game object's local position
	/// under it, so changing the anchor shifts the model relative to the node's position.
	/// </summary>
	protected GameObject mAnchorObject;

	protected GameObject mBasePrefab;

	protected FRenderLayerGameObjects mRenderLayer;

	protected FAnimDef mAnimDef;

	/// <summary>
	/// Cached layer, render queue and colors. The setters compare new values with these and touch
	/// objects or materials only when a value differs.
	/// </summary>
	protected int mLayer;

	protected int mRenderQueue;

	public int HackDepthOffset;

	protected Vector3 mAnchor = Vector3.zero;

	protected Vector3 mCanonicalSize = Vector3.one;

	/// <summary>
	/// Largest component of mCanonicalSize, used by SelfResizeExtents to turn extents into scale.
	/// </summary>
	protected float mCanonicalSizeMax = 1f;

	/// <summary>
	/// Scale applied on top of the screen matrix scale. Width and Height are CanonicalSize times
	/// these; for example, CanonicalSize.x 2 with Width set to 10 gives mLocalScaleX 5.
	/// </summary>
	protected float mLocalScaleX = 1f;

	protected float mLocalScaleY = 1f;

	/// <summary>
	/// Materials gathered from Renderers, leaving out any subtree under an F3DTracker.
	/// SetMaterialMisc and SetMaterialRenderQueue edit these.
	/// </summary>
	protected List<Material> mMaterials = new List<Material>();

	protected List<GameObject> mObjects = new List<GameObject>();

	protected Color32 mMainColor = Color.white;

	protected Color32 mTintColor = Color.black;

	public virtual Vector3 Anchor
	{
		get
		{
			return this.mAnchor;
		}
		set
		{
			this.mAnchor = value;
			// Applied at once only if an object exists; SetGameObject applies mAnchor when the
			// object is set.
			if (this.mGameObject != null)
			{
				this.mGameObject.transform.localPosition = this.mAnchor;
			}
		}
	}

	public virtual Vector3 CanonicalSize
	{
		get
		{
			return this.mCanonicalSize;
		}
		set
		{
			this.mCanonicalSize = value;
			this.mCanonicalSizeMax = Mathf.Max(new float[]
			{
				value.x,
				value.y,
				value.z
			});
			// Children are marked dirty so they redraw with the new size.
			this.MarkDirtyRecursive();
		}
	}

	public override float Width
	{
		get
		{
			return this.CanonicalSize.x * this.mLocalScaleX;
		}
		set
		{
			this.mLocalScaleX = value / this.CanonicalSize.x;
		}
	}

	public override float Height
	{
		get
		{
			return this.CanonicalSize.y * this.mLocalScaleY;
		}
		set
		{
			this.mLocalScaleY = value / this.CanonicalSize.y;
		}
	}

	public FAnimDef AnimDef
	{
		get
		{
			return this.mAnimDef;
		}
		set
		{
			this.mAnimDef = value;
		}
	}

	public GameObject GameObj
	{
		get
		{
			return this.mGameObject;
		}
	}

	public GameObject BasePrefab
	{
		get
		{
			return this.mBasePrefab;
		}
	}

	public GameObject AnchorObject
	{
		get
		{
			return this.mAnchorObject;
		}
	}

	public FGameObjectNode()
	{
		// The holder is created before any SetGameObject call, because SetGameObject parents the
		// anchor to it.
		this.mHolderObject = new GameObject("GameObjectNodeHolder");
		UnityEngine.Object.DontDestroyOnLoad(this.mHolderObject);
	}

	public FGameObjectNode(string prefabName) : this()
	{
		// The prefab is loaded by name and then cloned, so the loaded asset itself is never placed
		// in the scene.
		this.mBasePrefab = FAssetBundleManager.Get<GameObject>(prefabName);
		this.SetGameObject(this.mBasePrefab, true);
	}

	public FGameObjectNode(GameObject gameObj, bool clone, GameObject basePrefab) : this()
	{
		// When clone is false, gameObj itself is reparented under this node's anchor.
		this.SetGameObject(gameObj, clone);
		this.mBasePrefab = basePrefab;
	}

	~FGameObjectNode()
	{
		// The finalizer also queues the holder for destruction through Dispose.
		this.Dispose(false);
	}

	public void SetGameObject(GameObject gameObj, bool clone)
	{
		if (gameObj != null)
		{
			if (clone)
			{
				this.mGameObject = UnityEngine.Object.Instantiate<GameObject>(gameObj);
			}
			else
			{
				this.mGameObject = gameObj;
			}
			// Each call creates a new anchor object under the holder.
			this.mAnchorObject = new GameObject("anchor");
			this.mAnchorObject.transform.parent = this.mHolderObject.transform;
			this.mGameObject.transform.parent = this.mAnchorObject.transform;
			// The holder stays hidden until RedrawInternal activates it.
			this.mHolderObject.SetActive(false);
			this.mGameObject.transform.localPosition = this.mAnchor;
			this.mMaterials.Clear();
			this.mObjects.Clear();
			FGameObjectNode.GetObjectsAndMaterialsRecursive(this.mGameObject, ref this.mObjects, ref this.mMaterials, true);
			this.SetMaterialMisc(this.mRenderQueue, this.mMainColor, this.mTintColor, this.mLayer);
			this.mHolderObject.SetupForUILighting();
		}
	}

	private static void GetObjectsAndMaterialsRecursive(GameObject obj, ref List<GameObject> outObjects, ref List<Material> outMaterials, bool manageMaterials = true)
	{
		// An F3DTracker turns off material collection for this object and, because the flag is
		// passed down, for all its descendants; the objects themselves are still collected.
		if (obj.GetComponent<F3DTracker>() != null)
		{
			manageMaterials = false;
		}
		outObjects.Add(obj);
		if (manageMaterials)
		{
			Renderer component = obj.GetComponent<Renderer>();
			if (component != null)
			{
				// Renderer.materials gives this renderer its own material instances, and each one
				// is registered for cleanup along with its owner.
				Material[] materials = component.materials;
				Material[] array = materials;
				for (int i = 0; i < array.Length; i++)
				{
					Material mat = array[i];
					FMaterialCleanupHelper.TrackMaterialForCleanup(obj, mat);
				}
				outMaterials.AddRange(materials);
			}
		}
		for (int j = 0; j < obj.transform.childCount; j++)
		{
			FGameObjectNode.GetObjectsAndMaterialsRecursive(obj.transform.GetChild(j).gameObject, ref outObjects, ref outMaterials, manageMaterials);
		}
	}

	public override bool CanCull()
	{
		// These nodes are never culled, so RedrawInternal keeps running for them.
		return false;
	}

	public override void RedrawInternal(bool shouldForceDirty, bool shouldUpdateDepth, bool wasMatrixDirty, bool wasAlphaDirty)
	{
		// The node alpha is folded into the color alpha before it is handed to the render layer.
		Color color = new Color(this.mConcatenatedColor.r, this.mConcatenatedColor.g, this.mConcatenatedColor.b, this.mConcatenatedColor.a * this.mConcatenatedAlpha);
		if (this.mHolderObject == null)
		{
			return;
		}

		this.mHolderObject.SetActive(true);
	
		float z = 4000f;
		FMatrix screenConcatenatedMatrix = this.ScreenConcatenatedMatrix;
		// x and y come from the screen matrix translation, and z is a fixed depth.
		this.mHolderObject.transform.position = new Vector3(screenConcatenatedMatrix.tx, screenConcatenatedMatrix.ty, z);
		float num = this.mLocalScaleX * screenConcatenatedMatrix.GetScaleX();
		// The Z scale reuses the X value, so depth stays in proportion to width.
		this.mHolderObject.transform.localScale = new Vector3(num, this.mLocalScaleY * screenConcatenatedMatrix.GetScaleY(), num);
		float rotation = screenConcatenatedMatrix.GetRotation();
		// Turns the model 180 degrees about Y, then applies the node's rotation about Z after
		// converting it from radians to degrees.
		this.mHolderObject.transform.rotation = Quaternion.Euler(0f, 180f, 57.29578f * rotation);
		// With root motion on, a layer whose VirtualCloseFrame is the current render counter
		// forces a new layer request, as if depth had changed.
		if (FNode.RootMotionEnabled && this.mRenderLayer != null && this.mRenderLayer.VirtualCloseFrame == Futile.RenderCounter)
		{
			shouldUpdateDepth = true;
		}
		// Gets a render layer from the renderer and registers this node with its color and
		// additive tint; otherwise only the existing layer's camera is updated.
		if (shouldUpdateDepth || this.mRenderLayer == null)
		{
			this.mStage.Renderer.GetRenderLayerGameObjects(out this.mRenderLayer);
			this.mRenderLayer.HackDepthOffset = this.HackDepthOffset;
			this.mRenderLayer.Add(this, color, this.ConcatenatedAdditiveTintColor);
		}
		else if (this.mRenderLayer != null)
		{
			this.mStage.Renderer.HackUpdateCameraRenderLayer(this.mRenderLayer);
		}
	}

	public override void HandleAddedToStage()
	{
		// The flag is read before the base call, so HandleFacetsChanged fires only on a real
		// change from off stage to on stage.
		bool onStage = this.mOnStage;
		base.HandleAddedToStage();
		if (!onStage && this.mStage != null)
		{
			this.mStage.HandleFacetsChanged();
		}
	}

	public override void HandleRemovedFromStage()
	{
		bool onStage = this.mOnStage;
		base.HandleRemovedFromStage();
		if (this.mHolderObject != null)
		{
			// Hides the model at once, because RedrawInternal, which reactivates it, does not run
			// while the node is off stage.
			this.mHolderObject.SetActive(false);
		}
		if (onStage && this.mStage != null)
		{
			this.mStage.HandleFacetsChanged();
		}
	}

	public override void SelfResizeExtents()
	{
		// Acts only when the node has constraints and CalculateExtents succeeds.
		if (base.HasConstraints() && this.CalculateExtents())
		{
			Rect extentsForSelfResize = this.GetExtentsForSelfResizeOverload();
			this.Position = extentsForSelfResize.center;
			// Example: extents 200 wide with mCanonicalSizeMax 4 give mLocalScaleX 50; both axes
			// divide by the same maximum.
			this.mLocalScaleX = extentsForSelfResize.width / this.mCanonicalSizeMax;
			this.mLocalScaleY = extentsForSelfResize.height / this.mCanonicalSizeMax;
		}
	}

	public override void Dispose(bool disposing)
	{
		// Destruction is queued rather than immediate; the holder owns the anchor and the game
		// object.
		FDelayedDestroyQueue.RequestDestroy(this.mHolderObject, false);
		base.Dispose(disposing);
	}

	public override float PlayAnim(string name, bool recursive)
	{
		float num = base.PlayAnim(name, recursive);
		float b = this.mGameObject.PlayAnim(name, 1f, true, -1f, 0.5f);
		// Returns the longer of the node's and the GameObject's durations.
		return Mathf.Max(num, b);
	}

	public override float GetAnimLength(string name, bool recursive)
	{
		float num = base.GetAnimLength(name, recursive);
		float b = this.mGameObject.GetAnimLength(name, 1f);
		return Mathf.Max(num, b);
	}

	public override void SetAnimSpeed(float speed, bool recursive)
	{
		this.mGameObject.SetAnimSpeed(speed);
	}

	public override FAnimState PlayAnimType(int animType, float animSpeed, bool recursive, IAnimTagResponder responder)
	{
		// The base result is discarded. The call returns null when no AnimDef is set.
		base.PlayAnimType(animType, animSpeed, recursive, responder);
		if (this.mAnimDef == null)
		{
			return null;
		}
		FAnimRunner fAnimRunner = this.mGameObject.GetComponent<FAnimRunner>();
		if (fAnimRunner == null)
		{
			// The runner is added on first use and gets mAnimDef only when it is created; later
			// AnimDef changes do not reach an existing runner.
			fAnimRunner = this.mGameObject.AddComponent<FAnimRunner>();
			fAnimRunner.AnimDef = this.mAnimDef;
		}
		fAnimRunner.TagResponder = responder;
		return fAnimRunner.PlayAnim(animType, -1, animSpeed, -1, true, -1f);
	}

	public override void SetAnimatorBool(string paramName, bool paramValue, bool recursive = true)
	{
		base.SetAnimatorBool(paramName, paramValue, recursive);
		// Each active Animator on the object and its children gets the same parameter.
		Animator[] componentsInChildren = this.mGameObject.GetComponentsInChildren<Animator>();
		foreach (Animator animator in componentsInChildren)
		{
			animator.SetBool(paramName, paramValue);
		}
	}

	public override void SetAnimatorFloat(string paramName, float paramValue, bool recursive = true)
	{
		base.SetAnimatorFloat(paramName, paramValue, recursive);
		Animator[] componentsInChildren = this.mGameObject.GetComponentsInChildren<Animator>();
		foreach (Animator animator in componentsInChildren)
		{
			animator.SetFloat(paramName, paramValue);
		}
	}

	public override void SetAnimatorInt(string paramName, int paramValue, bool recursive = true)
	{
		base.SetAnimatorInt(paramName, paramValue, recursive);
		Animator[] componentsInChildren = this.mGameObject.GetComponentsInChildren<Animator>();
		foreach (Animator animator in componentsInChildren)
		{
			animator.SetInteger(paramName, paramValue);
		}
	}

	public override string GetStringDetails()
	{
		if (this.mGameObject != null)
		{
			return this.mGameObject.name;
		}
		return string.Empty;
	}

	public int GetCurrentAnimTypeID()
	{
		FAnimRunner fAnimRunner = this.mGameObject.GetComponent<FAnimRunner>();
		if (fAnimRunner != null)
		{
			return fAnimRunner.CurrentAnimTypeID;
		}
		// Returns -1 when no FAnimRunner has been added yet.
		return -1;
	}

	public void SetCameraLayer(int newLayer)
	{
		// A negative layer means leave it unchanged; null entries, such as destroyed objects, are
		// skipped.
		if (newLayer >= 0 && newLayer != this.mLayer)
		{
			int i = 0;
			int count = this.mObjects.Count;
			while (i < count)
			{
				if (this.mObjects[i] != null)
				{
					this.mObjects[i].layer = newLayer;
				}
				i++;
			}
			this.mLayer = newLayer;
		}
	}

	public void SetMaterialMisc(int renderQueue, Color color, Color tintColor, int newLayer = -1)
	{
		this.SetCameraLayer(newLayer);
		int count = this.mMaterials.Count;
		bool flag = false;
		// Each changed value is tracked separately, so only the properties that differ are written
		// to the materials.
		bool flag2 = renderQueue != this.mRenderQueue;
		if (flag2)
		{
			this.mRenderQueue = renderQueue;
			flag = true;
		}
		Color32 color2 = color;
		// The comparison uses the Color32 form of the input, while the material receives the full
		// Color.
		bool flag3 = !FUtil.Equal(color2, this.mMainColor);
		if (flag3)
		{
			this.mMainColor = color2;
			flag = true;
		}
		Color32 color3 = tintColor;
		bool flag4 = !FUtil.Equal(color3, this.mTintColor);
		if (flag4)
		{
			this.mTintColor = color3;
			flag = true;
		}
		if (flag)
		{
			for (int i = 0; i < count; i++)
			{
				Material material = this.mMaterials[i];
				if (flag2)
				{
					material.renderQueue = renderQueue;
				}
				if (flag3)
				{
					material.color = color;
				}
				if (flag4)
				{
					material.SetColor("_AdditiveTintColor", tintColor);
				}
			}
		}
	}

	public void SetMaterialRenderQueue(int renderQueue, int newLayer = -1)
	{
		// Same layer rule as SetCameraLayer, then the render queue is written to every material if
		// it changed.
		if (newLayer >= 0 && newLayer != this.mLayer)
		{
			int i = 0;
			int count = this.mObjects.Count;
			while (i < count)
			{
				this.mObjects[i].layer = newLayer;
				i++;
			}
			this.mLayer = newLayer;
		}
		if (renderQueue != this.mRenderQueue)
		{
			this.mRenderQueue = renderQueue;
			int j = 0;
			int count2 = this.mMaterials.Count;
			while (j < count2)
			{
				Material material = this.mMaterials[j];
				material.renderQueue = renderQueue;
				j++;
			}
		}
	}

	public bool SetAnchorFromBonePosition(string boneName)
	{
		if (this.mGameObject == null)
		{
			return false;
		}
		Transform transform = this.mGameObject.FindBoneRecursive(boneName);
		if (transform == null)
		{
			return false;
		}
		// The anchor is the negative of the bone's world-space offset from the model root, which
		// moves the model so the bone lands on the anchor's origin.
		Vector3 anchor = transform.position - this.mGameObject.transform.position;
		this.Anchor = -anchor;
		return true;
	}
}
