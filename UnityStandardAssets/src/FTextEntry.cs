/*
 * Implements a text-entry widget: a label shows the edited string, a blinking cursor sprite marks
 * the insertion point, and cyan sprites highlight the selection. Input arrives three ways:
 * hardware key events for navigation, selection, clipboard and delete; text-entry events; and raw
 * key input strings. Both text paths go through ProcessCharacter into ProcessAdd or ProcessDelete.
 * Every editing path changes the shared state (mTextString, mCursorIndex and the selection start,
 * length and flag) and then calls SyncDisplay to redraw. Input is processed only while mEditing is
 * true, which OnGetFocus and OnLoseFocus toggle through SetEditing; key and text-entry events also
 * require this node to be the focus node.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FTextEntry : FDimNode
{
    public enum Modes
    {
        None,
        Alphanumeric,
        Alpha,
        Numeric
    }

    protected FTextEntry.Modes mMode = FTextEntry.Modes.Alphanumeric;
    /// <summary>
    /// The raw, unescaped text being edited; the cursor and selection indices are positions in this
    /// string.
    /// </summary>
    protected string mTextString = "";
    /// <summary>
    /// Placeholder that SyncDisplay shows in grey when the displayed text is empty; it is set
    /// through SetWiatingMessage.
    /// </summary>
    protected string mWaitingString = "";

    /// <summary>
    /// Justification that SyncDisplay restores whenever the text fits; text that overflows is
    /// right-justified instead.
    /// </summary>
    protected FNode.Sides mDefaultJustificationX = FNode.Sides.CenterX;

    protected FLabel mTextDisplay;
    protected Color mTextColor = Color.white;
    protected FUICollider mCollider;
    protected FSprite mCursor;
    /// <summary>
    /// Insertion point, from 0 to mTextString.Length; index i places the cursor before character i.
    /// </summary>
    protected int mCursorIndex = 0;
    /// <summary>
    /// The constructor uses the initial 16 to inset the label, then shrinks the width to 3 when not
    /// on a small screen, before the cursor sprite is sized.
    /// </summary>
    protected float mCursorWidth = 16;
    /// <summary>
    /// Offset passed to DockInside for the cursor and highlight sprites; its x also counts in
    /// SyncDisplay's overflow test.
    /// </summary>
    protected Vector2 mCursorOffset = new Vector2(32, 0);

    /// <summary>
    /// Highlight sprites that are thrown away and rebuilt on every SyncDisplay while editing.
    /// </summary>
    protected List<FSprite> mSelectionHighlights = new List<FSprite>();

    /// <summary>
    /// Selection is a start index plus a length; mIsSelecting is what enables highlighting and
    /// selection-aware delete, copy and insert.
    /// </summary>
    protected int mSelectionStartIndex = 0;
    protected int mSelectionLength = 0;
    protected bool mIsSelecting = false;

    protected float mFontSize;

    /// <summary>
    /// Key codes that make HandleKeyEvent return before any of its bindings are tested.
    /// </summary>
    protected List<KeyCode> mIgnoreKeyEventList = new List<KeyCode>();

    protected bool mEditing = false;

    /// <summary>
    /// Maximum character count: SetText truncates to it, while ProcessAdd and ProcessPaste refuse
    /// input that would exceed it.
    /// </summary>
    protected readonly int cMaxInputLength = 0;
    
    /// <summary>
    /// Chooses whether Text returns XML-escaped or raw text.
    /// </summary>
    protected bool mNeedsEscaped = true;

    public string EscapedText
    {
        get
        {
            return FCoreUtil.EscapeXML(mTextString);
        }
    }

    /// <summary>
    /// Returns XML-escaped text when mNeedsEscaped is set, which is the constructor default,
    /// otherwise the raw string; SetText(text, true) takes escaped text back in.
    /// </summary>
    public string Text
    {
        get
        {
            if(mNeedsEscaped)
            {
                return EscapedText;
            }
            else
            {
                return mTextString;
            }
        }
    }

    public bool IsEditing
    {
        get
        {
            return mEditing;
        }
    }


    public FKeyboardOptions KeyboardOptions;

    public void AddHandleAppKeyboardFinished(System.Action<FNode, string> d)
    {
    }

    /// <summary>
    /// Creates the label, collider and cursor as children, maps the HorizSide and VertSide
    /// arguments onto FNode.Sides, and gives the cursor a repeating grey-to-white colour tween so
    /// it blinks. The label is expanded with -32 horizontally because mCursorWidth is still 16 at
    /// that point. Markup is turned off on the label so typed characters are shown literally.
    /// </summary>
    public FTextEntry( string name, string font, float fontSize, FTextEntry.HorizSide justificationX, FTextEntry.VertSide justificationY, int maxInputLength, bool allowWrap = false, bool needsEscaped = true) : base ( name )
    {
        cMaxInputLength = maxInputLength;
        mFontSize = fontSize;

        // Lets the node take focus; gaining focus is what turns editing on through OnGetFocus.
        WantsFocus = true;

        ClipToExtents = true;

        mTextDisplay = new FLabel(font, "", fontSize, false, false, false);

        mTextDisplay.SetParent(this);

        mTextDisplay.Color = mTextColor;
        mTextDisplay.Wrap = allowWrap;
        mTextDisplay.UsesMarkup = false;

        if(justificationX == FTextEntry.HorizSide.Left)
        {
            mDefaultJustificationX =  FNode.Sides.Left;
        }
        else if(justificationX == FTextEntry.HorizSide.Right)
        {
            mDefaultJustificationX = FNode.Sides.Right;
        }
        else
        {
            mDefaultJustificationX = FNode.Sides.CenterX;
            
        }

        mTextDisplay.JustificationX = mDefaultJustificationX;

        if(justificationY == FTextEntry.VertSide.Top)
        {
            mTextDisplay.JustificationY = FNode.Sides.Top;
        }
        else if(justificationY == FTextEntry.VertSide.Bottom)
        {
            mTextDisplay.JustificationY = FNode.Sides.Bottom;
        }
        else
        {
            mTextDisplay.JustificationY = FNode.Sides.CenterY;
        }

        mNeedsEscaped = needsEscaped;

        mTextDisplay.ExpandToFill(this, -mCursorWidth * 2.0f, 0.0f);
        mCollider = new FUICollider(Name + "_Collider", false);
        mCollider.SetParent(this);
        mCollider.ExpandToFill(this, 0, 0);
        
        // A press on the collider focuses this entry and moves the cursor to the touched
        // character.
        mCollider.AddSignalPress(HandleColliderPress);

        // Default on-screen keyboard settings; SetKeyboardType and SetKeyboardAutocorrect override
        // them later.
        KeyboardOptions.KeyboardType = TouchScreenKeyboardType.Default;
        KeyboardOptions.Autocorrect = true;

        // This runs after the label inset was computed, so only the cursor sprite gets the narrow
        // 3-unit width.
        if(!Futile.OnSmallScreen)
        {
            mCursorWidth = 3.0f;
        }

        mCursor = new FSprite("WhiteSquare.png");
        mCursor.SetParent(this);
        mCursor.Color = mTextColor;
        mCursor.DockInside(this, FContainer.InnerDock.Center, mCursorWidth, fontSize, mCursorOffset);

        FEntityActionSequence seq = new FEntityActionSequence(new FEntityAction[]
            {
                new FEntityActionTweenPropertyToColor(0.3f, "Color", Color.grey, GoEaseType.Linear),
                new FEntityActionTweenPropertyToColor(0.3f, "Color", Color.white, GoEaseType.Linear)
            });
        mCursor.AddAction(new FEntityActionRepeat(-1, seq));
        

        // Initial draw; the cursor stays hidden because mEditing starts false.
        SyncDisplay();
    }

    public override void HandleAddedToStage()
    {
        // Trigger a sync just in case text was set before addition to the stage.
        SyncDisplay();
        
        base.HandleAddedToStage();
        
        // Removing before adding keeps HandleUpdate registered once, even if the node is added to
        // the stage again.
        Futile.Instance.RemoveSignalUpdate(HandleUpdate);
        Futile.Instance.AddSignalUpdate(HandleUpdate);
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
        
        // Unsubscribes so the update signal stops calling this node once it leaves the stage.
        Futile.Instance.RemoveSignalUpdate(HandleUpdate);
    }

    protected override void HandleUpdate()
    {
        base.HandleUpdate();
    }

    public void AddKeyCodeToIgnoreForKeyEvent(KeyCode e)
    {
        // Duplicates are ignored, so each key code appears at most once.
        if(!mIgnoreKeyEventList.Contains(e))
        {
            mIgnoreKeyEventList.Add(e);
        }
    }

    public void SetWiatingMessage(string msg)
    {
        // Takes effect on the next SyncDisplay; this call does not redraw.
        mWaitingString = msg;
    }

    public void SetSecure(bool which)
    {
        // Secure mode only changes what SyncDisplay draws; the stored text stays readable, and
        // nothing is redrawn until the next sync.
        KeyboardOptions.Secure = which;
    }

    public void SetKeyboardType(TouchScreenKeyboardType newType)
    {
        KeyboardOptions.KeyboardType = newType;
    }

    public void SetKeyboardMultiLine(bool multiline)
    {
        KeyboardOptions.Multiline = multiline;
    }

    public void SetKeyboardAutocorrect(bool autocorrect)
    {
        KeyboardOptions.Autocorrect = autocorrect;
    }

    /// <summary>
    /// Redraws from the current state: it chooses the display text and colour, picks the
    /// justification, then places the cursor and rebuilds highlights when editing, and finally
    /// marks the node dirty. Callers change state first and call this last. While editing it also
    /// normalises the selection, ending a zero-length one and flipping a negative one.
    /// </summary>
    protected void SyncDisplay()
    {
        string showText = mTextString;

        if(KeyboardOptions.Secure)
        {
            int c = mTextString.Length;
            // Masks secure text one star per character, so "abc" shows as "***".
            showText = new string('*', c);
        }

        // The placeholder appears only when the shown text is empty and a placeholder exists, and
        // it uses a fixed grey tint instead of mTextColor.
        if(string.IsNullOrEmpty(showText) && string.IsNullOrEmpty(mWaitingString) == false)
        {
            mTextDisplay.Text = mWaitingString;

            mTextDisplay.Color = FUtil.FromHex(Color, "5f5f5f");
        }
        else
        {
            mTextDisplay.Color = mTextColor;
            mTextDisplay.Text = showText;
        }

        float dwidth = 0.0f;
        // Width is measured only when the label has constraints and text; otherwise dwidth stays 0
        // and the default justification is kept.
        if(mTextDisplay.HasConstraints() && !string.IsNullOrEmpty(mTextDisplay.Text))
        {
            dwidth = mTextDisplay.TextWidth;
        }

        // Right-justifies once text width plus cursor width plus offset x exceeds the node width,
        // keeping the end of the text visible; for example, width 200, text 180, cursor 3 and
        // offset 32 gives 215 > 200.
        if(dwidth > Mathf.Epsilon && ((dwidth + mCursorWidth + mCursorOffset.x) > Width))
        {
            mTextDisplay.JustificationX = FNode.Sides.Right;
        }
        else
        {
            mTextDisplay.JustificationX = mDefaultJustificationX;
        }

        if(mEditing == false)
        {
            mCursor.Visible = false;
            foreach(FSprite s in mSelectionHighlights)
            {
                s.Visible = false;
            }
        }
        else
        {
            Vector2 newPos = new Vector2(0.0f, 0.0f);
            
            // On small screens the cursor sits 6 units right of the position the label reports for
            // the index.
            if(Futile.OnSmallScreen)
            {
                newPos.x = 6.0f;
            }

            mCursor.Position = GetPositionByTextIndex(mCursorIndex) + newPos;

            //Handle selection settings
            //Clear the old highlights
            foreach(FSprite s in mSelectionHighlights)
            {
                // Old highlights are cleaned up and the list is emptied before new ones are built,
                // so highlights never pile up across redraws.
                Cleanup(s);
            }

            mSelectionHighlights.Clear();


            //If there is no selection length set selection to false
            if(mSelectionLength == 0)
            {
                StopSelection();
            }
          
            //If the length was set to a negative number, modify the select start index and rebuild the indexes
            if(mSelectionLength < 0)
            {
                // For example, start 5 with length -3 becomes start 2 with length 3.
                mSelectionStartIndex = mSelectionStartIndex + mSelectionLength;
                mSelectionLength = Math.Abs(mSelectionLength);
            }

            if(mIsSelecting)
            {
                List<Rect> rects = new List<Rect>();
                // The label fills rects with the areas the selection covers; each rect becomes one
                // highlight sprite.
                mTextDisplay.GetSelectionInfo(mSelectionStartIndex, mSelectionLength, ref rects);

                //Go over the rects list and create select highlight sprites
                for(int i = 0; i < rects.Count; i++)
                {
                    Rect r = rects[i];
                    FSprite selectSprite = new FSprite("WhiteSquare.png");
                    
                    selectSprite.SetParent(this);
                    selectSprite.Color = Color.cyan;
                    selectSprite.Alpha = 0.6f; 
                    
                    // A sprite 1 unit wide is docked at the rect's height, then centred
                    // horizontally on the rect and scaled by its width; a rect at x 10 with width
                    // 40 gives position x 30 and ScaleX 40.
                    selectSprite.DockInside(this, FContainer.InnerDock.Center,1, r.height, mCursorOffset);
                    selectSprite.Position = r.position + new Vector2(r.width * 0.5f, 0);
                    selectSprite.ScaleX = r.width;
                    
                    mSelectionHighlights.Add(selectSprite);
                    
                }
            }
            
            
        }



        // Marks this node and its children for redraw after the text, colour and sprite changes
        // above.
        MarkDirtyRecursive();
    }

    protected Vector2 GetPositionByTextIndex(int idx)
    {
        Vector2 ret = new Vector2();

        // Without a label the position falls back to (0, 0).
        if(mTextDisplay != null)
        {
            ret = mTextDisplay.GetCursorPosition(idx);
        }

        return ret;
    }

    /// <summary>
    /// Replaces the whole text: it unescapes XML when escaped is true, strips emoji, truncates to
    /// cMaxInputLength, puts the cursor at the end, clears any selection and redraws. With a max of
    /// 5, "hello world" is stored as "hello" and the cursor moves to 5.
    /// </summary>
    public void SetText(string text, bool escaped = false)
    {
        if(escaped)
        {
            text = FCoreUtil.UnEscapeXML(text);
        }

        text = FCoreUtil.StripEmoji(text);

        if(text.Length > cMaxInputLength)
        {
            text = text.Substring(0, cMaxInputLength);
        }

        mTextString = text;
        mCursorIndex = mTextString.Length;

        StopSelection();

        SyncDisplay();
    }

    #region Processing Code
    /// <summary>
    /// Copies the selected substring to the system clipboard, using the start and length as stored.
    /// It returns false without copying when the start is negative or the range runs past the end
    /// of the text.
    /// </summary>
    protected bool ProcessCopy()
    {
        if(mSelectionStartIndex < 0)
            return false;
        
        if(mSelectionStartIndex + mSelectionLength <= mTextString.Length)
        {
            GUIUtility.systemCopyBuffer = mTextString.Substring(mSelectionStartIndex, mSelectionLength);
            return true;
        }
        
        return false;
    }

    /// <summary>
    /// Selects the whole text; on empty text it leaves the selection unchanged and returns false.
    /// </summary>
    protected bool ProcessSelectAll()
    {
        if(mTextString.Length <= 0)
            return false;

        mIsSelecting = true;
        mSelectionStartIndex = 0;
        mSelectionLength = mTextString.Length;

        return true;
    }

    /// <summary>
    /// Inserts the clipboard at the cursor and moves the cursor past it. The paste is refused as a
    /// whole when the clipboard is empty or the current length plus the clipboard length exceeds
    /// cMaxInputLength; that check happens before any selection is removed.
    /// </summary>
    protected bool ProcessPaste()
    {
        if(mCursorIndex < 0)
            return false;

        string textToInsert = GUIUtility.systemCopyBuffer;
        if(string.IsNullOrEmpty(textToInsert) == false && ((mTextString.Length + textToInsert.Length) <= cMaxInputLength))
        {
            //Delete the selection first
            if(mIsSelecting)
            {
                // A selection is replaced by the paste: it is deleted, which may move the cursor
                // to its start, and then cleared.
                ProcessDelete();
                StopSelection();
            }
            
            mTextString = mTextString.Insert(mCursorIndex, textToInsert);
            mCursorIndex += textToInsert.Length;

            return true;
        }

        return false;
    }

    /// <summary>
    /// Deletes the selection when one is active and lies within the text; otherwise it deletes one
    /// character before the cursor (backspace) or at it (forward delete). It returns false on empty
    /// text or a negative cursor, but it returns true for an in-range cursor even when nothing was
    /// removed, as with backspace at index 0. It does not clear the selection; callers call
    /// StopSelection.
    /// </summary>
    protected bool ProcessDelete(bool isBackspace = false)
    {
        if(mTextString.Length <= 0)
            return false;

        if(mCursorIndex < 0)
            return false;

        //Handle a selection
        if(mIsSelecting && mSelectionStartIndex + mSelectionLength <= mTextString.Length)
        {
            //Delete the selection
            mTextString = mTextString.Remove(mSelectionStartIndex, mSelectionLength);

            // A cursor inside or at the end of the selection moves to its start, and one past it
            // moves back by the length. When it sat at the start, the index is already correct.
            if(mCursorIndex > mSelectionStartIndex)
            {
                // With selection start 2 and length 3, a cursor at 6 moves to 3, and a cursor at 4
                // moves to max(2, 1) = 2.
                mCursorIndex = Math.Max(mSelectionStartIndex, mCursorIndex - mSelectionLength);
            }
            return true;
        }


        //Just delete the last letter
        if(mCursorIndex <= mTextString.Length)
        {

            if(isBackspace)
            {
                if(mCursorIndex > 0)
                {
                    mTextString = mTextString.Remove(mCursorIndex - 1, 1);
                    mCursorIndex --;
                }
            }
            else
            {
                if(mCursorIndex < mTextString.Length)
                {
                    // Forward delete leaves the cursor where it is, because the following
                    // characters shift onto it.
                    mTextString = mTextString.Remove(mCursorIndex, 1);
      
                }
            }

            return true;
        }


        return false;
    }

    /// <summary>
    /// Inserts one character at the cursor and advances it, removing any selection first. Because
    /// the length limit is checked after that removal, typing over a selection still works at the
    /// limit. It returns false for a negative cursor or full text, and a cursor past the end
    /// appends.
    /// </summary>
    protected bool ProcessAdd(char letter)
    {
        if(mCursorIndex < 0)
            return false;

        //Delete or remove the selection
        if(mIsSelecting)
        {
            ProcessDelete();
            StopSelection();
        }
        
        if(mTextString.Length < cMaxInputLength)
        {
            if(mCursorIndex > mTextString.Length)
            {
                mTextString += letter.ToString();
            }
            else
            {
                mTextString = mTextString.Insert(mCursorIndex, letter.ToString());
            }
            mCursorIndex ++;

            return true;
        }

        
        
        return false;
    }

    /// <summary>
    /// Handles one character from a text-entry event, but only when this node has focus and editing
    /// is on. The event is consumed first, and the widget redraws only if the character changed
    /// something.
    /// </summary>
    public override void HandleTextEntryEvent(float deltaTime, FTextEntryEvent e)
    {
        if(e == null)
        {
            return;
        }

        if(Futile.IsFocusNode(this) == false)
        {
            return;
        }

        if(mEditing == false)
        {
            return;
        }

        if(e.Consume(this))
        {
            if(ProcessCharacter(e.Character))
            {
                SyncDisplay();
            }
        }

        return;
    }

    protected void StopSelection()
    {
        // Clears the selection without moving the cursor.
        mIsSelecting = false;
        mSelectionStartIndex = 0;
        mSelectionLength = 0;
    }

    //Keyboard for devices that have a hardware keyboard
    public override void HandleKeyEvent(float deltaTime, FKeyEvent e)
    {
        // The bindings below are tested one after another. Only Delete and Backspace return right
        // after matching.
        if(e == null)
            return;
        
        if(Futile.IsFocusNode(this) == false)
        {
            return;
        }

        if(mEditing == false)
        {
            return;
        }

        if(mIgnoreKeyEventList.Contains(e.KeyCode))
        {
            return;
        }

        //Try scrolling
        if(e.ConsumeMatchingKeyEvent(this, KeyCode.UpArrow, EventModifiers.FunctionKey))
        {
            // Plain Up and Down move to the label's index on the previous or next line and drop
            // the selection; if the label returns the same index, nothing changes.
            int searchIndex = mTextDisplay.TryGetCursorIndexForPrevLine(mCursorIndex);

            if(searchIndex != mCursorIndex)
            {
                mCursorIndex = searchIndex;
                StopSelection();
                SyncDisplay();
            }
        }

        if(e.ConsumeMatchingKeyEvent(this, KeyCode.DownArrow, EventModifiers.FunctionKey))
        {
            int searchIndex = mTextDisplay.TryGetCursorIndexForNextLine(mCursorIndex);

            if(searchIndex != mCursorIndex)
            {
                mCursorIndex = searchIndex;
                StopSelection();
                SyncDisplay();
            }
        }



        //--Line selection done in the windows style
        if(e.ConsumeMatchingKeyEvent(this, KeyCode.UpArrow, EventModifiers.Shift))
        {
            // Grows the selection upward when the cursor is at its start or no selection exists,
            // making the new index the start; otherwise it shrinks the selection by the distance
            // moved. A cursor at 20 with no selection and a previous-line index of 8 gives start
            // 8, length 12, cursor 8.
            int newIndex = mTextDisplay.TryGetCursorIndexForPrevLine(mCursorIndex);


            //Try scrolling
            if(newIndex != mCursorIndex)
            {
                if(mCursorIndex == mSelectionStartIndex || mIsSelecting == false)
                {
                    mSelectionLength += Math.Abs(mCursorIndex - newIndex);
                    mCursorIndex = newIndex;
                    mSelectionStartIndex = mCursorIndex;
                }
                else
                {
                    mSelectionLength -= Math.Abs(mCursorIndex - newIndex);
                    mCursorIndex = newIndex;
                }

                mIsSelecting = true;
                SyncDisplay();
            }
        }



        if(e.ConsumeMatchingKeyEvent(this, KeyCode.DownArrow, EventModifiers.Shift))
        {
            // Grows the selection from its end when the cursor is there, starting one at the
            // cursor if none exists; otherwise it moves the start to the new index and shrinks. A
            // cursor at 4 with no selection and a next-line index of 15 gives start 4, length 11,
            // cursor 15.
            int newIndex = mTextDisplay.TryGetCursorIndexForNextLine(mCursorIndex);
            //Try scrolling
            if(newIndex != mCursorIndex)
            {
                if(mCursorIndex == (mSelectionStartIndex + mSelectionLength) || mIsSelecting == false)
                {
                    if(mIsSelecting == false)
                    {
                        mSelectionStartIndex = mCursorIndex;
                    }

                    mSelectionLength += Math.Abs(mCursorIndex - newIndex);
                }
                else
                {
                    mSelectionStartIndex = newIndex;
                    mSelectionLength -= Math.Abs(mCursorIndex - newIndex);
                }
                mCursorIndex = newIndex;
                mIsSelecting = true;
                SyncDisplay();
            }
        }


        if(e.ConsumeMatchingKeyEvent(this, KeyCode.LeftArrow, EventModifiers.FunctionKey))
        {
            // Left and Right with a selection collapse it to its start or end instead of moving
            // one character.
            if(mIsSelecting)
            {
                mCursorIndex = mSelectionStartIndex;
                StopSelection();
                SyncDisplay();
            }
            else if(mCursorIndex > 0)
            {
                mCursorIndex -- ;
                SyncDisplay();
            }
        }

        if(e.ConsumeMatchingKeyEvent(this, KeyCode.RightArrow, EventModifiers.FunctionKey))
        {
            if(mIsSelecting)
            {
                // The end is used only when it lies within the text; otherwise the cursor stays
                // put.
                if((mSelectionStartIndex + mSelectionLength) <= mTextString.Length )
                {
                    mCursorIndex = mSelectionStartIndex + mSelectionLength;
                }

                StopSelection();

                SyncDisplay();
            }
            else if(mTextString != null && mCursorIndex < mTextString.Length)
            {
                mCursorIndex ++ ;
                SyncDisplay();
            }
        }

        // Anchors a new selection at the cursor; each press then grows the selection leftward when
        // the cursor is at its start, or shrinks it from the end. A cursor at 5 with no selection
        // gives start 4, length 1, cursor 4.
        if(e.ConsumeMatchingKeyEvent(this, KeyCode.LeftArrow, EventModifiers.Shift))
        {
            if(mCursorIndex > 0)
            {
                if(mIsSelecting == false)
                {
                    mSelectionStartIndex = mCursorIndex;
                    mIsSelecting = true;
                }

                //See if we should start moving the cursor away from the beginning
                if(mSelectionStartIndex == mCursorIndex)
                {
                    mCursorIndex --;
                    mSelectionStartIndex = mCursorIndex;
                    mSelectionLength ++;
                    
                }
                else //Else we want to select more items
                {
                    mCursorIndex --; //move closer to beginning
                    mSelectionLength --;
                    
                }

                SyncDisplay();
            }
        }

        // Grows the selection rightward when the cursor is at its end; otherwise the start follows
        // the cursor and the length drops by one. A cursor at 3 with no selection gives start 3,
        // length 1, cursor 4.
        if(e.ConsumeMatchingKeyEvent(this, KeyCode.RightArrow, EventModifiers.Shift))
        {
            if(mTextString != null && mCursorIndex < mTextString.Length)
            {
                if(mIsSelecting == false)
                {
                    mSelectionStartIndex = mCursorIndex;
                    mIsSelecting = true;
                }

                if((mSelectionStartIndex + mSelectionLength) == mCursorIndex)
                {
                    mCursorIndex ++ ;
                    mSelectionLength ++;
                }
                else
                {
                    mCursorIndex ++ ;
                    mSelectionStartIndex = mCursorIndex;
                    mSelectionLength--;
                }

                SyncDisplay();

            }
        }

        // Collapses any selection to its start and steps back one character. If that character is
        // not a word break, it keeps moving left until the character before the cursor is one. In
        // "ab cd" with the cursor at 5, it goes to 4, then 3, and stops because text[2] is a
        // space.
        if(e.ConsumeMatchingKeyEvent(this, KeyCode.LeftArrow, EventModifiers.Control))
        {
            if(mIsSelecting)
            {
                mCursorIndex = mSelectionStartIndex;
                StopSelection();
            }

            if(mCursorIndex > 0)
            {
                --mCursorIndex;

                if(IsWordBreak(mTextString[mCursorIndex]) == false)
                {
                    while(mCursorIndex > 0)
                    {
                        if(mCursorIndex > 1 && IsWordBreak(mTextString[mCursorIndex-1]))
                            break;

                        --mCursorIndex;
                    }
                }
            }

            SyncDisplay();
        }

        // Collapses any selection to its end and steps forward one character. If the character
        // passed is not a break, it keeps moving until the cursor sits on a break or the end of
        // the text. In "ab cd" from 0, it goes to 1, then 2, and stops on the space.
        if(e.ConsumeMatchingKeyEvent(this, KeyCode.RightArrow, EventModifiers.Control))
        {
            if(mIsSelecting)
            {
                mCursorIndex = mSelectionStartIndex + mSelectionLength;
                StopSelection();
            }

            if(mCursorIndex < mTextString.Length)
            {
                ++mCursorIndex;

                if(IsWordBreak(mTextString[mCursorIndex-1]) == false)
                {
                    while(mCursorIndex < mTextString.Length)
                    {
                        if(IsWordBreak(mTextString[mCursorIndex]))
                            break;

                        ++mCursorIndex;
                    }
                }
            }

            SyncDisplay();
        }

        if(e.ConsumeMatchingKeyEvent(this, KeyCode.Home, EventModifiers.FunctionKey))
        {
            // Home and End drop any selection and jump to 0 or to the text length.
            if(mIsSelecting)
            {
                StopSelection();
            }

            mCursorIndex = 0;

            SyncDisplay();
        }

        if(e.ConsumeMatchingKeyEvent(this, KeyCode.End, EventModifiers.FunctionKey))
        {
            if(mIsSelecting)
            {
                StopSelection();
            }
            mCursorIndex = mTextString.Length;

            SyncDisplay();
        }

        if(e.ConsumeMatchingKeyEvent(this, KeyCode.Home, EventModifiers.Shift))
        {
            // Selects from 0 to an anchor: the selection's start when the cursor is at or past its
            // end, otherwise its end; with no selection, the cursor is the anchor. A selection of
            // 4..9 with the cursor at 9 becomes 0..4.
            if(mIsSelecting)
            {
                int endIndex = mSelectionStartIndex + mSelectionLength;

                if(mCursorIndex >= endIndex)
                {
                     mSelectionLength = mSelectionStartIndex;
                }
                else
                {
                    mSelectionLength = endIndex;
                }
            }
            else
            {
                mIsSelecting = true;
                mSelectionLength = mCursorIndex;
            }
            mCursorIndex = 0;
            mSelectionStartIndex = 0;

            SyncDisplay();
        }

        if(e.ConsumeMatchingKeyEvent(this, KeyCode.End, EventModifiers.Shift))
        {
            // Selects from an anchor to the end of the text. The start is kept unless the cursor
            // is at or before it, in which case the old end becomes the start; with no selection,
            // the cursor is the anchor. With text length 12 and selection 3..7 with the cursor at
            // 3, the result is start 7, length 5, cursor 12.
            if(mIsSelecting)
            {
                if(mCursorIndex <= mSelectionStartIndex)
                {
                    mSelectionStartIndex += mSelectionLength;
                }
            }
            else
            {
                mIsSelecting = true;
                mSelectionStartIndex = mCursorIndex;
            }

            mSelectionLength = mTextString.Length - mSelectionStartIndex;
            mCursorIndex = mTextString.Length;
            SyncDisplay();
        }


        //Cut/copy paste operations
        if(e.ConsumeMatchingKeyEvent(this, KeyCode.A, EventModifiers.Control, true, true))
        {
            // Redraws even when the text was empty and nothing was selected.
            ProcessSelectAll();
            SyncDisplay();
        }
        if(e.ConsumeMatchingKeyEvent(this, KeyCode.V, EventModifiers.Control, true, true))
        {
            // Redraws only when the paste was accepted.
            if(ProcessPaste())
            {
                SyncDisplay();
            }

        }

        if(e.ConsumeMatchingKeyEvent(this, KeyCode.C, EventModifiers.Control, true, true))
        {
            // Copying changes nothing on screen, so no redraw follows.
            if(mIsSelecting)
            {
                ProcessCopy();

            }
            
        }

        if(e.ConsumeMatchingKeyEvent(this, KeyCode.X, EventModifiers.Control, true, true))
        {
            if(mIsSelecting)
            {
                // Cut copies the selected range first, then deletes it and clears the selection.
                ProcessCopy();
                
                //Now remove the string since it has been cut
                ProcessDelete();
                StopSelection();
                
                SyncDisplay();
            }

        }


        //Delete Key
        if(e.ConsumeMatchingKeyEvent(this, KeyCode.Delete, EventModifiers.FunctionKey))
        {
            // With a selection, this removes the selection instead of a single character;
            // returning here means no later binding sees this event.
            if(ProcessDelete())
            {
                StopSelection();
                SyncDisplay();
            }
            return;
        }


        if(e.ConsumeMatchingKeyEvent(this, KeyCode.Backspace, EventModifiers.FunctionKey))
        {
            // Backspace removes the selection, or the character before the cursor.
            if(ProcessDelete(true))
            {
                StopSelection();
                SyncDisplay();
            }
            return;
        }
    }

    /// <summary>
    /// Word breaks for Ctrl+Left and Ctrl+Right are whitespace and punctuation, such as ' ', ',' or
    /// '-'.
    /// </summary>
    protected static bool IsWordBreak(char c)
    {
        if(char.IsWhiteSpace(c))
            return true;

        if(char.IsPunctuation(c))
            return true;

        return false;
    }
    
    //Keyboard for mobile
    //--NOTE: This doesn't handle letters for WebPlayer, see: http://forum.unity3d.com/threads/webplayer-keyevent-bug.383851/ 
    public override void HandleKeyInput(string input)  
    {
        // Unlike the event handlers, this checks only mEditing, not focus; emoji are stripped and
        // the widget redraws once if any character was handled.
        if(mEditing == false)
        {
            return;
        }

        bool handled = false;

        input = FCoreUtil.StripEmoji(input);

        for(int i = 0; i < input.Length; i++)
        {
            if(ProcessCharacter(input[i]))
            {
                handled = true;
            }
        }
        
        if(handled == true)
        {
            SyncDisplay();
        }
    }

    /// <summary>
    /// Ignores backtick, line feed, carriage return, tabs and escape by returning false. DEL
    /// deletes forward, backspace deletes backward, and anything else goes to ProcessAdd. The
    /// result tells callers whether to redraw.
    /// </summary>
    private bool ProcessCharacter(char c)
    {
        bool handled = false;
        
        if(c == '`')
        {
            handled = false;
        }
        // Basic line feed (\n)
        else if(c == 0x000A)
        {
            handled = false;
        }
        // Basic carriage return (\r)
        else if(c == 0x000D)
        {
            handled = false;
        }
        // Tab (\t)
        else if(c == 0x0009)
        {
            handled = false;
        }
        // Vertical tab (\v)
        else if(c == 0x000B)
        {
            handled = false;
        }
        // Basic escape (\x1B)
        else if (c == 0x001B)
        {
            handled = false;
        }
        // Unity strips out \b as a "special" backspace character and calls the delete event.
        // Code is kept here in case that ever changes.
        else if (c == 0x007F)
        {
            handled = ProcessDelete();
        }
        // Non-Unity mapped actual backspace character.
        else if (c == 0x0008)
        {
            handled = ProcessDelete(true);
        }
        else
        {
            handled = ProcessAdd(c);
        }
        
        return handled;
    }


    #endregion



    /// <summary>
    /// Shows or hides the cursor and current highlights at once without a SyncDisplay; OnGetFocus
    /// redraws afterwards to place them.
    /// </summary>
    public void SetEditing(bool v)
    {
        mEditing = v;

        mCursor.Visible = mEditing;

        foreach(FSprite s in mSelectionHighlights)
        {
            s.Visible = mEditing;
        }
    }

    /// <summary>
    /// Focuses this node; when a touch is given, it clears the selection and moves the cursor to
    /// the character under the touch, converted to local coordinates. Called with nulls, it only
    /// sets focus.
    /// </summary>
    public virtual void HandleColliderPress(FUICollider collider, FTouch touch)
    {
        Futile.SetFocusNode(this);

        if(mTextDisplay != null && touch != null)
        {
            StopSelection();

            Vector2 touchPos = GlobalToLocal(touch.Position);

            int newIndex = mTextDisplay.GetCursorIndex(touchPos);
            mCursorIndex = newIndex;
            SyncDisplay();
        }
    }

    public override void OnGetFocus()
    {
        base.OnGetFocus();

        // Editing is turned on before the redraw so that SyncDisplay shows and places the cursor.
        SetEditing(true);

        SyncDisplay();
    }

    public override void OnLoseFocus()
    {
        // Editing is turned off before the base handling, hiding the cursor and highlights
        // immediately.
        SetEditing(false);

        base.OnLoseFocus();
    }

    public override void HandleGamepadEvent(float deltaTime, FGamepadEvent e)
    {
        if(IsFocused == false)
        {
            return;
        }

        // A matching gamepad event with code 12 acts like a press with no touch: it sets focus
        // without moving the cursor.
        if(e.ConsumeMatchingGamepadEvent(this, 12, true, true))
        {
            HandleColliderPress(null, null);
        }
        
    }
}
