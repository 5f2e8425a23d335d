using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One visual stage, with its object shown while health is at or above its threshold.
/// </summary>
[System.Serializable]
public class FDamageStateEntry
{
    [Range(0.0f, 1.0f)]
    // The game object will be enabled when the health percent drops to or below this value
    public float HealthPercentage;
    // GameObject that gets enabled when in this state
    // GameObjects are turned off for states not in effect
    public GameObject GameObjectToEnable;
}

// Used to specify damage state transitions on vehicle objects
public class FDamageable : MonoBehaviour
{
    // Use this to indicate the visual center of this object
    [Tooltip("Use this to indicate the visual center of this object")]
    public Transform VisualCenter;

    // Use this to specify different sub-gameobjects to switch between based on damage state
    [Tooltip("Use this to specify different sub-gameobjects to switch between based on damage state")]
    public List<FDamageStateEntry> DamageStates = new List<FDamageStateEntry>();

    // Use this for points that can be damaged in any order
    [Tooltip("Use this for points that can be damaged in any order")]
    public List<FDamageablePoint> DamageablePoints = new List<FDamageablePoint>();

    public enum PointSelectionMode
    {
        Random,
        PreferCameraFacing
    }
    public PointSelectionMode DamagePointSelectionMode;

    /// <summary>
    /// -1 cannot match a percentage in 0..1, so the first Update always applies states and points.
    /// </summary>
    protected float mCurrentHitpointPercentage = -1;

    protected List<FDamageablePoint> mDamagedPoints = new List<FDamageablePoint>();
    protected List<FDamageablePoint> mUndamagedPoints = new List<FDamageablePoint>();

    public void Start()
    {
        if (DamageStates != null && DamageStates.Count > 0)
        {
            // Sort the damage states by higher to lower damaged percentage
            DamageStates.Sort((a, b) => { return a.HealthPercentage > b.HealthPercentage ? -1 : a.HealthPercentage < b.HealthPercentage ? 1 : 0; });

            // Ensure the last damage state state always gets entered
            DamageStates[DamageStates.Count - 1].HealthPercentage = -1;
        }

        if (DamageablePoints != null)
        {
            for (int i = 0; i < DamageablePoints.Count; i++)
            {
                FDamageablePoint point = DamageablePoints[i];
                if (point == null)
                {
                    continue;
                }

                // Every point starts active and undamaged, whatever its state in the prefab.
                point.gameObject.SetActive(true);
                point.Undamage();
                mUndamagedPoints.Add(point);
            }
        }
    }
    public void Update()
    {
        // See if we've changed states
        float newHitpointPercentage = GetCurrentHitpointPercentage();
        // Work runs only when the percentage changes, using an exact float compare.
        if (newHitpointPercentage == mCurrentHitpointPercentage)
        {
            return;
        }

        mCurrentHitpointPercentage = newHitpointPercentage;
        UpdateDamageStates(mCurrentHitpointPercentage);
        UpdateDamagePoints(mCurrentHitpointPercentage);
    }

    public float GetCurrentHitpointPercentage()
    {
        // Find our unit info
        FUnit unit = FUnitInfoHelper.GetUnit(gameObject);
        if (unit == null)
        {
            // With no unit found, the object is treated as full health.
            return 1.0f;
        }

        return (float)unit.HitpointPercentage;
    }

    protected void UpdateDamageStates(float percentage)
    {
        if (DamageStates == null)
        {
            return;
        }

        // At most one state object is active, and every other one is turned off.
        bool assignedState = false;
        for (int i = 0; i < DamageStates.Count; i++)
        {
            if (!assignedState && percentage >= DamageStates[i].HealthPercentage)
            {
                if (DamageStates[i].GameObjectToEnable != null)
                {
                    DamageStates[i].GameObjectToEnable.SetActive(true);
                }
                assignedState = true;
            }
            else
            {
                if (DamageStates[i].GameObjectToEnable != null)
                {
                    DamageStates[i].GameObjectToEnable.SetActive(false);
                }
            }
        }
    }

    protected void UpdateDamagePoints(float percentage)
    {
        if (DamageablePoints == null)
        {
            return;
        }

        // Damaged count is the share of health lost, e.g. 8 points at 0.6 gives 8 -
        // RoundToInt(4.8) = 3.
        int damageUnitsShown = DamageablePoints.Count - Mathf.RoundToInt(percentage * DamageablePoints.Count);

        // Damage points
        while (mDamagedPoints.Count < damageUnitsShown)
        {
            FDamageablePoint point = GetPointToDamage();
            if (point == null)
            {
                // Stops when no point can be chosen, for example when there is no world. Update
                // retries only when health changes again.
                break;
            }

            point.Damage();
        }

        // Undamage points if repaired
        while (mDamagedPoints.Count > damageUnitsShown)
        {
            FDamageablePoint point = GetPointToUndamage();
            if (point == null)
            {
                break;
            }

            point.Undamage();
        }
    }

    protected FDamageablePoint GetPointToUndamage()
    {
        if (mDamagedPoints.Count < 1)
        {
            return null;
        }

        // Pick a random point
        int pointIndex = FRandom.Generic.RangeInt(0, mDamagedPoints.Count - 1);

        // Get or store the damagable point
        FDamageablePoint pointToUnDamage = mDamagedPoints[pointIndex];

        int lastUsablePointIndex = mDamagedPoints.Count - 1;

        // If we selected the last point, minimize our shifting to one move
        if (pointIndex < lastUsablePointIndex)
        {
            mDamagedPoints[pointIndex] = mDamagedPoints[lastUsablePointIndex];
        }

        // Remove the damaged point
        mDamagedPoints.RemoveAt(lastUsablePointIndex);
        mUndamagedPoints.Add(pointToUnDamage);

        return pointToUnDamage;
    }

    protected FDamageablePoint GetPointToDamage()
    {
        if (mUndamagedPoints.Count < 1)
        {
            return null;
        }

        // Without a world there is no camera, so no point is damaged.
        if (FApp.World == null)
        {
            return null;
        }

        int selectedPointIndex = -1;

        int lastUsablePointIndex = mUndamagedPoints.Count - 1;

        if (DamagePointSelectionMode == PointSelectionMode.PreferCameraFacing)
        {
            // Try to select an undamaged point that is facing the camera
            Camera defaultCamera = FApp.World.DefaultCamera;

            if (defaultCamera != null)
            {
                Vector3 visualCenter = transform.position;

                if (VisualCenter != null)
                {
                    visualCenter = VisualCenter.position;
                }

                int startAt = FRandom.Generic.RangeInt(0, lastUsablePointIndex);
                int index = startAt;
                // Scans each undamaged point once, from a random start and wrapping to index 0.
                do
                {
                    Vector3 direction = mUndamagedPoints[index].LaunchFromPosition - visualCenter;
                    direction.Normalize();

                    // A dot product of zero or less means the point sits on the camera's side of
                    // the visual center.
                    if (Vector3.Dot(direction, defaultCamera.transform.forward) <= 0)
                    {
                        selectedPointIndex = index;
                        break;
                    }

                    index++;
                    if (index > lastUsablePointIndex)
                    {
                        index = 0;
                    }
                }
                while (index != startAt);
            }
        }

        // Otherwise, just pick a random point
        if (selectedPointIndex < 0)
        {
            selectedPointIndex = FRandom.Generic.RangeInt(0, mUndamagedPoints.Count - 1);
        }

        // Get or store the damagable point
        FDamageablePoint pointToDamage = mUndamagedPoints[selectedPointIndex];

        // If we selected the last point, minimize our shifting to one move
        if (selectedPointIndex < lastUsablePointIndex)
        {
            mUndamagedPoints[selectedPointIndex] = mUndamagedPoints[lastUsablePointIndex];
        }

        // Remove the undamaged point
        mUndamagedPoints.RemoveAt(lastUsablePointIndex);
        mDamagedPoints.Add(pointToDamage);

        return pointToDamage;
    }
}
