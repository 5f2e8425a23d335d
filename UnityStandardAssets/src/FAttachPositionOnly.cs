/*
 * Keeps one GameObject placed on another Transform each frame, with fixed offsets, an optional
 * ground-projected height and optional rotation copying. LateUpdate writes the base position;
 * ApplyCameraOffsets then, for a given camera, nudges registered instances toward it and turns
 * billboards along its forward. Two static sets hold the instances needing that per-camera work;
 * the CameraOffset setter and SetBillboard add to them and OnDestroy removes. ApplyCameraOffsets
 * adds to the current position, so it relies on LateUpdate having reset it since the last call.
 * FAttachPositionOnlyHelper adds or reuses the component and configures it in one call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This is a re-implementation of attachable but is only concerned about position/cameraoffset
/// so its far more performant.  Where possible we should consolidate usages of attachable
/// since profiling showed attachable is the as hand in gameplay performance, and because
/// a lot of these object model interfaces are similar.
/// </summary>
public class FAttachPositionOnly : MonoBehaviour
{
    public Transform AttachTo;
    public Options Option;
    public bool VirtualAttachmentAutoKill = true;
    public Vector3 Offset;
    public Vector3 CenterOffset = Vector3.zero;
    public bool TrackRotation;
    public bool BillBoardTrackY;

    protected float mCameraOffset;
    private bool mFirstBillboardUpdate = true;

    /// <summary>
    /// Height used for ProjectToGround until the raycast first hits.
    /// </summary>
    private Vector3 mGroundPos = new Vector3(0, 0.5f, 0);
    /// <summary>
    /// A magnitude above FMath.Epsilon registers the instance for per-camera offsetting; zero or
    /// near zero unregisters it, and the set ignores repeat adds.
    /// </summary>
    public float CameraOffset
    {
        get
        {

            return mCameraOffset;
        }
        set
        {
            mCameraOffset = value;
            if (Mathf.Abs(mCameraOffset) > FMath.Epsilon)
            {
                //AttachableManager update
                sCameraOffsetInstances.Add(this);
            }
            else
            {
                sCameraOffsetInstances.Remove(this);
            }
        }
    }

    public void SetBillboard(bool on)
    {
        if (on)
        {
            sCameraBilboardInstances.Add(this);
        }
        else
        {
            sCameraBilboardInstances.Remove(this);
        }
    }

    public static HashSet<FAttachPositionOnly> sCameraBilboardInstances = new HashSet<FAttachPositionOnly>();
    public static HashSet<FAttachPositionOnly> sCameraOffsetInstances = new HashSet<FAttachPositionOnly>();

    public enum Options
    {
        None,
        AlignToCameraInitial,
        AlignToCameraConstant,
        ProjectToGround,
        Outsider,
        Victim,
        Perpetrator
    }

    public static void ApplyCameraOffsets(Camera camera)
    {
        foreach (FAttachPositionOnly i in sCameraOffsetInstances)
        {
            // Only cameras whose culling mask includes this object's layer move it; an object on
            // layer 5 tests bit 32.
            var mask = (1 << i.gameObject.layer);
            if ((camera.cullingMask & mask) != 0 && i.AttachTo)
            {
                // Moves along the unit direction from target to camera; with the target at the
                // origin, the camera at (0,0,10) and an offset of 2, the object moves 2 units
                // toward the camera.
                var offsetdir = camera.transform.position - i.AttachTo.position;
                offsetdir.Normalize();
                i.transform.position += i.CameraOffset * offsetdir;
            }
        }
        if (sCameraBilboardInstances.Count > 0)
        {
            foreach (FAttachPositionOnly i in sCameraBilboardInstances)
            {
                var rot = camera.transform.forward;
                if (!i.BillBoardTrackY)
                {
                    // Zeroing y gives a yaw-only upright facing.
                    rot.y = 0;
                }
                var rotation = Quaternion.LookRotation(rot);

                // AlignToCameraInitial sets the rotation only on its first pass and keeps it
                // afterwards; every other option follows the camera each call.
                if (i.mFirstBillboardUpdate || i.Option != Options.AlignToCameraInitial)
                {
                    i.transform.rotation = rotation;
                    i.mFirstBillboardUpdate = false;
                }
            }
        }
    }

    public void LateUpdate()
    {
        // Once the target is destroyed or unset, the object destroys itself when auto kill is on
        // and otherwise stays where it was.
        if (!AttachTo)
        {
            if (VirtualAttachmentAutoKill)
            {
                Destroy(gameObject);
            }
            return;
        }

        if (Option == Options.ProjectToGround && !mGotGroundPos)
        {
            //because ground does not move when object moves
            //we know that once we find the ground once we can just cache that value
            var layerMask = 1 << 9;
            RaycastHit hit;
            // Starting 10 units above and casting 30 units down finds ground from 10 above to 20
            // below the object.
            var r = new Ray(transform.position + new Vector3(0f,10f,0f), new Vector3(0, -1, 0));
            if (Physics.Raycast(r, out hit, 30f, layerMask))

            {
                mGroundPos = hit.point;
                mGotGroundPos = true;
            }
        }

        //reposition logic

        var pos = AttachTo.position;

        // Order matters: the centre offset is added, then y is replaced by the ground height, then
        // Offset is added, so CenterOffset.y is lost under ProjectToGround; ground 0.2 and
        // Offset.y 0.5 give y 0.7.
        pos += CenterOffset;

        if (Option == Options.ProjectToGround)
        {
            pos.y = mGroundPos.y;
        }

        pos += Offset;

        transform.position = pos;
        if (TrackRotation)
        {
            // Copies the target's rotation each frame, which the helper turns off for billboards
            // so it does not fight the camera-facing rotation.
            transform.rotation = AttachTo.rotation;
        }
    }

    /// <summary>
    /// Unregisters from both static sets so ApplyCameraOffsets does not reach a destroyed instance.
    /// </summary>
    public void OnDestroy()
    {
        sCameraOffsetInstances.Remove(this);
        sCameraBilboardInstances.Remove(this);
    }

    /// <summary>
    /// Set once the ground raycast hits; no code here clears it.
    /// </summary>
    private bool mGotGroundPos;

}

public static class FAttachPositionOnlyHelper
{
    /// <summary>
    /// Reuses an existing component on attachObj; assigning CameraOffset through its property keeps
    /// offset registration in step with the value.
    /// </summary>
    public static void AddAttachmentPositionOnly(this Transform xform, GameObject attachObj, float cameraOffset,
        Vector3 offset = new Vector3(), Vector3 centerOffset = new Vector3(), FAttachPositionOnly.Options option = FAttachPositionOnly.Options.None,
        bool trackRotation = false, bool billboardTrackY = false, bool virtualAttachmentAutoKill = true)
    {

        var offsetAttach = attachObj.GetComponent<FAttachPositionOnly>();
        if (offsetAttach == null)
        {
            offsetAttach = attachObj.AddComponent<FAttachPositionOnly>();
        }
        offsetAttach.AttachTo = xform;
        offsetAttach.CameraOffset = cameraOffset;
        offsetAttach.Offset = offset;
        offsetAttach.CenterOffset = centerOffset;
        offsetAttach.Option = option;
        offsetAttach.TrackRotation = trackRotation;
        offsetAttach.BillBoardTrackY = billboardTrackY;
        offsetAttach.VirtualAttachmentAutoKill = virtualAttachmentAutoKill;
        if (option == FAttachPositionOnly.Options.AlignToCameraInitial ||
            option == FAttachPositionOnly.Options.AlignToCameraConstant)
        {
            // The camera-aligned options register a billboard and clear TrackRotation so
            // LateUpdate does not overwrite the camera-facing rotation.
            offsetAttach.SetBillboard(true);
            offsetAttach.TrackRotation = false;
        }

    }

    public static void AddAttachmentPositionOnly(this GameObject obj, GameObject attachObj, float cameraOffset,
        Vector3 offset = new Vector3(), Vector3 centerOffset = new Vector3(), FAttachPositionOnly.Options option = FAttachPositionOnly.Options.None,
        bool trackRotation = false, bool billboardTrackY = false, bool virtualAttachmentAutoKill = true)
    {
        // Forwards to the Transform overload with every argument unchanged.
        obj.transform.AddAttachmentPositionOnly(attachObj, cameraOffset, offset, centerOffset,
            option, trackRotation, billboardTrackY,virtualAttachmentAutoKill);
    }
}
