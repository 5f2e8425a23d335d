/*
 * Shows two avatar holders side by side for a duel, with a swords sprite between them. DoSpawnAnim
 * runs a timed sequence: after 0.5 s the swords appear and scale from 1.5 to 1, after another 0.15
 * s the whole node punches in scale, and then one avatar chosen at random is marked as the loser.
 * Layout runs when the node is added to the stage and records the scale that the punch returns to.
 */
using UnityEngine;
using System;
using Object = UnityEngine.Object;

public class FMatchmakingDuelHolder : FMatchmakingAvatarEventNode
{
    public static readonly float cMarginX = 32;

    /// <summary>
    /// Adds the 32-unit margin to one icon width, giving 238x176.
    /// </summary>
    public static readonly Vector2 cSize = FMatchmakingAvatarHolder.cIconSize + new Vector2(cMarginX, 0);

    protected FMatchmakingAvatarHolder mAvatar1;
    protected FMatchmakingAvatarHolder mAvatar2;
    protected FSprite mSwords;
    protected float mStartScale = 1;

    public FMatchmakingDuelHolder(string name, string avatar1, string avatar2)
        : base(name)
    {
        SetExtents(-cSize.x / 2, cSize.y / 2, cSize.x, cSize.y);

        mAvatar1 = new FMatchmakingAvatarHolder(Name + ".AvatarSprite", avatar1, false);
        mAvatar1.SetParent(this);

        mAvatar2 = new FMatchmakingAvatarHolder(Name + ".AvatarSprite", avatar2, false);
        mAvatar2.SetParent(this);

        mSwords = new FSprite(Name + ".AvatarOverlay", "SpindleButtonMultiplayer.png");
    }

    /// <summary>
    /// Detaches the swords as well, so they stay hidden until the next DoSpawnAnim attaches them
    /// again.
    /// </summary>
    public void Init(string avatar1, string avatar2)
    {
        RemoveAllActions();
        mAvatar1.Init(avatar1,false);
        mAvatar2.Init(avatar2, false);
        mSwords.Unparent();
    }

    public void Layout()
    {
        mStartScale = Scale;

        Vector2 avatarSize = FMatchmakingAvatarHolder.cIconSize;
        float halfMargin = cMarginX / 2;

        float halfWidth = avatarSize.x / 2;

        // Each avatar is offset from the centre by half an icon width plus half the margin, 103 +
        // 16 = 119, which leaves a 32-unit gap between the two avatars.
        mAvatar1.DockInside(this, InnerDock.CenterMiddle, avatarSize, -halfWidth - halfMargin);
        mAvatar2.DockInside(this, InnerDock.CenterMiddle, avatarSize, halfWidth + halfMargin);

        mSwords.DockInside(this, InnerDock.CenterMiddle, new Vector2(128, 128));

        mSwords.MoveToTop();
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        Layout();
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
    }

    public override void DoSpawnAnim()
    {
        FEntityActionSequence duel = new FEntityActionSequence(
            new FEntityActionDelay(0.5f),
            new FEntityActionCallMethod(()=>{
                mSwords.SetParent(this);
                mSwords.AddAction(new FEntityActionTweenPropertyToFloat(0.15f, "Scale", 1.5f, 1, GoEaseType.QuinticOut));
            }, false),
            new FEntityActionDelay(0.15f),
            new FEntityActionCallMethod(DoPunchScale, true),
            new FEntityActionCallMethod(DecideDuel, true));

        AddAction(duel);
    }

    public void DecideDuel()
    {
        // The loser is picked by a coin flip on the generic random source.
        FMatchmakingAvatarHolder looser = FRandom.Generic.RandBool() ? mAvatar1 : mAvatar2;
        looser.Lose();
    }

    /// <summary>
    /// Shrinks to 80% of the start scale recorded in Layout over 0.15 s, then springs back over 0.2
    /// s. With a start scale of 1, that is 1 to 0.8 and back to 1.
    /// </summary>
    public void DoPunchScale()
    {
        FEntityActionSequence impact = new FEntityActionSequence(
            new FEntityActionSpawn(new FEntityActionTweenPropertyToFloat(0.15f, "Scale", mStartScale, mStartScale * 0.8f, GoEaseType.CubicOut),
                                            new FEntityActionTweenPropertyToFloat(0.2f, "Scale", mStartScale * 0.8f, mStartScale, GoEaseType.BackOut)
            ));
        AddAction(impact);
    }
    
}
