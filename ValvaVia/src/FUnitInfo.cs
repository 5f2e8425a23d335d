/*
 * Links a game object to a unit by ID: a child destructible's destruction is forwarded to that
 * unit, and a debug flag is proxied through a separately assigned unit.
 */
using System.Diagnostics;
using UnityEngine;

/// <summary>
/// ゲームオブジェクトに付けることで紐付けされたユニットの情報を参照できるようにするコンポーネント.
/// </summary>
public class FUnitInfo : MonoBehaviour
{
    
    // ユニットID.
    [ReadOnlyInspector]
    public int ID = -1;

    // ユニット.
    private FUnit mUnit;

    public void Start()
    {
        var destructible = GetComponentInChildren<FDestructible>();
        if( destructible != null )
        {
            // The unit is looked up by ID when destruction happens, not cached, so a later ID
            // change is honoured.
            destructible.OnDestruct += ( go ) =>
            {
                if( FApp.World == null )
                {
                    return;
                }
                FUnit unit = FApp.World.GetUnit( this.ID );                
                if( unit == null )
                {
                    return;
                }
                unit.OnDestruct();
            };
        }
        
    }
    
    public void SetUnitForDebug(FUnit unit)
    {
        mUnit = unit;
    }
    
    public bool DebugMe
    {
        get
        {
            // Reads false until SetUnitForDebug supplies a unit, and writes are dropped until
            // then.
            return mUnit != null && mUnit.DebugMe;
        }
        set
        {
            if (mUnit != null)
            {
                mUnit.DebugMe = value;
            }
        }
    }
    #region DEBUG

    [Conditional("FALSE")] private void SetDebugGizmoText(string text)
    {
    }

    #endregion
    
}
