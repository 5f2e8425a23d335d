/*
 * Tracks one application of a buff: an ID drawn from the world, the remaining duration, and the
 * effect objects spawned for it. Apply hands off to the buff and then starts the countdown from
 * its Duration. Update reports expiry, and Unapply reverses the buff and fades out the spawned
 * effects.
 */
using System.Collections.Generic;
using UnityEngine;

public class FUnitBuffInstance
{
    public int ID
    {
        get { return mID; }
        protected set { mID = value; }
    }
    public FBuff Buff { get; set; }
    /// <summary>
    /// A negative value means no expiry, and Update then always returns true. The -1 default holds
    /// until Apply sets it.
    /// </summary>
    public float TimeRemaining { get; protected set; } = -1.0f;

    protected int mID = -1;
    protected List<GameObject> mSpawnedFX = new List<GameObject>();

    public FUnitBuffInstance(FBuff buff, int newID)
    {
        Buff = buff;
        mID = newID;
    }

    public static FUnitBuffInstance Create(FBuff buff)
    {
        // Returns null when there is no world to issue an ID or no buff, so callers must check the
        // result.
        if (FApp.World == null)
        {
            return null;
        }
        if (buff == null)
        {
            return null;
        }
        return new FUnitBuffInstance(buff, FApp.World.GetNextBuffInstanceID());
    }

    public void AddSpawnedFX(GameObject gameObject)
    {
        mSpawnedFX.Add(gameObject);
    }

    public void RemoveSpawnedFX()
    {
        for (int i = 0; i < mSpawnedFX.Count; i++)
        {
            // Objects already destroyed compare equal to null in Unity and are skipped. The list
            // is cleared afterwards, so none is touched twice.
            if (mSpawnedFX[i] != null)
            {
                mSpawnedFX[i].FadeLifespan(0, 0.3f, 0);
            }
        }
        mSpawnedFX.Clear();
    }

    public void Apply(FUnit sourceUnit, FUnit targetUnit)
    {
        Buff.ApplyUnit(sourceUnit, targetUnit, this);
        TimeRemaining = Buff.Duration;
    }

    public void Unapply(FUnit visUnit)
    {
        Buff.UnapplyUnit(visUnit, this);
        RemoveSpawnedFX();
    }

    /// <summary>
    /// Returns false once time runs out, clamping the remainder to 0. For example, 0.1 left with
    /// 0.25 elapsed gives -0.15, which is stored as 0. Later calls keep returning false because 0
    /// still passes the first test.
    /// </summary>
    public bool Update(float elapsed)
    {
        if (TimeRemaining >= 0)
        {
            TimeRemaining -= elapsed;
            if (TimeRemaining <= 0)
            {
                TimeRemaining = 0;
                return false;
            }
        }

        return true;
    }
}
