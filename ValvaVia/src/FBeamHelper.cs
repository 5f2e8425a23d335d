/*
 * Draws a chain of beam effects from a source unit through a list of target units, and keeps each
 * beam's ends on the units as they move. Both constructors store the targets as unit IDs and then
 * call FinishSetup, which records the owner, prefab and start bone, spawns the beams and positions
 * them once. Each frame the caller runs OnUpdate, which re-positions every beam and returns false
 * once Lifespan has passed. RemoveBeams fades the beams and empties the list, and CreateBeams can
 * then build a new chain.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FBeamHelper
{
    public FBeamHelper(FUnit source, FUnit target, string beamPrefab, string beamStartBone)
    {
        mTargets = new List<int>();
        mTargets.Add(target.ID);
        FinishSetup(source, beamPrefab, beamStartBone);
    }

    public FBeamHelper(FUnit source, List<FUnit> targets, string beamPrefab, string beamStartBone = null)
    {
        mTargets = new List<int>();
        for(int Target = 0; Target < targets.Count; ++Target)
        {
            mTargets.Add(targets[Target].ID);
        }

        FinishSetup(source, beamPrefab, beamStartBone);
    }

    private void FinishSetup(FUnit source, string beamPrefab, string beamStartBone)
    {
        // Owner, prefab and bone must be set before CreateBeams, which reads all three.
        mOwnerUnit = source;
        BeamPrefab = beamPrefab;
        BeamStartBone = beamStartBone;

        CreateBeams();
        RenderPrep();
    }

    public bool OnUpdate(float deltaTime)
    {
        mElapsed += deltaTime;
        RenderPrep();

        // A Lifespan of zero or less means no expiry, and the default is -1. With Lifespan 2, a
        // frame that takes mElapsed to 2.05 returns false. RenderPrep has already run on that
        // frame.
        if(Lifespan > 0 && mElapsed > Lifespan)
        {
            return false;
        }

        return true;
    }

    public void CreateBeams()
    {
        if(mTargets.Count <= 0)
        {
            return;
        }

        if(mBeamEntries.Count > 1)
        {
            return;
        }

        FUnit sourceUnit = mOwnerUnit;

        if(sourceUnit == null || sourceUnit.GO == null)
        {
            return;
        }

        // Each beam starts where the previous one ended. For owner A and targets B, C the beams
        // are A→B and B→C. If B has no GameObject it is skipped and sourceUnit is not advanced, so
        // the chain becomes A→C.
        for(int Target = 0; Target < mTargets.Count; ++Target)
        {
            FUnit targetUnit = FApp.World.GetUnit(mTargets[Target]);
            if(targetUnit == null || targetUnit.GO == null)
            {
                continue;
            }

            Transform sourceBone = null;
            // The start bone is only used while the current source is the owner, which is normally
            // only the first link.
            if(mOwnerUnit == sourceUnit && !string.IsNullOrEmpty(BeamStartBone))
            {
                sourceBone = mOwnerUnit.FindBoneRecursive(BeamStartBone);
            }

            CreateBeam(sourceUnit, sourceBone, targetUnit, null);

            sourceUnit = targetUnit;
        }
    }
    
    protected void CreateBeam(FUnit unit0, Transform bone0, FUnit unit1, Transform bone1)
    {
        if(unit0 == null || unit0.GO == null ||
           unit1 == null || unit1.GO == null)
        {
            return;
        }

        FBeamEntry entry = new FBeamEntry();
        entry.Unit0 = unit0;
        entry.Unit1 = unit1;
        // An entry is added only when the prefab clone succeeds, so mBeamEntries never holds an
        // entry without a beam object.
        entry.Beam = FUtil.ClonePrefab(BeamPrefab, Vector3.zero);
        if(entry.Beam == null)
        {
            return;
        }
        entry.BeamTransform0 = bone0;

        mBeamEntries.Add(entry);
    }

    public void RenderPrep()
    {
        if(mBeamEntries == null)
        {
            return;
        }

        for(int Beam = 0; Beam < mBeamEntries.Count; ++Beam)
        {
            FBeamEntry entry = mBeamEntries[Beam];
            if(entry == null || 
               entry.Unit0 == null || 
               entry.Unit1 == null || 
               entry.Beam == null)
            {
                continue;
            }

            FBeamRenderer renderer = entry.Beam.GetComponent<FBeamRenderer>();
            // A bone, when set, takes precedence. Otherwise the unit's attack impact position is
            // converted from simulation to visual space. If the unit has lost its GameObject, the
            // point keeps its last position.
            if(entry.BeamTransform0 != null)
            {
                renderer.SetPointPosition(0, entry.BeamTransform0.position);
            }
            else if(entry.Unit0.GO != null)
            {
                renderer.SetPointPosition(0, FWorld.SimToVis(entry.Unit0.GetAttackImpactPosition()));
            }

            // The end of the beam is the renderer's last point, whatever its point count.
            int lastPointIndex = renderer.PointCount - 1;

            if(entry.BeamTransform1 != null)
            {
                renderer.SetPointPosition(lastPointIndex, entry.BeamTransform1.position);
            }
            else if(entry.Unit1.GO != null)
            {
                renderer.SetPointPosition(lastPointIndex, FWorld.SimToVis(entry.Unit1.GetAttackImpactPosition()));
            }
        }
    }

    public void RemoveBeams(int actionUnitID = 0, bool finishTargetEffects = false)
    {
        for(int Beam = 0; Beam < mBeamEntries.Count; ++Beam)
        {
            FBeamEntry entry = mBeamEntries[Beam];
            entry.BeamTransform0 = null;
            entry.BeamTransform1 = null;

            // Each beam gets FadeLifespan and its reference is dropped. Clearing the list stops
            // RenderPrep from moving faded beams.
            if(entry.Beam != null)
            {
                entry.Beam.FadeLifespan(0, 0.2f, 1);
                entry.Beam = null;
            }
        }

        mBeamEntries.Clear();

        if(finishTargetEffects)
        {
            FinishTargetEffects(actionUnitID);
        }
    }

    protected void FinishTargetEffects(int actionUnitID)
    {
    }

    public class FBeamEntry
    {
        public GameObject Beam;

        public FUnit Unit0;
        /// <summary>
        /// Optional bone that overrides Unit0's impact position as the beam start.
        /// </summary>
        public Transform BeamTransform0;

        public FUnit Unit1;
        /// <summary>
        /// Optional transform that overrides Unit1's impact position as the beam end.
        /// </summary>
        public Transform BeamTransform1;

        public FGameObjectWrapper BeamImpactGOW;
    }

    /// <summary>
    /// Compared against mElapsed, which sums the deltaTime passed to OnUpdate.
    /// </summary>
    public float Lifespan { get; set; } = -1;

    protected FUnit mOwnerUnit = null;
    protected List<int> mTargets = null;

    protected string BeamStartBone;

    protected List<FBeamEntry> mBeamEntries = new List<FBeamEntry>();

    protected string BeamPrefab;
    
    protected float mElapsed = 0.0f;
}
