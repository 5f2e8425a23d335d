/*
 * Eases the camera toward a point set by TransitionTo, applying SmoothDamp each frame until it is
 * within one unit, and then stops moving it.
 */
using UnityEngine;

public class FCamera : MonoBehaviour
{
    public enum Modes
    {
        None = 0,
        World, // world is an ortho cam
    }

    public Modes Mode;
    public float Damping = 0.1f;
    public float OrthoDamping = 0.25f;

    public float OrthoSizeHorizontal = 4.0f;
    public float OrthoSizeVertical = 5.0f;

    protected Vector3 mDesiredPosition;
    protected Vector3 mSmoothDampVelocity = Vector3.zero;
    protected float mSmoothOrthoVelocity = 0;

    protected bool mTransitionToDesiredPosition = false;


    public float GetOrthoSize()
    {
        // Landscape screens use the horizontal size; square or portrait screens use the vertical
        // one.
        if (Screen.width > Screen.height)
        {
            return OrthoSizeHorizontal;
        }
        else
        {
            return OrthoSizeVertical;
        }
    }

    public void Initialize()
    {
        Mode = Modes.World;
    }

    // Update is called once per frame
    void Update()
    {
        float dt = Time.deltaTime;

        if (mTransitionToDesiredPosition)
        {
            // position
            Vector3 pos = Vector3.SmoothDamp(transform.position, mDesiredPosition, ref mSmoothDampVelocity, Damping, float.PositiveInfinity, dt);
            transform.position = pos;

            // The transition ends once within 1 unit, so the camera may rest up to 1 unit short of
            // the target.
            if((this.transform.position - mDesiredPosition).magnitude < 1.0f)
            {
                mTransitionToDesiredPosition = false;
            }
        }
    }

    public void TransitionTo(Vector3 point)
    {
        mDesiredPosition = point;
        mTransitionToDesiredPosition = true;
    }

    public void SetPosition(Vector3 point)
    {
        // This does not clear a running transition, so Update keeps pulling toward the last
        // desired point.
        this.transform.position = point;
    }
}
