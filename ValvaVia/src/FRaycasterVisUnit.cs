/*
 * Extends the base raycaster so that, next to each game object it records, it also collects the
 * distinct units those objects map to. Both lists are reset together.
 */
using UnityEngine;
using System.Collections.Generic;


public class FRaycasterVisUnit : FRaycaster
{
    public List<FUnit> VisUnitResults { get { return mVisUnitResults; } }
    protected List<FUnit> mVisUnitResults = new List<FUnit>();

    public FRaycasterVisUnit(int layerMask)
        : base(layerMask)
    {
    }

    protected override void ClearLists()
    {
        base.ClearLists();
        mVisUnitResults.Clear();
    }

    protected override void AddGameObjectResult(GameObject go)
    {
        base.AddGameObjectResult(go);

        FUnit unit = FUnitInfoHelper.GetUnit(go);
        // Hits on objects with no unit are skipped, and a unit hit through several objects is
        // listed once.
        if (unit != null && !mVisUnitResults.Contains(unit))
        {
            mVisUnitResults.Add(unit);
        }
    }
}
