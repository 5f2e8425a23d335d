/*
 * A record pairing a root object with old and new texture names and an optional skin name. An
 * empty or null skin counts as the default skin.
 */
using UnityEngine;

//----------------------------------------------------------------------------------------------

// convenience class for passing lists of materials to replace while spawning

public class FReplaceTextureEntry
{
    public GameObject Root;
    public string OldTexture;
    public string NewTexture;
    public string Skin;

    public FReplaceTextureEntry( GameObject root, string oldTexture, string newTexture, string skin )
    {
        Root = root;
        OldTexture = oldTexture;
        NewTexture = newTexture;
        Skin = skin;
    }

    public bool IsSkinDefault
    {
        get
        {
            return string.IsNullOrEmpty( Skin );
        }
    }

    public FReplaceTextureEntry DeepCopy()
    {
        // The new entry shares the same Root GameObject. Only the entry object itself is new, and
        // its string fields are immutable.
        return new FReplaceTextureEntry( this.Root, this.OldTexture, this.NewTexture, this.Skin );
    }
}
