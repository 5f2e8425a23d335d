/*
 * A nameplate for a platform user, showing the user's name and profile picture. SetUser detaches
 * the panel when the platform doesn't display profiles or the user is null. Otherwise it sets the
 * name and starts an async picture load. The picture is cached as an atlas named after the in-game
 * name, so a second load for the same name skips the fetch. During a fetch, a spinner is laid over
 * the image slot. While on stage, the panel listens for display-info changes and re-applies
 * SetUser when the changed user is the one it shows.
 */
using System;
using UnityEngine;

public class FPanelUser : FNode
{
    public static readonly Vector2 cSize = new Vector2(364, 86);

    protected FLabel mNameLabel;
    protected FSprite mUserImage;
    protected FAtlas mUserImageAtlas;
    protected FUISpinner mSpinner;
    protected IPlatformUser mUser;
    protected FSprite mBackground;

    public FPanelUser(string name) : base(name)
    {
        mNameLabel = new FLabel(name + ".Name", "DefaultStyle", "", 24f, true, true, false);
        mNameLabel.SetParent(this);
        mNameLabel.Justify(Sides.Left, Sides.Center);

        mUserImage = new FSprite(name + ".Image", "BlackSquare.png");
        mUserImage.SetParent(this);

        mBackground = new FSprite(name + ".Background", "UserPanel.png");
        mBackground.SetParent(this);
        mBackground.MoveToBottom();

        mSpinner = new FUISpinner();
    }

    public void SetUser(IPlatformUser user)
    {
        // Only show user nameplate on platforms that display that kind of info, as determined by the platform
        if (FApp.Platform == null || !FApp.Platform.DisplayUserProfile)
        {
            Unparent();
            return;
        }

        mUser = user;

        if (user == null)
        {
            Unparent();
            return;
        }

        mNameLabel.Text = user.InGameName;

        LoadUserImageAsync(user);
    }

    /// <summary>
    /// Runs synchronously up to the await; the rest runs when the picture request completes.
    /// </summary>
    protected async void LoadUserImageAsync(IPlatformUser user)
    {
        string atlasName = "PlatformUserImage_" + user.InGameName;

        if (!Futile.AtlasManager.DoesContainAtlas(atlasName))
        {
            // The spinner is shown only when a fetch is actually needed. A cached atlas goes
            // straight to SetSprite below.
            Layout(true);

            Texture tex = await user.GetProfilePictureAsync(new Vector2(64, 64));

            // no picture available
            if (tex == null)
            {
                mUserImage.SetSprite("BlackSquare.png");
                MarkDirtyRecursive();
                return;
            }

            Futile.AtlasManager.LoadAtlasFromTexture(atlasName, tex, FAtlas.eUnloadStrategy.WhenReplaced);
        }

        mUserImage.SetSprite(atlasName);
        mSpinner.Unparent();
        MarkDirtyRecursive();
    }

    public void Layout(bool showSpinner = false)
    {
        if (showSpinner)
        {
            mSpinner.SetParent(mUserImage);
            mSpinner.MoveToTop();
            mSpinner.DockInside(mUserImage, InnerDock.MiddleCenter, 64, 64, 0, 0);
            mSpinner.InitializeSpinner();
        }
        // The image is 11 pixels from the left edge and the name starts at 86, which is 11 + 64 +
        // 11, inside the 364x86 plate.
        mBackground.DockInside(this, InnerDock.BottomCenter, cSize, Vector2.zero);
        mUserImage.DockInside(this, InnerDock.MiddleLeft, 64, 64, 11, 0);
        mNameLabel.DockInside(this, InnerDock.MiddleLeft, 256, 64, 86, 0);
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
        FUserManager.OnDisplayInfoChanged -= HandleDisplayInfoChanged;
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        Layout();
        // Subscribing here and unsubscribing in HandleRemovedFromStage ties the handler to the
        // time the panel is on stage.
        FUserManager.OnDisplayInfoChanged += HandleDisplayInfoChanged;
    }

    protected void HandleDisplayInfoChanged(IPlatformUser user)
    {
        // Compares by reference, so only the same user object triggers a refresh.
        if (user == mUser)
        {
            SetUser(user);
        }
    }
}
