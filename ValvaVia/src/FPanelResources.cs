/*
 * HUD strip showing the player's count of each resource type flagged for the HUD. FPanelResources
 * creates one FPanelResourceEntry per such type and stacks them right-aligned. Each frame while on
 * stage it reads every quantity from the shared inventory by resource name and passes it to the
 * matching entry. Each entry clamps the value, flashes its label when the value rises, and formats
 * it either as money or as a zero-padded number.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FPanelResourceEntry : FNode
{
    public Vector2                   Size { get; protected set; }
    public FResourceType             ResourceType { get; protected set; }
    public string                    ResourceName
    {
        get
        {
            // A null type reads as an empty name.
            if (ResourceType == null)
                return "";
            return ResourceType.Name;
        }
    }

    protected FSprite mIcon;
    protected FLabel mCount;
    /// <summary>
    /// Stays -1 until the first SetCount, so the first value never triggers a flash.
    /// </summary>
    protected int mLastCount = -1;

    public FPanelResourceEntry(string name, FResourceType resourceType) : base(name)
    {
        ResourceType = resourceType;

        // Money-formatted resources get no icon, and Layout then gives the label the freed width.
        if (ResourceType.MoneyFormat == false)
        {
            mIcon = new FSprite(Name + ".Icon", resourceType.Icon);
            mIcon.SetParent(this);
        }

        mCount = new FLabel(Name + ".Count", "DefaultStyle", "0", 64.0f);
        mCount.Color = FColorNames.Get("White");
        mCount.JustificationX = FNode.Sides.Right;
        mCount.SetParent(this);
    }

    public void Layout(Vector2 size)
    {
        Size = size;
        float spacing = 8.0f;
        Vector2 iconSize = new Vector2(0.0f, 0.0f);

        // Dock the icon on the left
        if (mIcon != null)
        {
            // The icon is a square 8 smaller than the row height; a 192 by 64 row gives a 56 by 56
            // icon and a label 192 - 56 - 24 = 112 wide, or 168 wide without an icon.
            iconSize = new Vector2(size.y - spacing, size.y - spacing);
            mIcon.DockInside(this, InnerDock.Left, iconSize, spacing, 0);
        }

        // Dock the count label on the right
        Vector2 labelSize = new Vector2(size.x - iconSize.x - (spacing * 3.0f), size.y - spacing);
        mCount.DockInside(this, InnerDock.Right, labelSize, -spacing, 4.0f);
    }

    public void SetCount(int count)
    {
        // Nothing is shown for a null type. A negative DisplayMax means no cap, and the clamped
        // value is what gets stored in mLastCount.
        if (ResourceType == null)
            return;

        // Don't go over display max count for this resource
        if (ResourceType.DisplayMax >= 0 && count > ResourceType.DisplayMax)
            count = ResourceType.DisplayMax;

        // Flashes only on a rise from a known earlier value, and only for types with
        // IncrementFlash.
        if (mLastCount >= 0 && count > mLastCount && ResourceType.IncrementFlash)
        {
            // Seven 0.1 second alpha tweens alternating up and down, 0.7 seconds in all, ending at
            // alpha 1.
            FEntityActionSequence flashAction = new FEntityActionSequence(
                new FEntityAction[]
                {
                    new FEntityActionTweenPropertyToFloat(0.1f, "Alpha", 0.0f, 1.0f, GoEaseType.CircIn), new FEntityActionTweenPropertyToFloat(0.1f, "Alpha", 1.0f, 0.0f, GoEaseType.CircIn),
                    new FEntityActionTweenPropertyToFloat(0.1f, "Alpha", 0.0f, 1.0f, GoEaseType.CircIn), new FEntityActionTweenPropertyToFloat(0.1f, "Alpha", 1.0f, 0.0f, GoEaseType.CircIn),
                    new FEntityActionTweenPropertyToFloat(0.1f, "Alpha", 0.0f, 1.0f, GoEaseType.CircIn), new FEntityActionTweenPropertyToFloat(0.1f, "Alpha", 1.0f, 0.0f, GoEaseType.CircIn),
                    new FEntityActionTweenPropertyToFloat(0.1f, "Alpha", 0.0f, 1.0f, GoEaseType.CircIn)
                });

            // Finishing earlier actions first stops a new flash from overlapping one already
            // running.
            mCount.FinishAllActions();
            mCount.AddAction(flashAction);
        }

        // Non-money counts are left-padded to three digits, so 7 shows as "007" and 1234 stays
        // unchanged.
        if (ResourceType.MoneyFormat)
        {
            // The count is held in hundredths: 12345 shows as 123 and "45", and 5 as 0 and "05".
            int dollars = System.Convert.ToInt32(count / 100);
            int cents = System.Convert.ToInt32(count % 100);
            mCount.Text = FLoc.Format("Resource.MoneyFormat", dollars.ToString(), cents.ToString("D2"));
        }
        else
            mCount.Text = count.ToString().PadLeft(3, '0');

        mLastCount = count;
    }
}

public class FPanelResources : FNode
{
    public Vector2                           Size { get; protected set; }

    protected List<FPanelResourceEntry>      mResources = new List<FPanelResourceEntry>();
    protected FNodeStack                     mResourceStack;

    public FPanelResources(string name) : base(name)
    {
        mResourceStack = new FNodeStack(Name + ".ResourceStack", FNodeStack.Modes.RightAligned, 0.0f);
        mResourceStack.SetParent(this);

        // Create the resource panels
        for (int i = 0; i < FApp.ResourceManager.ResourceTypes.Count; ++i)
        {
            var resourceType = FApp.ResourceManager.ResourceTypes[i];
            // Entries follow ResourceManager order, skipping types not shown in the HUD.
            if (resourceType.ShowInHUD)
            {
                FPanelResourceEntry resource = new FPanelResourceEntry(Name + ".Resource." + resourceType.Name, resourceType);
                mResources.Add(resource);
            }
        }
    }

    public void Layout(Vector2 size)
    {
        Size = size;
        int spacing = 8;

        // Each entry is 192 wide and as tall as the strip, with 8 between entries.
        Vector2 resourceSize = new Vector2(192, size.y);
        Vector2 stackSize = size;

        // The stack is cleared and refilled on every Layout call.
        mResourceStack.ClearStack(false);
        mResourceStack.BetweenItemDefaultMargin = spacing;
        mResourceStack.DockInside(this, InnerDock.Left, stackSize, 0.0f, 0.0f);
        for (int i = 0; i < mResources.Count; ++i)
        {
            mResources[i].Layout(resourceSize);
            mResourceStack.StackChild(mResources[i], mResources[i].Size, Vector2.zero);
        }
    }

    public override void HandleAddedToStage()
    {
        // Removing before adding keeps a single registration if the panel is added to the stage
        // again.
        Futile.Instance.RemoveSignalUpdate(HandleUpdate);
        Futile.Instance.AddSignalUpdate(HandleUpdate);
        base.HandleAddedToStage();
    }

    public override void HandleRemovedFromStage()
    {
        Futile.Instance.RemoveSignalUpdate(HandleUpdate);
        base.HandleRemovedFromStage();
    }

    protected override void HandleUpdate()
    {
        if (FApp.PlayerMeta == null || FApp.PlayerMeta.SharedInventory == null)
            return;

        // Quantities are looked up by name every frame; change detection for the flash happens in
        // SetCount.
        for (int i = 0; i < mResources.Count; ++i)
        {
            int count = FApp.PlayerMeta.SharedInventory.GetQuantity(mResources[i].ResourceName);
            mResources[i].SetCount(count);
        }
    }
}
