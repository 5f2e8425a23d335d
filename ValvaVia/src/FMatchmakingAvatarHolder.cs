/*
 * Nodes for a matchmaking screen that shows player avatars. FMatchmakingAvatarEventNode is a base
 * class with an overridable spawn-animation hook. FMatchmakingAvatarHolder shows an avatar sprite
 * with a generated player name below it and lays itself out each time it is added to the stage. It
 * can be reused through Init. Lose attaches a dark overlay that scales in and dims the avatar to
 * grey.
 */
using UnityEngine;
using System;
using Object = UnityEngine.Object;

public class FMatchmakingAvatarEventNode : FNode
{
    public FMatchmakingAvatarEventNode(string name)
        : base(name)
    {

    }

    public virtual void DoSpawnAnim()
    {
        
    }
}

public class FMatchmakingAvatarHolder : FMatchmakingAvatarEventNode
{
    public static readonly Vector2 cIconSize = new Vector2(206, 176);
    /// <summary>
    /// The total size is the icon plus a 16-unit border on each axis: 206x176 becomes 222x192.
    /// </summary>
    public static readonly Vector2 cTotalSize = cIconSize + new Vector2(16, 16);

    protected FSprite mAvatar;
    protected FSprite mOverlay;
    protected FLabel mPlayerName;
    protected bool mStandalone = true;
    protected float mStartScale = 1;

    public FMatchmakingAvatarHolder(string name, string avatarSprite, bool standalone = true)
        : base(name)
    {
        // The x start is minus half the width, -111, so the 222-wide box is centred horizontally
        // on the node's origin.
        SetExtents(-cTotalSize.x / 2, cTotalSize.y / 2, cTotalSize.x, cTotalSize.y);

        mAvatar = new FSprite(Name + ".AvatarSprite", avatarSprite);
        mAvatar.SetParent(this);

        mPlayerName = new FLabel(Name + ".PlayerName", "DefaultStyle", FApp.NameGenerator.GetName(), 36, false, false, true);
        mPlayerName.SetParent(this);

        // The overlay is created here but is attached only in Lose, so a new holder shows no
        // overlay.
        mOverlay = new FSprite(Name + ".AvatarOverlay", "BlackSquare.64.png");
        mStandalone = standalone;
    }

    /// <summary>
    /// Prepares a holder for reuse. It stops running actions, swaps the sprite, picks a new name,
    /// detaches the overlay and restores the avatar to white, so a holder that lost before looks
    /// fresh again.
    /// </summary>
    public void Init(string avatarSprite, bool standalone = true)
    {
        RemoveAllActions();
        mAvatar.SetSprite(avatarSprite);
        mPlayerName.Text = FApp.NameGenerator.GetName();
        mOverlay.Unparent();
        mAvatar.Color = Color.white;
        mStandalone = standalone;
    }

    public void Layout()
    {
        mStartScale = Scale;
        mAvatar.DockInside(this, InnerDock.CenterMiddle, cIconSize);
        mPlayerName.DockOutside(mAvatar, OuterDock.Bottom, cTotalSize.x, 48, 0, -4);

        mOverlay.DockInside(this, InnerDock.CenterMiddle, new Vector2(128, 128));

        mAvatar.MoveToTop();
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
    }

    public void Lose()
    {
        mOverlay.SetParent(this);

        FEntityActionSequence a = new FEntityActionSequence(new FEntityActionSpawn(new FEntityActionTweenPropertyToFloat(0.2f, "Scale", 0.1f, 1, GoEaseType.BackOut)));
        mOverlay.AddAction(a);

        // Dim avatar.
        a = new FEntityActionSequence(new FEntityActionSpawn(new FEntityActionTweenPropertyToColor(0.2f, "Color", Color.white, Color.grey)));
        mAvatar.AddAction(a);
    }
}
