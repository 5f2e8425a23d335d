/*
 * Spawns debris behind a moving unit. Each time the unit's simulated position has covered a
 * randomly chosen distance, a named visual loot table is evaluated, and each result spawns either
 * an impact effect or a new unit. Init reads the distance range and table name from the prototype
 * and rolls the first threshold. Update measures movement frame to frame and carries leftover
 * distance into the next interval. Progress, threshold and last position are copied and saved, so
 * a restored unit resumes mid-interval.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

[SaveVersion(0)]
public class FLogicChunkDebrisTrail : FLogicChunk
{
    [SaveEnum]
    public enum State
    {
        None,
        Trailing,
    }


    /// <summary>
    /// Stays None until the first Update, which resyncs mPrevSimPos and switches to Trailing.
    /// </summary>
    protected State mState = State.None;

    /// <summary>
    /// Distance covered since the last spawn. After each spawn it keeps the overshoot instead of
    /// resetting to zero.
    /// </summary>
    protected float mTravelDistSinceLastDebris = 0f;

    /// <summary>
    /// Current spawn threshold, rolled between mMinDist and mMaxDist after each spawn.
    /// </summary>
    protected float mNextDebrisDist = 0f;

    protected float mMinDist = 0.5f;

    protected float mMaxDist = 1.5f;

    /// <summary>
    /// Name looked up in the visual loot table manager; set from the prototype in Init.
    /// </summary>
    protected string mLootTableName = "";

    protected Vector3 mPrevSimPos = Vector3.zero;



    public FLogicChunkDebrisTrail()
    {
    }


    public override void SetPlacement(FUnitPlacement placement)
    {
        base.SetPlacement(placement);

        if (placement == null)
        {
            return;
        }
    }


    public override void AppendDumpString(StringBuilder sb)
    {
        base.AppendDumpString(sb);
    }


    public override bool Init(FProtoLogicChunk pts, FUnitAI unitAI)
    {
        if (!base.Init(pts, unitAI))
        {
            return false;
        }

        mState = State.None;
        mMinDist = pts.DebrisTrailMinDist;
        mMaxDist = pts.DebrisTrailMaxDist;
        mLootTableName = pts.DebrisTrailLootTable;

        mTravelDistSinceLastDebris = 0f;
        // The first threshold is rolled here, so the first spawn also happens at a random
        // distance.
        mNextDebrisDist = FRandom.Generic.RangeFloat(mMinDist, mMaxDist);
        mPrevSimPos = UnitAI.Unit.SimPosition;

        return true;
    }


    public override void Update(float deltaTime)
    {
        // Resyncs the reference position on the first tick, so movement between Init and the first
        // Update is not counted.
        if (mState == State.None)
        {
            mPrevSimPos = UnitAI.Unit.SimPosition;
            mState = State.Trailing;
        }

        Vector3 curPos = UnitAI.Unit.SimPosition;
        float travelDist = 0f;
        // Skips the distance calculation when the unit has not moved.
        if (curPos != mPrevSimPos)
        {
            travelDist = Vector3.Distance(curPos, mPrevSimPos);
        }
        mPrevSimPos = curPos;
        mTravelDistSinceLastDebris += travelDist;

        // Example: with a range of 0.5 to 1.5, a threshold of 1.0 and 0.7 accumulated, a move of
        // 0.6 gives 1.3, so debris spawns and 0.3 carries over. At most one spawn happens per
        // Update, even if the frame covered several thresholds.
        if (mTravelDistSinceLastDebris >= mNextDebrisDist)
        {
            mTravelDistSinceLastDebris -= mNextDebrisDist;
            mNextDebrisDist = FRandom.Generic.RangeFloat(mMinDist, mMaxDist);

            FVisLootTable lootTable = FApp.VisLootTableManager.GetLootTable(mLootTableName);
            if (lootTable != null)
            {
                // Pooled list; the finally block returns it to the pool even if evaluation or
                // spawning throws.
                List<string> results = FListPool<string>.Get();
                try
                {
                    lootTable.Evaluate(UnitAI.Unit.CreateContextAsSource(), FRandom.Generic, results);
                    for (int i = 0; i < results.Count; i++)
                    {
                        string lootResult = results[i];
                        // Results are handled as Kind.Name with exactly one dot. Anything else,
                        // and any kind other than the two below, is skipped silently.
                        if (!string.IsNullOrEmpty(lootResult)
                            && lootResult.Contains("."))
                        {
                            string[] tokens = lootResult.Split('.');
                            if (tokens.Length == 2)
                            {
                                if (tokens[0] == "ImpactEffect")
                                {
                                    FImpactEffect impactEffect = FImpactEffectManager.GetImpactEffect(tokens[1]);
                                    if (impactEffect != null)
                                    {
                                        // Effects use the GameObject's transform, while units
                                        // spawned below use the simulation position curPos.
                                        impactEffect.SpawnAtPosition(UnitAI.Unit.GO.transform.position, UnitAI.Unit.GO.transform.rotation);
                                    }
                                }
                                else if (tokens[0] == "Unit")
                                {
                                    FProtoUnit proto_unit = FProtoUnitManager.GetProtoUnit(tokens[1]);
                                    if (proto_unit != null)
                                    {
                                        // The new unit belongs to the same player and takes this
                                        // unit's facing.
                                        FApp.World.CreateUnit(proto_unit, UnitAI.Unit.Player.Name,
                                                curPos,
                                                UnitAI.Unit.Facing,
                                                true, "");
                                    }
                                }
                            }
                        }
                    }

                }
                finally
                {
                    FListPool<string>.Release(results);
                }
            }
        }
    }


    public override void OnSignal(FSignal message)
    {
        base.OnSignal(message);
        if (message == null)
        {
            return;
        }
        if (!message.IsToAddressValid())
        {
            return;
        }
    }


    public override FLogicChunk DeepCopy(FUnitAI unitAIForCopy)
    {
        FLogicChunkDebrisTrail chk = base.DeepCopy(unitAIForCopy) as FLogicChunkDebrisTrail;
        if (chk == null)
        {
            return null;
        }
        // The distance range and loot table name are not copied here or written to the save; they
        // come from Init.
        chk.mState = mState;
        chk.mTravelDistSinceLastDebris = mTravelDistSinceLastDebris;
        chk.mNextDebrisDist = mNextDebrisDist;
        chk.mPrevSimPos = mPrevSimPos;
        return chk;
    }


    public override void RestoreStateFromSave(FLogicChunk baseChunk)
    {
        base.RestoreStateFromSave(baseChunk);
        FLogicChunkDebrisTrail chkDebrisTrail = baseChunk as FLogicChunkDebrisTrail;
        if (chkDebrisTrail == null)
        {
            return;
        }
        mState = chkDebrisTrail.mState;
        mTravelDistSinceLastDebris = chkDebrisTrail.mTravelDistSinceLastDebris;
        mNextDebrisDist = chkDebrisTrail.mNextDebrisDist;
        mPrevSimPos = chkDebrisTrail.mPrevSimPos;
    }


    public override void PostRestoreStateFromSave(FLogicChunk savedChunk)
    {
        base.PostRestoreStateFromSave(savedChunk);
    }


    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);
        // Order must match LoadInternal: state, travelled distance, threshold, then previous
        // position.
        writer.WriteEnum(mState);
        writer.Write(mTravelDistSinceLastDebris);
        writer.Write(mNextDebrisDist);
        writer.Write(mPrevSimPos);
    }


    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);
        mState = reader.ReadEnum(State.None);
        mTravelDistSinceLastDebris = reader.ReadFloat();
        mNextDebrisDist = reader.ReadFloat();
        mPrevSimPos = reader.ReadVector3();
    }
}
