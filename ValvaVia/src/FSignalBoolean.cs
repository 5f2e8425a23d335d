using UnityEngine;

// Unity MonoBehavior (Component) that interacts with the Unity Editor
[ExecuteInEditMode]
public class FSignalBoolean : FSignalEndpoint, ISerializationCallbackReceiver
{
    [SerializeField] public string UnitName = null;

    [SerializeField] public int NumFlags;

    [SerializeField] public bool ForceOrder = false;

    // This GUID is serialized as a byte array, but is a pretty useful piece of information in the editor.
    public System.Guid Guid = System.Guid.Empty;

    // Valid number of flags that we handle, every other number is useless
    public static readonly int[] ValidFlagCounts = new[] { 2, 3, 4, 5, 6, 7, 8, 9, 10 };

    [SerializeField]
    [HideInInspector]
    private byte[] mSerializedGuid;

    /////////////////////////////////////////////////////////////////
    // Public Interface

    // Constructors
    public FSignalBoolean() : base()
    {
    }

    public void Start()
    {
    }

    // ISerializationCallbackReceiver implementation

    // Unity is unable to serialize the System.Guid at runtime, so it uses this callback to get it to a compatible format
    public void OnBeforeSerialize()
    {
        // An empty Guid leaves the previous bytes in place rather than clearing them.
        if (Guid != System.Guid.Empty)
        {
            mSerializedGuid = Guid.ToByteArray();
        }
    }

    // Unity is unable to serialize the System.Guid at runtime, so it relies on this callback to get it to a compatible format
    public void OnAfterDeserialize()
    {
        // Only an exact 16-byte array is accepted; otherwise Guid keeps its current value.
        if (mSerializedGuid != null && mSerializedGuid.Length == 16)
        {
            Guid = new System.Guid(mSerializedGuid);
        }
    }

    public FUnit Spawn(FWorld world, bool doPostLoad = false)
    {
        FProtoUnit newProtoUnit = FProtoUnitManager.GetProtoUnit("SignalBoolean");
        if (newProtoUnit == null)
        {
            return null;
        }

        // Boolean units are always owned by the "World" player; without that player nothing is
        // spawned.
        FPlayer mapPlayer = world.GetPlayer("World");
        if (mapPlayer == null)
        {            
            return null;
        }        

        // The editor's transform position is converted from visual to simulation space before the
        // unit is created.
        Vector3 simPosition = FWorld.VisToSim(transform.position);
        FUnit newUnit = world.CreateUnit(newProtoUnit, this, "World", simPosition, FAnim2DEntry.AnimFacing.Down, doPostLoad);
        if (newUnit == null)
        {
            return null;
        }

        newUnit.SetPropertiesFromBoolean(this);
        return newUnit;
    }
}
