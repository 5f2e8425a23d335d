/*
 * Shows a unit's power controls in one of two forms: four power nodes arranged in a diamond for
 * gamepad play, or a centred row of attack, ability and block buttons for mouse play. SetData
 * records the unit and buddy IDs, decides which of the two subtrees is parented, and fills each
 * power node and button from the unit's ProtoUnit strings and icons. It may swap the attack and
 * block nodes, then calls Layout, which sizes and docks whichever form is active. When the input
 * mode or prompt art changes, and each time the panel is added to stage, ResetAll looks the units
 * up again by the stored IDs and reruns SetData. AttachUIEffect routes an effect to a node by
 * PowerIndex, allowing for the swap.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FPanelPowers : FNode
{
    /// <summary>
    /// Apart from Invalid, these values double as mPowerNodes slots in AttachUIEffect (Attack 0,
    /// Special 1, Block 2, BuddySpecial 3); Layout hides nodes whose InputIndex is Invalid.
    /// </summary>
    public enum PowerIndex
    {
        Invalid = -1,
        Attack,
        Special,
        Block,
        BuddySpecial,
    }

    /// <summary>
    /// SetData parents at most one of the gamepad and mouse nodes at a time, and on mobile without
    /// a gamepad it parents neither.
    /// </summary>
    protected FNode mGamepadNode;
    protected FNode mMouseNode;
    protected FNodeStack mButtonStack;
    protected FUIButton mAttackButton;
    protected FSprite mAttackButtonGlyph;
    protected FUIButton mAbilityButton;
    protected FSprite mAbilityButtonGlyph;
    protected FUIButton mBlockButton;
    protected FLabel mBlockButtonGlyphLabel;

    /// <summary>
    /// Holds four nodes in PowerIndex order until a layout-1 swap in SetData exchanges entries 0
    /// and 2.
    /// </summary>
    protected List<FNodePower> mPowerNodes = new List<FNodePower>();
    protected bool mAttackBlockSwapped = false;
    /// <summary>
    /// The list order is the left-to-right order in which Layout stacks the buttons: attack,
    /// ability, block.
    /// </summary>
    protected List<FUIButton> mButtons = new List<FUIButton>();

    public Vector2 Size { get; protected set; } = Vector2.zero;
    /// <summary>
    /// Both IDs are -1 when no unit is set; ResetAll uses them to fetch the units again.
    /// </summary>
    public int UnitID { get; protected set; } = -1;
    public int BuddyUnitID { get; protected set; } = -1;

    public FPanelPowers(string name) : base(name)
    {
        // Gamepad
        mGamepadNode = new FNode(Name + ".GamepadNode");
        mGamepadNode.SetParent(this);
        for (int i = 0; i < 4; i++)
        {
            FNodePower powerNode = new FNodePower(Name + ".PowerNode." + i, "BlackSquare.png");
            mPowerNodes.Add(powerNode);
            powerNode.SetParent(mGamepadNode);
        }

        // Mouse
        mMouseNode = new FNode(Name + ".MouseNode");
        mMouseNode.SetParent(this);

        mButtonStack = new FNodeStack(Name + ".ButtonStack", FNodeStack.Modes.HorizCenter, 8f);
        mButtonStack.SetParent(mMouseNode);

        mAttackButton = new FUIButton(Name + ".AttackButton");
        mAttackButton.SetBackground("BlackSquare.png");
        mAttackButton.SetForeground("IconDisabledFrame.png", true);
        // The attack and ability buttons get no tap or release handlers here; only the block
        // button is wired to input.
        mAttackButton.Disable(false);
        mButtons.Add(mAttackButton);

        mAttackButtonGlyph = new FSprite(Name + ".AttackGlyph", "MouseButton0.png");
        mAttackButtonGlyph.SetParent(mAttackButton);

        mAbilityButton = new FUIButton(Name + ".AbilityButton");
        mAbilityButton.SetBackground("BlackSquare.png");
        mAbilityButton.SetForeground("IconDisabledFrame.png", true);
        mAbilityButton.Disable(false);
        mButtons.Add(mAbilityButton);

        mAbilityButtonGlyph = new FSprite(Name + ".AbilityGlyph", "MouseButton1.png");
        mAbilityButtonGlyph.SetParent(mAbilityButton);

        mBlockButton = new FUIButton(Name + ".BlockButton");
        // A tap starts a block and the release ends it; both are forwarded to the page world.
        mBlockButton.AddHandleTap(HandleButtonBlockStart);
        mBlockButton.AddHandleRelease(HandleButtonBlockEnd);
        mBlockButton.SetBackground("ButtonBlock.png");
        mButtons.Add(mBlockButton);
        
        mBlockButtonGlyphLabel = new FLabel(Name + ".BlockButtonHotkeyLabel", "DefaultStyle", FLoc.GetString("Alias.Hotkey.Block"), 20f, true, true);
        mBlockButtonGlyphLabel.Color = FColorNames.Get("UI.Hotkey");
        mBlockButtonGlyphLabel.SetParent(mBlockButton);
        mBlockButtonGlyphLabel.Justify(FNode.Sides.Left, FNode.Sides.Bottom);

        // The block tooltip is built once here, while the attack and ability tooltips are rebuilt
        // on every SetData call.
        mBlockButton.Collider.AllocateTooltip(FUITooltip.TooltipStyle.Dark, FNode.OuterDock.Top, FNode.HorizSide.Left, FLoc.Format("Hover.Block", FLoc.GetString("Alias.Hotkey.Block")));
    }

    public void SetData(FUnit unit, FUnit buddyUnit)
    {
        // The buddy ID is updated even when unit is null.
        if (buddyUnit == null)
        {
            BuddyUnitID = -1;
        }
        else
        {
            BuddyUnitID = buddyUnit.ID;
        }

        // With a null unit only UnitID is reset, so the nodes, buttons, visibility and layout keep
        // their previous state and Layout is not called.
        if (unit == null)
        {
            UnitID = -1;
        }
        else
        {
            UnitID = unit.ID;

            SetOwnerPlayerID(unit.PlayerID);

            // Gamepad mode shows the diamond, a non-mobile platform without a gamepad shows the
            // mouse buttons, and mobile without a gamepad shows neither.
            if (FInputManager.GamepadMode == true)
            {
                mGamepadNode.SetParent(this);
                mMouseNode.Unparent();
            }
            else if (FApp.OnMobile() == false)
            {
                mGamepadNode.Unparent();
                mMouseNode.SetParent(this);
            }
            else
            {
                mGamepadNode.Unparent();
                mMouseNode.Unparent();
            }

            string buddySpecial = "";
            if (buddyUnit != null && string.IsNullOrEmpty(buddyUnit.ProtoUnit.AbilityStringID) == false)
            {
                buddySpecial = FLoc.GetString(buddyUnit.ProtoUnit.AbilityStringID);
            }

            // A missing buddy or buddy ability marks slot 3 Invalid but still gives it the generic
            // label.
            if (string.IsNullOrEmpty(buddySpecial) == false)
            {
                mPowerNodes[3].SetData(unit, 28, PowerIndex.BuddySpecial, "ButtonPowerBorder.png", buddySpecial, true);
            }
            else
            {
                mPowerNodes[3].SetData(unit, 28, PowerIndex.Invalid, "ButtonPowerBorder.png", FLoc.GetString("Controller.Action.BuddySpecial"), true);
            }

            // Only units with the player character tag get a live block node; other units get an
            // Invalid, unlabelled one.
            if (unit.IsTag(FSimTagManager.PlayerCharacterTagID) == true)
            {
                mPowerNodes[2].SetData(unit, 39, PowerIndex.Block, "ButtonPowerBorder.png", FLoc.GetString("ProtoUnit.VisibleName.Block"), true);
            }
            else
            {
                mPowerNodes[2].SetData(unit, 39, PowerIndex.Invalid, "ButtonPowerBorder.png", "", false);
            }

            string special = "";
            if (string.IsNullOrEmpty(unit.ProtoUnit.AbilityStringID) == false)
            {
                special = FLoc.GetString(unit.ProtoUnit.AbilityStringID);
            }

            // The old tooltip is removed first, so a unit without a special ability does not keep
            // the previous unit's ability text.
            mAbilityButton.Collider.DestroyTooltip();
            if (string.IsNullOrEmpty(special) == false)
            {
                mPowerNodes[1].SetData(unit, 29, PowerIndex.Special, "ButtonPowerBorder.png", special, true);
                mAbilityButton.Collider.AllocateTooltip(FUITooltip.TooltipStyle.Dark, FNode.OuterDock.Top, FNode.HorizSide.Left, FLoc.Format("Hover.Ability", special, FLoc.GetString("Alias.Hotkey.Special")));
            }
            else
            {
                mPowerNodes[1].SetData(unit, 29, PowerIndex.Invalid, "ButtonPowerBorder.png", "", false);
            }
           
            // Without an ability icon, the button falls back to the plain black square.
            if (string.IsNullOrEmpty(unit.ProtoUnit.AbilityIcon) == false)
            {
                mAbilityButton.SetBackground(unit.ProtoUnit.AbilityIcon);
            }
            else
            {
                mAbilityButton.SetBackground("BlackSquare.png");
            }

            string attack = "";
            if (string.IsNullOrEmpty(unit.ProtoUnit.AttackStringID) == false)
            {
                attack = FLoc.GetString(unit.ProtoUnit.AttackStringID);
            }
            
            // The attack tooltip is cleared and rebuilt in the same way as the ability tooltip
            // above.
            mAttackButton.Collider.DestroyTooltip();
            if (string.IsNullOrEmpty(attack) == false)
            {
                mPowerNodes[0].SetData(unit, 8, PowerIndex.Attack, "ButtonPowerBorder.png", attack, true);
                mAttackButton.Collider.AllocateTooltip(FUITooltip.TooltipStyle.Dark, FNode.OuterDock.Top, FNode.HorizSide.Left, FLoc.Format("Hover.Attack", attack, FLoc.GetString("Alias.Hotkey.Interact")));
            }
            else
            {
                // With no attack string, the node is marked Invalid, so Layout hides it, but it
                // still carries the generic attack name.
                mPowerNodes[0].SetData(unit, 8, PowerIndex.Invalid, "ButtonPowerBorder.png", FLoc.GetString("ProtoUnit.VisibleName.Attack"), true);
            }

            if (string.IsNullOrEmpty(unit.ProtoUnit.AttackIcon) == false)
            {
                mAttackButton.SetBackground(unit.ProtoUnit.AttackIcon);
            }
            else
            {
                mAttackButton.SetBackground("BlackSquare.png");
            }

            FRewiredPlayer player = unit.GetFRewiredPlayer();
            // Layout 1 swaps the attack and block nodes, so they trade docking slots in the
            // gamepad layout. The swap acts on the list itself, so each SetData call flips it
            // again; after the swap, slots 0 and 2 hold block and attack, so AttachUIEffect
            // maps those two indices across.
            mAttackBlockSwapped = player != null && player.LayoutID == 1;
            if (player != null && player.LayoutID == 1)
            {
                FNodePower tempNodePower = mPowerNodes[0];
                mPowerNodes[0] = mPowerNodes[2];
                mPowerNodes[2] = tempNodePower;
            }

            // Layout is reached only when a unit was supplied.
            Layout();
        }
    }

    public void Layout()
    {
        // Derived sizes: mouseSize is (96 + 8) * 3 = 312 by 128, and buttonLabelSize is 74 by 36.
        Vector2 powerSize = new Vector2(96f, 64f);
        Vector2 buttonSize = new Vector2(96f, 96f);
        Vector2 buttonGlyphSize = new Vector2(36f, 36f);
        Vector2 buttonLabelSize = new Vector2(buttonSize.x - 22, buttonGlyphSize.y);

        Vector2 padSize = new Vector2(232f, 132f);
        Vector2 mouseSize = new Vector2((powerSize.x + 8f) * 3, 128f);

        // By default, visibility follows whether SetData gave the node a real PowerIndex.
        for (int i = 0; i < mPowerNodes.Count; i++)
        {
            mPowerNodes[i].Layout(powerSize);
            if (mPowerNodes[i].InputIndex != PowerIndex.Invalid)
            {

                mPowerNodes[i].Visible = true;
            }
            else
            {
                mPowerNodes[i].Visible = false;
            }
        }


        // Slot 3 is overridden after the loop. In gamepad mode it shows unless co-op cameras are
        // active, even if it was marked Invalid, and in mouse mode it is always hidden.
        if (FInputManager.GamepadMode == true)
        {
            if (FApp.World != null)
            {
                mPowerNodes[3].Visible = !FApp.World.CoopCamerasActive;
            }
            else
            {
                mPowerNodes[3].Visible = true;
            }
        }
        else
        {
            mPowerNodes[3].Visible = false;
        }

        if (FInputManager.GamepadMode == true)
        {
            Size = padSize;
            mGamepadNode.DockInside(this, FNode.InnerDock.Center, Size);

            // Diamond positions: slot 0 bottom, 1 left, 2 right, 3 top. After a layout-1 swap,
            // block sits at the bottom and attack on the right.
            mPowerNodes[0].DockInside(mGamepadNode, FNode.InnerDock.Bottom, powerSize);
            mPowerNodes[1].DockInside(mGamepadNode, FNode.InnerDock.CenterLeft, powerSize);
            mPowerNodes[2].DockInside(mGamepadNode, FNode.InnerDock.CenterRight, powerSize);
            mPowerNodes[3].DockInside(mGamepadNode, FNode.InnerDock.Top, powerSize);
        }
        else
        {
            Size = mouseSize;
            mMouseNode.DockInside(this, FNode.InnerDock.Center, Size);

            mAttackButtonGlyph.DockInside(mAttackButton, FNode.InnerDock.BottomLeft, buttonGlyphSize, -4f);
            mAbilityButtonGlyph.DockInside(mAbilityButton, FNode.InnerDock.BottomLeft, buttonGlyphSize, -4f);
            mBlockButtonGlyphLabel.DockInside(mBlockButton, FNode.InnerDock.BottomLeft, buttonLabelSize, 11f, 7f);

            mButtonStack.DockInside(mMouseNode, FNode.InnerDock.Center, Size);
            // The stack is cleared and refilled on every mouse-mode Layout, so the buttons are
            // restacked at buttonSize each time.
            mButtonStack.ClearStack(false);
            for (int i = 0; i < mButtons.Count; i++)
            {
                mButtonStack.StackChild(mButtons[i], buttonSize);
            }
        }
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        Futile.Instance.AddSignalUpdate(HandleUpdate);
        FInputManager.AddOnInputModeChanged(OnInputModeChanged);
        FInputManager.AddOnPromptArtChanged(OnPromptArtChanged);
        // Calling the handler immediately rebuilds the panel for the current input mode, through
        // ResetAll, as soon as it appears.
        OnInputModeChanged(FInputManager.GamepadMode);
    }

    public override void HandleRemovedFromStage()
    {
        Futile.Instance.RemoveSignalUpdate(HandleUpdate);
        FInputManager.RemoveOnInputModeChanged(OnInputModeChanged);
        FInputManager.RemoveOnPromptArtChanged(OnPromptArtChanged);
        base.HandleRemovedFromStage();
    }

    /// <summary>
    /// Registered while on stage, but it adds nothing beyond the base update.
    /// </summary>
    protected override void HandleUpdate()
    {
        base.HandleUpdate();
    }

    protected void OnInputModeChanged(bool gamepad)
    {
        ResetAll();
    }

    protected void OnPromptArtChanged()
    {
        ResetAll();
    }

    /// <summary>
    /// If no world exists, nothing is refreshed. Otherwise both units are fetched by their stored
    /// IDs and passed through SetData again.
    /// </summary>
    public void ResetAll()
    {
        if (FApp.World != null)
        {
            SetData(FApp.World.GetUnit(UnitID), FApp.World.GetUnit(BuddyUnitID));
        }
    }
    
    /// <summary>
    /// When swapped, slot = 2 - slot maps Attack (0) to 2 and Block (2) to 0, matching the
    /// exchanged list entries. Special and BuddySpecial keep their own slots.
    /// </summary>
    public void AttachUIEffect(PowerIndex index, FUIEffect effect)
    {
        int slot = (int)index;
        if (mAttackBlockSwapped && (index == PowerIndex.Attack || index == PowerIndex.Block))
        {
            slot = 2 - slot;
        }
        mPowerNodes[slot].AttachUIEffect(effect);
    }

    /// <summary>
    /// The button and drag delta are ignored, and the page world receives null and zero instead.
    /// With no page world, the tap does nothing.
    /// </summary>
    public void HandleButtonBlockStart(FUIButton button, Vector2 d)
    {
        if (FApp.PageWorld == null)
        {
            return;
        }

        FApp.PageWorld.HandleButtonBlockStart(null, Vector2.zero);
    }

    /// <summary>
    /// The release mirrors the tap: it forwards a null button to the page world, or does nothing if
    /// there is none.
    /// </summary>
    public void HandleButtonBlockEnd(FUIButton button)
    {
        if (FApp.PageWorld == null)
        {
            return;
        }

        FApp.PageWorld.HandleButtonBlockEnd(null);
    }
}
