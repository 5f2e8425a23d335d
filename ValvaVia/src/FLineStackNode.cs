/*
 * Builds a vertical list of text lines out of scene nodes. FLineStackNode.AddLine wraps the text
 * in an FLineStackEntry, which holds FLineStackEntryLine labels in its own inner stack. The entry
 * is laid out at once and then stacked as a child of the node. Sizes roll up as lines are added:
 * each level keeps the widest width and the sum of the heights of what it holds. ContainsLine
 * searches the stacked entries for an exact text match.
 */
using System.Collections.Generic;
using UnityEngine;

public class FLineStackEntryLine : FNode
{
    protected FNode.Sides mJustify;
    protected FLabel mLabel;

    protected Vector2 mSize = Vector2.zero;
    public Vector2 Size
    {
        get { return mSize; }
    }

    protected string mText = "";
    public string Text
    {
        get { return mText; }
    }
    protected string mFont = "DefaultStyle";
    protected float mPointSize = 20.0f;

    public FLineStackEntryLine(string text, string font, float pointSize, FNode.Sides justify, Vector2 size)
    {
        mText = text;
        mFont = font;
        mPointSize = pointSize;
        mJustify = justify;
        mSize = size;

        mLabel = new FLabel(mFont, mText, mPointSize, true, true, false);
        mLabel.Justify(mJustify);
        mLabel.SetParent(this);
    }

    /// <summary>
    /// Centres the label in a box of the size given to the constructor, not in a box measured from
    /// the text.
    /// </summary>
    public void Layout()
    {
        mLabel.DockInside(this, InnerDock.CenterMiddle, mSize);
    }
}

public class FLineStackEntry : FNode
{
    protected FNodeStack mLineStack;

    protected Vector2 mSize = Vector2.zero;
    public Vector2 Size
    {
        get { return mSize; }
    }

    protected List<FLineStackEntryLine> mEntries = new List<FLineStackEntryLine>();

    public FLineStackEntry(string name)
        : base(name)
    {
        // Lines go into this inner stack, not directly into the entry, so Layout can place the
        // whole block as one unit.
        mLineStack = new FNodeStack(name + ".LineStack", FNodeStack.Modes.UpwardsBehindLast);
        mLineStack.SetParent(this);

        mSize = Vector2.zero;
    }

    public void AddLine(string text, string font, float pointSize, FNode.Sides justify, Vector2 size)
    {
        FLineStackEntryLine entry = new FLineStackEntryLine(text, font, pointSize, justify, size);
        mEntries.Add(entry);

        // The entry's width is its widest line and its height is the sum of its line heights. For
        // example, lines of 200x30 and 150x20 give 200x50.
        if (size.x > mSize.x)
        {
            mSize.x = size.x;
        }
        mSize.y += size.y;
    }

    /// <summary>
    /// Call this only after every AddLine. It docks the stack using the accumulated size, and only
    /// here are the lines laid out and attached to the stack.
    /// </summary>
    public void Layout()
    {
        mLineStack.DockInside(this, InnerDock.CenterMiddle, mSize);
        for (int i = 0; i < mEntries.Count; i++)
        {
            mEntries[i].Layout();
            mLineStack.StackChild(mEntries[i], mEntries[i].Size);
        }
    }

    /// <summary>
    /// Uses string ==, an exact ordinal comparison, so differences in case or spacing count as a
    /// different line.
    /// </summary>
    public bool ContainsLine(string text)
    {
        for (int i = 0; i < mEntries.Count; i++)
        {
            if (mEntries[i].Text == text)
            {
                return true;
            }
        }

        return false;
    }
}

public class FLineStackNode : FNodeStack
{
    public Vector2 Size
    {
        get { return mSize; }
    }

    public string DefaultFont { get; set; }
    public float DefaultPointSize { get; set; }
    public FNode.Sides DefaultJustify { get; set; }
    public Vector2 DefaultSize { get; set; }

    protected Vector2 mSize = Vector2.zero;

    public FLineStackNode(string name, Modes mode, float margin) 
        : base(name, mode, margin)
    {
        DefaultFont = "DefaultStyle";
        DefaultPointSize = 20.0f;
        DefaultJustify = Sides.Left;
        DefaultSize = Vector2.zero;

        mSize = Vector2.zero;
    }

    /// <summary>
    /// Uses the Default* properties. DefaultSize starts at zero, so lines added this way add no
    /// width or height to Size unless DefaultSize is set first.
    /// </summary>
    public void AddLine(string text)
    {
        AddLine(text, DefaultFont, DefaultPointSize, DefaultJustify, DefaultSize);
    }

    public void AddLine(string text, string font, float pointSize, FNode.Sides justify, Vector2 size)
    {
        // Each call creates a new entry that holds a single line. Every entry gets the same name,
        // Name + ".Line".
        FLineStackEntry entry = new FLineStackEntry(Name + ".Line");
        entry.AddLine(text, font, pointSize, justify, size);
        entry.Layout();
        StackChild(entry, entry.Size);

        // Keeps the same rollup as in the entry, so Size grows by one line height per call and
        // widens to the widest line.
        if (entry.Size.x > mSize.x)
        {
            mSize.x = entry.Size.x;
        }
        mSize.y += entry.Size.y;
    }

    public bool ContainsLine(string text)
    {
        // Only children that are FLineStackEntry are searched. Any other node stacked directly
        // into this node is ignored.
        for (int i = 0; i < mChildNodes.Count; i++)
        {
            FLineStackEntry lineStack = mChildNodes[i] as FLineStackEntry;
            if (lineStack != null)
            {
                if (lineStack.ContainsLine(text))
                {
                    return true;
                }
            }
        }

        return false;
    }
}
