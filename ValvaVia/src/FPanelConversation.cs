/*
 * Drives a modal dialogue box for an in-game conversation. SetDataAndLayout resolves a
 * conversation and its first set of lines, SetDialogueData fills the speaker icon, name and choice
 * buttons from them, and Layout positions everything near the bottom of the screen. Presses arrive
 * through HandleSelectionButton or HandleSingleChoiceNextButton; these finish a running typewriter
 * reveal first, and otherwise call DoNext to run the chosen line and fetch the next ones.
 * mConversationLines is the state all of these share, and each button's Data is an index into it.
 * While on stage the panel pauses the world and cinematics and ignores early presses; removal
 * undoes the pause and clears the data.
 */
using ValvaVia;
using System;
using System.Collections.Generic;
using UnityEngine;

// The panels that describe active conversations with Fells.
public class FPanelConversation : FNode
{
    /// <summary>
    /// Full-screen collider with an empty press handler; it sits under the dialog, so presses
    /// outside the box are swallowed.
    /// </summary>
    protected FUICollider mWholeScreenCollider;
    protected FNode mDialog;
    protected FSlicedSprite mBackground;

    protected FSprite mSpeakerIcon;
    protected FLabel mSpeakerName;
    protected FUIButtonSelection mSingleChoiceButton;
    protected FUIButton mSingleChoiceNextButton;

    /// <summary>
    /// Groups the choice buttons for gamepad navigation; Layout refills it each time with whichever
    /// buttons are shown.
    /// </summary>
    protected FUIButtonSelectionNode mSelectionNode;
    /// <summary>
    /// True when the current step offers more than one line, so the stacked buttons are shown
    /// instead of the single wrapping text button.
    /// </summary>
    protected bool mUseMultiChoiceButtons;

    protected FConversation mConversation;

    /// <summary>
    /// Seconds since the panel appeared or last advanced; DoNext ignores input until this reaches
    /// mInputBlockTimeout.
    /// </summary>
    protected float mTimeDisplayed;
    protected float mInputBlockTimeout;
    /// <summary>
    /// One more quad of the single-choice text is revealed every 0.05 seconds. A 40-quad line takes
    /// 41 steps, about 2.05 seconds, before the typewriter is switched off.
    /// </summary>
    protected const float cTypewriterAdvanceRate = 0.05f;
    /// <summary>
    /// Counts down each frame. It is topped up by adding the rate rather than being reset, so time
    /// that overshoots zero in one frame carries into the next step.
    /// </summary>
    protected float mSingleChoiceTypewriterDelay = cTypewriterAdvanceRate;


    public FContext Context { get; protected set; }

    /// <summary>
    /// True only when a conversation is loaded, at least one line is waiting and the panel is on
    /// stage.
    /// </summary>
    public bool HasCurrentConversation
    {
        get
        {
            if (mConversation == null)
                return false;
            if (mConversationLines.Count <= 0)
                return false;
            if (OnStage == false)
                return false;
            return true;
        }
    }

    public override int RequiredInputMapCategoryID
    {
        get
        {
            return 2;
        }
    }

    /// <summary>
    /// Dialog size last passed to Layout; DoNext reuses it to lay the panel out again after each
    /// step.
    /// </summary>
    public Vector2 Size = Vector2.zero;
    protected bool mSpeakerIconMirrorable = true;
    protected List<FUIButtonSelection> mMultiChoiceSelectionButtons = new List<FUIButtonSelection>();
    /// <summary>
    /// Raw Speaker string of the line last chosen in DoNext; SetDialogueData compares it with the
    /// next first line to decide whether the icon swaps sides.
    /// </summary>
    protected string mLastSpeakerName = "";
    protected bool mSpeakerOnLeft = true;
    public int InitiatingUnitID { get; protected set; } = -1;   // Who is starting this conversation
    public int TargetUnitID { get; protected set; } = -1;   // Who the conversation is about (e.g. For a tomb, for an NPC, etc)
    public string SingleLineStringID { get; protected set; } = string.Empty;

    /// <summary>
    /// Candidate lines for the current step. Index i matches the Data of button i, and DoNext reads
    /// the chosen line from here.
    /// </summary>
    protected List<FConversationLine> mConversationLines = new List<FConversationLine>();

    /// <summary>
    /// Builds every child node once. The four multi-choice buttons are created up front, and
    /// SetDialogueData later shows or unparents them rather than creating new ones for each step.
    /// </summary>
    public FPanelConversation()
       : base("PanelConversation")
    {
        Modal = true;

        mWholeScreenCollider = new FUICollider(Name + ".WholeScreenCollider", false); // Empty to eat input events
        mWholeScreenCollider.SetParent(this);
        mWholeScreenCollider.AddSignalPress(HandleWholeScreenCollider);

        mDialog = new FNode(Name + ".Dialog");
        mDialog.SetParent(this);

        mBackground = new FSlicedSprite(Name + ".Background", "Dialog002.png", -1);
        mBackground.SetParent(mDialog);

        mSpeakerIcon = new FSprite(Name + ".SpeakerIcon", "BlackSquare.png");
        mSpeakerIcon.SetParent(mDialog);
        mSpeakerName = new FLabel(Name + ".SpeakerName", "DefaultStyle", "", 48, true, true, false);
        mSpeakerName.Color = FColorNames.Get("UI.Title");
        mSpeakerName.SetParent(mDialog);
        mSingleChoiceButton = new FUIButtonSelection(Name + ".SingleChoiceButton");
        mSingleChoiceButton.SetText("", "DefaultStyle", 48, 8f);
        mSingleChoiceButton.SetTextWrap(true); // Single choice buttons can wrap
        mSingleChoiceButton.PromptGlyphDock = InnerDock.BottomCenter;
        // Data 0 makes the single button pass index 0 to DoNext, which is the only line when this
        // button is shown.
        mSingleChoiceButton.Data = 0;
        mSingleChoiceButton.AddHandleRelease(HandleSelectionButton);
        mSingleChoiceButton.SetParent(mDialog);
        mSingleChoiceButton.AddPromptText(FLoc.GetString("PanelConversation.Next"), "DefaultStyle", 36, FNode.Sides.Center);

        // Not parented here; Layout and OnInputModeChanged attach it only in mouse mode on
        // single-choice steps.
        mSingleChoiceNextButton = FUI.Buttons.AllocateStandardButton(Name + ".SingleChoiceNextButton", FLoc.GetString("PanelConversation.Next"), HandleSingleChoiceNextButton);
        mSingleChoiceNextButton.SetBackground("Button003.png");

        mSelectionNode = new FUIButtonSelectionNode(Name + ".SelectionNode");
        mSelectionNode.SelectedButtonScale = 1.0f;
        // Recolors the multi-choice buttons whenever the gamepad selection moves.
        mSelectionNode.AddOnSelectedButtonIndexChanged(UpdateSelectedButton);
        mSelectionNode.SetParent(mDialog);
        mSelectionNode.AllowSelectionEffects = false;
        for (int i = 0; i < 4; ++i) // Create all the potential buttons we might want to add
        {
            FUIButtonSelection button = new FUIButtonSelection( Name + ".SelectionButton" + i );
            button.SetBackground("Button003.png");
            button.SetForeground("WhiteFade.png", false); // The dynamic colors replace these foregrounds
            button.SetText("", "DefaultStyle", 48, 8f);
            // Data holds the line index this button chooses. SetDialogueData sets it to -1 on
            // hidden buttons, so Layout and HandleSelectionButton skip them.
            button.Data = i;
            button.AddHandleRelease(HandleSelectionButton);
            button.SetParent(mDialog);
            mMultiChoiceSelectionButtons.Add(button);
        }
    }

    /// <summary>
    /// Resets all per-conversation state. Called on removal from stage, and when SetDataAndLayout
    /// gets no initiating unit or no conversation manager.
    /// </summary>
    protected void ClearData()
    {
        mLastSpeakerName = "";
        mSpeakerOnLeft = true;
        Size = Vector2.zero;
        InitiatingUnitID = -1;
        TargetUnitID = -1;
        Context = null;
        SingleLineStringID = "";
        mConversation = null;
        mConversationLines.Clear();
        mUseMultiChoiceButtons = false;
        mTimeDisplayed = 0.0f;
        // The next showing starts with the first input block, not the per-step block that DoNext
        // sets.
        mInputBlockTimeout = FMeta.GameVariables.FirstInputBlock;
    }

    /// <summary>
    /// Subscribes to input changes and calls both handlers once, so the selection and the Next
    /// button match the current mode before the first frame.
    /// </summary>
    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        FInputManager.AddOnInputModeChanged(OnInputModeChanged);
        FInputManager.AddOnPromptArtChanged(OnPromptArtChanged);
        OnInputModeChanged(FInputManager.GamepadMode);
        OnPromptArtChanged();

        Futile.Instance.AddSignalUpdate(HandleUpdate);

        mTimeDisplayed = 0.0f;
        mInputBlockTimeout = FMeta.GameVariables.FirstInputBlock;

        // Pauses the world only if it is running; HandleRemovedFromStage resumes it only if it is
        // paused.
        if (FApp.World != null && FApp.World.Paused == false)
        {
            FApp.World.RequestPauseGame(false);
        }

        if (FApp.CinematicManager != null)
        {
            FApp.CinematicManager.Pause();
        }

    }

    /// <summary>
    /// Reverses HandleAddedToStage. ClearData runs here, so the next showing starts with no lines
    /// and with the first input block.
    /// </summary>
    public override void HandleRemovedFromStage()
    {
        Futile.Instance.RemoveSignalUpdate(HandleUpdate);

        if (FApp.CinematicManager != null)
        {
            FApp.CinematicManager.Resume();
        }

        ClearData();

        if (FApp.World != null && FApp.World.Paused == true)
        {
            FApp.World.RequestResumeGame();
        }

        FInputManager.RemoveOnInputModeChanged(OnInputModeChanged);
        FInputManager.RemoveOnPromptArtChanged(OnPromptArtChanged);

        base.HandleRemovedFromStage();
    }

    protected override void HandleUpdate()
    {
        base.HandleUpdate();

        // Counted before the HUD check below, so the input block keeps running while the HUD
        // fades.
        mTimeDisplayed += Time.deltaTime;

        // If waiting on a single choice button with text
        if (mSingleChoiceButton != null && mSingleChoiceButton.OnStage)
        {
            // int.MaxValue means the whole label is shown and the typewriter is idle;
            // SetDialogueData sets the position to 0 to start a reveal.
            int unitPos = mSingleChoiceButton.Label.TypewriterPos;

            // Process typewriter effect
            if (unitPos < int.MaxValue)
            {
                // Dont process if page panel is in transition
                if (FApp.PageWorld != null && FApp.PageWorld.HUDContainer != null && FApp.PageWorld.HUDContainer.Alpha < 1.0f)
                {
                    return;
                }

                int totalQuadCount = mSingleChoiceButton.Label.GetTotalQuadCount();

                // We're going from 1 to totalQuadCount (to render 1 quad, and totalQuadCount is rendering them all)
                if (unitPos <= totalQuadCount)
                {
                    mSingleChoiceTypewriterDelay -= Time.deltaTime;

                    if (mSingleChoiceTypewriterDelay <= 0.0f)
                    {
                        mSingleChoiceButton.Label.TypewriterPos = unitPos + 1;
                        mSingleChoiceTypewriterDelay += cTypewriterAdvanceRate;
                    }
                }
                else // Reset unit position
                {
                    // Once the position passes the last quad, e.g. 41 for a 40-quad label, it is
                    // set to int.MaxValue so the press handlers treat the text as complete.
                    mSingleChoiceButton.Label.TypewriterPos = int.MaxValue;
                }
            }
        }
    }

    /// <summary>
    /// Loads a conversation or a single line for initiatingUnit and lays out the panel; returns
    /// false when nothing can be shown. Only the null-unit and missing-manager case clears data;
    /// later false returns leave the IDs and Context set below in place.
    /// </summary>
    public bool SetDataAndLayout(FUnit initiatingUnit, FUnit targetUnit, string conversationName, string singleLineStringID, bool iconOnLeft)
    {

        if (initiatingUnit == null || FApp.ConversationManager == null)
        {
            ClearData();
            return false;
        }

        // The dialog is 80% of screen width and 304 units tall, e.g. 1536 wide on a 1920-wide
        // screen. This local is handed to Layout, which stores it in the Size field.
        Vector2 Size = new Vector2(Futile.Screen.Width * 0.8f, 304f);

        InitiatingUnitID = initiatingUnit.ID;

        if( targetUnit != null )
        {
            TargetUnitID = targetUnit.ID;
        }
        else
        {
            TargetUnitID = -1;
        }

        // The context is built from the initiating unit, the target and the initiating unit again.
        // It is passed to every GetNextLines, ApplyEffects and ApplyBeignEffects call.
        Context = initiatingUnit.World.CreateContext(initiatingUnit, targetUnit, initiatingUnit);

        SingleLineStringID = singleLineStringID;

        mConversationLines.Clear();
        // Single line of text
        if (string.IsNullOrEmpty(SingleLineStringID))
        {
            // An explicit conversation name wins; otherwise the target unit's Conversation is
            // used. With neither, the manager is asked for an empty or null name.
            string convoName = conversationName;
            if (string.IsNullOrEmpty(convoName) && targetUnit != null)
            {
                convoName = targetUnit.Conversation;
            }

            mConversation = FApp.ConversationManager.GetConversation(convoName);
            if (mConversation == null)
            {
                return false;
            }

            // Fills mConversationLines with the opening lines for Context; an empty result means
            // there is nothing to show.
            mConversation.GetNextLines(Context, mConversationLines);
            if (mConversationLines.Count <= 0)
            {
                return false;
            }
           
            if (!SetDialogueData())
            {
                return false;
            }
        }
        else
        {
            if (!SetSingleLineData())
            {
                return false;
            }
        }

        Layout(Size);

        // ApplyBeignEffects runs only after a successful layout and once per SetDataAndLayout;
        // DoNext never calls it on later steps.
        if (mConversation != null)
        {
            mConversation.ApplyBeignEffects(Context);
        }

        return true;
    }

    /// <summary>
    /// Plays the talk animation through the unit's idle action; a unit without one is left alone.
    /// </summary>
    protected void TryDoTalkAnimation(FUnit animTarget)
    {
        if (animTarget == null)
        {
            return;
        }

        FUnitActionIdle idleAction = animTarget.GetIdleAction();
        if (idleAction != null)
        {
            idleAction.DoTalk();
        }
    }

    /// <summary>
    /// Advances the conversation by the line at index, normally a button's Data. When the chosen
    /// line yields no follow-ups, End closes the panel. Otherwise GoTo shows the named line itself,
    /// or else GoToAfter shows that line's follow-ups. If the list is still empty, the conversation
    /// restarts from its top lines, and the panel closes only when that also yields nothing.
    /// </summary>
    public void DoNext(Rewired.Player rewiredPlayer, int index)
    {
        // Presses that arrive before the input block elapses are dropped silently, with no sound.
        if (mTimeDisplayed < mInputBlockTimeout)
        {
            return;
        }

        FApp.SoundManager.PlaySoundSet( "UIDialogNext" );

        if (mConversation == null || mConversationLines.Count <= 0)
        {
            Close();
            return;
        }

        if (index < 0 || index >= mConversationLines.Count)
        {
            Close();
            return;
        }

        FConversationLine selectedLine = mConversationLines[index];

        // Stores the chosen line's raw speaker before the lines are replaced; SetDialogueData uses
        // it for the side swap.
        mLastSpeakerName = selectedLine.Speaker;


        // Execute and ApplyEffects run before the next lines are gathered, so GetNextLines sees
        // the effects of this choice.
        selectedLine.Execute();
        selectedLine.ApplyEffects(Context);

        mConversationLines.Clear();
        selectedLine.GetNextLines(Context, mConversationLines);

        // If mConversationLines.Count <= 0 then it ended because of conditions.
        if (mConversationLines.Count <= 0)
        {
            // Are there no other options? Just end the conversation
            if (selectedLine.End == true)
            {
                Close();
                return;
            }
            // First try GoTo
            else if (!string.IsNullOrEmpty(selectedLine.GoTo))
            {
                FConversationLine goToLine = mConversation.GetLineByName(selectedLine.GoTo);
                if (goToLine != null)
                {
                    // GoTo adds the named line itself as the only choice, while GoToAfter below
                    // adds the lines that follow its named line.
                    mConversationLines.Add(goToLine);
                }
            }
            // Then try GoToAfter
            else if (!string.IsNullOrEmpty(selectedLine.GoToAfter))
            {
                FConversationLine goToAfterLine = mConversation.GetLineByName(selectedLine.GoToAfter);
                if (goToAfterLine != null)
                {
                    goToAfterLine.GetNextLines(Context, mConversationLines);
                }
            }

            // If we got nothing, try to go back to the top of the conversation
            if (mConversationLines.Count <= 0)
            {
                mConversation.GetNextLines(Context, mConversationLines);
                if (mConversationLines.Count <= 0)
                {
                    Close();
                    return;
                }
            }

        }

        // Refreshes the buttons for the new lines and lays the panel out again with the stored
        // Size.
        SetDialogueData();
        Layout(Size);

        mTimeDisplayed = 0.0f;
        // Restarts the block with SecondInputBlock, so presses within that time after a step are
        // ignored.
        mInputBlockTimeout = FMeta.GameVariables.SecondInputBlock;
    }

    // Text box that shows text once and waits for an input. Shorthand for conversations with just 1 line
    public bool SetSingleLineData()
    {
        return true;
    }



    /// <summary>
    /// Updates the speaker icon, the name and the choice buttons from mConversationLines; returns
    /// false when there is no conversation, world or line. The target's talk animation is triggered
    /// on each call, before the line count is checked.
    /// </summary>
    public bool SetDialogueData()
    {
        if (mConversation == null || FApp.World == null)
        {
            return false;
        }

        FUnit initiatingUnit = FApp.World.GetUnit(InitiatingUnitID);
        FUnit targetUnit = FApp.World.GetUnit(TargetUnitID);

        // Try to play a talking animation if one is available
        if (targetUnit != null)
        {
            TryDoTalkAnimation(targetUnit);
        }

        if (mConversationLines.Count <= 0)
        {
            return false;
        }

        // Update speaker icon and name
        string speakerName = mConversationLines[0].Speaker;
        // ControlUnit, SoloUnit and CoopUnit are replaced by the matching unit's ProtoUnitName.
        // ControlUnit prefers the initiating unit when it is a player control unit, then the first
        // control unit. If no unit is found, the name itself is looked up as a speaker.
        if (speakerName == "ControlUnit")
        {
            if (initiatingUnit != null && initiatingUnit.IsAPlayerControlUnit() == true)
            {
                speakerName = initiatingUnit.ProtoUnitName;
            }
            else if (FApp.World.ControlUnits.Count > 0 && FApp.World.ControlUnits[0] != null)
            {
                speakerName = FApp.World.ControlUnits[0].ProtoUnitName;
            }
        }
        else if (speakerName == "SoloUnit")
        {
            if (FApp.World.SoloUnit != null)
            {
                speakerName = FApp.World.SoloUnit.ProtoUnitName;
            }
        }
        // This is a separate if rather than part of the chain above, so it is checked after the
        // ControlUnit and SoloUnit substitutions.
        if (speakerName == "CoopUnit")
        {
            if (FApp.World.CoopUnit != null)
            {
                speakerName = FApp.World.CoopUnit.ProtoUnitName;
            }
        }

        // The resolved name picks both the speaker art and the localized name key, which is
        // ProtoUnit.VisibleName. followed by the name.
        FConversationSpeaker conversationSpeaker = FApp.ConversationManager.GetSpeaker(speakerName);
        if (conversationSpeaker != null)
        {
            if (conversationSpeaker.Icon == "IconHeadGeneric.64.png")
            {
                mSpeakerIcon.SetSprite( "BlackSquare.png" ); // Build hack until we update the art
            }
            else
            {
                mSpeakerIcon.SetSprite(conversationSpeaker.Icon);
            }

            mSpeakerName.Text = FLoc.GetString("ProtoUnit.VisibleName." + speakerName, true);
            mSpeakerIconMirrorable = conversationSpeaker.Mirrorable;
        }
        else
        {
            mSpeakerIcon.SetSprite("BlackSquare.png");
            mSpeakerName.Text = "";
            // Unknown speakers get the plain square, an empty name and a mirrorable icon.
            mSpeakerIconMirrorable = true;
        }

        // The side flips only when there is a previous speaker and it differs from the new first
        // line's raw speaker. Consecutive lines by one speaker stay on one side, and the first
        // step keeps the current side.
        if(string.IsNullOrEmpty(mLastSpeakerName) == false && mLastSpeakerName != mConversationLines[0].Speaker)
        {
            mSpeakerOnLeft = !mSpeakerOnLeft;
        }

        // Count the lines
        mUseMultiChoiceButtons = false;
        if (mConversationLines.Count > 1)
        {
            mUseMultiChoiceButtons = true;
        }

        // Now display the lines
        int i = 0;
        // Show the textinput box with all the lines stacked together
        if (mUseMultiChoiceButtons == true)
        {
            // Only four buttons exist, so lines beyond the fourth get no button and cannot be
            // chosen.
            for (; i < mConversationLines.Count && i < mMultiChoiceSelectionButtons.Count; ++i)
            {
                mMultiChoiceSelectionButtons[i].SetText(FLoc.GetString(mConversationLines[i].StringID));
                mMultiChoiceSelectionButtons[i].Data = i;
                mMultiChoiceSelectionButtons[i].SetParent(mDialog);
            }

            mSingleChoiceButton.Unparent();
        }
        else if (mConversationLines.Count == 1) // Only show one button
        {
            // Starting at 0 begins the typewriter reveal in HandleUpdate.
            mSingleChoiceButton.Label.TypewriterPos = 0;
            mSingleChoiceButton.SetText(FLoc.GetString(mConversationLines[0].StringID));
            mSingleChoiceButton.Data = 0;
            mSingleChoiceButton.SetParent(mDialog);
        }

        // Hide unused buttons
        for (; i < mMultiChoiceSelectionButtons.Count; ++i)
        {
            mMultiChoiceSelectionButtons[i].Data = -1;
            mMultiChoiceSelectionButtons[i].Unparent();
        }

        return true;
    }

    // Render the node
    public void Layout(Vector2 size)
    {
        Size = size;

        // bufferY lifts the dialog 96 units off the bottom; bufferX and bufferSmallX are the outer
        // and inner margins.
        int bufferY = 96;
        int bufferX = 24;
        int bufferSmallX = 8;

        // Create whole screen collider that eats input
        mWholeScreenCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size);

        // Dock to bottom
        mDialog.DockInside(this, InnerDock.BottomCenter, Size, 0.0f, bufferY);

        // Background
        mBackground.DockInside(mDialog, InnerDock.Center, Size, 0.0f, 0.0f);

        Vector2 speakerIconSize = new Vector2(192f, 192f);
        Vector2 speakerNameSize = new Vector2(speakerIconSize.x, 64f);

        // The width leaves room for a 192-wide icon plus margins on both sides, e.g. 1536 - (24 +
        // 192 + 8) * 2 = 1088. The height is a third of the icon-plus-name height less margins,
        // (192 + 64 - 16) / 3 = 80.
        Vector2 singleChoiceSize = new Vector2(Size.x - (bufferX + speakerIconSize.x + bufferSmallX) * 2, (speakerIconSize.y + speakerNameSize.y - bufferSmallX * 2) / 3);
        // The single-choice text spans the full 256-unit icon-plus-name height; the text offset
        // below removes the prompt glyph height and an 8-unit gap.
        Vector2 singleChoiceTextSize = new Vector2(singleChoiceSize.x, speakerIconSize.y + speakerNameSize.y);
        Vector2 singleChoiceTextOffset = new Vector2(singleChoiceTextSize.x, singleChoiceTextSize.y - mSingleChoiceButton.PromptGlyphSize.y - bufferSmallX);
        Vector2 singleChoiceNextSize = new Vector2(256, 64);

        if (mSpeakerOnLeft == true)
        {
            mSpeakerIcon.DockInside(mDialog, InnerDock.TopLeft, speakerIconSize, bufferX, -bufferX);
            mSpeakerIcon.FlipSprite(false, false);
        }
        else
        {
            mSpeakerIcon.DockInside(mDialog, InnerDock.TopRight, speakerIconSize, -bufferX, -bufferX);
            // Only the right-side icon is mirrored, and only when the speaker allows it.
            mSpeakerIcon.FlipSprite(mSpeakerIconMirrorable, false);
        }

        if( mSpeakerIcon.ElementName == "BlackSquare.png" ) // build hack until we fix the art
        {
            mSpeakerName.DockInside(mSpeakerIcon, InnerDock.TopCenter, speakerNameSize);
        }
        else
        {
            mSpeakerName.DockOutside(mSpeakerIcon, OuterDock.TopLeft, speakerNameSize);
        }

        mSelectionNode.ClearSelectableNodes();

        // Choice buttons
        if ( mUseMultiChoiceButtons == true )
        {
            // Stops at the first button whose Data is below zero; SetDialogueData gives that value
            // to every unused button after the used ones.
            for (int i = 0; i < mMultiChoiceSelectionButtons.Count; ++i)
            {
                if (mMultiChoiceSelectionButtons[i].Data < 0)
                {
                    break;
                }

                if (i == 0)
                {
                    // The first button is docked at the top of the dialog; each later one docks
                    // outside the previous button with an 8-unit offset.
                    mMultiChoiceSelectionButtons[i].DockInside(mDialog, InnerDock.TopCenter, singleChoiceSize, 0.0f, -bufferX);
                }
                else
                {
                    mMultiChoiceSelectionButtons[i].DockOutside(mMultiChoiceSelectionButtons[i - 1], OuterDock.TopLeft, singleChoiceSize, 0.0f, -bufferSmallX);
                }

                // The foreground is placed centered on the left, 256 wide and half the button
                // height. It is offset by half the prompt glyph width plus the glyph offset.
                mMultiChoiceSelectionButtons[i].SetForegroundMargins(InnerDock.CenterLeft,
                    new Vector2(256, singleChoiceSize.y / 2),
                    new Vector2((mMultiChoiceSelectionButtons[i].PromptGlyphSize.x / 2) + mMultiChoiceSelectionButtons[i].PromptGlyphOffset.x, 0));
                mMultiChoiceSelectionButtons[i].SetupTextForPrompt();

                mSelectionNode.AddSelectableNode(mMultiChoiceSelectionButtons[i]);
            }

            mSingleChoiceButton.Unparent();
            mSingleChoiceNextButton.Unparent();
        }
        // Single choice button
        else
        {
            mSingleChoiceButton.DockInside(mBackground, InnerDock.TopCenter, singleChoiceTextSize, 0.0f, -bufferX);
            mSingleChoiceButton.SetTextExtents(singleChoiceTextOffset, new Vector2(0, (mSingleChoiceButton.PromptGlyphSize.y + bufferSmallX) / 2));

            mSingleChoiceButton.PromptGlyphOffset = new Vector2(-64, 0);
            mSelectionNode.AddSelectableNode(mSingleChoiceButton);

            // The separate Next button is attached only when not in gamepad mode; it is docked in
            // either case.
            if (FInputManager.GamepadMode == true)
            {
                mSingleChoiceNextButton.Unparent();
            }
            else
            {
                mSingleChoiceNextButton.SetParent(mDialog);
            }

            mSingleChoiceNextButton.DockInside(mSingleChoiceButton, InnerDock.BottomCenter, singleChoiceNextSize);
        }

        mSelectionNode.SetSelectedButton(0, false, true);

        MarkDirtyRecursive();
    }

    /// <summary>
    /// Recolors the visible multi-choice buttons. In mouse mode every foreground uses the plain
    /// square; in gamepad mode the selected button gets the yellow highlight. In either mode, a
    /// line whose ExhaustedAllLines returns true gets a dark grey label.
    /// </summary>
    protected void UpdateSelectedButton()
    {
        if (mUseMultiChoiceButtons == true)
        {
            for (int i = 0; i < mConversationLines.Count && i < mMultiChoiceSelectionButtons.Count; ++i)
            {
                Color labelColor = Color.white;
                Color foregroundColor = Color.white;
                string foregroundArt = "WhiteFade.png";

                if (FInputManager.GamepadMode == false)
                {
                    foregroundArt = "BlackSquare.png";
                }
                else if (i == mSelectionNode.SelectedButtonIndex)
                {
                    foregroundColor = FColorNames.Get("Yellow");
                    foregroundArt = "WhiteFade2.png";
                }

                if (mConversationLines[i].ExhaustedAllLines())
                {
                    labelColor = FColorNames.Get("DarkGrey");
                }

                mMultiChoiceSelectionButtons[i].SetForeground(foregroundArt, false);
                mMultiChoiceSelectionButtons[i].SetForegroundColor(foregroundColor);
                mMultiChoiceSelectionButtons[i].SetLabelColor(labelColor);
            }
        }
    }

    protected void OnPromptArtChanged()
    {
    }

    /// <summary>
    /// Keeps the selection and the Next button in step with the input device. A gamepad selects the
    /// first button and hides Next on single-choice steps; mouse mode clears the selection and
    /// attaches Next again.
    /// </summary>
    protected void OnInputModeChanged(bool gamepad)
    {
        if (gamepad == true)
        {
            mSelectionNode.SetSelectedButton(0, false, true);

            if (mUseMultiChoiceButtons == false)
            {
                mSingleChoiceNextButton.Unparent();
            }
        }
        else
        {
            mSelectionNode.ClearSelectedButton(false);

            if (mUseMultiChoiceButtons == false)
            {
                mSingleChoiceNextButton.SetParent(mDialog);
            }
        }
    }

    /// <summary>
    /// Closing goes through PageWorld; without a PageWorld, nothing happens.
    /// </summary>
    public void Close()
    {
        if( FApp.PageWorld != null )
        {
            FApp.PageWorld.TurnOffConversationPanel();
        }
    }

    // Handle the collider input only for eating input
    protected void HandleWholeScreenCollider(FUICollider collider, FTouch touch)
    {
    }

    public override void HandleKeyEvent(float deltaTime, FKeyEvent e)
    {
        if (e != null)
        {
            if (FApp.World == null)
            {
                return;
            }
        }
    }

    public override void HandleGamepadEvent(float deltaTime, FGamepadEvent e)
    {

    }

    /// <summary>
    /// Handles a press on either kind of choice button. The first press during a typewriter reveal
    /// only shows the full text. A later press passes the button's Data to DoNext as the line
    /// index, with a null player when the initiating unit no longer exists.
    /// </summary>
    protected void HandleSelectionButton(FUIButton button)
    {
        if (button.Data < 0)
        {
            return;
        }

        // Presses while the HUD is faded below full alpha are ignored, matching the pause in
        // HandleUpdate.
        if (FApp.PageWorld.HUDContainer.Alpha < 1.0f)
        {
            return;
        }

        // If we're typewriting then position the text count at the end so we see all of the text
        if (mUseMultiChoiceButtons == false && mSingleChoiceButton != null && mSingleChoiceButton.OnStage)
        {
            if( mSingleChoiceButton.Label.TypewriterPos < int.MaxValue )
            {
                mSingleChoiceButton.Label.TypewriterPos = int.MaxValue;
                FApp.SoundManager.PlaySoundSet( "UIDialogNext" );
                return;
            }
        }

        FUnit initiatingUnit = FApp.World.GetUnit(InitiatingUnitID);
        if (initiatingUnit == null)
        {
            DoNext(null, button.Data);
            return;
        }

        DoNext(initiatingUnit.Player.RewiredPlayer, button.Data);
    }

    protected void HandleSingleChoiceNextButton(FUIButton button)
    {
        FUnit initiatingUnit = FApp.World.GetUnit(InitiatingUnitID);
        if (FApp.PageWorld.HUDContainer.Alpha < 1.0f)
        {
            return;
        }

        // If we're typewriting then position the text count at the end so we see all of the text
        if (mUseMultiChoiceButtons == false && mSingleChoiceButton != null && mSingleChoiceButton.OnStage)
        {
            if (mSingleChoiceButton.Label.TypewriterPos < int.MaxValue)
            {
                mSingleChoiceButton.Label.TypewriterPos = int.MaxValue;
                FApp.SoundManager.PlaySoundSet("UIDialogNext");
                return;
            }
        }

        if (initiatingUnit == null)
        {
            DoNext(null, 0);
            return;
        }

        DoNext(initiatingUnit.Player.RewiredPlayer, 0);
    }


}
