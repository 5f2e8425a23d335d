using System;
using System.Collections.Generic;
using UnityEngine;
using Rewired;

/// <summary>
/// A timed minigame: each segment shows mSymbolsPerSegment symbols to enter in order, and finishing
/// every segment before time runs out succeeds.
/// </summary>
public class FPanelMinigameHacking : FNode
{
	public UnityEngine.Vector2 Size { get; protected set; }
	public UnityEngine.Vector2 CenterOffset { get; protected set; }
	
	protected FUICollider mWholeScreenCollider;
	
	#region constants
	
	/// <summary>
	/// the number of symbols that will be generated to choose from at each segment;
	/// this should always be in line with the number of symbols in the SymbolMap
	/// for now, that number is four
	/// </summary>
	protected const int PossibleSymbols = 4;
	
	/// <summary>
	/// the number of pixels away from a side that the content should be inset from
	/// </summary>
	protected const float BorderMargin = 4.0f;
	
	/// <summary>
	/// the number of pixels away from a horizontal edge that the content should be inset from within a horizontal bar
	/// </summary>
	protected const float DoubleBorderMargin = 8.0f;
	
	/// <summary>
	/// the gamepad action IDs of the four symbols
	/// </summary>
	protected const int GamepadActionDown = 8;
	/// <summary>
	/// These IDs double as the values compared in HandleSymbolInput, so keyboard and gamepad input
	/// feed the same match check.
	/// </summary>
	protected const int GamepadActionRight = 6;
	protected const int GamepadActionLeft = 29;
	protected const int GamepadActionUp = 28;
	
	/// <summary>
	/// the size of symbols shown
	/// </summary>
	public static Vector2 GlyphIconSize = new Vector2(64, 64);
	
	/// <summary>
	/// the color that is applied to the symbol sprite when the symbol pattern associated with it has not been completed
	/// </summary>
	protected static UnityEngine.Color UnsolvedTint = new UnityEngine.Color(0.0f, 0.0f, 0.0f, 0.0f);
	
	/// <summary>
	/// the color that is applied to the symbol sprite when the symbol pattern associated with it has been completed
	/// </summary>
	protected static UnityEngine.Color SolvedTint = new UnityEngine.Color(0.0f, 0.8f, 0.0f, 0.5f);
	
	/// <summary>
	/// a way to show unique symbols, corresponding sprites, and corresponding keys
	/// </summary>
	protected static readonly Dictionary<int, FHackingMap> SymbolMap = new Dictionary<int, FHackingMap>()
	{
		{0, new FHackingMap(GamepadActionDown, UnityEngine.KeyCode.A, "Switch_Down.png")},
		{1, new FHackingMap(GamepadActionRight, UnityEngine.KeyCode.S, "Switch_Right.png")},
		{2, new FHackingMap(GamepadActionLeft, UnityEngine.KeyCode.D, "Switch_Left.png")},
		{3, new FHackingMap(GamepadActionUp, UnityEngine.KeyCode.W, "Switch_Up.png")},
	};
	
	/// <summary>
	/// a way to show sounds played depending on each segment's symbol
	/// </summary>
	protected static readonly Dictionary<int, string> SymbolSoundMap = new Dictionary<int, string>()
	{
		{0, "HackBtn1"},
		{1, "HackBtn2"},
		{2, "HackBtn3"},
		{3, "HackBtn2"}
	};
	
	#endregion constants
	
	/// <summary>
	/// maintains symbol information for a segment
	/// </summary>
	protected class FHackingMap
	{
		/// <summary>
		/// Holds the gamepad action ID; keyboard matches send this same value, so both inputs are
		/// compared against it.
		/// </summary>
		public int Symbol;
		public KeyCode Key;
		public string MobileSprite;
	
		public FHackingMap()
		{
		}
		
		public FHackingMap(int symbol, KeyCode key, string mobileSprite)
		{
			Symbol = symbol;
			Key = key;
			MobileSprite = mobileSprite;
		}
	}
	
	public int InitiatingUnitID { get; protected set; } = -1;
	public int InitiatingPlayerID { get; protected set; } = -1;
	public int TargetUnitID { get; protected set; } = -1;
	
	#region data
	
	/// <summary>
	/// maintains symbol information for each segment
	/// </summary>
	protected int[] mCurrentPattern;
	
	/// <summary>
	/// a collection of the glyphs being shown that need to be matched sequentially
	/// </summary>
	protected FSprite[] mCurrentGlyphs;
	
	/// <summary>
	/// a collection of the labels being shown that need to be matched sequentially
	/// </summary>
	protected FLabel[] mCurrentLabels;
	
	#endregion data
	
	#region visuals
	
	/// <summary>
	/// the background that contains the timer bar
	/// </summary>
	protected FSprite mTimerBarBackground;
	
	/// <summary>
	/// the timer itself
	/// </summary>
	protected FSprite mTimerBarForeground;
	
	/// <summary>
	/// the background that contains the progress bar
	/// </summary>
	protected FSprite mProgressBarBackground;
	
	/// <summary>
	/// the progress itself, on which progress dividers are parented
	/// </summary>
	protected FSprite mProgressBarForeground;
	
	/// <summary>
	/// the background that contains the symbol pattern
	/// </summary>
	protected FSprite mPatternBarBackground;
	
	/// <summary>
	/// a collection of marks that separate the progress bar into segments
	/// </summary>
	protected List<FSprite> mProgressBarDividers;
	
	#endregion visuals
	
	#region state
	
	protected float mTimeLimit;
	
	/// <summary>
	/// the number of segments in the progress bar
	/// </summary>
	protected int mSegmentCount;
	
	/// <summary>
	/// the number of symbols shown in each segment, which needs to be matched sequentially
	/// </summary>
	protected int mSymbolsPerSegment;
	
	protected float mWidth, mHeight;
	
	protected float mTimeLeft;
	
	/// <summary>
	/// the progress indicator
	/// </summary>
	protected int mCurrentSegment;
	
	/// <summary>
	/// the current index in the symbol pattern being matched sequentially
	/// </summary>
	protected int mCurrentExpectedOffset;
	
	/// <summary>
	/// what the minigame ends with
	/// </summary>
	public FPanelMinigameHacking.Results Result { get; protected set; }
	
	public FWorld World { get; protected set; }
	
	protected Action<ePromptBoolResult> mResultHandler;
	
	#endregion state
	
	public enum Results
	{
		None = 0,
		Success = 1,
		Fail = 2,
		Cancel = 3
	}
	
	/// <summary>
	/// Constructor.
	/// </summary>
	public FPanelMinigameHacking(int segmentCount, int symbolsPerSegment) : base("HackMinigame")
	{
		mSegmentCount = segmentCount;
		mSymbolsPerSegment = symbolsPerSegment;
		
		mCurrentGlyphs = new FSprite[mSymbolsPerSegment];
		mCurrentLabels = new FLabel[mSymbolsPerSegment];
		mCurrentPattern = new int[mSymbolsPerSegment];
		
		mTimerBarBackground = new FSprite(Name + ".BarBackground", "BlackSquare.png");
		mTimerBarBackground.SetParent(this);

		mTimerBarForeground = new FSprite(Name + ".BarForeground", "WhiteSquare.png");
		mTimerBarForeground.Color = FUtil.FromHex(Color, "e50b0b");
		mTimerBarForeground.SetParent(this);
		
		mProgressBarBackground = new FSprite(Name + ".BarBackground", "BlackSquare.png");
		mProgressBarBackground.SetParent(this);

		mProgressBarForeground = new FSprite(Name + ".BarForeground", "WhiteSquare.png");
		mProgressBarForeground.Color = FUtil.FromHex(Color, "e50b0b");
		mProgressBarForeground.SetParent(this);
		
		mProgressBarDividers = new List<FSprite>();
		// A bar with N segments needs N-1 dividers; with one segment or fewer none are made.
		for (int i = mSegmentCount - 1, dividerIndex = 0; dividerIndex < i; dividerIndex++)
		{
			FSprite dividerSprite = new FSprite(string.Format("{0}.BarDivider.{1}", Name, dividerIndex), "WhiteSquare.png");
			dividerSprite.Color = FUtil.FromHex(Color, "e50b0b");
			dividerSprite.SetParent(mProgressBarForeground);
			
			mProgressBarDividers.Add(dividerSprite);
		}
		
		mPatternBarBackground = new FSprite(Name + ".BarBackground", "BlackSquare.png");
		mPatternBarBackground.SetParent(this);

		World = FApp.World;
	}
	
	public bool SetDataAndLayout(FUnit initiatingUnit, FUnit targetUnit, float timeLimit, Action<ePromptBoolResult> resultHandler)
	{
		if (initiatingUnit == null || targetUnit == null)
		{
			return false;
		}
		
		// The target's prompt and outline are hidden for the initiating player here;
		// CallResultHandler shows them again on fail or cancel.
		targetUnit.SetPromptNodeVisible(initiatingUnit.Player, false);
		targetUnit.TurnOffOutline(initiatingUnit.Player);
		
		this.SetOwnerPlayerID(initiatingUnit.PlayerID);
		this.InitiatingUnitID = initiatingUnit.ID;
		this.InitiatingPlayerID = initiatingUnit.PlayerID;
		this.TargetUnitID = targetUnit.ID;
		
		mTimeLimit = timeLimit;
		mTimeLeft = mTimeLimit;
		// The width fits every glyph plus a margin on each side and between glyphs: 4 symbols of
		// 64 with margin 4 give 276.
		mWidth = mSymbolsPerSegment * GlyphIconSize.x + (mSymbolsPerSegment + 1) * BorderMargin;
		// The height is two glyph rows plus one margin: 2*64+4 = 132.
		mHeight = 2 * GlyphIconSize.y + BorderMargin;
		
		mResultHandler = resultHandler;

		mCurrentSegment = 0;
		mCurrentExpectedOffset = 0;
		
		GenerateSegment();
		UpdatePosition();
		
		return true;
	}
	
	public override void SelfResizeExtents()
	{
		base.SelfResizeExtents();
		
		// containerized rectangle
		Rect extents = Extents;
		float containerWidth = extents.width;
		
		// sized rectangle core values
		float barBackgroundHeight = GlyphIconSize.y + DoubleBorderMargin;
		float barWidth = containerWidth - DoubleBorderMargin;
		
		float barHeight = GlyphIconSize.y;
		float barBorderMargin = BorderMargin;
		float barMarginPanelHeight = barHeight;
		
		float segmentWidth = barWidth / mSegmentCount;
		
		// rectangle size modifiers
		float timePercentage = mTimeLeft / mTimeLimit;
		// Progress counts every correct symbol across segments: 3 segments of 4 symbols, in
		// segment 1 at offset 2, give 6/12 = 0.5.
		float progressPercentage = (mSymbolsPerSegment * mCurrentSegment + mCurrentExpectedOffset) / (float)(mSymbolsPerSegment * mSegmentCount);
		
		// diminishing rectangles
		float timerBarWidth = Mathf.Clamp(barWidth * timePercentage, 0.0f, barWidth);
		
		float progressBarWidth = Mathf.Clamp(barWidth * progressPercentage, 0.0f, barWidth);
		
		// rectangle build-outs
		
		// timer is its own rectangle for now
		mTimerBarBackground.DockInside(this, InnerDock.Center, containerWidth, barBackgroundHeight, 0.0f, 0.0f);
		mTimerBarForeground.DockInside(mTimerBarBackground, InnerDock.Left, timerBarWidth, barMarginPanelHeight, BorderMargin, 0.0f);
		
		// progress bar is its own rectangle for now
		mProgressBarBackground.DockOutside(mTimerBarBackground, OuterDock.Bottom, containerWidth, barBackgroundHeight, 0.0f, BorderMargin);
		mProgressBarForeground.DockInside(mProgressBarBackground, InnerDock.Left, progressBarWidth, barMarginPanelHeight, BorderMargin, 0.0f);
		
		// pattern bar is its own rectangle for now
		mPatternBarBackground.DockOutside(mProgressBarBackground, OuterDock.Bottom, containerWidth, barBackgroundHeight, 0.0f, BorderMargin);
		
		// progress dividers inset into the progress bar are lasting rectangles, once placed
		for (int dividerIndex = 0; dividerIndex < mProgressBarDividers.Count; dividerIndex++)
		{
			// Each divider sits at a whole multiple of the segment width from the left of the
			// progress foreground.
			mProgressBarDividers[dividerIndex].DockInside(mProgressBarForeground, InnerDock.Left, barBorderMargin, barMarginPanelHeight, (dividerIndex + 1) * segmentWidth, 0.0f);
		}
		
		// glyph sprites and prompt labels are tied together, but still considered separate temporary rectangles
		for (int sequenceIndex = 0; sequenceIndex < mSymbolsPerSegment; sequenceIndex++)
		{
			FSprite glyphSprite = mCurrentGlyphs[sequenceIndex];
			FLabel glyphLabel = mCurrentLabels[sequenceIndex];
			
			if (glyphSprite != null)
			{
				glyphSprite.SetParent(mPatternBarBackground);
				
				if (sequenceIndex == 0)
				{
					glyphSprite.DockInside(mPatternBarBackground, InnerDock.Left, GlyphIconSize, BorderMargin);
				}
				else
				{
					// Glyphs are chained left to right, so index 0 must be docked before later
					// ones.
					glyphSprite.DockOutside(mCurrentGlyphs[sequenceIndex - 1], OuterDock.Right, GlyphIconSize, BorderMargin);
				}
				
				if (FInputManager.GamepadMode)
				{
					// make sure the label is hidden in gamepad mode
					
					glyphLabel.Unparent();
				}
				else
				{
					// make sure the label is parented while the glyph is parented
					
					glyphLabel.SetParent(glyphSprite);
					glyphLabel.DockInside(glyphSprite, InnerDock.Center, GlyphIconSize, BorderMargin, BorderMargin);
				}
			}
		}
	}
	
	public void UpdatePosition()
	{
		if (FApp.World == null)
		{
			return;
		}

		FUnit initiatingUnit = FApp.World.GetUnit(InitiatingUnitID);
		FUnit targetUnit = FApp.World.GetUnit(TargetUnitID);
		
		if (initiatingUnit == null ||
			targetUnit == null ||
			targetUnit.GO == null)
		{
			return;
		}
		
		GameObject levelPrompt = targetUnit.GO.FindFirstChild("Prompt");
		if (levelPrompt != null)
		{
			Camera currentCamera = FApp.World.GetCameraForControlUnit(initiatingUnit);
			Vector2 anchoredLocation = FApp.World.GetScreenPosition(currentCamera, levelPrompt.transform.position);
			
			// Positions the panel over the target's "Prompt" child in the initiating unit's camera
			// view, raised by one glyph height plus 32.
			DockInside(FApp.World.RenderStage, InnerDock.Center, mWidth, mHeight, anchoredLocation.x + 0, anchoredLocation.y + GlyphIconSize.y + 32.0f);
		}
	}
	
	/// <summary>
	/// A Results.None result reaches none of the branches, so no callback runs.
	/// </summary>
	protected void CallResultHandler()
	{
		if (mResultHandler == null)
		{
			FCoreUtil.Warning("FPanelMinigameHacking.CallResultHandler called with mResultHandler=null");
			
			return;
		}
		
		FUnit initiatingUnit = World.GetUnit(InitiatingUnitID);
		
		if (Result == Results.Success)
		{
			initiatingUnit?.PlaySoundSet("HackSuccess", 1.0f);
			
			mResultHandler.Invoke(ePromptBoolResult.Success);
		}
		else if (Result == Results.Fail)
		{
			FUnit targetUnit = FApp.World.GetUnit(TargetUnitID);
			targetUnit?.SetPromptNodeVisible(initiatingUnit?.Player, true);
			targetUnit?.TurnOnOutline(initiatingUnit?.Player);
			
			initiatingUnit?.PlaySoundSet("HackFail", 1.0f);
			
			mResultHandler.Invoke(ePromptBoolResult.Failure);
		}
		else if (Result == Results.Cancel)
		{
			FUnit targetUnit = FApp.World.GetUnit(TargetUnitID);
			targetUnit?.SetPromptNodeVisible(initiatingUnit?.Player, true);
			targetUnit?.TurnOnOutline(initiatingUnit?.Player);
			
			initiatingUnit?.PlaySoundSet("HackFail", 1.0f);
			
			mResultHandler.Invoke(ePromptBoolResult.Cancelled);
		}
	}
	
	public void FailHack()
	{
		// Only the first result is reported; later fail or cancel calls are ignored.
		if (Result == Results.None)
		{
			Result = Results.Fail;
			
			CallResultHandler();
		}
	}
	
	public void CancelHack()
	{
		if (Result == Results.None)
		{
			Result = Results.Cancel;
			
			CallResultHandler();
		}
	}
	
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();

		Futile.Instance.AddSignalUpdate(this.HandleUpdate);

		FInputManager.AddOnInputModeChanged(OnInputModeChanged);
		FInputManager.AddOnPromptArtChanged(OnPromptArtChanged);

		// Reset on each return to the stage, so a panel that is shown again can report a result
		// again.
		Result = Results.None;
		OnInputModeChanged(FInputManager.GamepadMode);
		OnPromptArtChanged();
	}
	
	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		
		Futile.Instance.RemoveSignalUpdate(this.HandleUpdate);

		FInputManager.RemoveOnInputModeChanged(OnInputModeChanged);
		FInputManager.RemoveOnPromptArtChanged(OnPromptArtChanged);
	}

	protected override void HandleUpdate()
	{
		base.HandleUpdate();
		
		UpdatePosition();

		float deltaTime = UnityEngine.Time.deltaTime;
		mTimeLeft -= deltaTime;

		MarkDirtyRecursive();

		// Like FailHack, only the first result counts: the panel stays on the stage until the next
		// frame, and a second timeout would deal the fail damage again.
		if (mTimeLeft < 0.0f && Result == Results.None)
		{
			Result = Results.Fail;
			
			CallResultHandler();
		}
	}
	
	/// <summary>
	/// generate the symbol pattern for the current segment
	/// </summary>
	protected void GenerateSegment()
	{
		for (int sequenceIndex = 0; sequenceIndex < mSymbolsPerSegment; sequenceIndex++)
		{
			// pick a symbol for the pattern; after the keys A and S, the key S is never picked next
			int currentSymbol = FRandom.Generic.RangeIntExclusive(0, PossibleSymbols);
			// Checks the two symbols before this one, so it can only apply from the third symbol
			// of a segment onward.
			if (sequenceIndex >= 2 &&
				SymbolMap[mCurrentPattern[sequenceIndex - 2]].Key.ToString() == "A" &&
				SymbolMap[mCurrentPattern[sequenceIndex - 1]].Key.ToString() == "S")
			{
				// Indices into SymbolMap, leaving out 1, which maps to key S.
				List<int> alternativeSymbols = new List<int>
				{
					0,
					2,
					3,
				};
				
				currentSymbol = alternativeSymbols[FRandom.Generic.RangeIntExclusive(0, alternativeSymbols.Count)];
			}
			
			mCurrentPattern[sequenceIndex] = currentSymbol;
		}
		
		PopulateSymbolPattern();
	}
	
	/// <summary>
	/// show the minigame icons
	/// </summary>
	protected void PopulateSymbolPattern()
	{
		if (FApp.World == null)
		{
			return;
		}

		if (mCurrentPattern == null)
		{
			return;
		}
		
		FUnit initiatingUnit = FApp.World.GetUnit(InitiatingUnitID);
		if (initiatingUnit == null || initiatingUnit.Player == null)
		{
			return;
		}
		
		FWorldPlayerController pc = initiatingUnit.Player.PlayerController;
		for (int i = 0; i < mSymbolsPerSegment; i++)
		{
			int symbol = mCurrentPattern[i];
			if (!SymbolMap.ContainsKey(symbol))
			{
				// An unknown symbol stops the loop, leaving the later glyphs as they were.
				return;
			}
			
			int mappedSymbol = SymbolMap[symbol].Symbol;

			string sprite = FInputManager.Instance.GetSmallGlyph(mappedSymbol, pc.RewiredPlayer);
			string glyphName = string.Format("Symbol-{0}-{1}-glyphName", i, symbol);
			// Outside gamepad mode the glyph becomes a plain backing, and the key label drawn over
			// it in SelfResizeExtents shows the input.
			if (!FInputManager.GamepadMode)
			{
				sprite = "BlackSquare.png";
			}
			
			if (mCurrentGlyphs[i] == null)
			{
				mCurrentGlyphs[i] = new FSprite(glyphName, sprite);
			}
			else
			{
				mCurrentGlyphs[i].Name = glyphName;
				mCurrentGlyphs[i].SetSprite(sprite);
			}
			
			string glyphString = SymbolMap[symbol].Key.ToString();
			if (mCurrentLabels[i] == null)
			{
				mCurrentLabels[i] = new FLabel(glyphName, "DefaultStyle", glyphString, 48.0f);
				mCurrentLabels[i].Color = Color.white;
			}
			else
			{
				mCurrentLabels[i].Name = glyphName;
				mCurrentLabels[i].Text = glyphString;
			}
			
			// Every new segment starts with no symbol marked solved.
			mCurrentGlyphs[i].AdditiveTintColor = UnsolvedTint;
		}
	}
	
	/// <summary>
	/// show the next expected input, where symbols hitting the right order turn from UnsolvedTint to SolvedTint
	/// </summary>
	protected void UpdateCurrentSymbols()
	{
		for (int i = 0; i < mSymbolsPerSegment; i++)
		{
			if (i < mCurrentExpectedOffset)
			{
				mCurrentGlyphs[i].AdditiveTintColor = SolvedTint;
				
				continue;
			}
			
			mCurrentGlyphs[i].AdditiveTintColor = UnsolvedTint;
		}
	}
	
	public override void HandleKeyEvent(float deltaTime, FKeyEvent e)
	{
		if (e == null)
		{
			return;
		}
		
		foreach (FHackingMap hackingMap in SymbolMap.Values)
		{
			// Stops at the first matching key, so at most one symbol is handled for each event.
			if (e.ConsumeMatchingKeyEvent(this, hackingMap.Key, EventModifiers.None, true, true))
			{
				HandleSymbolInput(hackingMap.Symbol);
				
				return;
			}
		}
	}
	
	public override void HandleGamepadEvent(float deltaTime, FGamepadEvent e)
	{
		FWorld world = FApp.World;
		if (null == world)
		{
			return;
		}
		
		if (e == null)
		{
			return;
		}
		
		if (e.RewiredPlayer == null)
		{
			return;
		}
		
		FPlayer player = world.GetPlayer(OwnerPlayerID);
		if (null == player)
		{
			return;
		}
		
		Rewired.Player rewiredPlayer = player.RewiredPlayer;
		
		if (e.RewiredPlayer != rewiredPlayer)
		{
			return;
		}
		
		if (e.ConsumeMatchingGamepadEvent(this, GamepadActionDown, true, true))
		{
			// e.ActionID is passed on, so it is expected to equal the matched action constant.
			HandleSymbolInput(e.ActionID);
			
			return;
		}
		
		if (e.ConsumeMatchingGamepadEvent(this, GamepadActionRight, true, true))
		{
			HandleSymbolInput(e.ActionID);
			
			return;
		}
		
		if (e.ConsumeMatchingGamepadEvent(this, GamepadActionLeft, true, true))
		{
			HandleSymbolInput(e.ActionID);
			
			return;
		}
		
		if (e.ConsumeMatchingGamepadEvent(this, GamepadActionUp, true, true))
		{
			HandleSymbolInput(e.ActionID);
			
			return;
		}
	}
	
	/// <summary>
	/// handle input, whether it is keyboard or gamepad
	/// </summary>
	/// <param name="action"></param>
	protected void HandleSymbolInput(int action)
	{
		// The panel stays up until the frame after its result; input meanwhile is ignored.
		if (Result != Results.None)
		{
			return;
		}
		
		FUnit initiatingUnit = World.GetUnit(InitiatingUnitID);
		
		// mCurrentExpectedOffset is always below mSymbolsPerSegment here: it returns to 0 as soon
		// as it reaches that count, except after the last segment, which sets the result.
		int currentSymbol = mCurrentPattern[mCurrentExpectedOffset];
		int mapSymbol = SymbolMap[currentSymbol].Symbol;
		if (action == mapSymbol)
		{
			initiatingUnit?.PlaySoundSet(SymbolSoundMap[currentSymbol], 1.0f);
			
			mCurrentExpectedOffset++;
			
			if (mCurrentExpectedOffset == mSymbolsPerSegment)
			{
				mCurrentSegment++;

				if (mCurrentSegment == mSegmentCount)
				{
					Result = Results.Success;
					
					CallResultHandler();

					return;
				}

				GenerateSegment();
				
				// The reset comes after GenerateSegment, which already tints every glyph as
				// unsolved, so UpdateCurrentSymbols is not needed.
				mCurrentExpectedOffset = 0;
				
				return;
			}
			
			UpdateCurrentSymbols();
		}
		else
		{
			// A wrong input restarts only the current segment, while segments already completed
			// stay complete.
			mCurrentExpectedOffset = 0;
			UpdateCurrentSymbols();
			
			initiatingUnit?.PlaySoundSet("HackBtnWrong", 1.0f);
		}
	}

	protected void OnPromptArtChanged()
	{
	}

	protected void OnInputModeChanged(bool gamepad)
	{
		// Rebuilds the glyph sprites because the sprite chosen depends on gamepad mode.
		PopulateSymbolPattern();
	}
}
