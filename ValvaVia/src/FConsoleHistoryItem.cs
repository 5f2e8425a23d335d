/*
 * One line of console history in a scroll list. It is drawn as a wrapped, fixed-width label whose
 * color depends on the history type. The constructor measures the wrapped text at the given width
 * to set ItemSize, so the item grows with each wrapped line and is zero high for empty text.
 * Layout, run once the item is in the list, indents output, warning and error lines further than
 * commands.
 */
using TorneVik;
using System;
using UnityEngine;

public class FConsoleHistoryItem : FUIScrollListItem
{
    public const float cHeight = 30.0f;
    public static readonly Vector2 cDefaultMargin = new Vector2(8.0f, 8.0f);

    /// <summary>
    /// Taken from the constructor's size.x. It serves both as the wrap width and as the item's
    /// width.
    /// </summary>
    protected readonly float cItemWidth;

    public static readonly Color cColorCommand = Color.white;
    public static readonly Color cColorSavedCommand = Color.grey;
    public static readonly Color cColorOutput = new Color(0.9f, 0.9f, 1.0f);
    public static readonly Color cColorWarning = Color.yellow;
    public static readonly Color cColorError = Color.red;

    protected FConsoleHistoryType mType;
    protected FLabel mTextDisplay;

    protected string mText = "";
    public string Text
    {
        get { return mText; }
    }

    public FConsoleHistoryType Type
    {
        get { return mType; }
    }

    public bool IsCommand
    {
        // True for commands typed now and for commands restored from save.
        get { return (mType == FConsoleHistoryType.Command || mType == FConsoleHistoryType.CommandFromSave); }
    }

    public FConsoleHistoryItem(Vector2 size, string text, FConsoleHistoryType textType)
    {
        this.cItemWidth = size.x;

        mType = textType;
        mText = text;

        // Create the text node.
        mTextDisplay = new FLabel("FixedWidth", string.Empty, 20);
        mTextDisplay.SetParent(this);

        mTextDisplay.JustificationX = FNode.Sides.Left;
        mTextDisplay.JustificationY = FNode.Sides.Top;

        mTextDisplay.Text = text;
        mTextDisplay.Color = GetItemTextColor(textType);

        mTextDisplay.Wrap = true;
        // With Wrap on, this clip width makes the label break lines at the item width, so
        // TextHeight below counts the wrapped lines.
        mTextDisplay.TextParams.ClipWidth = cItemWidth;

        float height = 0.0f;

        // Empty or null text leaves the height at zero, so the item takes no vertical space in the
        // list.
        if (string.IsNullOrEmpty(mTextDisplay.Text) == false)
        {
            height = mTextDisplay.TextHeight;
        }

        this.ItemSize = new Vector2(cItemWidth, height);
    }

    public override void SetParentContainerCollider(FUICollider parentCollider)
    {
    }

    // Called after the item has been added to the scroll list. Not required.
    public override void Layout()
    {
        float offset = cDefaultMargin.x;

        if (mType == FConsoleHistoryType.Output ||
            mType == FConsoleHistoryType.Warning ||
            mType == FConsoleHistoryType.Error)
        {
            // Example: with the 8 margin, commands start 8 in and output 28 in. The label width is
            // ItemSize.x minus the offset minus 8.
            offset = cDefaultMargin.x + 20.0f;
        }

        mTextDisplay.DockInside(this, InnerDock.TopLeft, this.ItemSize.x - offset - cDefaultMargin.x, this.ItemSize.y, offset, 0.0f);
    }

    private Color GetItemTextColor(FConsoleHistoryType textType)
    {
        switch (textType)
        {
            case FConsoleHistoryType.Command:
                return cColorCommand;
            case FConsoleHistoryType.CommandFromSave:
                return cColorSavedCommand;
            case FConsoleHistoryType.Output:
                return cColorOutput;
            case FConsoleHistoryType.Warning:
                return cColorWarning;
            case FConsoleHistoryType.Error:
                return cColorError;
            default:
                // Any type not listed draws white, the same as Command.
                return Color.white;
        }
    }
}
