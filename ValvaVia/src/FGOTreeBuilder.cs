/*
 * Holds one callback that takes an FGOTreeItemInterface item. The delegate is fixed in the
 * constructor and exposed read-only through BuildMethod, so callers fetch it and invoke it
 * themselves.
 */
using UnityEngine;

//----------------------------------------------------------------------------------------------

public class FGOTreeBuilder
{
    protected BuildMethodDelegate mBuildMethod;

    //----------------------------------------------------------------------------------------------

    public delegate void BuildMethodDelegate( FGOTreeItemInterface item );

    //----------------------------------------------------------------------------------------------

    public FGOTreeBuilder( BuildMethodDelegate buildMethod )
    {
        // Stored as given with no null check, so a null delegate makes BuildMethod return null.
        mBuildMethod = buildMethod;
    }

    //----------------------------------------------------------------------------------------------

    public BuildMethodDelegate BuildMethod
    {
        get
        {
            return mBuildMethod;
        }
    }
}
