/*
 * Shows one quest event (started, updated, completed or cancelled) as a title, detail text and
 * optional completion text, plus a jump-to-quests button, and animates it through a small timed
 * state machine. InitFromQuestEventData fills the labels, plays the event's sound set and enters
 * FadeIn; the owner then calls Layout and drives Update each frame. Update advances a shared state
 * timer that SetState zeroes on every transition: 0.25 s fade-in, 4 s display, 0.25 s fade-out,
 * then None, which detaches the node. Input-manager callbacks, registered only while on stage,
 * attach the button with its glyph in gamepad mode and detach it otherwise.
 */
using System.Linq;
using UnityEngine;

public class FQuestStatusNode : FNode {

	/// <summary>
	/// The normal cycle is None, FadeIn, Display, FadeOut, None; InitFromQuestEventData restarts at
	/// FadeIn, and HardReset returns to None, from whatever state the node is in.
	/// </summary>
	public enum States {
		None = 0,
		FadeIn,
		Display,
		FadeOut
	}

	public FQuestStatusNode.States State {
		get {
			return this.mState;
		}
	}

	/// <summary>
	/// Only RecalculateSize writes this, so it reflects the label texts as of the last Layout call.
	/// </summary>
	public UnityEngine.Vector2 Size {
		get {
			return this.mSize;
		}
	}

	#region Internal
	protected FQuestStatusNode.States mState;
	/// <summary>
	/// Seconds spent in the current state: Update adds each frame's delta and SetState sets it back
	/// to zero.
	/// </summary>
	protected float mCurrentStateTime;
	protected UnityEngine.Vector2 mSize = UnityEngine.Vector2.zero;
	protected UnityEngine.Color mTitleColor = UnityEngine.Color.red;
	protected UnityEngine.Color mDetailColor = UnityEngine.Color.white;

	protected FUIButton mJumpToQuestButton;
	protected FLabel mQuestName;
	protected FLabel mQuestDetails;
	protected FLabel mQuestCompletionDetails;

	public FQuestEventData QuestEventData {
		get;  protected set;  }

	protected const float cDesiredWidth = 600;
	protected const float cDesiredNameHeight = 42;
	/// <summary>
	/// When true, a Display of the pinned quest is held open until the pinned quest changes; see
	/// UpdateDisplay.
	/// </summary>
	protected bool mIsActiveQuestNode = false;

	protected const float cFadeInStateDuration = 0.25f;
	protected const float cFadeOutStateDuration = 0.25f;

	protected const float cDisplayStateDuration = 4.0f;
	protected const float cDisplayFadeOutButtonDuration = 0.25f;
	/// <summary>
	/// The button fades during the last quarter second of Display, from 3.75 s to 4.0 s.
	/// </summary>
	protected const float cDisplayFadeOutButtonStart = 4.0f-0.25f;
	protected const float cDisplayFadeOutButtonEnd = 4.0f;

	public FQuestStatusNode(string nodeName, bool isActiveQuestNode = false) : base(nodeName){
		this.mTitleColor = FColorNames.Get("UI.Title");
		this.mDetailColor = FColorNames.Get("UI.Detail");

		// The button starts attached; OnInputModeChanged and SetState later detach or re-attach
		// it.
		this.mJumpToQuestButton = new FUIButton(this.Name + ".JumpToQuestButton");
		this.mJumpToQuestButton.AddHandleRelease(this.HandleJumpToQuestButton);
		this.mJumpToQuestButton.SetParent(this);

		this.mQuestName = new FLabel(this.Name + ".QuestNameLabel", "DefaultStyle", "", 36, false, true, false);
		this.mQuestName.Color = this.mTitleColor;
		this.mQuestName.SetParent(this);

		this.mQuestDetails = new FLabel(this.Name + ".QuestDetailsLabel", "DefaultStyle", "", 28, false, true, false);
		this.mQuestDetails.Wrap = true;
		this.mQuestDetails.Color = this.mDetailColor;
		this.mQuestDetails.SetParent(this);

		this.mQuestCompletionDetails = new FLabel(this.Name + ".QuestCompletionDetailsLabel", "DefaultStyle", "", 28, false, true, false);
		this.mQuestCompletionDetails.Wrap = true;
		this.mQuestCompletionDetails.Color = this.mDetailColor;
		this.mQuestCompletionDetails.SetParent(this);

		this.mIsActiveQuestNode = isActiveQuestNode;
	}

	public void HandleJumpToQuestButton(FUIButton button) {
		if (FApp.PageWorld != null) {
			FApp.SoundManager.PlaySoundSet("UIPage.Open"); // the gamepad button is linked directly to opening it - so play the open clip
			FApp.PageWorld.ShowQuests(FInputManager.RewiredPlayerForHumanPlayerA, true);
		}
	}
	
	public override void HandleAddedToStage() {
		base.HandleAddedToStage();

		// These subscriptions exist only while on stage; HandleRemovedFromStage removes the same
		// delegates.
		FInputManager.AddOnInputModeChanged(this.OnInputModeChanged);
		FInputManager.AddOnPromptArtChanged(this.OnPromptArtChanged);
		// Both handlers run once now so the button matches the current input mode without waiting
		// for a change.
		this.OnInputModeChanged(FInputManager.GamepadMode);
		this.OnPromptArtChanged();
	}
	public override void HandleRemovedFromStage() {
		base.HandleRemovedFromStage();

		FInputManager.RemoveOnInputModeChanged(this.OnInputModeChanged);
		FInputManager.RemoveOnPromptArtChanged(this.OnPromptArtChanged);
	}
	protected void OnInputModeChanged(bool gamepad) {
		if (gamepad) {
			// The glyph is fetched again each time gamepad mode is entered, for human player A's
			// Rewired player.
			string glyph = FInputManager.Instance.GetGlyph(26, FInputManager.RewiredPlayerForHumanPlayerA);
			this.mJumpToQuestButton.SetParent(this);
			this.mJumpToQuestButton.SetForeground(glyph);
		} else {
			this.mJumpToQuestButton.Unparent();
		}
	}
	public bool IsJumpToQuestButtonVisible() {
		return this.mJumpToQuestButton.OnStage;
	}
	protected void OnPromptArtChanged() {
	}

	/// <summary>
	/// Cancelled, and any type not listed, yields null, so null is what gets passed on as the sound
	/// set name.
	/// </summary>
	public string GetSoundSetForEventType(QuestEventType type) {
		switch(type) {
		case QuestEventType.Started:
			return "UIQuest.Started";
		case QuestEventType.Updated:
			return "UIQuest.ItemFound";
		case QuestEventType.Completed:
			return "UIQuest.Complete";
		case QuestEventType.Cancelled:
		default:
			return null;
		}
	}

	/// <summary>
	/// True only when a pinned quest exists and this node's event refers to that same quest object;
	/// any missing link gives false.
	/// </summary>
	public bool ContainsActiveQuest() {
		FProtoQuest activeQuest = FApp.PlayerMeta?.PlayerQuestManager?.GetActiveProtoQuest();
		if(activeQuest == null) {
			return false;
		}
		if(this.QuestEventData == null) {
			return false;
		}
		if(this.QuestEventData.Quest == null) {
			return false;
		}
		return this.QuestEventData.Quest == activeQuest;
	}

	/// <summary>
	/// SetState(None) unparents the node and zeroes text alpha before the texts are cleared and the
	/// completion label detached.
	/// </summary>
	public void HardReset() {
		this.SetState(FQuestStatusNode.States.None);
		this.QuestEventData = null;
		this.mQuestName.Text = "";
		this.mQuestDetails.Text = "";
		this.mQuestCompletionDetails.Text = "";
		this.mQuestCompletionDetails.Unparent();
	}

	/// <summary>
	/// Only a displaying node is sent to FadeOut; in FadeIn, FadeOut or None the call is ignored,
	/// so a node still fading in carries on to Display.
	/// </summary>
	public void BeginFadeOut() {
		if(this.State == States.Display) {
			this.SetState(FQuestStatusNode.States.FadeOut);
		}
	}
	public void InitFromQuestEventData(FQuestEventData qed) {
		// A null event, or one without a quest, leaves the node unchanged, including its state.
		if(qed == null || qed.Quest == null) {
			return;
		}
		this.QuestEventData = qed;
		// Cancelled events show the bare quest name; other types format the name into the
		// localised string keyed by event type, for example Quest.Event.Title.Completed.
		if(qed.EventType == QuestEventType.Cancelled) {
			this.mQuestName.Text = qed.Quest.VisibleName;
		} else {
			this.mQuestName.Text = FLoc.Format($"Quest.Event.Title.{qed.EventType}", new object[] {qed.Quest.VisibleName});
		}
		this.mQuestDetails.Text = qed.Quest.Details;
		// Completion details need the world's trigger context; without triggers the text is
		// cleared.
		if(FApp.World?.Triggers != null) {
			this.mQuestCompletionDetails.Text = qed.Quest.GetCompletionDetails(FApp.World?.Triggers?.Context, "Quest." + qed.Quest.Name);
		} else {
			this.mQuestCompletionDetails.Text = "";
		}
		// The completion label is attached only when it has text.
		if(!string.IsNullOrEmpty(this.mQuestCompletionDetails.Text)) {
			this.mQuestCompletionDetails.SetParent(this);
		} else {
			this.mQuestCompletionDetails.Unparent();
		}

		// play audio
		string soundSetName = GetSoundSetForEventType(qed.EventType);
		FApp.SoundManager?.PlaySoundSet(soundSetName);

		// Entering FadeIn zeroes the timer, so a new event on a visible node restarts the whole
		// fade-in, display and fade-out cycle.
		this.SetState(FQuestStatusNode.States.FadeIn);
	}

	/// <summary>
	/// Run after InitFromQuestEventData so sizes use the new texts. The title sits at the top with
	/// a fixed height of 42, the details below it and the completion text below the details, each
	/// pushed down by the heights above; with 60-high details the completion text is offset by
	/// -102.
	/// </summary>
	public void Layout() {
		this.mQuestDetails.ClipWidth = cDesiredWidth;
		this.mQuestCompletionDetails.ClipWidth = cDesiredWidth;
		this.RecalculateSize();

		this.mQuestName.DockInside(this, FNode.InnerDock.North, this.mQuestName.TextWidth, cDesiredNameHeight);
		// The button is docked 48 square just east of the title, with an offset of -8.
		this.mJumpToQuestButton.DockOutside(this.mQuestName, FNode.OuterDock.East, 48, 48, -8);

		// An empty label counts as zero height, so no gap opens where it would be.
		float detailTextHeight = 0;
		if(!string.IsNullOrEmpty(this.mQuestDetails.Text)) {
			detailTextHeight = this.mQuestDetails.TextHeight;
		}
		float completionTextHeight = 0;
		if(!string.IsNullOrEmpty(this.mQuestCompletionDetails.Text)) {
			completionTextHeight = this.mQuestCompletionDetails.TextHeight;
		}

		this.mQuestDetails.DockInside(this, FNode.InnerDock.North, this.mQuestDetails.TextWidth, detailTextHeight, 0, -cDesiredNameHeight);
		this.mQuestCompletionDetails.DockInside(this, FNode.InnerDock.North, this.mQuestCompletionDetails.TextWidth, completionTextHeight, 0, -cDesiredNameHeight-detailTextHeight);
	}

	/// <summary>
	/// Width is the widest of the title and any non-empty label, height is 42 plus the non-empty
	/// label heights; a 300-wide title with 550-wide, 60-high details and no completion text gives
	/// 550 by 102.
	/// </summary>
	protected void RecalculateSize() {
		// Clip widths are set before any width or height is read, so every measurement uses the
		// 600 clip width.
		this.mQuestDetails.ClipWidth = cDesiredWidth;
		this.mQuestCompletionDetails.ClipWidth = cDesiredWidth;
		float width = this.mQuestName.TextWidth;

		float detailTextHeight = 0;
		if(!string.IsNullOrEmpty(this.mQuestDetails.Text)) {
			detailTextHeight = this.mQuestDetails.TextHeight;
			width = Mathf.Max(this.mQuestDetails.TextWidth, width);
		}
		float completionTextHeight = 0;
		if(!string.IsNullOrEmpty(this.mQuestCompletionDetails.Text)) {
			completionTextHeight = this.mQuestCompletionDetails.TextHeight;
			width = Mathf.Max(this.mQuestCompletionDetails.TextWidth, width);
		}
		this.mSize = new UnityEngine.Vector2(width, cDesiredNameHeight + detailTextHeight + completionTextHeight);
	}

	protected void SetTextAlpha(float a) {
		this.mQuestName.Alpha = a;
		this.mQuestDetails.Alpha = a;
		this.mQuestCompletionDetails.Alpha = a;
	}
	/// <summary>
	/// Applies the visuals for the new state, then zeroes the timer and records the state, so each
	/// Update method measures time from its own state's start.
	/// </summary>
	protected void SetState(FQuestStatusNode.States newState) {
		switch(newState) {
		case FQuestStatusNode.States.None :
			// The whole node is detached from its parent, not just hidden.
			this.Unparent();
			this.mJumpToQuestButton.Unparent();
			this.SetTextAlpha(0);
			this.InitFromQuestEventData(null);
			break;
		case FQuestStatusNode.States.FadeIn :
			this.mJumpToQuestButton.SetParent(this);
			this.mJumpToQuestButton.Alpha = 0;
			this.SetTextAlpha(0);
			break;
		case FQuestStatusNode.States.Display :
			this.mJumpToQuestButton.SetParent(this);
			this.mJumpToQuestButton.Alpha = 1;
			this.SetTextAlpha(1);
			break;
		// Text starts fully opaque for the fade, while the button is removed at once rather than
		// faded.
		case FQuestStatusNode.States.FadeOut :
			this.SetTextAlpha(1);
			this.mJumpToQuestButton.Unparent();
			break;
		}

		this.mCurrentStateTime = 0;
		this.mState = newState;
	}

	/// <summary>
	/// The timer advances before dispatch, so the first Update after a transition already sees one
	/// frame's delta.
	/// </summary>
	public void Update(float deltaTime) {
		this.mCurrentStateTime += deltaTime;
		switch(this.mState) {
		case FQuestStatusNode.States.None :
			this.UpdateNone();
			break;
		case FQuestStatusNode.States.FadeIn :
			this.UpdateFadeIn();
			break;
		case FQuestStatusNode.States.Display :
			this.UpdateDisplay();
			break;
		case FQuestStatusNode.States.FadeOut :
			this.UpdateFadeOut();
			break;
		}
	}
	protected void UpdateNone() {
	}
	protected void UpdateFadeIn() {
		// Alpha rises linearly with time; at 0.125 s text and button are at 0.5. The frame that
		// reaches 0.25 s switches to Display, dropping any overshoot because SetState zeroes the
		// timer.
		float frac = Mathf.Clamp01(this.mCurrentStateTime / cFadeInStateDuration);
		this.SetTextAlpha(frac);
		this.mJumpToQuestButton.Alpha = frac;
		if(this.mCurrentStateTime >= cFadeInStateDuration) {
			this.SetState(FQuestStatusNode.States.Display);
		}
	}
	protected void UpdateDisplay() {
		// Button alpha stays 1 until 3.75 s, then falls to 0 by 4.0 s: at 3.875 s it is 1 - 0.5 =
		// 0.5. Once it reaches 0 the button is detached.
		float frac = 1.0f - Mathf.Clamp01((this.mCurrentStateTime - cDisplayFadeOutButtonStart)/ cDisplayFadeOutButtonDuration);
		this.mJumpToQuestButton.Alpha = frac;
		if(frac <= 0) {
			this.mJumpToQuestButton.Unparent();
		}

		// lerp the title on "started" and "updated" events
		if(this.mCurrentStateTime <= cDisplayStateDuration && this.QuestEventData!=null
			&& (this.QuestEventData.EventType == QuestEventType.Started
			|| this.QuestEventData.EventType == QuestEventType.Updated)
		) {
			const float cLerpDuration = 0.5f;
			float lerpFrac = (this.mCurrentStateTime / cLerpDuration);
			// Color.Lerp clamps its factor to 0..1, so cos(pi * t / 0.5) gives the detail colour
			// at 0 s, the title colour from 0.25 s to 0.75 s and the detail colour again at 1 s:
			// the title pulses once per second until 4 s.
			UnityEngine.Color lerpColor = UnityEngine.Color.Lerp(this.mTitleColor, this.mDetailColor, UnityEngine.Mathf.Cos(UnityEngine.Mathf.PI * lerpFrac));
			this.mQuestName.Color = lerpColor;
		} else {
			// ensure it's right
			if(this.mQuestName.Color != this.mTitleColor) {
				this.mQuestName.Color = this.mTitleColor;
			}
		}

		// don't fade the pinned quest
		if(this.mIsActiveQuestNode && this.QuestEventData.EventType != QuestEventType.Cancelled) {
			// While the pinned quest still matches, nothing here ends Display, so the node stays
			// until the pin changes or BeginFadeOut is called. Once it differs, the timer jumps to
			// 3.75 s, leaving only the button's quarter-second fade before FadeOut.
			if(FApp.PlayerMeta?.PlayerQuestManager?.GetActiveProtoQuest() != this.QuestEventData.Quest) {
				if(this.mCurrentStateTime < cDisplayFadeOutButtonStart) {
					this.mCurrentStateTime = cDisplayFadeOutButtonStart;
				}

				if(this.mCurrentStateTime >= cDisplayStateDuration) {
					this.SetState(FQuestStatusNode.States.FadeOut);
					return;
				}
			}
		} else {
			// Every other node leaves Display once 4 s have passed.
			if(this.mCurrentStateTime >= cDisplayStateDuration) {
				this.SetState(FQuestStatusNode.States.FadeOut);
				return;
			}
		}
			
	}
	protected void UpdateFadeOut() {
		// Text alpha falls from 1 to 0 over 0.25 s; reaching the end sets None, which detaches the
		// node.
		float frac = 1.0f - Mathf.Clamp01(this.mCurrentStateTime / cFadeOutStateDuration);
		this.SetTextAlpha(frac);
		if(this.mCurrentStateTime >= cFadeOutStateDuration) {
			this.SetState(FQuestStatusNode.States.None);
		}
	}
	#endregion
}
