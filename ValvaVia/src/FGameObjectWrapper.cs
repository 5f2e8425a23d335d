/*
 * Wraps one Unity GameObject, either used as given or cloned from a prefab loaded from asset
 * bundles, and routes animation, transform and lifetime calls to it. Disposing it, whether through
 * Dispose or the finalizer, does not destroy the object at once. It queues the wrapper with
 * FDelayedDestroyQueue, which later calls DelayedDispose to destroy the GameObject and clear the
 * reference. Animation calls go either to GameObject extension methods or to an FAnimRunner
 * component, which PlayAnimType adds on first use and hands the current AnimDef. Most members
 * dereference mGameObject without a check, so they need it set and not yet disposed.
 */
using UnityEngine;

public class FGameObjectWrapper : IDelayedDispose
{
    protected GameObject mGameObject;
    protected GameObject mBasePrefab;
    protected FAnimDef mAnimDef;
    protected float mAnimSpeed = 1.0f;
    protected bool mAttachedToWorld;

    // Construction
    public FGameObjectWrapper()
    {
    }

    public FGameObjectWrapper(string prefabName) :
        this()
    {
        mBasePrefab = FAssetBundleManager.Get<GameObject>(prefabName);
        // The loaded asset is kept as BasePrefab while the scene works with a clone, so destroying
        // mGameObject later leaves the asset itself untouched.
        SetGameObject(mBasePrefab, true);
    }

    public FGameObjectWrapper(GameObject gameObj, bool clone = false, GameObject basePrefab = null, Vector3 pos = default(Vector3)) :
        this()
    {
        SetGameObject(gameObj, clone, pos);
        // basePrefab is only recorded here; the wrapped object comes from gameObj, optionally
        // cloned at pos.
        mBasePrefab = basePrefab;
    }
    
    /// <summary>
    /// If Dispose is never called, the finalizer still hands the wrapper to the delayed-destroy
    /// queue.
    /// </summary>
    ~FGameObjectWrapper()
    {
        InternalDispose();
    }

    public void SetGameObject(GameObject gameObj, bool clone = false, Vector3 pos = default(Vector3))
    {
        if (clone)
        {
            mGameObject = gameObj.Clone(pos);
        }
        else
        {
            mGameObject = gameObj;
        }
    }

    // Accessors
    public FAnimDef AnimDef { get { return mAnimDef; } set { mAnimDef = value; } }
    public GameObject GO { get { return mGameObject; } }
    public GameObject BasePrefab { get { return mBasePrefab; } }
    public bool AttachedToWorld { get { return mAttachedToWorld; } set { mAttachedToWorld = value; } }
    public float AnimSpeed { get { return mAnimSpeed; } }
    public Vector3 Position { get { return mGameObject.transform.position; } set { SetPosition(value); } }

    // Methods
    public void Dispose()
    {
        InternalDispose();

        // Dispose has already queued the wrapper, so the finalizer is suppressed to keep it from
        // queuing the same wrapper a second time.
        System.GC.SuppressFinalize(this);
    }

    protected void InternalDispose()
    {
        // Destruction is deferred to the queue instead of happening here.
        FDelayedDestroyQueue.RequestDelayedDispose(this, false);
    }

    /// <summary>
    /// The queue calls this back. Once the field is cleared, GetStringDetails returns "" and
    /// GetCurrentAnimTypeID returns -1, while the members without a null check need a live object.
    /// </summary>
    public virtual void DelayedDispose()
    {
        Object.Destroy(mGameObject);
        mGameObject = null;
    }
    
    public float GetAnimLength(string name, bool recursive)
    {
        // The speed argument is fixed at 1.0, not taken from mAnimSpeed.
        return mGameObject.GetAnimLength(name, 1.0f);
    }

    public void SetAnimSpeed(float speed, bool recursive)
    {
        // The stored speed is what the AnimSpeed property later reports.
        mAnimSpeed = speed;
        mGameObject.SetAnimSpeed(speed);
    }
    
    public FAnimState PlayAnimType(int animType, int optionalAnimEntryIndex, float animSpeed, int actionID, bool recursive, IAnimTagResponder responder)
    {
		// Without an AnimDef, no runner is created and callers get null instead of an FAnimState.
		if ( null == mAnimDef )
		{
            return null;
		}

		mAnimSpeed = animSpeed;
        FAnimRunner runner = mGameObject.GetComponent<FAnimRunner>();

        // The runner is added once and receives AnimDef only at creation, so a later change to
        // AnimDef does not reach an existing runner.
        if (runner == null)
		{
			runner = mGameObject.AddComponent<FAnimRunner>();
            runner.AnimDef = mAnimDef;
        }

        // The responder is replaced on every call, even with null.
        runner.TagResponder = responder;
        return runner.PlayAnim(animType, optionalAnimEntryIndex, animSpeed, actionID, true, -1.0f);
    }

    public float PlayAnim(string name, bool recursive)
    {
        return mGameObject.PlayAnim(name, 1.0f, true, -1.0f, 0.5f);
    }

	public void SetAnimatorBool(string paramName, bool paramValue, bool recursive = true)
	{
		// GetComponentsInChildren searches this object and its descendants, so every active
		// Animator in the hierarchy gets the parameter.
		Animator[] anims = mGameObject.GetComponentsInChildren<Animator>();
		foreach (Animator anim in anims)
		{
			anim.SetBool(paramName, paramValue);
		}
	}

	public void SetAnimatorFloat(string paramName, float paramValue, bool recursive = true)
	{
		Animator[] anims = mGameObject.GetComponentsInChildren<Animator>();
        foreach ( Animator anim in anims )
		{
			anim.SetFloat(paramName, paramValue);
		}
	}

	public void SetAnimatorInt(string paramName, int paramValue, bool recursive = true)
	{
		Animator[] anims = mGameObject.GetComponentsInChildren<Animator>();
		foreach (Animator anim in anims)
		{
			anim.SetInteger(paramName, paramValue);
		}
	}

	public void SetPosition(Vector3 p)
    {
        mGameObject.transform.position = p;
    }

    public void SetRotation(Quaternion q)
    {
        mGameObject.transform.rotation = q;
    }

    public string GetStringDetails()
    {
        if (mGameObject == null)
        {
            return "";
        }

        return mGameObject.name;
    }

    /// <summary>
    /// Returns -1 both when the object is gone and when no FAnimRunner has been added yet.
    /// </summary>
    public int GetCurrentAnimTypeID()
    {
        if (mGameObject == null)
        {
            return -1;
        }

        var runner = mGameObject.GetComponent<FAnimRunner>();
        if (runner == null)
        {
            return -1;
        }

        return runner.GetCurrentAnimTypeID();
    }

    /// <summary>
    /// Returns -1 when no FAnimRunner has been added, meaning PlayAnimType has not run on this
    /// object.
    /// </summary>
    public int GetCurrentAnimActionID()
    {
        var runner = mGameObject.GetComponent<FAnimRunner>();
        if (runner == null)
        {
            return -1;
        }

        return runner.GetCurrentAnimActionID();
    }

    public void SetCurrentAnimActionID(int actionID)
    {
        // Without a runner the call does nothing.
        var runner = mGameObject.GetComponent<FAnimRunner>();
        if (runner != null)
        {
            runner.SetCurrentAnimActionID(actionID);
        }
    }

    public void BeginFadeLifespan(float delaySeconds, float fadeSeconds, float lingerSeconds)
    {
        if (GO == null)
        {
            return;
        }

        // Each call adds another FFadeLifespanGame component, which is configured only after it is
        // attached.
        var task = GO.AddComponent<FFadeLifespanGame>();
        task.FadeDelay = delaySeconds;
        task.FadeTime = fadeSeconds;
        task.Linger = lingerSeconds;
    }

    /// <summary>
    /// WaitForSeconds counts scaled time, so a changed Time.timeScale stretches or shortens the
    /// wait before Dispose queues destruction.
    /// </summary>
    protected System.Collections.IEnumerator DoLifespan(float timeInSeconds)
    {
        yield return new WaitForSeconds(timeInSeconds);
        Dispose();
    }

    /// <summary>
    /// Produces only a rotation about the up axis. Vector3.Angle is unsigned (0 to 180), so the
    /// sign of the cross product's y picks the side. For f = (1,0,0) the cross is (0,1,0), giving
    /// +90; for f = (-1,0,0) it is (0,-1,0), giving -90.
    /// </summary>
    public void SetForward(Vector3 f)
    {
        float angle = Vector3.Angle(Vector3.forward, f);
        if (Vector3.Cross(Vector3.forward, f).y < 0.0f)
        {
            angle = -angle;
        }

        SetRotation(Quaternion.AngleAxis(angle, Vector3.up));
    }

    public void Rotate(float x, float y, float z)
    {
        mGameObject.transform.Rotate(x, y, z);
    }

    /// <summary>
    /// Each axis is scaled by modifier, so (0,90,0) with a modifier of 0.5 turns the transform 45
    /// degrees about its own y axis.
    /// </summary>
    public void Rotate(Vector3 rotate, float modifier)
    {
        mGameObject.transform.Rotate(rotate.x * modifier, rotate.y * modifier, rotate.z * modifier);
    }
}
