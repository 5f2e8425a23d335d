/*
 * A code-guessing puzzle. Initialize picks a random sequence of symbols A to F, chooses which
 * positions are hidden, and stacks one guess row per allowed attempt. The active row calls
 * CheckAnswer with itself. The panel counts exact hits and right-symbol-wrong-place hits over the
 * hidden positions only, shows them on that row, then reports Success, moves to the next row, or
 * reports Failure after the last one. On either outcome it removes itself from its parent.
 */
using System.Collections.Generic;
using UnityEngine;

public class FPanelCipherMinigame : FNode
{
    public static readonly Vector2 cPanelSize = new Vector2(600.0f, 1010.0f);
    public static readonly Vector2 cEntrySize = new Vector2(560.0f, 145.0f);
    public static readonly float cMargin = 20.0f;
    public Vector2 Size { get; protected set; }
    public static readonly char[] cSymbols = new char[] { 'A', 'B', 'C', 'D', 'E', 'F' };
    protected FNodeStack mEntryStack;
    protected List<FCipherGuessNode> mEntries = new List<FCipherGuessNode>();
    /// <summary>
    /// Index in mEntries of the row taking input; it is -1 until Initialize runs.
    /// </summary>
    protected int mCurrentGuess = -1;
    protected int mMaxGuesses = -1;
    /// <summary>
    /// The full answer, one symbol per position.
    /// </summary>
    protected List<char> mCorrectGuess = new List<char>();
    /// <summary>
    /// Hidden positions in ascending order; only these are scored.
    /// </summary>
    protected List<int> mBlankIndexes = new List<int>();
    protected FUICollider mWholeScreenCollider;
    protected FNode mDialog;
    protected FSlicedSprite mBackground;
    protected System.Action<ePromptBoolResult> mOnComplete;
    public override int RequiredInputMapCategoryID { get { return 2; } }
    public FPanelCipherMinigame(string name) : base(name)
    {
        // Create the main scroll stack
        mEntryStack = new FNodeStack(name + ".EntryStack", FNodeStack.Modes.Vertical, cMargin);
        // Create the screen collider.
        mWholeScreenCollider = new FUICollider(name + ".ScreenCollider", false);
        mWholeScreenCollider.SetParent(this);
        // Create the dialog node.
        mDialog = new FNode(name + ".Dialog");
        mDialog.SetParent(this);
        // Create the background
        mBackground = new FSlicedSprite(name + ".Background", "Dialog002.png");
        mBackground.SetParent(mDialog);
        mEntryStack = new FNodeStack(name + ".Stack", FNodeStack.Modes.Vertical, cMargin);
        mEntryStack.SetParent(mDialog);
    }
    public void Layout(Vector2 size)
    {
        Size = size;

        // Make sure the screen collider covers the whole screen.
        mWholeScreenCollider.ExpandToFill(this);

        // Update the dialog size.
        mDialog.DockInside(this, InnerDock.Center, size);
        // Update the sliced sprite background.
        mBackground.ExpandToFill(mDialog);
        // Update the entry stack sizes.
        mEntryStack.DockInside(mDialog, InnerDock.Top, Size.x - (cMargin * 2.0f), (cEntrySize.y * 5.0f) + (cMargin * 4.0f), 0.0f, -cMargin);
    }
    public void Initialize(int length, int blanks, int guesses, System.Action<ePromptBoolResult> onComplete)
    {
        mEntries.Clear();
        mEntryStack.ClearStack();
        mOnComplete = onComplete;

        // Layout always uses cPanelSize here, whatever size was used before.
        Layout(cPanelSize);

        mCurrentGuess = 0;
        // At least one row is made, so mEntries[0] below always exists.
        mMaxGuesses = Mathf.Max(guesses, 1);

        if (length < blanks)
        {
            // Blanks may not exceed the length: length 3 with 5 blanks becomes length 5, with
            // every position hidden.
            length = blanks;
        }

        // Set the correct letter sequence.

        mCorrectGuess.Clear();
        for (var i = 0; i < length; i++)
        {
            mCorrectGuess.Add(cSymbols[FRandom.Generic.RangeInt(0, cSymbols.Length - 1)]);
        }

        // Get the unknown indexes.

        mBlankIndexes.Clear();
        // Positions are drawn from this pool and removed once picked, so no position is chosen
        // twice.
        var blankPool = new List<int>();
        for (var i = 0; i < length; i++)
        {
            blankPool.Add(i);
        }

        for (var i = 0; i < blanks; i++)
        {
            var which = FRandom.Generic.RangeInt(0, blankPool.Count - 1);
            mBlankIndexes.Add(blankPool[which]);
            blankPool.RemoveAt(which);
        }

        mBlankIndexes.Sort();

        // Add the answer entries.
        for (var i = 0; i < mMaxGuesses; i++)
        {
            var entry = new FCipherGuessNode(Name + ".Entry." + i);
            entry.Layout(cEntrySize);
            // Every row starts inactive; only the current row is activated.
            entry.SetInactive();
            mEntries.Add(entry);
            mEntryStack.StackChild(entry, entry.Size);
        }

        // Start the first guess
        mEntries[0].SetAsCurrentGuess(mCorrectGuess, mBlankIndexes, CheckAnswer);
    }
    public void CheckAnswer(FCipherGuessNode guess)
    {
        // Calls from any row other than the current one are ignored.
        if (mEntries[mCurrentGuess] != guess)
        {
            return;
        }

        var guesses = guess.GetGuesses();
        if (guesses.Count != mCorrectGuess.Count)
        {
            // A guess of the wrong length scores 0 and 0 but still uses up an attempt.
            guess.SetAsFinishedGuess(0, 0);
            DoNextGuess();
            return;
        }

        var appearsInCorrectPositionCount = 0;
        var isWrongPositionCount = 0;

        // Starts with every hidden position; exact hits are removed, leaving the unresolved ones.
        var wrongPositionCorrect = new List<int>(mBlankIndexes);

        foreach (var b in mBlankIndexes)
        {
            if (guesses[b] == mCorrectGuess[b])
            {
                appearsInCorrectPositionCount += 1;
                wrongPositionCorrect.Remove(b);
            }
        }

        // Holds the unresolved answer positions whose symbols are not yet claimed. Each can be
        // claimed once, so repeated guess symbols are not counted twice. Example: answer A,B and
        // guess B,A give 0 exact; B claims position 1 and A claims position 0, so the wrong-place
        // count is 2.
        var wrongPositionGuess = new List<int>(wrongPositionCorrect);

        foreach (var b in wrongPositionCorrect)
        {
            var testChar = guesses[b];
            for (var i = 0; i < wrongPositionGuess.Count; i++)
            {
                if (testChar == mCorrectGuess[wrongPositionGuess[i]])
                {
                    isWrongPositionCount += 1;
                    wrongPositionGuess.RemoveAt(i);
                    break;
                }
            }
        }

        guess.SetAsFinishedGuess(appearsInCorrectPositionCount, isWrongPositionCount);

        // Victory
        if (appearsInCorrectPositionCount == mBlankIndexes.Count)
        {
            mOnComplete?.Invoke(ePromptBoolResult.Success);
            // Callback first, then the panel leaves its parent.
            Unparent();
        }
        else
        {
            DoNextGuess();
        }
    }
    protected void DoNextGuess()
    {
        mCurrentGuess += 1;
        // Past the last row, the puzzle fails.
        if (mCurrentGuess >= mMaxGuesses)
        {
            mOnComplete?.Invoke(ePromptBoolResult.Failure);
            Unparent();
        }
        else
        {
            mEntries[mCurrentGuess].SetAsCurrentGuess(mCorrectGuess, mBlankIndexes, CheckAnswer);
        }
    }
    public void Close()
    {
        // Leaves without invoking mOnComplete, unlike the win and fail paths.
        FApp.SoundManager.PlaySoundSet("UIPage.Close");
        Unparent();
    }
    protected void HandleWholeScreenCollider(FUICollider collider, FTouch touch)
    {

    }
}
