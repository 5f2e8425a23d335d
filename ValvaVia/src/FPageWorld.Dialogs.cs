/*
 * Routes dialog, quip, boss, timer and chapter-progress requests from the world onto panels that
 * live under mHUDContainer, and answers whether world input is currently allowed. ShowDialog turns
 * each dialog style into a call to one of three panel helpers. ShowQuip shows either a given line
 * or a random line from a conversation as an interactable bubble. ShowVoidQuip spawns a
 * short-lived unit inside the camera's margin box so that it can speak such a quip. Panels appear
 * and disappear by being parented to or unparented from the HUD container, and UpdateTimerPanel
 * reconciles the timer panel with the world's timers each time it is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;

public partial class FPageWorld : FUIPage
{
    public enum Modes
    {
        Normal,
    }

    /// <summary>
    /// HandleResize uses this to pick which panel to lay out again; Null and Max have no case
    /// there, so they lay out nothing.
    /// </summary>
    public enum PanelOrder
    {
        Null,
        DungeonMap,
        Quests,
        Party,
        Inventory,
        Crafting,
        Max,
    };

    public enum CharacterSwitchReturnCodes
    {
        Success,                    //Enum Value: 0
        Fail_General,               //Enum Value: 1
        Fail_NothingToSwitchTo,     //Enum Value: 2
        Fail_SwitchingLocked,       //Enum Value: 3
        Fail_IndexNotSet,           //Enum Value: 4
    }

    public enum CharacterSwitchMode
    {
        Next,           //Enum Value: 0
        Previous,       //Enum Value: 1
        SpecificIndex,  //Enum Value: 2
    }

    public enum DialogStyles
    {
        TextBubble,
        TextBubble_Icon,
        Modal_IconOnLeft,
        Modal_IconOnRight,
        Subtitle,               //Large dialog bubble positioned near the bottom of the screen
        Subtitle_Icon,          //Large dialog bubble positioned near the bottom of the screen with an icon
        Subtitle_InLetterBox,   //Smaller dialog bubble positioned just inside the letterbox
        Subitile_Icon_InLetterBox, //Smaller dialog bubble positioned just inside the letterbox with icon
    }


    /// <summary>
    /// Detaches the flying fx node, then, if an end effect name is given and found, spawns that
    /// impact effect as a child of this page at endScreenPosition.
    /// </summary>
    public void FlyoffFXComplete (AbstractGoTween tween, FNode fx, Vector2 endScreenPosition, string endEffectName, bool syncResources)
    {
        fx.Unparent();

        if (FCoreUtil.Valid(endEffectName))
        {
            FImpactEffect ie = FImpactEffectManager.GetImpactEffect(endEffectName);
            if (ie != null)
            {
                // SpawnNode can give null, so only a returned node is parented and placed.
                FNode endNode = ie.SpawnNode (null);
                if (endNode != null)
                {
                    endNode.SetParent (this);
                    endNode.Position = endScreenPosition;
                }
            }
        }
    }

    /// <summary>
    /// At most one chapter panel is held: an existing one goes through FNode.Cleanup before a fresh
    /// panel is built, parented and filled for the chapter.
    /// </summary>
    public void ShowChapterProgressPanel(int chapter)
    {
        if (mPanelChapterProgress != null)
        {
            FNode.Cleanup (mPanelChapterProgress);
            mPanelChapterProgress = null;
        }

        mPanelChapterProgress = new FPanelChapterProgress ();
        mPanelChapterProgress.SetParent (mHUDContainer);
        mPanelChapterProgress.SetDataAndLayout (chapter);
    }

    /// <summary>
    /// Asks the panel to close and drops the reference; with no panel this does nothing.
    /// </summary>
    public void CloseChapterProgressPanel()
    {
        if (mPanelChapterProgress != null)
        {
            mPanelChapterProgress.Close ();
            mPanelChapterProgress = null;
        }
    }


    /// <summary>
    /// The bubble styles pass docking, Duration and color and enable the bubble for both solo and
    /// coop, with the fourth argument set for the icon variant. The modal styles pass the solo
    /// unit, which may be null, and true for icon-on-left. The subtitle styles pass the icon flag,
    /// and the last argument is false only for the letterbox styles.
    /// </summary>
    public void ShowDialog(FUnit targetUnit, DialogStyles dialogStyle, string conversationName, string stringEntryID, OuterDock docking, float Duration, string color)
    {
        // need a unit to show a dialog.
        if (targetUnit == null)
        {
            return;
        }

        // try to grab PC, but if null it's fine, the function can take null.
        FUnit PC = null;
        if (FApp.World != null)
        {
            PC = FApp.World.SoloUnit;
        }

        if (dialogStyle == DialogStyles.TextBubble)
        {
            TurnOnInteractablePanel(targetUnit, stringEntryID, docking, false, Duration, color, true, true);
        }
        else if (dialogStyle == DialogStyles.TextBubble_Icon)
        {
            TurnOnInteractablePanel(targetUnit, stringEntryID, docking, true, Duration, color, true, true);
        }
        else if (dialogStyle == DialogStyles.Modal_IconOnLeft)
        {
            TurnOnConversationPanel(PC, targetUnit, conversationName, stringEntryID, true);
        }
        else if(dialogStyle == DialogStyles.Modal_IconOnRight)
        {
            TurnOnConversationPanel(PC, targetUnit, conversationName, stringEntryID, false);
        }
        else if(dialogStyle == DialogStyles.Subtitle)
        {
            TurnOnSubtitlePanel(targetUnit, stringEntryID, false, true);
        }
        else if(dialogStyle == DialogStyles.Subtitle_Icon)
        {
            TurnOnSubtitlePanel(targetUnit, stringEntryID, true, true);
        }
        else if(dialogStyle == DialogStyles.Subtitle_InLetterBox)
        {
            TurnOnSubtitlePanel(targetUnit, stringEntryID, false, false);
        }
        else if(dialogStyle == DialogStyles.Subitile_Icon_InLetterBox)
        {
            TurnOnSubtitlePanel(targetUnit, stringEntryID, true, false);
        }

    }

    /// <summary>
    /// Dereferences mPanelCipherMinigame without a check, so the panel must already exist; it gets
    /// the puzzle sizes and callback first, then goes under the HUD container.
    /// </summary>
    public void ShowCipherMinigame(int length, int blanks, int guesses, Action<ePromptBoolResult> onComplete) {
        mPanelCipherMinigame.Initialize(length, blanks, guesses, onComplete);
        mPanelCipherMinigame.SetParent(mHUDContainer);
    }

    /// <summary>
    /// Returns false for a null unit, a missing conversation manager or conversation, or no usable
    /// lines; otherwise it plays the quip sound, shows a top-docked bubble with duration -1 and no
    /// color, and keeps the node in mSoloQuip. If both stringID and conversationName are empty, the
    /// lookup is skipped and the empty id is shown as is.
    /// </summary>
    public bool ShowQuip(FUnit sourceUnit, string conversationName, string stringID, bool forSolo = true, bool forCoop = true)
    {
        if (sourceUnit == null)
        {
            return false;
        }

        var quip = stringID;

        // If we specify quip parameter, just immediately fetch the conversation with that line, otherwise randomly grab one from all lines possible from the conversation
        if (string.IsNullOrEmpty(quip) && !string.IsNullOrEmpty(conversationName))
        {
            if (FApp.ConversationManager == null)
            {
                return false;
            }

            var conversation = FApp.ConversationManager.GetConversation(conversationName);

            if (conversation == null)
            {
                return false;
            }

            // The context pairs the world's solo unit with the speaker, and GetNextLines fills
            // availableLines with the lines that apply to it.
            var context = sourceUnit.World.CreateContext(sourceUnit.World.SoloUnit, sourceUnit, null);
            var availableLines = new List<FConversationLine>();

            conversation.GetNextLines(context, availableLines);

            if (availableLines.Count <= 0)
            {
                return false;
            }

            // The index has to fall in 0..Count-1 for the lookup below; with three lines it is 0,
            // 1 or 2.
            var index = FRandom.Generic.RangeIntExclusive(0, availableLines.Count);

            quip = availableLines[index].StringID;
        }

        sourceUnit.PlaySoundSet("UICharQuip");
        (var node, _) = TurnOnInteractablePanel(sourceUnit, quip, OuterDock.Top, false, -1, "", forSolo, forCoop);
        mSoloQuip = node;
        return true;
    }

    /// <summary>
    /// Returns false only when the VoidQuip proto unit is missing. Otherwise it creates that unit
    /// at a point clamped inside the camera's margin box, has it speak, and destroys it 2.75 s
    /// later; the result of ShowQuip is not passed back.
    /// </summary>
    public bool ShowVoidQuip(FUnit forUnit, Vector2 direction, Vector2 margin, string conversationName, string stringID)
    {
        FProtoUnit vq = FProtoUnitManager.GetProtoUnit("VoidQuip");

        if (vq == null)
        {
            return false;
        }

        // Scaling the unit direction by the larger UI side puts the point far out along it, so the
        // clamp below usually pins it to the margin box edge. For example, (1,0) on a 1920-wide UI
        // gives x 1920, which clamps to the right bound.
        Vector2 screenSpaceDirection = direction.normalized * Math.Max(forUnit.World.GetUIWidth(), forUnit.World.GetUIHeight());

        Camera cam = forUnit.World.GetCameraForControlUnit(forUnit);

        // margin is a fraction of the camera's pixel size; only the x margin doubles under coop
        // cameras. For example, 0.05 of 960 pixels becomes 96 pixels in coop.
        var coopScalar = forUnit.World.CoopCamerasActive ? 2f : 1f;
        var xScreenMargin = margin.x * cam.pixelWidth * coopScalar;
        var yScreenMargin = margin.y * cam.pixelHeight;
        var xMinScreen = cam.pixelRect.xMin + xScreenMargin;
        var xMaxScreen = cam.pixelRect.xMax - xScreenMargin;
        var yMinScreen = cam.pixelRect.yMin + yScreenMargin;
        var yMaxScreen = cam.pixelRect.yMax - yScreenMargin;


        var topLeftPointUI = forUnit.World.GetUIPosition(new Vector3(xMinScreen, yMaxScreen));
        // First throws on an empty sequence, so at least one player panel must exist; the bottom
        // corner is shifted in y by that panel's height.
        var bottomRightPointUI = forUnit.World.GetUIPosition(new Vector3(xMaxScreen, yMinScreen)) + new Vector3(0, mPlayerPanels.First().Size.y, 0);

        // Each axis is clamped separately; for y the bottom-right value is the lower bound and the
        // top-left value the upper.
        var voidlessStart = new Vector3(Mathf.Clamp(screenSpaceDirection.x, topLeftPointUI.x, bottomRightPointUI.x), Mathf.Clamp(screenSpaceDirection.y, bottomRightPointUI.y, topLeftPointUI.y), 0);

        // The clamped UI point goes back to screen space, then to world space through the camera,
        // and then through VisToSim for CreateUnit.
        Vector3 startPosScreen = forUnit.World.GetScreenPositionUI(voidlessStart);
        Vector3 startPos = cam.ScreenToWorldPoint(startPosScreen);

        FUnit quipUnit = forUnit.World.CreateUnit(vq, "World", FWorld.VisToSim(startPos), FAnim2DEntry.AnimFacing.DownLeft, true);


        // A human owner shows the bubble only on its own side, solo or coop; for a non-human owner
        // both flags stay false.
        bool UIOnForSolo = false;
        bool UIOnForCoop = false;
        if (forUnit.Player.IsHuman)
        {
            if (forUnit.PlayerID == forUnit.World.SoloPlayerID)
            {
                UIOnForSolo = true;
                UIOnForCoop = false;
            }
            else
            {
                UIOnForSolo = false;
                UIOnForCoop = true;
            }
        }

        ShowQuip(quipUnit, conversationName, stringID, UIOnForSolo, UIOnForCoop);

        // The ?. only skips the call if the captured quipUnit is null.
        FGameUtil.DelayExecute(2.75f, () => quipUnit?.Destroy());

        return true;
    }

    /// <summary>
    /// Showing refreshes the data on every call but parents the panel only when it is off stage;
    /// hiding unparents only when it is on stage, so repeated calls are harmless.
    /// </summary>
    public void ShowBossPanel(bool on, int bossUnitID, string bossMusic)
    {
        if (on)
        {
            mPanelBoss.SetData(bossUnitID, bossMusic);

            if (!mPanelBoss.OnStage)
            {
                mPanelBoss.SetParent(mHUDContainer);
            }
        }
        else
        {
            if (mPanelBoss.OnStage)
            {
                mPanelBoss.Unparent();
            }
        }
    }

    public bool IsBossRoom()
    {
        if (mPanelBoss != null && mPanelBoss.OnStage)
        {
            return true;
        }
        else return false;
    }
    
    /// <summary>
    /// Scans every world timer, and the last one with ShowPanel set wins, with a warning when more
    /// than one asks. Only the on/off transitions are acted on, so a panel that is already shown is
    /// not given new data here.
    /// </summary>
    protected void UpdateTimerPanel() {
        var world = FApp.World;

        if (world == null) {
            return;
        }

        FWorldTimer currentTimer = null;

        foreach (var keyValue in world.Timers) {
            var currentFWorldTimer = keyValue.Value;
            
            if (currentFWorldTimer.ShowPanel) {
                if (currentTimer != null) {
                    FCoreUtil.Warning("There are multiple active timers that want to show the alert panel: " + currentTimer.Name + " and " + currentFWorldTimer.Name);
                }
                currentTimer = currentFWorldTimer;
            }
        }

        bool currentActivePanelDesired = currentTimer != null;

        if (!ShowingTimerPanel && currentActivePanelDesired) {
            ShowTimerPanel(true, currentTimer.Name, currentTimer.PanelTitle);
        }
        else if (ShowingTimerPanel && !currentActivePanelDesired) {
            // This unparents directly instead of calling ShowTimerPanel(false), because in this
            // branch no timer has ShowPanel set and there is no flag to clear.
            mPanelTimer.Unparent();
        }
    }
    
    /// <summary>
    /// Hiding only acts when the panel shows the named timer. It then clears that timer's
    /// ShowPanel, since otherwise the next UpdateTimerPanel would show it again.
    /// </summary>
    public void ShowTimerPanel(bool on, string timerName, string locTitle)
    {
        if (on)
        {
            mPanelTimer.SetData(timerName, locTitle);

            if (!mPanelTimer.OnStage)
            {
                mPanelTimer.SetParent(mHUDContainer);
            }
        }
        else
        {
            if (mPanelTimer.OnStage && mPanelTimer.TimerName == timerName)
            {
                mPanelTimer.Unparent();
                var world = FApp.World;
                if ( world != null && world.GetTimer(timerName) is FWorldTimer timer )
                {
                    timer.SetShowPanel(false);                
                }
            }
        }
    }

    /// <summary>
    /// For the solo unit it checks that switching is allowed, stops the unit and switches player A
    /// to the next or previous character. For the coop unit it swaps, but only without coop
    /// cameras. Returns false with no world or with switching blocked, and true otherwise, even
    /// when nothing was done.
    /// </summary>
    public bool HandlePlayerPortrait(FUnit unit, bool next)
    {
        if(FApp.World == null)
        {
            return false;
        }
        if (unit == FApp.World.SoloUnit)
        {
            if(!CharactersCanSwitch(unit.PlayerID))
            {
                return false;
            }
            unit.DoStop();
            HandleCharacterSwitch (FInputManager.RewiredPlayerForHumanPlayerA, next);
        }
        else if (unit == FApp.World.CoopUnit && !FApp.World.CoopCamerasActive)
        {
            if(!CharactersCanSwitch(unit.PlayerID, true))
            {
                return false;
            }
            HandleCharacterSwap();
        }

        return true;
    }

    /// <summary>
    /// playerID 1 runs only the player A checks, 3 only the player B checks, and -1 runs both.
    /// Input is refused when disabled, with no world, under a popup, during a camera pan, or
    /// outside New Game Plus when the control unit has the warp tag and a warp action. If none
    /// apply, the result is true only when mWorldCollider is on stage.
    /// </summary>
    public bool GetWorldInputEnabled(int playerID = -1)
    {
        if(!mWorldInputEnabled)
        {
            return false;
        }

        if (FApp.World == null)
        {
            return false;
        }

        if (AnyPopupsOnStage(playerID))
        {
            return false;
        }

        if(playerID == 1 || playerID == -1)
        {
            if(HumanPlayerACameraPan)
            {
                return false;
            }

            if(!FApp.PlayerMeta.IsNewGamePlus)
            {
                FUnit pc = FApp.World.GetControlUnitByRewiredPlayer(FInputManager.RewiredPlayerForHumanPlayerA);

                if(pc != null)
                {
                    if(pc.IsTag(FSimTagManager.CanWarpTagID) && pc.GetWarpAction() != null)
                    {
                        return false;
                    }
                }
            }
        }
        if(playerID == 3 || playerID == -1)
        {
            if(HumanPlayerBCameraPan)
            {
                return false;
            }

            if (!FApp.PlayerMeta.IsNewGamePlus)
            {
                FUnit pc = FApp.World.GetControlUnitByRewiredPlayer(FInputManager.RewiredPlayerForHumanPlayerB);

                if (pc != null)
                {
                    if (pc.IsTag(FSimTagManager.CanWarpTagID) && pc.GetWarpAction() != null)
                    {
                        return false;
                    }
                }
            }
        }

        if(mWorldCollider.OnStage)
        {
            return true;
        }

        return false;
    }

    protected void HandleSoulSwap()
    {
        HandleCharacterSwap();
    }

    /// <summary>
    /// Player panel 0 belongs to the solo player and panel 1 to coop; other ids and a null effect
    /// are ignored.
    /// </summary>
    public void AttachPowerUIEffect(int playerID, FPanelPowers.PowerIndex index, FUIEffect effect)
    {
        if(effect == null)
        {
            return;
        }

        if(playerID == FApp.World.SoloPlayerID)
        {
            mPlayerPanels[0].AttachPowerUIEffect(index, effect);
        }
        else if(playerID == FApp.World.CoopPlayerID)
        {
            mPlayerPanels[1].AttachPowerUIEffect(index, effect);
        }
    }

    /// <summary>
    /// Skipped on encounter-map prototype worlds. Otherwise Layout runs before DockInside, which is
    /// given mAutosave.Size, and MoveToTop puts the panel last among its siblings.
    /// </summary>
    public void ShowAutosaved()
    {
        if (FApp.World != null)
        {
            if (FApp.World.ProtoWorld != null && FApp.World.ProtoWorld.EncounterMap)
            {
                // We're in a prototype room and don't want that message to show
                return;
            }
        }

        mAutosave.SetParent(mHUDContainer);
        mAutosave.Layout();
        mAutosave.DockInside(mHUDContainer, InnerDock.Top, mAutosave.Size, Vector2.zero);
        mAutosave.MoveToTop();
    }
    
    public void UpdatePlayerPanelJoin()
    {
        foreach (FPanelPlayer p in mPlayerPanels)
        {
            p.ResetAll();
        }
    }

	/// <summary>
	/// Turning pausing off also asks the world to resume; with no world nothing is called.
	/// </summary>
	public void EnablePause(bool enabled)
	{
		mAllowPausing = enabled;
		if(!mAllowPausing)
		{
			FApp.World?.RequestResumeGame();
        }
	}
	
	/// <summary>
	/// The width loses a margin on each side, and the height also loses 128. With cPanelMargin 16
	/// on a 1920x1080 screen, this gives (1888, 920). Only the panel named by CurrentPanel is laid
	/// out again.
	/// </summary>
	protected void HandleResize()
    {
        PanelSize = new Vector2 (Futile.Screen.Size.x - cPanelMargin * 2f, Futile.Screen.Size.y- 128.0f - cPanelMargin * 2f);

        switch (CurrentPanel)
        {
            case PanelOrder.DungeonMap:
                {
                    mPlayerOneDungeonMap.Layout();
                    break;
                }

            case PanelOrder.Quests:
                {
                    mPlayerOneQuest.Layout();
                    break;
                }

            case PanelOrder.Inventory:
                {
                    mPlayerOneInventory.Layout();
                    break;
                }

            case PanelOrder.Party:
                {
                    mPlayerOneParty.Layout();
                    break;
                }

            case PanelOrder.Crafting:
                {
                    mPlayerOneCrafting.Layout();
                    break;
                }
        }
    }
}
