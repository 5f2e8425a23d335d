/*
 * Unity component that resolves its ID to a unit from the global world on every read.
 */
using UnityEngine;

/// <summary>
/// Debug Helper 用コンポーネント
/// </summary>
public class FUnitDebugger : MonoBehaviour
{

    // ゲームオブジェクトに対応するユニット.
    public FUnit Unit { 
        get{ 
            // With no world yet, no unit is reported.
            if (FApp.World == null){
                return null;
            }
            return FApp.World.GetUnit( ID );
        }
    }
    
    // ユニットID.
    [ReadOnlyInspector]
    public int ID = -1;
}
