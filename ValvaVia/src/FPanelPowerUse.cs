/*
 * Shows a row of power-use icons under a title on a sliced background, one icon per possible use,
 * lit or dimmed to match the solo unit's Energy. The constructor builds every icon up front, but
 * the icons are only placed in the horizontal stack by Layout, which also sizes the parts and
 * forces a refresh. While the panel is on stage, each frame update calls UpdateData without
 * forcing, so the icons keep following the current Energy value.
 */
using System.Collections.Generic;
using UnityEngine;

public class FPanelPowerUse : FNode
{
    protected FLabel mTitle;
    protected FSlicedSprite mBackground;
    protected FNodeStack mStack;
    protected List<FSprite> mUseSprites = new List<FSprite>();

    protected int mLastUseCount = -1;
    protected Vector2 mUseSpriteSize = Vector2.zero;

    public Vector2 Size { get; protected set; } = Vector2.zero;

    public FPanelPowerUse(string name, int maxUses) : base(name)
    {
        mBackground = new FSlicedSprite(Name + ".Background", "Dialog001.png");
        mBackground.SetParent(this);

        mTitle = new FLabel(Name + ".Title", "DefaultStyle", FLoc.GetString("PanelPowerUse.Title"), 36f, true, true);
        mTitle.Color = FColorNames.Get("UI.Title");
        mTitle.SetParent(this);

        mStack = new FNodeStack(Name + ".Stack", FNodeStack.Modes.Horizontal);
        mStack.SetParent(this);

        // maxUses fixes the icon count for the panel's lifetime; with zero or a negative value the
        // loop adds no icons and the row stays empty.
        for (int i = 0; i < maxUses; i++)
        {
            FSprite useSprite = new FSprite(Name + ".UseSprite" + i, "IconPowerUse.64.png");
            mUseSprites.Add(useSprite);
        }
    }

    public void Layout(Vector2 size)
    {
        Size = size;

        // Example: with size (400, 120), the title is 384 by 42 and each icon is square at 120 -
        // 42 - 24 = 54, so the stack is 384 by 54.
        int margin = 8;
        Vector2 titleSize = new Vector2(size.x - margin * 2, 42f);
        mUseSpriteSize = new Vector2(size.y - titleSize.y - margin * 3, size.y - titleSize.y - margin * 3);
        Vector2 stackSize = new Vector2(size.x - margin * 2, mUseSpriteSize.y);

        mBackground.DockInside(this, FNode.InnerDock.Center, Size);
        mTitle.DockInside(this, FNode.InnerDock.Top, titleSize, 0f, -margin);
        mStack.DockInside(this, FNode.InnerDock.Bottom, stackSize, 0f, margin);

        // The stack is cleared first so each Layout call rebuilds the row from mUseSprites at the
        // new icon size.
        mStack.ClearStack(false);
        for (int i = 0; i < mUseSprites.Count; i++)
        {
            mStack.StackChild(mUseSprites[i], mUseSpriteSize);
        }

        // Forcing the refresh bypasses the early return on mLastUseCount, so the icons match
        // Energy as soon as they are laid out.
        UpdateData(true);
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
        // The per-frame hook is registered only while on stage, and HandleRemovedFromStage removes
        // it, so off-stage panels never poll.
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

        UpdateData(false);
    }

    protected void UpdateData(bool force)
    {
        // If the world, solo unit or its inventory is missing, the icons keep whatever state they
        // last had.
        if (FApp.World == null || FApp.World.SoloUnit == null || FApp.World.SoloUnit.Inventory == null)
        {
            return;
        }

        int ammo = FApp.World.SoloUnit.Energy;

        if (ammo == mLastUseCount && force == false)
        {
            return;
        }

        // Icons with an index below Energy are lit and the rest dimmed. For example, Energy 2 with
        // four icons lights 0 and 1 and dims 2 and 3; a negative Energy dims all, and one above
        // the count lights all.
        for (int i = 0; i < mUseSprites.Count; i++)
        {
            if (i < ammo)
            {
                mUseSprites[i].SetSprite("IconPowerUse.64.png");
            }
            else
            {
                mUseSprites[i].SetSprite("IconPowerUseOff.64.png");
            }
        }
    }
}
