/*
 * Builds and drives one player's heads-up panel: a portrait with a swap or cycle hint, a health
 * bar with energy pips, medkit and coffee buttons, either a powers panel or a buddy command panel,
 * and a join prompt. SetData reads a unit and its buddy, picks a mode, and shows or hides child
 * widgets by parenting or unparenting them. It then refreshes counts and health and calls Layout
 * with the stored size. While the panel is on stage, a per-frame update refreshes consumable
 * counts and cooldowns, and input-manager events rebuild everything through ResetAll, which looks
 * the units up again by their stored IDs.
 */
using System.Collections.Generic;
using UnityEngine;

public class FPanelPlayer : FNode
{
    //=====================
    // C O N S T A N T S
    //=====================
    protected const float cHealthPulseDuration = 0.6f;
    /// <summary>
    /// Full length of the one-shot damage flash; each of its two halves takes half of it, 0.2.
    /// </summary>
    protected const float cHealthQuickPulseDuration = 0.4f;
    /// <summary>
    /// Each half of the slow low-health pulse uses this length; the heal flash splits it 95 to 5.
    /// </summary>
    protected const float cHealthUpPulseDuration = 0.3f;
    /// <summary>
    /// Health fraction at or below which critical pulsing starts. It is also the lowest fill the
    /// bar shows for a unit that still has hitpoints.
    /// </summary>
    protected const float cCriticalHealthLevel = 0.06f;
    
    //===============
    // T Y P E S
    //===============
    public enum Modes
    {
        None,
        Human,
        Buddy,
        Escort
    }

    //=================================
    // I N S T A N C E   F I E L D S
    //=================================
    public int UnitID { get; protected set; } = -1;
    public int BuddyUnitID { get; protected set; } = -1;
    public FPanelPlayer.Modes Mode { get; protected set; }

    public Rewired.Player RewiredPlayer { get; protected set; }// Can be null

    /// <summary>
    /// Five energy pips are created in the constructor, but they get a parent only when Layout
    /// stacks them into mPowerStack.
    /// </summary>
    protected List<FSlicedSprite> mPowerSprites = new List<FSlicedSprite>();
    /// <summary>
    /// Picks the docking direction in Layout; false also flips the portrait image horizontally in
    /// SetData.
    /// </summary>
    public bool LeftSide { get; protected set; } = true;

    protected FUICollider mCollider;
    protected FSlicedSprite mBackground;
    protected FNode mPortraitNode;
    protected FPanelPlayerPortraitButton mPortraitButton;
    protected FSlicedSprite mPortraitBorder;
    protected FSprite mSwapGlyph;
    protected FLabel mSwapLabel;
    protected FNode mHealthNode;
    protected FUIProgressBar mHealthBar;
    protected FNodeStack mPowerStack;
    protected FSlicedSprite mHealthNodeOverlay;
    protected FPanelPlayerConsumableButton mMedkitButton;
    protected FPanelPlayerConsumableButton mCokeButton;
    protected FPanelPowers mPowerPanel;
    protected FPanelBuddyCommands mPanelBuddyCommands;
    protected FLabel mJoinLabel;
    /// <summary>
    /// At most one of the two repeating pulses is kept, because starting either one stops the other
    /// and clears its field.
    /// </summary>
    protected FEntityActionRepeat mHealthPulsing;
    protected FEntityActionRepeat mCriticalHealthPulsing;

    /// <summary>
    /// Health fraction from the previous UpdateHealthBar call. It starts at 1, so the first flash
    /// compares against full health.
    /// </summary>
    protected float mPreviousHealthPercent = 1f;
    /// <summary>
    /// An additive tint with every channel at zero leaves the bar foreground unchanged. All pulses
    /// and flashes tween between this and mFlashColor.
    /// </summary>
    protected Color mFlashBase = new Color(0, 0, 0, 0);
    protected Color mFlashColor = new Color(1, 1, 1, 0.8f);

    public Vector2 Size { get; protected set; } = Vector2.zero;

    /// <summary>
    /// Slow-pulse threshold. The critical check runs first, so any value at or below
    /// cCriticalHealthLevel never reaches this branch.
    /// </summary>
    public float LowHealthLevel = 0.3f;

    //=====================================
    // I N S T A N C E   M E T H O D S
    //=====================================
    public FPanelPlayer(string name) : base(name)
    {
        mCollider = new FUICollider(Name + ".Collider", false);
        mCollider.SetParent(this);

        mBackground = new FSlicedSprite(Name + ".Background", "BlackSquare.png");
        mBackground.SetParent(this);

        mPortraitNode = new FNode(Name + ".PortraitNode");
        mPortraitNode.SetParent(this);

        mPortraitButton = new FPanelPlayerPortraitButton(Name + ".PortraitButton", this);
        mPortraitButton.SetParent(mPortraitNode);
        mPortraitButton.SetBackground("BlackSquare.png");

        mSwapGlyph = new FSprite(Name + ".SwapGlyph", "BlackSquare.png");
        mSwapGlyph.SetParent(mPortraitButton);

        mSwapLabel = new FLabel(Name + ".SwapLabel", "DefaultStyle", "", 20.0f, true);
        mSwapLabel.Color = FColorNames.Get("UI.Hotkey");
        mSwapLabel.Justify(Sides.Left, Sides.Bottom);
        mSwapLabel.SetParent(mPortraitButton);

        mPortraitBorder = new FSlicedSprite(Name + ".PortraitBorder", "PlayerPanelOverlayBorder.png");
        mPortraitBorder.SetParent(mPortraitNode);
        mPortraitBorder.ExpandToFill(mPortraitNode);

        mHealthNode = new FNode(Name + ".HealthNode");
        mHealthNode.SetParent(this);

        mHealthBar = new FUIProgressBar(Name + ".HealthBar", "BlackSquare.png", "PlayerPanelHealthForeground.png", false, false, false);
        mHealthBar.SetInternalMargins(0, 0, 0, 0);
        mHealthBar.SetParent(mHealthNode);

        // Layout divides the stack width by mPowerSprites.Count, so changing this count resizes
        // every pip.
        int numPowerSprites = 5;
        mPowerStack = new FNodeStack(Name + ".PowerStack", FNodeStack.Modes.Horizontal, 8.0f);
        mPowerStack.SetParent(mHealthNode);
        for (int i = 0; i < numPowerSprites; ++i)
        {
            var powerSprite = new FSlicedSprite(Name + ".PowerSprite" + i, "PowerUseOff.png");
            mPowerSprites.Add(powerSprite);
        }

        mHealthNodeOverlay = new FSlicedSprite(Name + ".HealthNodeOverlay", "PlayerPanelOverlayHealth.png");
        mHealthNodeOverlay.SetParent(mHealthNode);
        mHealthNodeOverlay.ExpandToFill(mHealthNode);

        // Both consumable buttons start parented here, but SetData unparents them for any mode
        // other than Human.
        mMedkitButton = new FPanelPlayerConsumableButton(this, Name + ".MedkitButton", 48 - 18, null, "PlayerPanelMedkit.png", HandleMedkitButton, "Hover.Medkit");
        mMedkitButton.SetParent(this);

        mCokeButton = new FPanelPlayerConsumableButton(this, Name + ".CokeButton", 48 - 14, null, "PlayerPanelCoke.png", HandleCoffeeButton, "Hover.Coke");
        mCokeButton.SetParent(this);

        mJoinLabel = new FLabel(Name + ".JoinLabel", "DefaultStyle", "", 36.0f, true);
        mJoinLabel.SetParent(this);

        // Powers:
        mPowerPanel = new FPanelPowers(Name + ".Powers");
        mPowerPanel.SetParent(this);
        
        // Buddy commands:
        mPanelBuddyCommands = new FPanelBuddyCommands(Name + ".BuddyCommands");
        mPanelBuddyCommands.SetParent(this);
    }

    /// <summary>
    /// Rebuilds the panel for a unit. If unit is null, only RewiredPlayer and UnitID change and the
    /// method returns before mode, widgets or layout are touched, so the panel keeps its previous
    /// look. ResetAll calls this again on each subscribed input event with freshly looked-up units.
    /// </summary>
    public void SetData(Rewired.Player rewiredPlayer, FUnit unit, FUnit buddyUnit, bool leftSide)
    {
        RewiredPlayer = rewiredPlayer;

        if (unit == null)
        {
            UnitID = -1;
            return;
        }

        UnitID = unit.ID;
        // A non-buddy unit is Human, a buddy carrying the escort tag is Escort, and any other
        // buddy is Buddy.
        if (!unit.IsBuddy())
        {
            Mode = FPanelPlayer.Modes.Human;
        }
        else if (unit.IsTag(FSimTagManager.EscortUnitTagID))
        {
            Mode = FPanelPlayer.Modes.Escort;
        }
        else
        {
            Mode = FPanelPlayer.Modes.Buddy;
        }

        if(buddyUnit != null)
        {
            BuddyUnitID = buddyUnit.ID;
        }
        else
        {
            BuddyUnitID = -1;
        }

        LeftSide = leftSide;

        mPortraitButton.SetBackground(unit.ProtoUnit.Icon);
        mPortraitButton.SetBackgroundFlipX(!LeftSide);

        // Stays empty in gamepad mode, in Escort mode and when the cycle hint is hidden. That
        // emptiness later decides that the portrait tooltip is destroyed rather than allocated.
        string switchKeyboardHotkey = "";
        // In gamepad or Escort mode the text label is hidden, and only a Human panel shows the
        // controller glyph.
        if (FInputManager.GamepadMode || Mode == Modes.Escort)
        {
            mSwapLabel.Unparent();
            if (Mode == Modes.Human)
            {
                mSwapGlyph.SetSprite(FInputManager.Instance.GetSmallGlyph(24, RewiredPlayer));
                mSwapGlyph.SetParent(mPortraitButton);
            }
            else
            {
                mSwapGlyph.Unparent();
            }
        }
        else
        {
            mSwapGlyph.Unparent();

            var swapText = "";
            bool shouldShowSwap = true;
            if (Mode == Modes.Human)
            {
                // With two or fewer unlocked characters, the Human panel hides the cycle hint and
                // leaves the hotkey empty. If PlayerMeta or its list is null, the hint is shown.
                if (FApp.PlayerMeta != null && FApp.PlayerMeta.UnlockedPlayerCharacters != null && FApp.PlayerMeta.UnlockedPlayerCharacters.Count <= 2)
                {
                    shouldShowSwap = false;
                }
                else
                {
                    swapText = FLoc.GetString("CycleButton");
                    switchKeyboardHotkey = FInputManager.Instance.GetKeyboardHotkey(24);
                }
            }
            else
            {
                swapText = FLoc.GetString("SwapButton");
                switchKeyboardHotkey = FInputManager.Instance.GetKeyboardHotkey(31);
            }
            // The value from GetKeyboardHotkey is passed through FLoc.GetString before it is shown
            // or put into a tooltip.
            if (!string.IsNullOrEmpty(switchKeyboardHotkey))
                switchKeyboardHotkey = FLoc.GetString(switchKeyboardHotkey);

            // Mobile shows the localized word, and other platforms show the key text.
            if (FApp.OnMobile())
                mSwapLabel.Text = swapText;
            else
                mSwapLabel.Text = switchKeyboardHotkey;

            if (shouldShowSwap)
                mSwapLabel.SetParent(mPortraitButton);
            else
                mSwapLabel.Unparent();
        }

        // Tooltips appear only for keyboard play off mobile with a non-empty hotkey. An existing
        // tooltip is kept rather than rebuilt, so it keeps the text it was allocated with. Escort
        // panels always reach the else branch, because their hotkey text is never set.
        if(!FInputManager.GamepadMode && !FApp.OnMobile() && !string.IsNullOrEmpty(switchKeyboardHotkey))
        {
            // Player
            if(Mode == Modes.Human)
            {
                if (!mPortraitButton.Collider.HasTooltip)
                {
                    mPortraitButton.Collider.AllocateTooltip(FUITooltip.TooltipStyle.SimpleWindow, OuterDock.TopLeft, HorizSide.Left, FLoc.Format("Hover.Cycle", switchKeyboardHotkey));
                }
            }
            // AI companion
            else if(Mode == Modes.Buddy && !mPortraitButton.Collider.HasTooltip)
            {
                mPortraitButton.Collider.AllocateTooltip(FUITooltip.TooltipStyle.SimpleWindow, OuterDock.TopRight, HorizSide.Right, FLoc.Format("Hover.Swap", switchKeyboardHotkey));
            }

        }
        else
        {
            mPortraitButton.Collider.DestroyTooltip();
        }

        mMedkitButton.SetRewiredPlayer(RewiredPlayer);
        mCokeButton.SetRewiredPlayer(RewiredPlayer);

        // Consumable buttons exist only on a Human panel; they still receive the player, whatever
        // the mode.
        if(Mode != FPanelPlayer.Modes.Human)
        {
            mMedkitButton.Unparent();
            mCokeButton.Unparent();
        }
        else
        {
            mMedkitButton.SetParent(this);
            mCokeButton.SetParent(this);
        }

        // Human shows the powers panel off mobile. Buddy always receives command data, but it is
        // shown only off mobile. Escort shows neither panel.
        if(Mode == FPanelPlayer.Modes.Human)
        {
            if (!FApp.OnMobile())
            {
                mPowerPanel.SetData(unit, buddyUnit);
                mPowerPanel.SetParent(this);
            }
            else
            {
                mPowerPanel.Unparent();
            }
            mPanelBuddyCommands.Unparent();
        }
        else if(Mode == FPanelPlayer.Modes.Buddy)
        {
            mPowerPanel.Unparent();
            mPanelBuddyCommands.SetData(unit);
            if (!FApp.OnMobile())
            {
                mPanelBuddyCommands.SetParent(this);
            }
            else
            {
                mPanelBuddyCommands.Unparent();
            }
        }
        else if(Mode == FPanelPlayer.Modes.Escort)
        {
            mPowerPanel.Unparent();
            mPanelBuddyCommands.Unparent();
        }

        // The join prompt is considered only in gamepad mode on a non-Human panel. The input
        // device checked is always the second human player's, whichever panel this is.
        if (FInputManager.GamepadMode && Mode != FPanelPlayer.Modes.Human)
        {
            mJoinLabel.SetOwnerPlayerID(unit.PlayerID);

            FRewiredPlayer player = FInputManager.GetFRewiredPlayerFromRewiredPlayer(FInputManager.RewiredPlayerForHumanPlayerB);

            bool isInJoinState = Mode == Modes.Escort;
            bool playerHasEscortForUnit = false;
            bool joinStateHasUnit = true;

            if (FApp.World.GetPlayer(FApp.World.CoopPlayerID) is FPlayer coopPlayer)
            {
                playerHasEscortForUnit = coopPlayer.EscortUnit != null;
            }
            
            // The prompt fits this panel only when Escort mode matches whether the coop player has
            // an escort. Escort with an escort gives true == true, so it is shown; Buddy with an
            // escort gives false == true, so it is hidden. If the coop lookup is not an FPlayer,
            // the flag stays false.
            joinStateHasUnit = (isInJoinState == playerHasEscortForUnit);

            // The prompt also needs that player to be unjoined and to have at least one joystick.
            if (!player.IsJoined && player.RewiredPlayer.controllers.joystickCount > 0 && joinStateHasUnit)
            {
                string joinLabel = FLoc.GetString("Join.P2.Prompt");
                // When the player with ID 3 controls a unit, the prompt names that unit instead of
                // using the generic text.
                FUnit buddy = FApp.World.GetPlayer(3).ControlUnit;
                if (buddy != null)
                    joinLabel = FLoc.Format("Join.ControlUnit.Prompt", buddy.ProtoUnit.VisibleName);

                mJoinLabel.Text = joinLabel;
                mJoinLabel.SetParent(this);
            }
            else
            {
                mJoinLabel.Unparent();
            }
        }
        else
        {
            mJoinLabel.Unparent();
        }

        // Counts refresh first and then the health bar without a flash. Layout reruns with the
        // stored Size so the widgets of the new mode get placed. Size is zero until a caller
        // passes a real size to Layout.
        UpdateData(true);
        UpdateHealthBar(false);
        Layout(Size);
        MarkDirtyRecursive();
    }

    /// <summary>
    /// Stores size so later SetData calls can reuse it. The height sets the square portrait, and
    /// the other pieces use fixed sizes.
    /// </summary>
    public void Layout(Vector2 size)
    {
        Size = size;

        Vector2 portraitSpriteSize = new Vector2(size.y, size.y);
        Vector2 portraitButtonSize = portraitSpriteSize;

        Vector2 swapGlyphSize = new Vector2(48, 48);
        Vector2 swapLabelSize = new Vector2(portraitSpriteSize.x - 16, 36);

        Vector2 healthNodeSize = new Vector2(260, 128);
        Vector2 healthSize = new Vector2(236, 68);
        Vector2 bigPowerSpriteSize = new Vector2(healthSize.x + 8, 16.0f);
        // Each pip width is the stack width split evenly minus the gap: 244 / 5 - 8 = 40.8.
        Vector2 davePowerSpriteSize = new Vector2(bigPowerSpriteSize.x / mPowerSprites.Count - 8.0f, 16.0f);
        Vector2 powerButtonSize = new Vector2(96, healthNodeSize.y);

        // For a height of 128 this gives 128 + 260 + 4 = 392. A Human panel adds (96 + 4) * 2 =
        // 200, for 592 in total.
        Vector2 foregroundSize = new Vector2(portraitSpriteSize.x + healthNodeSize.x + 4, size.y);

        if(Mode == Modes.Human)
        {
            foregroundSize.x += (powerButtonSize.x + 4) * 2;
        }

        Vector2 joinLabelSize = new Vector2(foregroundSize.x, 48);

        mPortraitButton.DockInside(mPortraitNode, InnerDock.MiddleCenter, portraitButtonSize);
        mSwapGlyph.DockInside(mPortraitButton, InnerDock.BottomLeft, swapGlyphSize, 3, 3);
        mSwapLabel.DockInside(mPortraitButton, InnerDock.BottomLeft, swapLabelSize, 11, 7);

        mMedkitButton.Layout(powerButtonSize);
        mCokeButton.Layout(powerButtonSize);

        mHealthBar.DockInside(mHealthNode, InnerDock.BottomCenter, healthSize, 0, 12);
        mPowerStack.DockOutside(mHealthBar, OuterDock.TopLeft, bigPowerSpriteSize, 0, 20);
        // The stack is cleared before the same pips are stacked again, since Layout runs on every
        // SetData.
        mPowerStack.ClearStack(false);
        for(int i = 0; i < mPowerSprites.Count; ++i)
        {
            mPowerStack.StackChild(mPowerSprites[i], davePowerSpriteSize);
        }

        // The child panels size themselves here, and their Size is read below when they are
        // docked.
        mPowerPanel.Layout();
        mPanelBuddyCommands.Layout();

        FNode leftNode = null;

        // Left side chains widgets rightward: portrait, medkit, health, coke, each 4 apart. The
        // right side mirrors this with negative offsets and puts coke next to the portrait.
        if (LeftSide)
        {
            mCollider.DockInside(this, InnerDock.MiddleLeft, foregroundSize);

            mBackground.DockInside(this, InnerDock.MiddleLeft, foregroundSize);
            mPortraitNode.DockInside(this, InnerDock.BottomLeft, portraitSpriteSize);

            leftNode = mPortraitNode;
            // leftNode tracks the last widget placed, so the health node follows the medkit only
            // on a Human panel and sits next to the portrait otherwise.
            if(Mode == Modes.Human)
            {
                mMedkitButton.DockOutside(leftNode, OuterDock.RightCenter, powerButtonSize, 4 + 0, 0);
                leftNode = mMedkitButton;
            }
            
            mHealthNode.DockOutside(leftNode, OuterDock.RightCenter, healthNodeSize, 4, 0);
            leftNode = mHealthNode;
            
            if(Mode == Modes.Human)
            {
                mCokeButton.DockOutside(leftNode, OuterDock.RightCenter, powerButtonSize, 4, 0);
            }

            if(Mode == Modes.Human)
            {
                mPowerPanel.DockOutside(mBackground, OuterDock.BottomRight, mPowerPanel.Size, 8, 0);
            }
            else
            {
                // In gamepad mode the buddy commands get 24 more offset than with keyboard.
                if(FInputManager.GamepadMode)
                    mPanelBuddyCommands.DockOutside(mBackground, OuterDock.BottomRight, mPanelBuddyCommands.Size, 24 + 8, 0);
                else
                    mPanelBuddyCommands.DockOutside(mBackground, OuterDock.BottomRight, mPanelBuddyCommands.Size, 8, 0);
            }

            mJoinLabel.JustificationX = Sides.Left;
            mJoinLabel.DockOutside(mBackground, OuterDock.BottomLeft, joinLabelSize, 0, 0);
        }
        else
        {
            mCollider.DockInside(this, InnerDock.MiddleRight, foregroundSize);

            mBackground.DockInside(this, InnerDock.MiddleRight, foregroundSize);

            mPortraitNode.DockInside(this, InnerDock.BottomRight, portraitSpriteSize);
            leftNode = mPortraitNode;
            if(Mode == Modes.Human)
            {
                mCokeButton.DockOutside(leftNode, OuterDock.LeftCenter, powerButtonSize, 0 - 4, 0);
                leftNode = mCokeButton;
            }
            mHealthNode.DockOutside(leftNode, OuterDock.LeftCenter, healthNodeSize, 0 - 4, 0);
            leftNode = mHealthNode;
            if(Mode == Modes.Human)
            {
                mMedkitButton.DockOutside(leftNode, OuterDock.LeftCenter, powerButtonSize, 0 - 4, 0);
            }

            if(Mode == Modes.Human)
            {
                mPowerPanel.DockOutside(mBackground, OuterDock.BottomLeft, mPowerPanel.Size, 0 - 8, 0);
            }
            else
            {
                if(FInputManager.GamepadMode)
                    mPanelBuddyCommands.DockOutside(mBackground, OuterDock.BottomLeft, mPanelBuddyCommands.Size, 0 - 24 - 8, 0);
                else
                    mPanelBuddyCommands.DockOutside(mBackground, OuterDock.BottomLeft, mPanelBuddyCommands.Size, 0 - 8, 0);
            }
            
            mJoinLabel.JustificationX = Sides.Right;
            mJoinLabel.DockOutside(mBackground, OuterDock.BottomRight, joinLabelSize, 0, 0);
        }
    }

    /// <summary>
    /// Each subscription here is removed in HandleRemovedFromStage. The closing ResetAll makes the
    /// panel match the current input state as soon as it is shown.
    /// </summary>
    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        Futile.Instance.AddSignalUpdate(HandleUpdate);

        FInputManager.AddOnInputModeChanged(ResetAllBool);
        FInputManager.AddOnPromptArtChanged(ResetAll);
        FInputManager.AddOnJoinStateChanged(ResetAll);
        FInputManager.AddOnControllerChanged(ResetAll);

        ResetAll();
    }

    /// <summary>
    /// Unsubscribes the same method groups that were added, so a removed panel no longer updates or
    /// rebuilds.
    /// </summary>
    public override void HandleRemovedFromStage()
    {
        Futile.Instance.RemoveSignalUpdate(HandleUpdate);

        FInputManager.RemoveOnInputModeChanged(ResetAllBool);
        FInputManager.RemoveOnPromptArtChanged(ResetAll);
        FInputManager.RemoveOnJoinStateChanged(ResetAll);
        FInputManager.RemoveOnControllerChanged(ResetAll);

        base.HandleRemovedFromStage();
    }

    /// <summary>
    /// Runs every frame while on stage, but refreshes only consumable counts and cooldowns; the
    /// health bar changes only through UpdateHealthBar.
    /// </summary>
    protected override void HandleUpdate()
    {
        base.HandleUpdate();
        UpdateData(false);
    }

    /// <summary>
    /// Returns without any change when there is no world or no unit. A unit without an inventory
    /// shows zero of both items, and both cooldown fractions come from the unit's player.
    /// </summary>
    protected void UpdateData(bool force)
    {
        if(FApp.World == null)
        {
            return;
        }

        FUnit unit = FApp.World.GetUnit(UnitID);
        if (unit == null)
        {
            return;
        }

        if(unit.Inventory == null)
        {
            mMedkitButton.SetCount(0);
            mCokeButton.SetCount(0);
        }
        else
        {
            int medkits = unit.Inventory.GetQuantity("Medkit");
            mMedkitButton.SetCount(medkits);
            int cokes = unit.Inventory.GetQuantity("CupOfCoffee");
            mCokeButton.SetCount(cokes);
        }
        mMedkitButton.SetCooldownPercentage(unit.Player.GetMedkitCooldownFractionRemaining());
        mCokeButton.SetCooldownPercentage(unit.Player.GetCoffeeCooldownFractionRemaining());
    }

    /// <summary>
    /// Matches the bool-taking signature of the input-mode event so that it can trigger ResetAll.
    /// </summary>
    protected void ResetAllBool(bool foo)
    {
        ResetAll();
    }

    /// <summary>
    /// Looks both units up again by their stored IDs and reruns SetData with the stored player and
    /// side. It does nothing without a world.
    /// </summary>
    public void ResetAll()
    {
        if(FApp.World == null)
        {
            return;
        }

        FUnit unit = FApp.World.GetUnit(UnitID);
        FUnit buddy = FApp.World.GetUnit(BuddyUnitID);

        SetData(RewiredPlayer, unit, buddy, LeftSide);
    }

    /// <summary>
    /// SetData calls this with false. doFlash matters only above LowHealthLevel, where neither
    /// pulse runs.
    /// </summary>
    public void UpdateHealthBar(bool doFlash)
    {
        if(FApp.World == null)
        {
            return;
        }

        FUnit unit = FApp.World.GetUnit(UnitID);
        if (unit == null)
        {
            return;
        }

        if(unit.Hitpoints > 0)
        {
            // A living unit's bar never looks empty: 0.02 health shows as 0.06, and only zero or
            // fewer hitpoints shows an empty bar.
            mHealthBar.SetPercentage(Mathf.Clamp(unit.HitpointPercentage, cCriticalHealthLevel, 1.0f));
        }
        else
        {
            mHealthBar.SetPercentage(0.0f);
        }


        // Checked in order: critical, then low, then above low. Above low, any running pulse
        // stops, and a flash plays if asked: the heal flash when health rose, the damage flash
        // when it fell or stayed the same.
        if(unit.HitpointPercentage <= cCriticalHealthLevel)
        {
            StartCricitalHealthPulsing(unit.HitpointPercentage * 100.0f);
        }
        else if(unit.HitpointPercentage <= LowHealthLevel)
        {
            StartHealthPulsing();
        }
        else
        {
            StopHealthPulsing();

            if (doFlash)
            {
                if(unit.HitpointPercentage > mPreviousHealthPercent)
                {
                    UpHealthFlash();
                }
                else
                {
                    QuickHealthFlash();
                }
            }
        }

        // Stored after the flash choice, so the next call compares against this value.
        mPreviousHealthPercent = unit.HitpointPercentage;

        // Power sprites:
        for(int i = 0; i < mPowerSprites.Count; ++i)
        {
            // With Energy 3, pips 0 to 2 are on and pips 3 and 4 are off. Energy above 5 lights
            // all five.
            if(i < unit.Energy)
            {
                mPowerSprites[i].SetSprite("PowerUseOn.png");
            }
            else
            {
                mPowerSprites[i].SetSprite("PowerUseOff.png");
            }
        }
    }

    protected void StartHealthPulsing()
    {
        // Starts nothing without a world solo unit, and in that case a running critical pulse is
        // left as it is.
        var soloUnit = FApp.World?.SoloUnit;
        if (soloUnit == null)
            return;
        
        mCriticalHealthPulsing?.MarkForStoppage();
        mCriticalHealthPulsing = null;
        // The pulse is built once. Repeated calls while it runs do nothing, so calling this on
        // every health update does not restart it.
        if(mHealthPulsing == null)
        {
            mHealthBar.Foreground.AdditiveTintColor = mFlashBase;
            var tween = new FEntityActionSequence();

            var upPulse = new FEntityActionTweenPropertyToColor(cHealthUpPulseDuration, "AdditiveTintColor", mFlashColor, GoEaseType.SineIn);
            var downPulse = new FEntityActionTweenPropertyToColor(cHealthUpPulseDuration, "AdditiveTintColor", mFlashBase, GoEaseType.SineIn);

            tween.AddAction(upPulse);
            tween.AddAction(downPulse);

            mHealthPulsing = new FEntityActionRepeat(-1, tween);
            mHealthBar.Foreground.AddAction(mHealthPulsing);
        }
    }

    /// <summary>
    /// Unlike the slow pulse, this one is stopped and rebuilt on every call, so its speed follows
    /// the current health. It also starts nothing without a solo unit.
    /// </summary>
    protected void StartCricitalHealthPulsing(float percentage)
    {
        var soloUnit = FApp.World?.SoloUnit;
        if (soloUnit == null)
            return;
        
        mHealthPulsing?.MarkForStoppage();
        mHealthPulsing = null;
        if(mCriticalHealthPulsing != null)
        {
            mCriticalHealthPulsing.MarkForStoppage();
        }

        // percentage is health times 100, so 0 to 6 here. At 6 the duration is 2.0 and each half
        // lasts 0.6 / 2.0 = 0.3. At 0 it is 6.8, about 0.088 per half, so lower health pulses
        // faster.
        float duration = -0.8f * percentage + 6.8f;
        
        mHealthBar.Foreground.AdditiveTintColor = mFlashBase;
        var tween = new FEntityActionSequence();

        var upPulse = new FEntityActionTweenPropertyToColor(cHealthPulseDuration/duration, "AdditiveTintColor", mFlashColor, GoEaseType.SineIn);
        var downPulse = new FEntityActionTweenPropertyToColor(cHealthPulseDuration/duration, "AdditiveTintColor", mFlashBase, GoEaseType.SineIn);

        tween.AddAction(upPulse);
        tween.AddAction(downPulse);

        mCriticalHealthPulsing = new FEntityActionRepeat(-1, tween);
        mHealthBar.Foreground.AddAction(mCriticalHealthPulsing);
    }

    /// <summary>
    /// Stops whichever pulse runs and clears both fields, so the next start builds a new action.
    /// </summary>
    protected void StopHealthPulsing()
    {
        if(mCriticalHealthPulsing != null)
        {
            mCriticalHealthPulsing.MarkForStoppage();
            mCriticalHealthPulsing = null;
        }
        if(mHealthPulsing != null)
        {
            mHealthPulsing.MarkForStoppage();
            mHealthPulsing = null;
        }
    }

    /// <summary>
    /// Damage flash: 0.2 easing up, then 0.2 easing back to no tint. It is added as a separate
    /// action next to any pulse.
    /// </summary>
    protected void QuickHealthFlash()
    {
        var tween = new FEntityActionSequence();
        var upPulse = new FEntityActionTweenPropertyToColor(cHealthQuickPulseDuration * 0.5f, "AdditiveTintColor", mFlashColor, GoEaseType.QuadIn);
        var downPulse = new FEntityActionTweenPropertyToColor(cHealthQuickPulseDuration * 0.5f, "AdditiveTintColor", mFlashBase, GoEaseType.QuadOut);


        tween.AddAction(upPulse);
        tween.AddAction(downPulse);

        mHealthBar.Foreground.AddAction(tween);
    }

    /// <summary>
    /// Heal flash: 0.285 rising, then a 0.015 snap back, so it reads as a slow brightening.
    /// </summary>
    protected void UpHealthFlash()
    {
        var tween = new FEntityActionSequence();
        var upPulse = new FEntityActionTweenPropertyToColor(cHealthUpPulseDuration * 0.95f, "AdditiveTintColor", mFlashColor, GoEaseType.QuadIn);
        var downPulse = new FEntityActionTweenPropertyToColor(cHealthUpPulseDuration * 0.05f, "AdditiveTintColor", mFlashBase, GoEaseType.QuadOut);

        tween.AddAction(upPulse);
        tween.AddAction(downPulse);

        mHealthBar.Foreground.AddAction(tween);
    }

    /// <summary>
    /// Uses the unit's player's input device, not this panel's RewiredPlayer, and plays a success
    /// or fail sound depending on whether the world page used a medkit.
    /// </summary>
    protected void HandleMedkitButton(FUIButton button)
    {
        if(FApp.World == null || FApp.PageWorld == null)
        {
            return;
        }

        FUnit unit = FApp.World.GetUnit(UnitID);
        if (unit == null)
        {
            return;
        }

        bool result = FApp.PageWorld.TryUseMedkit(unit.Player.RewiredPlayer);

        if(result)
        {
            FApp.SoundManager.PlaySoundSet("UISuccess");
        }
        else
        {            
            FApp.SoundManager.PlaySoundSet("UIFail");
        }
    }

    /// <summary>
    /// Same flow as the medkit handler, but it tries to use coffee.
    /// </summary>
    protected void HandleCoffeeButton(FUIButton button)
    {
        if(FApp.World == null || FApp.PageWorld == null)
        {
            return;
        }

        FUnit unit = FApp.World.GetUnit(UnitID);
        if (unit == null)
        {
            return;
        }

        bool result = FApp.PageWorld.TryUseCoffee(unit.Player.RewiredPlayer);

        if(result)
        {
            FApp.SoundManager.PlaySoundSet("UISuccess");
        }
        else
        {
            FApp.SoundManager.PlaySoundSet("UIFail");
        }
    }

    /// <summary>
    /// Forwards to the powers panel, which is built in the constructor whether or not it is shown.
    /// </summary>
    public void AttachPowerUIEffect(FPanelPowers.PowerIndex index, FUIEffect effect)
    {
        mPowerPanel.AttachUIEffect(index, effect);
    }

    public enum CoopMode
    {
        None,
        Solo,
        Coop
    }

    /// <summary>
    /// Stays None until the first SyncCoop call.
    /// </summary>
    protected CoopMode mCoopMode;

    /// <summary>
    /// The first call always resets the powers panel and records the mode. Later calls reset it
    /// only when the coop flag changes, so repeated calls with the same value do nothing.
    /// </summary>
    public void SyncCoop(bool on)
    {
        bool previousCoop = mCoopMode == CoopMode.Coop;
        bool newCoopTriggered = false;

        if(mCoopMode == CoopMode.None || previousCoop != on)
        {
            newCoopTriggered = true;
        }

        if (newCoopTriggered)
        {
            mPowerPanel.ResetAll();

            if (on) mCoopMode = CoopMode.Coop;
            else mCoopMode = CoopMode.Solo;
        }
    }
}
