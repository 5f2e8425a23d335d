/*
 * Plays curve data from an FAnimToCurveHelper onto an FNode target. Each OnUpdate samples alpha,
 * scale and X/Y position at the elapsed time multiplied by the playback speed. It returns false
 * once the duration has passed or when the target is not an FNode.
 */
using UnityEngine;


public class FEntityActionFNodeAnimation : FEntityAction
{
    public FEntityActionFNodeAnimation(FAnimToCurveHelper helper, float playbackSpeed, Vector2 anchorPosition, Vector2 positionScale) {
        if (helper == null) { 
            return; 
        }
        mHelper = helper;
        mPlaybackSpeed = playbackSpeed;
        //      Make the duration be how much time we play back the thing
        mDuration = mHelper.Length / playbackSpeed;
        mPositionScale = positionScale;
        mAnchorPosition = anchorPosition;
    }
    

    #region implemented abstract members of FEntityAction
    
    public override bool OnUpdate(float deltaTime)
    {
        if (this.Elapsed >= mDuration) {
            return false;
        }

        var node = mTarget as FNode;
        if (node == null) {
            return false;
        }

        var time = (float)this.Elapsed * mPlaybackSpeed;

        node.Alpha = mHelper.ColorA.Evaluate(time);
        node.Scale = mHelper.ScaleX.Evaluate(time);
        var localPos = new Vector2(mHelper.PositionX.Evaluate(time), mHelper.PositionY.Evaluate(time));
        // Curve positions are scaled per axis first and only then shifted by the anchor.
        localPos.Scale(mPositionScale);
        localPos += mAnchorPosition;
        node.Position = localPos;      

        return true;
    }
    
    #endregion
    
    protected FAnimToCurveHelper mHelper;
    protected Vector2 mAnchorPosition;

    protected float mPlaybackSpeed = 1.0f;
    protected Vector2 mPositionScale = Vector2.one;
}
