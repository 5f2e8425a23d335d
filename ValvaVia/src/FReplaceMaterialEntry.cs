/*
 * Packs a root object, the old and new material names and an optional skin name into one record.
 * IsSkinDefault is true when Skin is null or empty.
 */
using UnityEngine;

//----------------------------------------------------------------------------------------------

// convenience class for passing lists of ms to replace while spawning

public class FReplaceMaterialEntry
{
    public GameObject Root;
    public string OldMaterial;
    public string NewMaterial;
    public string Skin;

    public FReplaceMaterialEntry( GameObject root, string oldMaterial, string newMaterial, string skin )
    {
        Root = root;
        OldMaterial = oldMaterial;
        NewMaterial = newMaterial;
        Skin = skin;
    }

    public bool IsSkinDefault
    {
        get
        {
            return string.IsNullOrEmpty( Skin );
        }
    }

    public FReplaceMaterialEntry DeepCopy()
    {
        // Copies field by field. Root is a reference, so the copy points at the same GameObject,
        // and the strings are immutable.
        return new FReplaceMaterialEntry( this.Root, this.OldMaterial, this.NewMaterial, this.Skin );
    }
}
