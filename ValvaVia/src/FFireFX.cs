/*
 * Turns fire effects on or off by passing the same state to each listed FFireFXPoint, and each
 * point shows or hides its own GameObject. Start switches every point off, so fire appears only
 * after SetOnFire(true).
 */
using System.Collections.Generic;
using UnityEngine;

public class FFireFX : MonoBehaviour
{
    [Tooltip("Use this to specify different sub-gameobjects to switch on fire fx")]
    public List<FFireFXPoint> FireFXPoints = new List<FFireFXPoint>();

    public void Start()
    {
        // Set the FireFXPoints into a default state.
        if (FireFXPoints != null)
        {
            for (int index = 0; index < FireFXPoints.Count; ++index)
            {
                FireFXPoints[index].SetOnFire(false);
            }
        }
    }

    public void SetOnFire(bool onFire)
    {
        // A null list is ignored, so the call does nothing when no points are set.
        if (FireFXPoints != null)
        {
            for (int index = 0; index < FireFXPoints.Count; ++index)
            {
                FireFXPoints[index].SetOnFire(onFire);
            }
        }
    }
}
