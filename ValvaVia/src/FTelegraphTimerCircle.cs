/*
 * Timer that scales a child named "Circle_Fill" by its progress and tints the materials of every
 * Projector under it, red by default.
 */
using UnityEngine;

public class FTelegraphTimerCircle : FTelegraphTimer
{
    protected static readonly Color cDefaultColor = Color.red;

    protected Transform mCircleFill = null;

    protected override void Init()
    {
        // base.Init sets mInitialized before SetColor runs below, so SetColor does not call Init
        // again.
        base.Init();
    
        mCircleFill = transform.Find("Circle_Fill");
        SetColor(cDefaultColor);
    }

    protected override void DoUpdate()
    {
        base.DoUpdate();

        if (mCircleFill != null)
        {
            // Uniform scale from 0 toward 1; the finishing frame sees a fraction of at least 1.
            mCircleFill.localScale = Vector3.one * (float)mPercentComplete;
        }
    }

    public override void SetColor(Color color)
    {
        if(!mInitialized)
        {
            Init();
        }

        Projector[] projectors = GetComponentsInChildren<Projector>();
        foreach(Projector projector in projectors)
        {
            projector.material.color = color;
        }
    }
}
