/*
 * Makes an action that keeps running for a set number of update calls and then finishes. Its frame
 * counter is saved and restored, so a delay that is under way continues after a savegame is
 * loaded.
 */
using UnityEngine;

public class FEntityActionDelayFrame : FEntityAction
{
    protected int mCurrentFrame = 0;
    protected int mFramesToDelay = 1;

    public FEntityActionDelayFrame(int numFramesToDelay)
    {
        mFramesToDelay = numFramesToDelay;
        mCurrentFrame = 0;
    }

    /// <summary>
    /// This returns true while frames remain and false once the count is reached. With 2 frames,
    /// calls one and two return true as the counter goes 0→1→2, and call three returns false. A
    /// count of zero or less finishes on the first call.
    /// </summary>
    public override bool OnUpdate(float deltaTime)
    {
        if (mCurrentFrame >= mFramesToDelay)
            return false; // finish

        mCurrentFrame += 1;

        return true;
    }

    public int FramesToDelay {
        get {
            return mFramesToDelay;
        }
    }

    public int CurrentFrame {
        get {
            return mCurrentFrame;
        }
    }

    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);
        writer.Write(mFramesToDelay);
        writer.Write(mCurrentFrame);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);
        mFramesToDelay = reader.ReadInt();
        mCurrentFrame = reader.ReadInt();
    }
}
