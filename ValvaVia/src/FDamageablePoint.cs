/*
 * Marks a spot on a damageable object that switches between damaged and undamaged. Damage spawns
 * gibs and toggles this object and an optional extra object; Undamage reverts those toggles.
 * FDamageable calls both methods and reads LaunchFromPosition to prefer points facing the camera.
 */
using UnityEngine;

public class FDamageablePoint : MonoBehaviour
{
    public enum EnableModes
    {
        None,
        DisableWhenDamaged,
        EnableWhenDamaged
    }

    public EnableModes EnableMode;
    public FGibInfo GibsWhenDamaged;
    public GameObject EnableObjectWhenDamaged;

    /// <summary>
    /// Optional colours passed through to SpawnGibs; null when unset.
    /// </summary>
    public Color? XformColor1 { get; set; } = null;

    public Color? XformColor2 { get; set; } = null;

    public Vector3 LaunchFromPosition
    {
        get
        {
            // Use the gib launch transform's position is possible
            if (GibsWhenDamaged != null && GibsWhenDamaged.LaunchFrom != null)
            {
                // The gib launch point is preferred, so camera-facing checks use the place where
                // debris appears.
                return GibsWhenDamaged.LaunchFrom.position;
            }
            return transform.position;
        }
    }

    public void Damage()
    {
        // Gibs are spawned on every call, and Undamage does not remove them.
        GibsWhenDamaged.SpawnGibs(gameObject, null, Vector3.forward, XformColor1, XformColor2);

        // With EnableMode None, this object's active state is left unchanged.
        if (EnableMode == EnableModes.DisableWhenDamaged)
        {
            gameObject.SetActive(false);
        }
        else if (EnableMode == EnableModes.EnableWhenDamaged)
        {
            gameObject.SetActive(true);
        }

        if (EnableObjectWhenDamaged != null)
        {
            EnableObjectWhenDamaged.SetActive(true);
        }
    }

    public void Undamage()
    {
        if (EnableMode == EnableModes.DisableWhenDamaged)
        {
            gameObject.SetActive(true);
        }
        else if (EnableMode == EnableModes.EnableWhenDamaged)
        {
            gameObject.SetActive(false);
        }

        if (EnableObjectWhenDamaged != null)
        {
            EnableObjectWhenDamaged.SetActive(false);
        }
    }

    void OnDrawGizmosSelected()
    {
        if (GibsWhenDamaged != null && GibsWhenDamaged.HasGibs)
        {
            GibsWhenDamaged.DrawSpawnGizmo(gameObject);
        }
    }

    public void SetXform1(Color? color)
    {
        XformColor1 = color;
    }

    public void SetXform2(Color? color)
    {
        XformColor2 = color;
    }
}
