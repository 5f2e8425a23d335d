/*
 * Debug console panel with a button row, a scrolling history and a command-line entry, all sized
 * once in the constructor from the screen. While on stage it listens to FConsoleCore's output,
 * warning, error and command-executed events, which only set HistoryDirty. HandleUpdate then
 * rebuilds the list from FConsoleCore.History on the next frame, and turns the gamepad's vertical
 * stick into stepping through history with a cooldown. Entering a command runs it through
 * FConsoleCore.Execute and saves it to the player data command list. Previous and next navigation
 * cycle through that list using mHistoryIndex. Key, scroll and text-entry events are consumed here
 * so they go no further.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class FPanelConsole : FNode, FInputHandlerInterface {

    /// <summary>
    /// Fraction of screen height the console takes. It is also reused as the background's grey
    /// level.
    /// </summary>
    public const float cDefaultHeight = 0.3f;
    public const float cDefaultAlpha = 1.0f;
    public const float cCommandLineHeight = 36.0f;
    public static readonly Vector2 cDefaultMargin = new Vector2(8.0f, 8.0f);

    public Vector2 Size {
        get { return mSize; }
        set { mSize = value; }
    }
    public float ConsoleHeight {
        get { return mConsoleHeight; }
        set { mConsoleHeight = value; }
    }
    public float ConsoleAlpha {
        get { return mConsoleAlpha; }
        set { mConsoleAlpha = value; }
    }
    public bool HistoryDirty {
        get;
        set;
    }

    protected FSlicedSprite mBackground;
    protected Vector2 mSize = Vector2.zero;

    protected FSlicedSprite mHistoryBackground;
    protected FUIScrollListGrid mHistoryList;
    protected Vector2 mHistorySize = Vector2.zero;
    /// <summary>
    /// Position in FApp.PlayerData.ConsoleCommands of the recalled command; -1 means none recalled.
    /// </summary>
    protected int mHistoryIndex = -1;

    protected FTextEntry mCommandLineEntry;
    protected FSlicedSprite mCommandLineBackground;
    protected Vector2 mCommandLineSize = Vector2.zero;

    protected float mConsoleHeight = cDefaultHeight;
    protected float mConsoleAlpha = cDefaultAlpha;

    protected FNodeStack mButtonStack;
    protected Vector2 mButtonStackSize = Vector2.zero;
    protected FUIButton mCloseButton;
    protected FUIButton mNextCommandButton;
    protected FUIButton mPreviousCommandButton;
    protected FUIButton mExecuteCommandButton;
    protected List<FUIButton> mCheatButtons = new List<FUIButton>();
    /// <summary>
    /// Latest stick values set by HandleGamepadEvent; HandleUpdate reads only y.
    /// </summary>
    protected Vector2 mNav = Vector2.zero;
    protected const float cGamepadNavChangeInterval = 0.20f;
    /// <summary>
    /// Stick steps are ignored until this wall-clock time; MinValue lets the first step through.
    /// </summary>
    protected System.DateTime mGamepadNavCooldown = System.DateTime.MinValue;
    /// <summary>
    /// Re-entry guard for HandleOutput.
    /// </summary>
    protected bool IsOutputting = false;

    public FPanelConsole() : base("PanelConsole")
    {
        // Need to set this, or input won't work properly. If we support mouse scrolling
        // we'll have to set up the stack to handle input propperly.
        Modal = true;

        // Example: a 1920x1080 screen gives a 1920x324 console.
        mSize = new Vector2(Futile.Screen.Width, Futile.Screen.Height * mConsoleHeight);
        // iPhone X/XS has a notch that needs to be avoided.
        if (FApp.OnIPhoneX())
        {
            // The notch width is removed once for each side.
            mSize.x -= FApp.cIPhoneXNotchSize.x * 2.0f;
        }

        mButtonStackSize = new Vector2(mSize.x - (cDefaultMargin.x * 2.0f), 64.0f);
        // Example: for 1920x324 with 8 margins, the history is 1904 wide and 192 high (324 - 64 -
        // 36 - 32).
        mHistorySize = new Vector2(mSize.x - (cDefaultMargin.x * 2.0f), mSize.y - mButtonStackSize.y - cCommandLineHeight - (cDefaultMargin.y * 4.0f));
        mCommandLineSize = new Vector2(mSize.x - (cDefaultMargin.x * 2.0f), cCommandLineHeight);
        HistoryDirty = true;

        // 
        // Creation
        //

        mBackground = new FSlicedSprite("WhiteSquare.png");
        mBackground.SetParent(this);
        // Each color channel gets cDefaultHeight (0.3), giving a dark grey.
        mBackground.Color = new Color(cDefaultHeight, cDefaultHeight, cDefaultHeight);

        // Button Stack
        {
            mButtonStack = new FNodeStack("ConsoleButtonStack", FNodeStack.Modes.Horizontal, 32.0f);
            mButtonStack.SetParent(this);

            mCloseButton = new FUIButton(Name + ".CloseButton");
            mCloseButton.SetBackground("ButtonClose.png");
            mCloseButton.AddHandleRelease(HandleCloseButton);
            mButtonStack.StackChild(mCloseButton, new Vector2(64.0f, 64.0f));

            mNextCommandButton = FUI.Buttons.AllocateStandardButton(Name + ".NextCommandButton", "NextButton", HandleNextCommandButton);
            mButtonStack.StackChild(mNextCommandButton, new Vector2(200.0f, 64.0f));

            mPreviousCommandButton = FUI.Buttons.AllocateStandardButton(Name + ".NextCommandButton", "PrevButton", HandlePreviousCommandButton);
            mButtonStack.StackChild(mPreviousCommandButton, new Vector2(200.0f, 64.0f));

            mExecuteCommandButton = FUI.Buttons.AllocateStandardButton(Name + ".NextCommandButton", "ExecuteButton", HandleExecuteCommandButton);
            mButtonStack.StackChild(mExecuteCommandButton, new Vector2(200.0f, 64.0f));
        }

        // Create History
        {
            mHistoryBackground = new FSlicedSprite("BlackSquare.png");
            mHistoryBackground.SetParent(this);

            mHistoryList = new FUIScrollListGrid("ServerListList", FUIScrollListGrid.Orientations.Vertical, true);
            mHistoryList.ItemsUseScrollNodeAsRootMotionParent = true;
            mHistoryList.UpdateSizes(
                mHistorySize,
                new Vector2(mHistorySize.x - 32, 32.0f),
                new Vector2(32.0f, mHistorySize.y));
            mHistoryList.SetParent(mHistoryBackground);
        }

        // Create Input Line
        {
            mCommandLineBackground = new FSlicedSprite("BlackSquare.png");
            mCommandLineBackground.SetParent(this);

            mCommandLineEntry = new FTextEntry("PanelConsoleCommandLineEntry", "FixedWidth", 20, HorizSide.Left, VertSide.Top, 256, false, false);
            mCommandLineEntry.SetParent(mCommandLineBackground);
            // This results in a bug with autocorrect.
            mCommandLineEntry.SetKeyboardAutocorrect(false);

            SetupCommandLineEntry();
        }

        //
        // Sizing
        //
        mBackground.DockInside(this, InnerDock.Center, mSize);

        // Top
        mButtonStack.DockInside(this, InnerDock.Top, mButtonStackSize, cDefaultMargin.x, -cDefaultMargin.y);

        // The history sits below the button row, offset by the button height plus two margins.
        mHistoryBackground.DockInside(this, InnerDock.Top, mHistorySize, 0.0f, -mButtonStackSize.y - (cDefaultMargin.y * 2.0f));
        mHistoryList.ExpandToFill(mHistoryBackground);

        // The command line sits at the bottom, one margin up.
        mCommandLineBackground.DockInside(this, InnerDock.Bottom, mCommandLineSize, 0.0f, cDefaultMargin.y);
        mCommandLineEntry.ExpandToFill(mCommandLineBackground);

        // Hookup our UI.
        mCommandLineEntry.AddHandleAppKeyboardFinished(HandleAppKeyboardFinished);

        mHistoryList.LayoutListContents();
        mHistoryList.MarkDirtyRecursive();

        mHistoryList.ClipToExtents = true;
        SetNestedClippingRecursive(false);

        AddToTabOrder(mCommandLineEntry);
    }

    public void PopulateHistory() {
        // Cleared first, so output raised while rebuilding marks it dirty again and triggers
        // another rebuild next frame.
        HistoryDirty = false;

        // Clear the previous history.
        mHistoryList.RemoveItems();

        // With spew disabled the list is still emptied, but nothing is added.
        if (FConfigCore.DisableConsoleSpew)
        {
            return;
        }

        // Add all our history.
        foreach (FConsoleHistoryEntry entry in FConsoleCore.History) {
            // Each item wraps at the full console width mSize.x, not the history width.
            FConsoleHistoryItem historyEntry = new FConsoleHistoryItem(mSize, entry.Text, entry.TextType);
            mHistoryList.AddItem(historyEntry);
        }

        // Layout our list contents and then update.
        mHistoryList.LayoutListContents();
        mHistoryList.MarkDirtyRecursive();
        // Scrolls so the newest lines show.
        mHistoryList.ScrollToBottom();
        mHistoryList.SetRootMotionRecursiveThisAsRoot();
    }

    protected void SetupCommandLineEntry()
    {
        // These input will by default affect the mCommandLineEntry based on how the InputMap hierachry works. We need to be sure
        // they can't affect the mCommandLineEntry, so that we can instead handle these keys outside of that node and use them
        // for command history navigation (previous/next command entered), but still allow special handling of those keys within
        // the command line entry when present (e.g. navigate up/down text lines within the entry, etc.).
        mCommandLineEntry.AddKeyCodeToIgnoreForKeyEvent(KeyCode.UpArrow);
        mCommandLineEntry.AddKeyCodeToIgnoreForKeyEvent(KeyCode.DownArrow);
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        // Each opening starts with empty text and no recalled command.
        this.ClearCommandLine();

        Futile.SetFocusNode(mCommandLineEntry);
        HistoryDirty = true;

        mHistoryList.ScrollToBottom();

        // Register callbacks.
        Futile.Instance.RemoveSignalUpdate(HandleUpdate);
        // Removing before adding keeps repeated stage additions from registering twice.
        Futile.Instance.AddSignalUpdate(HandleUpdate);

        // All three output events feed the same handler; the same remove-then-add pattern prevents
        // duplicates.
        FConsoleCore.OutputEvent -= HandleOutput;
        FConsoleCore.OutputEvent += HandleOutput;
        FConsoleCore.WarningEvent -= HandleOutput;
        FConsoleCore.WarningEvent += HandleOutput;
        FConsoleCore.ErrorEvent -= HandleOutput;
        FConsoleCore.ErrorEvent += HandleOutput;
        FConsoleCore.CommandExecutedEvent -= HandleCommandExecuted;
        FConsoleCore.CommandExecutedEvent += HandleCommandExecuted;
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();

        // Remove callbacks.
        Futile.Instance.RemoveSignalUpdate(HandleUpdate);

        FConsoleCore.OutputEvent -= HandleOutput;
        FConsoleCore.WarningEvent -= HandleOutput;
        FConsoleCore.ErrorEvent -= HandleOutput;
        FConsoleCore.CommandExecutedEvent -= HandleCommandExecuted;
    }

    protected override void HandleUpdate()
    {
        base.HandleUpdate();

        if (HistoryDirty) {
            PopulateHistory();
        }

        // Gamepad
        if (FInputManager.GamepadMode) {
            // A radial deadzone of 0.25 is applied to the stick before any step.
            Vector2 filteredNav = FInputManager.RadialDeadzoneFilter(mNav, 0.25f);

            // Cursor Up/Down
            if (Mathf.Approximately(filteredNav.y, 0.0f) == false) {
                System.DateTime now = System.DateTime.Now;

                if (now >= mGamepadNavCooldown) {
                    // Pushing up steps to older commands and pushing down to newer ones.
                    if (filteredNav.y > 0.0f) {
                        this.SelectPreviousCommand();
                    }
                    else if (filteredNav.y < 0.0f) {
                        this.SelectNextCommand();
                    }
                    // With a 0.2 s cooldown, a held stick steps about five times a second.
                    mGamepadNavCooldown = now.AddSeconds(cGamepadNavChangeInterval);
                }
            }
        }
    }

    public override void HandleGamepadEvent(float deltaTime, FGamepadEvent e)
    {
        if (e == null)
        {
            return;
        }

        // Close/Toggle Console
        int[] gamepadButtons = new int[] { 15, 6 };
        // Either of these two buttons toggles the console, plays a sound and stops handling.
        if (e.ConsumeMatchingGamepadEvent(this, gamepadButtons, true, true))
        {
            FApp.SoundManager.PlaySoundSet("UIButton");
            FApp.HUD.PageDebug.ToggleConsole();
            return;
        }

        // Cursor Left/Right
        if (e.ConsumeMatchingGamepadEvent(this, 11, true, false))
        {
            // The first match stores the axis value; the second sets it back to zero.
            mNav.x = e.Val;
            return;
        }
        else if (e.ConsumeMatchingGamepadEvent(this, 11, false, true))
        {
            mNav.x = 0.0f;
            return;
        }
        // Cursor Up/Down
        if (e.ConsumeMatchingGamepadEvent(this, 10, true, false)) {
            // The vertical axis is stored the same way and polled in HandleUpdate.
            mNav.y = e.Val;
            return;
        }
        else if (e.ConsumeMatchingGamepadEvent(this, 10, false, true)) {
            mNav.y = 0.0f;
            return;
        }
    }

    public override void HandleKeyEvent(float deltaTime, FKeyEvent e) {
        if (e == null)
        {
            return;
        }

        // Clear
        if (e.ConsumeMatchingKeyEvent(this, KeyCode.Escape, EventModifiers.None, true, true))
        {
            // Escape clears the line rather than closing the panel.
            this.ClearCommandLine();
            return;
        }
        // Enter
        if (e.ConsumeMatchingKeyEvent(this, KeyCode.Return, EventModifiers.None, true, true)) {
            // Make sure we're focused on the entry.
            if (Futile.IsFocusNode(mCommandLineEntry))
            {
                // Return runs the command only while the entry has focus; otherwise it is consumed
                // with no action.
                HandleCommandLineEnter();
            }
            return;
        }

        // Up Arrow (Select previous command)
        if (e.ConsumeMatchingKeyEvent(this, KeyCode.UpArrow, EventModifiers.FunctionKey, true, true))
        {
            // SetupCommandLineEntry makes the entry ignore up and down arrows, so they reach this
            // handler.
            this.SelectPreviousCommand();
            return;
        }
        // Down Arrow (Select next command)
        if (e.ConsumeMatchingKeyEvent(this, KeyCode.DownArrow, EventModifiers.FunctionKey, true, true))
        {
            this.SelectNextCommand();
            return;
        }

        // Let mCommandLineEntry have a crack at it if it wants.
        base.HandleKeyEvent(deltaTime, e);

        // Consume the event always so it doesn't get passed up - users shouldn't be able
        // to move the cursor while debugging nor toggle the panel open/closed (they could
        // also do this by mistake).
        if (e.Consumed == false)
        {
            // Consumes every key event left over after the entry has had its turn.
            e.Consume(this);
        }
    }

    public override void HandleScrollWheelEvent(float deltaTime, FScrollWheelEvent e) {
        if (e == null) {
            return;
        }

        // History scrolls only while the pointer is over the panel; other wheel events are still
        // consumed below.
        bool isHoveringThis = Futile.IsHoverNode(this);

        // MouseWheelUp (Scroll up through command history)
        if (isHoveringThis && e.ConsumeMatchingScrollWheelEvent(this, FScrollWheelEvent.Dir.Up))
        {
            this.SelectPreviousCommand();
            return;
        }
        // MouseWheelDown (Scroll down through command history)
        if (isHoveringThis && e.ConsumeMatchingScrollWheelEvent(this, FScrollWheelEvent.Dir.Down))
        {
            this.SelectNextCommand();
            return;
        }

        // Consume so nobody else has a chance (we're always a step in front or behind).
        e.Consume(this);
    }

    public override void HandleTextEntryEvent(float deltaTime, FTextEntryEvent e) {
        if (e == null)
        {
            return;
        }

        // Consume so nobody else has a chance (we're always a step in front or behind).
        e.Consume(this);
    }

    public void HandleAppKeyboardFinished(FNode node, string text) 
    {
        HandleCommandLineEnter();
    }

    public void HandleCommandLineEnter() {
        // Invalid text is neither executed nor saved.
        if (FCoreUtil.Valid(mCommandLineEntry.Text) == false)
        {
            return;
        }

        // The command runs before it is recorded, and player data is saved after every command.
        FConsoleCore.Execute(mCommandLineEntry.Text, true);

        // Add to our command line history.
        FApp.PlayerData.AddConsoleCommand(mCommandLineEntry.Text);
        FApp.PlayerData.Save();

        this.ClearCommandLine();
    }

    public void HandleOutput(string text) {
        if (IsOutputting)
        {
            return;
        }
        // Set and cleared within the same call, so it only blocks nested calls made while it runs.
        IsOutputting = true;

        HistoryDirty = true;

        IsOutputting = false;
    }

    public void HandleCommandExecuted(string text) {
        HistoryDirty = true;
    }

    public void ClearCommandLine() {
        mCommandLineEntry.SetText(string.Empty);

        // Resetting the index makes the next Previous recall the newest command.
        mHistoryIndex = -1;
    }

    public void SelectPreviousCommand() {
        List<string> commands = FApp.PlayerData.ConsoleCommands;

        if (commands.Count <= 0)
        {
            // With no saved commands, both directions just clear the line.
            this.ClearCommandLine();
            return;
        }

        if (mHistoryIndex < 0) 
        {
            // Example with 3 commands: from -1, Previous gives 2, 1, 0, then wraps to 2.
            mHistoryIndex = commands.Count - 1;
        }
        else 
        {
            mHistoryIndex--;

            if (mHistoryIndex < 0)
            {
                mHistoryIndex = commands.Count - 1;
            }
        }

        mCommandLineEntry.SetText(commands[mHistoryIndex]);
    }

    public void SelectNextCommand() {
        List<string> commands = FApp.PlayerData.ConsoleCommands;

        if (commands.Count <= 0)
        {
            this.ClearCommandLine();
            return;
        }

        if (mHistoryIndex < 0)
        {
            // Example with 3 commands: from -1, Next gives 0, 1, 2, then wraps to 0.
            mHistoryIndex = 0;
        }
        else
        {
            mHistoryIndex++;

            if (mHistoryIndex >= commands.Count)
            {
                mHistoryIndex = 0;
            }
        }

        mCommandLineEntry.SetText(commands[mHistoryIndex]);
    }
    #region Button Handling

    protected void HandleCloseButton(FUIButton button)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        FApp.HUD.PageDebug.ToggleConsole();
    }

    protected void HandleNextCommandButton(FUIButton button)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        this.SelectNextCommand();
    }

    protected void HandlePreviousCommandButton(FUIButton button)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        this.SelectPreviousCommand();
    }

    protected void HandleExecuteCommandButton(FUIButton button)
    {
        FApp.SoundManager.PlaySoundSet("UIButton");

        HandleCommandLineEnter();
    }

    /// <summary>
    /// Sets every button in mCheatButtons enabled, calling Enable only where the state differs.
    /// </summary>
    protected void UpdateCheatButtons()
    {
        bool enabled = true;

        if (this.mCheatButtons != null)
        {
            for (int i = 0; i < this.mCheatButtons.Count; i++)
            {
                FUIButton btn = this.mCheatButtons[i];
                if (btn.Enabled != enabled)
                {
                    btn.Enable(enabled);
                }
            }
        }
    }

    #endregion
}
