using UnityEngine;

/// <summary>
/// Moves the gameobject instance from the current position to a final position via a parabolic motion curve
/// </summary>
public class FParabolicMotion : MonoBehaviour
{
    #region MEMBERS

    public bool DestroyWhenDone = true;
    public bool InitOnStart = true;

    /// <summary>
    /// The final position the object will end up at
    /// </summary>
    public Vector3 FinalPosition;

    /// <summary>
    /// The max peak height of the parabolic motion
    /// </summary>
    public float MaxHeight;

    /// <summary>
    /// The total flight time, in seconds, of the object being tossed
    /// </summary>
    public float FlightTime;

    /// <summary>
    /// The time, in seconds, until the item is collectable. (set to zero to ignore)
    /// </summary>
    public float CollectableDelay;

    public GameObject AutoMagnetTarget;
    public bool MobMode;

    /// <summary>
    /// A delay at or below FMath.Epsilon means collectable from the start.
    /// </summary>
    public bool IsCollectable { get { return (CollectableDelay < FMath.Epsilon || mTime >= CollectableDelay); } }

    protected Vector3 mInitialPosition;
    protected Vector3 mInitialVelocity;

    protected float mTime;
    protected float mGravity;
    protected bool mActive;

    #endregion
    #region RESOURCES

    #endregion
    #region UNITY_INTERACTION

    void Start()
    {
        if (InitOnStart)
        {
            Init();
        }
    }

    /// <summary>
    /// Prepares this script instance for use
    /// </summary>
    public void Init()
    {
        mInitialPosition = gameObject.transform.position;

        // The peak is raised to at least both endpoints so the square root in vy never sees a
        // negative product.
        if (MaxHeight < FinalPosition.y)
        {
            MaxHeight = FinalPosition.y;
        }

        if(MaxHeight < mInitialPosition.y)
        {
            MaxHeight = mInitialPosition.y;
        }

        if (FlightTime > 0.001f)
        {
            float vx = (FinalPosition.x - mInitialPosition.x) / FlightTime;
            // Launch speed that climbs from the start to MaxHeight and lands on FinalPosition.y at
            // FlightTime; e.g. start 0, end 0, peak 5, time 2 gives vy = 2*(5+5)/2 = 10.
            float vy = 2.0f * (Mathf.Sqrt((MaxHeight - FinalPosition.y) * (MaxHeight - mInitialPosition.y)) + MaxHeight - mInitialPosition.y) / FlightTime;
            float vz = (FinalPosition.z - mInitialPosition.z) / FlightTime;

            mInitialVelocity = new Vector3(vx, vy, vz);

            float dh = MaxHeight - mInitialPosition.y;
            if (dh > 0.001f)
            {
                // Gravity that stops vy exactly at the peak: with vy 10 and dh 5, g = 0.5*100/5 =
                // 10.
                mGravity = 0.5f * vy * vy / dh;
            }
            else
            {
                // Start already at the peak: gravity alone carries the object down to
                // FinalPosition.y within FlightTime.
                mGravity = 2.0f * (mInitialPosition.y - FinalPosition.y) / (FlightTime * FlightTime);
            }
        }
        else
        {
            // A near-zero flight time snaps straight to the target; Update then finishes on the
            // first frame.
            mInitialPosition = Vector3.zero;
            gameObject.transform.position = FinalPosition;
        }

        mTime = 0.0f;
        mActive = true;
    }

    /// <summary>
    /// Update is called automatically by Unity
    /// </summary>
    void Update()
    {
        if (!mActive)
        {
            return;
        }

        float deltaTime = Time.deltaTime;
        mTime += deltaTime;

        if (mTime >= FlightTime)
        {
            // lock into final position
            gameObject.transform.position = FinalPosition;
            if (DestroyWhenDone)
            {
                // Removes only this component, not the GameObject.
                Destroy(this);
            }
            else
            {
                mActive = false;
            }
            return;
        }

        // Horizontal motion is linear; only y has the gravity term.
        float x = mInitialPosition.x + mTime * mInitialVelocity.x;
        float y = mInitialPosition.y + mTime * mInitialVelocity.y - 0.5f * mGravity * mTime * mTime;
        float z = mInitialPosition.z + mTime * mInitialVelocity.z;

        Vector3 position = new Vector3(x, y, z);
        gameObject.transform.position = position;
    }
    #endregion
}
