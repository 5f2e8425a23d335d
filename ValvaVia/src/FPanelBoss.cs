/*
 * Shows a boss unit's icon, health bar and name, read from the world every frame while the panel
 * is on stage. SetData stores the unit ID and music track; when the panel is added to stage, it
 * remembers the current track and starts the boss track. Once the unit is missing or no longer
 * alive and well, UpdateData restores the remembered music, or fades out if none was recorded, and
 * unparents the panel.
 */
using System;                                                                   // Action
using TorneVik;                                                              // FCoreUtil
using UnityEngine;                                                              // Color, Vector2

public class FPanelBoss : FNode
{
    protected FSlicedSprite mBossIconBackground;
    protected FSprite mBossIcon;
    protected FSlicedSprite mBossIconBorder;

    protected FUIProgressBar mBossHealthBar;
    /// <summary>
    /// Lowest fraction drawn while the boss still has hitpoints, so the bar never looks empty
    /// before they reach zero.
    /// </summary>
    public const float cCriticalHealthLevel = 0.04f;

    protected FLabel mBossName;

    public Vector2 Size { get; protected set; } = Vector2.zero;

    protected int mBossUnitID = -1;
    protected string mMusic = "";
    /// <summary>
    /// Set only when boss music starts; if it is empty, UpdateData fades the music out instead of
    /// restoring a track.
    /// </summary>
    protected string mRestoreMusic = "";

    public FPanelBoss(string name)
        : base(name)
    {
        mBossIconBackground = new FSlicedSprite(Name + ".BossIconBackground", "BlackSquare.png");
        mBossIconBackground.SetParent(this);

        mBossIcon = new FSprite(Name + ".BossIcon", "BlackSquare.png");
        mBossIcon.SetParent(this);

        mBossIconBorder = new FSlicedSprite(Name + ".BossIconBorder", "Dialog003.png");
        mBossIconBorder.SetParent(this);

        mBossHealthBar = new FUIProgressBar(Name + ".BossHealthBar", "ProgressBarBackground1.png", "PlayerPanelHealthForeground.png", false, false, false);
        mBossHealthBar.SetInternalMargins(16, 16, 16, 16);
        mBossHealthBar.SetParent(this);

        mBossName = new FLabel(Name + ".BossName", "DefaultStyle", "", 36, true, true, false);
        mBossName.Color = FColorNames.Get("UI.Title");
        mBossName.SetParent(this);
    }

    public void SetData(int bossUnitID, string bossMusic)
    {
        mBossUnitID = bossUnitID;
        mMusic = bossMusic;

        // Refreshes at once, so an ID not found in the world already takes the music-restore and
        // unparent path.
        UpdateData();
    }

    public void Layout(Vector2 size)
    {
        Size = size;

        Vector2 labelSize = new Vector2(size.x, 48);

        // Example: size 600 by 148 gives a 100 by 100 icon at the top left and a 504 by 100 bar at
        // the top right, overlapping the icon by 4, with the 48-tall name along the bottom.
        Vector2 iconSize = new Vector2(size.y - labelSize.y, size.y - labelSize.y);
        Vector2 healthBarSize = new Vector2(size.x - iconSize.x + 4, iconSize.y);

        mBossIconBackground.DockInside(this, InnerDock.TopLeft, iconSize);
        mBossIcon.DockInside(mBossIconBackground, InnerDock.Center, iconSize);
        mBossIconBorder.DockInside(mBossIconBackground, InnerDock.Center, iconSize);

        mBossHealthBar.DockInside(this, InnerDock.TopRight, healthBarSize);

        mBossName.DockInside(this, InnerDock.BottomCenter, labelSize);
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        if (FCoreUtil.Valid(mMusic))
        {
            mRestoreMusic = FApp.SoundManager.CurrentMusic;
            FApp.SoundManager.PlayMusic(mMusic, 1, 0.25f, false, 1);
        }

        Futile.Instance.AddSignalUpdate(HandleUpdate);
    }

    public override void HandleRemovedFromStage()
    {
        Futile.Instance.RemoveSignalUpdate(HandleUpdate);

        base.HandleRemovedFromStage();
    }

    protected override void HandleUpdate()
    {
        base.HandleUpdate();

        UpdateData();
    }

    protected void UpdateData()
    {
        if (FApp.World == null)
        {
            return;
        }

        FUnit bossUnit = FApp.World.GetUnit(mBossUnitID);

        if (bossUnit == null || !bossUnit.IsAliveAndWell)
        {
            if (FCoreUtil.Valid(mRestoreMusic))
            {
                FApp.SoundManager?.PlayMusic(mRestoreMusic, 1, 0.25f, false, 1);
            }
            else
            {
                FApp.SoundManager?.FadeOutMusic(0.5f);
            }
            Unparent();
            return;
        }

        mBossIcon.SetSprite(bossUnit.ProtoUnit.Icon);

        if (bossUnit.Hitpoints > 0)
        {
            // Example: a boss at 1% health is shown at 4%.
            float hitpointPercentage = Mathf.Clamp(bossUnit.HitpointPercentage, cCriticalHealthLevel, 1);
            mBossHealthBar.SetPercentage(hitpointPercentage);
        }
        else
        {
            mBossHealthBar.SetPercentage(0);
        }

        mBossName.Text = bossUnit.VisibleName;
    }
}
