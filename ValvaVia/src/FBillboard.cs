/*
 * Turns this object each frame toward the world's default camera. It either looks straight at the
 * camera or only spins about world Y. With an orthographic camera it faces against the camera's
 * forward direction instead of toward the camera's position.
 */
using UnityEngine;

public class FBillboard : MonoBehaviour 
{
    public enum RotationTypes
    {
        Full,
        RotateAroundWorldY
    }

    // Update is called once per frame
    void Update () 
    {
        if(FApp.World == null)
        {
            return;
        }

        Camera worldCamera = FApp.World.DefaultCamera;
        if(worldCamera == null)
        {
            return;
        }

        if(RotationType == RotationTypes.Full)
        {
            if (worldCamera.orthographic)
            {
                // Looking at a point one step back along the camera's forward makes this object
                // face opposite to that forward.
                transform.LookAt(transform.position - worldCamera.transform.forward, worldCamera.transform.up);
            }
            else
            {
                transform.LookAt(worldCamera.transform.position, worldCamera.transform.up);
            }
        }
        else if(RotationType == RotationTypes.RotateAroundWorldY)
        {
            Vector3 toCamera;
            if (worldCamera.orthographic)
            {
                toCamera = -worldCamera.transform.forward;
            }
            else
            {
                toCamera = worldCamera.transform.position - transform.position;
            }
            // Both directions are flattened onto the XZ plane, so only yaw changes.
            toCamera.y = 0.0f;

            Vector3 myFwd = transform.forward;
            myFwd.y = 0.0f;

            float angle = Vector3.Angle(toCamera, myFwd);

            Vector3 c = Vector3.Cross(myFwd, toCamera);
            // Vector3.Angle is unsigned. The sign of the cross product's Y gives the turn
            // direction. Facing +Z with the camera toward +X gives an angle of 90 and a positive
            // cross Y, so the object turns +90 to face +X.
            if(c.y < 0)
            {
                angle = -angle;
            }

            transform.Rotate(Vector3.up, angle);
        }

    }

    public RotationTypes RotationType = RotationTypes.RotateAroundWorldY;
}
