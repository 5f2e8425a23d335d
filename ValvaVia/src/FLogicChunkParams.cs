using UnityEngine;


#region FLogicChunkParams
#region FLogicChunkParams.cs

/// <summary>
/// Base class for logic chunk params.
/// </summary>
public class FLogicChunkParams : MonoBehaviour
{
}
#endregion FLogicChunkParams.cs

#endregion FLogicChunkParams


#region FLogicChunkParamsAlarmable
#region FLogicChunkParams.cs

/// <summary>
/// Params for FLogicChunkAlarmable.
/// </summary>
public class FLogicChunkParamsAlarmable : FLogicChunkParams
{
    /// <summary>
    /// Initial on/off value of the switch when logic chunk is created.
    /// </summary>
    public bool InitAlarmOn = false;
}
#endregion FLogicChunkParams.cs

#endregion FLogicChunkParamsAlarmable


#region FLogicChunkParamsButton
#region FLogicChunkParams.cs

/// <summary>
/// Params for FLogicChunkButton.
/// </summary>
public class FLogicChunkParamsButton : FLogicChunkParams
{
    /// <summary>
    /// Whether or not to auto-reset after some delay.
    /// </summary>
    public bool AutoReset = false;

    /// <summary>
    /// Time in seconds to delay auto-reset (if enabled).
    /// </summary>
    public float AutoResetDelay = 0.25f;

    /// <summary>
    /// Whether the button starts pressed.
    /// </summary>
    public bool InitPressed = false;
}
#endregion FLogicChunkParams.cs

#endregion FLogicChunkParamsButton


#region FLogicChunkParamsFacing
#region FLogicChunkParams.cs

/// <summary>
/// Params for FLogicChunkFacing.
/// </summary>
public class FLogicChunkParamsFacing : FLogicChunkParams
{
    /// <summary>
    /// The default facing of the object.
    /// </summary>
    public FLogicChunkFacing.eFacing DefaultFacing;

    /// <summary>
    /// Whether changing facing also sets the unit's facing; the shown code gives no more about its
    /// use.
    /// </summary>
    public bool SetUnitFacingOnChange = true;
}
#endregion FLogicChunkParams.cs

#endregion FLogicChunkParamsFacing


#region FLogicChunkParamsItemRequirement
#region FLogicChunkParams.cs

/// <summary>
/// Params for FLogicChunkItemRequirement.
/// </summary>
public class FLogicChunkParamsItemRequirement : FLogicChunkParams
{
    /// <summary>
    /// The type Of item that is required
    /// </summary>
    public string ItemType = string.Empty;

    /// <summary>
    /// The number of items required
    /// </summary>
    public int ItemCount = 1;

    /// <summary>
    /// Whether the item(s) should be consumed on the requirement being met.
    /// </summary>
    public bool ConsumeItems = false;
}
#endregion FLogicChunkParams.cs

#endregion FLogicChunkParamsItemRequirement


#region FLogicChunkParamsOpenable
#region FLogicChunkParams.cs

/// <summary>
/// Params for FLogicChunkOpenable.
/// </summary>
public class FLogicChunkParamsOpenable : FLogicChunkParams
{
    /// <summary>
    /// If true, the openable is open when first created.
    /// </summary>
    public bool InitOpen = false;
}
#endregion FLogicChunkParams.cs

#endregion FLogicChunkParamsOpenable


#region FLogicChunkParamsPowerable
#region FLogicChunkParams.cs

/// <summary>
/// Params for FLogicChunkPowerable.
/// </summary>
public class FLogicChunkParamsPowerable : FLogicChunkParams
{
    /// <summary>
    /// If true, the powerable is powered on when first created.
    /// </summary>
    public bool InitPoweredOn = false;

    /// <summary>
    /// If true, the powerable must be powered by its room.
    /// </summary>
    public bool RoomPowered = true;
}
#endregion FLogicChunkParams.cs

#endregion FLogicChunkParamsPowerable


#region FLogicChunkParamsPressurePlate
#region FLogicChunkParams.cs

/// <summary>
/// Params for FLogicChunkPressurePlate.
/// </summary>
public class FLogicChunkParamsPressurePlate : FLogicChunkParams
{
	/// <summary>
	/// If true, it won't go to the released state when there's no unit on it anymore.
	/// </summary>
	public bool OneWay = false;
}
#endregion FLogicChunkParams.cs

#endregion FLogicChunkParamsPressurePlate


#region FLogicChunkParamsSwitch
#region FLogicChunkParams.cs

/// <summary>
/// Params for FLogicChunkSwitch.
/// </summary>
public class FLogicChunkParamsSwitch : FLogicChunkParams
{
    /// <summary>
    /// Initial on/off value of the switch when logic chunk is created.
    /// </summary>
    public bool InitOn = false;

	/// <summary>
	/// If true, turning the switch on disables the interactable.
	/// </summary>
    public bool TurnOnDisablesInteractable = false;

    /// <summary>
    /// If true, turning the switch off disables the interactable.
    /// </summary>
    public bool TurnOffDisablesInteractable = false;
}
#endregion FLogicChunkParams.cs

#endregion FLogicChunkParamsSwitch

#region FLogicChunkParamsWarp
#region FLogicChunkParams.cs

/// <summary>
/// Params for FLogicChunkWarp.
/// </summary>
public class FLogicChunkParamsWarp : FLogicChunkParams
{
    /// <summary>
    /// Name of the warp to go to.
    /// </summary>
    public string DestinationWarpName = string.Empty;
}
#endregion FLogicChunkParams.cs

#endregion FLogicChunkParamsWarp
