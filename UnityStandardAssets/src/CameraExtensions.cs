using UnityEngine;

/// <summary>
/// Extensions for the Camera class.
/// </summary>
public static class CameraExtensions
{
    /// <summary>
    /// Uses the screen position of the point to determine if it is behind the camera or not.
    /// </summary>
    public static bool IsScreenPosBehindCamera(this Camera camera, Vector3 screenPos) {
        // Check the point is behind the camera's near clipping plane.
        if(screenPos.z < camera.nearClipPlane)
        {
            // Screen-space z is the distance in front of the camera, so a point closer than the
            // near plane, or behind it with negative z, is treated as behind.
            return true;
        }
        
        return false;
    }
    
    /// <summary>
    /// Uses the world position of the point to determine if it is behind the camera or not.
    /// </summary>
    public static bool IsBehindCamera(this Camera camera, Vector3 position) {
        // WorldToScreenPoint keeps depth in z, which is all the check needs; x and y are ignored.
        Vector3 screenPos = camera.WorldToScreenPoint(position);
        
        return IsScreenPosBehindCamera(camera, screenPos);
    }
    
    
}
