/*
 * Draws health as a row or column of pip sprites using two overlapping stacks: empty pips for the
 * maximum and full pips for current health. Both are docked to the same corner, so the full pips
 * cover the first empty slots. SetHealth only stores the values and marks the node dirty, and the
 * sprites are rebuilt in SelfResizeExtents. FlashForeground pulses an additive white tint over the
 * whole node.
 */
using UnityEngine;

public class FHealthPips : FNode
{
    protected FNodeStack mFullPips;
    protected FNodeStack mEmptyPips;
    protected int mMaxHealth;
    protected int mCurrentHealth;
    protected float mSpaceBetweenPips;
    protected FNodeStack.Modes mDirection;

    protected Vector2 mPipSize = new Vector2(42, 78);

    public FHealthPips(string name, FNodeStack.Modes direction, float spaceBetweenPips)
        : base(name)
    {
        mSpaceBetweenPips = spaceBetweenPips;
        mDirection = direction;
        mEmptyPips = new FNodeStack(name + ".EmptyPips", mDirection, spaceBetweenPips);
        mEmptyPips.SetParent(this);
        mFullPips = new FNodeStack(name + ".FullPips", mDirection, spaceBetweenPips);
        mFullPips.SetParent(this);
    }

    public override void SelfResizeExtents()
    {
        base.SelfResizeExtents();

        // Clearing before refilling keeps repeated resizes from piling up sprites.
        mEmptyPips.ClearStack();
        mFullPips.ClearStack();
        mEmptyPips.BetweenItemDefaultMargin = mSpaceBetweenPips;
        mFullPips.BetweenItemDefaultMargin = mSpaceBetweenPips;

        // With max health 3 and spacing 4 this gives 3*42 + 2*4 = 134 by 78; the same formula is
        // used for vertical stacks.
        Vector2 size = new Vector2(mMaxHealth * mPipSize.x + (mMaxHealth - 1) * mSpaceBetweenPips, mPipSize.y);
        for (int i = 0; i < mMaxHealth; i++)
        {
            mEmptyPips.StackChild(new FSprite("HealthPip_Empty.png"), mPipSize);
        }
        for (int i = 0; i < mCurrentHealth; i++)
        {
            mFullPips.StackChild(new FSprite("HealthPip_Full.png"), mPipSize);
        }
        if (mDirection == FNodeStack.Modes.Horizontal)
        {
            // Both stacks get the same dock and size so each full pip sits exactly over its empty
            // pip.
            mEmptyPips.DockInside(this, InnerDock.Left, size);
            mFullPips.DockInside(this, InnerDock.Left, size);
        }
        else
        {
            mEmptyPips.DockInside(this, InnerDock.TopLeft, size);
            mFullPips.DockInside(this, InnerDock.TopLeft, size);
        }
    }

    public void SetHealth(int currentHealth, int maxHealth)
    {
        mCurrentHealth = currentHealth;
        mMaxHealth = maxHealth;
        // The sprite rebuild is deferred to the next SelfResizeExtents pass.
        MarkDirtyRecursive();
    }

    public void FlashForeground(float duration)
    {
        Color col = new Color(1, 1, 1, .8f);
        AdditiveTintColor = new Color(0, 0, 0, 0);

        // Running tweens are cancelled first so an earlier flash cannot fight this one over the
        // tint.
        Go.killAllAbstractTweensWithTarget(this);
        // Each half lasts duration/2, and the ping-pong pair rises to the tint and back, ending
        // transparent.
        Go.addTween(new GoTween(this, duration / 2f, new GoTweenConfig().colorProp("AdditiveTintColor", col).setIterations(2, GoLoopType.PingPong)));
    }
}
