/*
 * A tile for the party panel that shows either a player character or an active trinket slot, as
 * chosen by Mode at construction. The constructor builds every child node once. UpdateData then
 * decides which children are attached, using SetParent and Unparent, based on the player's unlock
 * state or the trinket's proto unit. Layout docks the children against ItemSize. SetSelected
 * switches the selected look through visibility, and releasing the collider calls the callback
 * passed to the constructor. The IButtonSelectionInterface members let the button-selection logic
 * tint and locate the tile.
 */
using System;
using UnityEngine;
using ValvaVia;

public class FNodePartyCharacterItem : FUIScrollListItem, IButtonSelectionInterface {
    public enum Modes {
        None,
        Character,
        Trinket,
    }    
    public Modes Mode { get; protected set; }
    /// <summary>
    /// Starts locked until UpdateData recomputes it; trinket tiles are never locked.
    /// </summary>
    public bool Locked { get; protected set; } = true;
    /// <summary>
    /// Null for an empty trinket slot.
    /// </summary>
    public FProtoUnit ProtoUnit { get; protected set; }
    /// <summary>
    /// The party panel passes its running tile count here.
    /// </summary>
    public int Index { get; protected set; }
    /// <summary>
    /// Slot number among the active trinkets; the party panel passes 0 for character tiles.
    /// </summary>
    public int ActiveIndex { get; protected set; }
    /// <summary>
    /// Only read for trinket tiles, which are greyed while it is true.
    /// </summary>
    public bool Used { get; set; }
    
    protected FUICollider mCollider = null;
    protected FSlicedSprite mSelectedBackground = null;
    
    protected FSprite mLockedSprite = null;
    protected FSprite mUnlockedSprite = null;
    protected FSprite mKilledSprite = null;
    protected FLabel mSpriteLabel = null;
    protected FLabel mName = null;
    
    protected bool mSelected = false;
    
    protected Action<FNodePartyCharacterItem> mOnRelease = null;

    public FNodePartyCharacterItem(Modes mode, string name, FProtoUnit protoUnit, int index, int activeIndex, Action<FNodePartyCharacterItem> onRelease) {
        Mode = mode;
        Name = name;
        ProtoUnit = protoUnit;
        Index = index;
        ActiveIndex = activeIndex;
        
        if (onRelease != null) {
            mOnRelease += onRelease;
        }
        
        mCollider = new FUICollider(Name + ".Collider");
        mCollider.SetParent(this);
        mCollider.AddSignalRelease(HandleRelease);
        mCollider.ExpandToFill(this);
        
        mSelectedBackground = new FSlicedSprite(name + ".SelectedBackground", "ItemHighlight.png");
        mSelectedBackground.SetParent(this);
        mSelectedBackground.ExpandToFill(this);
        mSelectedBackground.Visible = false;
        
        mLockedSprite = new FSprite(Name + ".LockedSprite", "BlackSquare.png");
        mLockedSprite.SetParent(this);
        
        mUnlockedSprite = new FSprite(Name + ".UnlockedSprite", "BlackSquare.png");
        mUnlockedSprite.SetParent(this);

        mKilledSprite = new FSprite(Name + ".KilledSprite", "DeadPlayer.png");
        mKilledSprite.SetParent(this);
        
        mSpriteLabel = new FLabel(Name + ".IconLabel", "DefaultStyle", "", 36, false, true, true);
        mSpriteLabel.Color = FColorNames.Get("UI.Title");
        mSpriteLabel.SetParent(this);
        
        mName = new FLabel(Name + ".Name", "DefaultStyle", "", 36, true, true, false);
        mName.SetParent(this);
        
        // Fills in the content and starts unselected, so a new character tile hides its name and a
        // new trinket tile hides its highlight.
        UpdateData();
        SetSelected(false);
    }
    
    public override void SetParentContainerCollider(FUICollider parentCollider) {
		if (mCollider != null) {
			mCollider.SetParentContainerCollider(parentCollider);
		}
	}

    public void UpdateData() {
        if (Mode == Modes.Trinket) {
            UpdateDataTrinket();
        } else {
            UpdateDataCharacter();
        }
    }

    /// <summary>
    /// A character is unlocked only if the player's unlocked list contains its proto unit name.
    /// Locked characters show the locked icon with a placeholder name. In a new game plus they
    /// instead show their real name and the killed marker. Both icons fall back to a plain square
    /// when no player character entry matches.
    /// </summary>
    protected void UpdateDataCharacter() {
        Locked = true;
        if (FApp.PlayerMeta.UnlockedPlayerCharacters != null && FApp.PlayerMeta.UnlockedPlayerCharacters.Contains(ProtoUnit.Name)) {
            Locked = false;
        }
        
        FProtoPlayerCharacter protoPC = FMeta.PlayerCharacterManager.GetProtoPlayerCharacterByName(ProtoUnit.Name);
        if (protoPC == null) {
            mLockedSprite.SetSprite("BlackSquare.png");
            mUnlockedSprite.SetSprite("BlackSquare.png");
        } else {
            mLockedSprite.SetSprite(protoPC.LockedIcon);
            mUnlockedSprite.SetSprite(protoPC.UnlockedIcon);
        }

        if (Locked) {
            mLockedSprite.SetParent(this);
            mUnlockedSprite.Unparent();

            if (FApp.PlayerMeta.IsNewGamePlus) {
                mName.Text = ProtoUnit.VisibleName;
                mKilledSprite.SetParent(this);
            } else {
                mName.Text = FLoc.GetString("PageParty.LockedCharacter.Name");
                mKilledSprite.Unparent();
            }
        } else {
            mName.Text = ProtoUnit.VisibleName;
            
            mLockedSprite.Unparent();
            mUnlockedSprite.SetParent(this);
            
            mKilledSprite.Unparent();
        }
        
        mName.SetParent(this);
        
        mSpriteLabel.Unparent();
    }

    /// <summary>
    /// A trinket tile is never locked. With no proto unit it is an empty socket showing only a
    /// label. Otherwise it shows the trinket's inventory icon, or a grey square labelled with the
    /// trinket name when the atlas has no such icon.
    /// </summary>
    protected void UpdateDataTrinket() {
        Locked = false;

        mKilledSprite.Unparent();

        if (ProtoUnit == null) {
            mUnlockedSprite.Unparent();
            mName.Unparent();
            mLockedSprite.Unparent();
            mSpriteLabel.Unparent();
            mSpriteLabel.SetParent(this);
            
            int unused = 0;
            if (FApp.PlayerMeta != null && FApp.PlayerMeta.SharedInventory != null) {
                int active = FApp.PlayerMeta.GetActiveTrinketCount();
                // Spare trinkets are those owned but not equipped: with 5 in the shared inventory
                // and 3 active, the label reports 2.
                unused = FApp.PlayerMeta.SharedInventory.GetQuantityByTag(FSimTagManager.BaseTrinketTagID) - active;
                if (unused < 0) {
                    // just for safety
                    unused = 0;
                }
            }

            if (unused > 0) {
                mSpriteLabel.Text = FLoc.Format("PageParty.EmptyTrinketSocket.Count", unused);
                mSpriteLabel.Color = FColorNames.Get("UI.Detail");
            } else {
                mSpriteLabel.Text = FLoc.GetString("PageParty.EmptyTrinketSocket");
                mSpriteLabel.Color = FColorNames.Get("UI.TitleDark");
            }
            
            return;
        }

        // Checks the sprite atlas for the icon before assigning it.
        if (Futile.AtlasManager.GetElementWithName(ProtoUnit.InventoryIcon, true) == null) {
            mUnlockedSprite.SetParent(this);
            mUnlockedSprite.SetSprite("WhiteSquare.png");
            mUnlockedSprite.Color = FColorNames.Get("DarkGrey");
            
            mSpriteLabel.Unparent();
            mSpriteLabel.SetParent(this);
            mSpriteLabel.Text = ProtoUnit.VisibleName;
            mSpriteLabel.Color = FColorNames.Get("UI.Detail");
        } else {
            mUnlockedSprite.SetParent(this);
            mUnlockedSprite.SetSprite(ProtoUnit.InventoryIcon);
            
            mSpriteLabel.Unparent();
        }
        
        // The colour applies to the whole tile, so a used trinket is dimmed entirely.
        if (Used) {
            Color = FColorNames.Get("Grey");
        } else {
            Color = FColorNames.Get("White");

        }
        
        mName.Unparent();
        mLockedSprite.Unparent();
    }
    /// <summary>
    /// Sizes the children from ItemSize. The icon is a square of the tile's height, so a 128x256
    /// character tile gets a 256x256 icon. A trinket's own icon is fixed at 128x128, and its label
    /// spans the whole tile. The name strip is 42 high along the bottom, and the killed marker is
    /// 64x64 at the top left.
    /// </summary>
    public override void Layout() {
        Vector2 cNameSize = new Vector2(ItemSize.x, 42);
        Vector2 cIconSize = new Vector2(ItemSize.y, ItemSize.y);
        Vector2 cLockedSize = cIconSize;
        if (Mode == Modes.Trinket) {
            cLockedSize = new Vector2(128, 128);
        }
        
        mLockedSprite.DockInside(this, InnerDock.Center, cIconSize);
        if (Mode == Modes.Trinket) {
            mUnlockedSprite.DockInside(this, InnerDock.Center, cLockedSize);
            mSpriteLabel.DockInside(this, InnerDock.Center, ItemSize);
        } else {
            mUnlockedSprite.DockInside(this, InnerDock.Center, cLockedSize);
            mSpriteLabel.DockInside(this, InnerDock.Center, cLockedSize);
        }
        
        mKilledSprite.DockInside(this, InnerDock.TopLeft, 64, 64);
        
        mName.DockInside(this, InnerDock.Bottom, cNameSize);
    }

    public override void HandleAddedToStage() {
        base.HandleAddedToStage();
        
        FInputManager.AddOnInputModeChanged(OnInputModeChanged);
        OnInputModeChanged(FInputManager.GamepadMode);
    }
    public override void HandleRemovedFromStage() {
        FInputManager.RemoveOnInputModeChanged(OnInputModeChanged);
        
        base.HandleRemovedFromStage();
    }

    /// <summary>
    /// The sound plays on every release, but the callback runs only while the collider is still on
    /// stage and attached.
    /// </summary>
    protected void HandleRelease(FUICollider collider, FTouch touch) {
        FApp.SoundManager.PlaySoundSet("UIButton");
        
        if (!collider.OnStage || collider.Parent == null) {
            return;
        }
        
        if (mOnRelease != null) {
            mOnRelease(this);
        }
    }

    protected void OnInputModeChanged(bool gamepad) {
    }

    /// <summary>
    /// Character tiles show their name only while selected, and trinket tiles show the highlight
    /// background instead. Tiles in None mode do not change.
    /// </summary>
    public void SetSelected(bool v) {
        mSelected = v;

        if (Mode == Modes.Character) {
            if (mSelected) {
                mName.Visible = true;
            } else {
                mName.Visible = false;
            }
        } else if (Mode == Modes.Trinket) {
            if (mSelected) {
                mSelectedBackground.Visible = true;
            } else {
                mSelectedBackground.Visible = false;
            }
        }
    }
    
    //implement button selection interface
    public void SetColor(Color color) {
        // Tints the whole tile; foreground and label colours are not used.
        Color = color;
    }
    public void SetForegroundColor(Color color) {
        //ignored
    }
    public void SetLabelColor(Color color) {
        //ignored
    }

    public FNode GetParent() {
        return Parent;
    }

    public FNode GetNode() {
        return this;
    }

    public Vector3 GetPosition() {
        return Position;
    }
    public void ShowPrompt() {
        
    }

    public void HidePrompt() {
        
    }
}
