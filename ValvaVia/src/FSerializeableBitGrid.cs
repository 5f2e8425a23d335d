/*
 * Lets Unity serialize a bit grid by storing the grid's own binary Save output in a hidden byte
 * array. On load, the grid is rebuilt from that array with Load.
 */
using System.IO;
using UnityEngine;

[System.Serializable]
public class FSerializeableBitGrid : FBitGrid, UnityEngine.ISerializationCallbackReceiver
{
    [SerializeField, HideInInspector]
    protected byte[] mBytes;
    public void OnBeforeSerialize()
    {
        MemoryStream stream = new MemoryStream();
        FBinWriter writer = new FBinWriter(stream);
        base.Save(writer);
        // Flushes the writer so any buffered data reaches the memory stream before it is copied
        // out.
        writer.Stream.Flush();
        mBytes = stream.ToArray();
    }

    public void OnAfterDeserialize()
    {
        FBinReader reader = new FBinReader(mBytes);
        base.Load(reader);
    }

}
