/*
 * Represents one row of the resolution picker: a selectable button labelled with a width, height
 * and refresh rate, which reports its resolution back to the owning page. Releasing the button, or
 * selecting the item with Select(true), goes through HandleRelease to the page's SelectResolution
 * with the stored index and resolution. The IButtonSelectionInterface members all forward to the
 * inner button, so the page's selection node drives its highlight and prompts.
 */
using UnityEngine;

public class FResolutionPickerItem : FUIScrollListItem, IButtonSelectionInterface
{
    protected Resolution mResolution;
    protected FPageResolutionPicker mPageResolutionPickerParent;
    public int cTextSize = 36;
    protected int mIndex = -1;
    protected FUIButtonSelection mButton;

    public FResolutionPickerItem(FPageResolutionPicker parent, int index, Resolution resolution, bool current)
    {
        this.mPageResolutionPickerParent = parent;
        this.mIndex = index;
        this.mResolution = resolution;
        string label = FLoc.Format("Resolution.Resolution", (object) this.mResolution.width, (object) this.mResolution.height, (object)mResolution.refreshRate);
        this.mButton = AllocateButton(label, new System.Action<FUIButton>(this.HandleRelease));
        
        // The row matching the stored resolution gets the selected label colour; all other rows
        // get the unselected colour.
        if (current)
            this.mButton.SetLabelColor(FColorNames.Get("UI.SelectedButtonForeground"));
        else
            this.mButton.SetLabelColor(FColorNames.Get("UI.UnselectedButtonForeground"));
      
        
        
        this.mButton.SetBackground("Button001.png");
        this.mButton.SetParent((FNode) this);
        // The button fills the item, and the item takes the page's 550×100 size.
        this.mButton.ExpandToFill((FNode) this, 0.0f, 0.0f);
        
        mButton.PromptGlyphOffset = new Vector2(50, 0);
        
        this.ItemSize = parent.ItemSize;
       
        this.MarkDirtyRecursive();
    }

    public override void Layout()
    {
    }

    public override void SetParentContainerCollider(FUICollider parentCollider)
    {
    }
    
    protected void HandleRelease(FUICollider collider, FTouch touch)
    {
        if (mPageResolutionPickerParent != null)
            mPageResolutionPickerParent.SelectResolution(this.mIndex, this.mResolution);
    }

    public override void Select(bool v, bool force = false)
    {
        // Selecting an item with v true also activates it, so moving the selection onto a row
        // picks that resolution.
        base.Select(v, force);
        if (v)
            HandleRelease((FUIButton) null);
    }

    /// <summary>
    /// Release handler for the inner button; it forwards to the collider overload, which does
    /// nothing when there is no parent page.
    /// </summary>
    public void HandleRelease(FUIButton button)
    {
        HandleRelease((FUICollider) null, (FTouch) null);
    }
    
    public void OnInputModeChanged(bool gamepad)
    {
        mButton.OnInputModeChanged(gamepad);
    }
    
    /// <summary>
    /// The stringId passed in is already a formatted label. It is used both in the node name and
    /// directly as the button text, with no localisation lookup.
    /// </summary>
    public FUIButtonSelection AllocateButton(string stringId, System.Action<FUIButton> handler)
    {
        FUIButtonSelection button = new FUIButtonSelection("Button_" + stringId);
        button.SetBackground("Button001.png");
        button.SetForegroundColor(FColorNames.Get("UI.ButtonBase"));
        button.AddHandleRelease(handler);
        button.SetText(stringId, "DefaultStyle", (float) cTextSize, 8f);
        return button;
    }
    
    #region IButtonSelectionInterface
    
    public void SetSelected(bool selected)
    {
        mButton.SetSelected(selected);
    }

    public void SetColor(Color color)
    {
        mButton.SetColor(color);
    }

    public FNode GetParent()
    {
        return mButton.GetParent();
    }
    
    public FNode GetNode()
    {
        return mButton.GetNode();
    }
    public Vector3 GetPosition()
    {
        return mButton.GetPosition();
    }
    public void ShowPrompt()
    {
        mButton.ShowPrompt();
    }
    public void HidePrompt()
    {
        mButton.HidePrompt();
    }
    public void SetForegroundColor(Color color)
    {
        mButton.SetForegroundColor(color);
    }
    public void SetLabelColor(Color color)
    {
        mButton.SetLabelColor(color);
    }
    
    #endregion
    
}
