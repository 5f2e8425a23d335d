/*
 * Builds the in-world HUD page and provides a timed dimming overlay and a nearest-power-of-two
 * helper. The constructor builds a node tree under mHUDContainer: a full-size collider that sends
 * press, release and cancel to the HandleWorld* handlers; menu, map and touch buttons; a money
 * label; inventory, party, crafting, map, quest, boss, timer, conversation and subtitle panels.
 * Some sprites are created without a parent and are attached later. The chapter-title camera and
 * its texts are static, so every page instance shares them. DimWorld attaches and detaches the
 * shared dimmer sprite as it fades in and out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Rewired;

public partial class FPageWorld : FUIPage
{
	/// <summary>
	/// Static, so these outlive any one page; the constructor fills them only while ChapterTitle is
	/// still null, and later pages reuse them.
	/// </summary>
	public static GameObject ChapterTitleCamera { get; protected set; }
	public static UnityEngine.UI.Text ChapterTitle { get; protected set; }
	public static UnityEngine.UI.Text ChapterSubTitle { get; protected set; }

	/// <summary>
	/// Safe-zone insets that feed the TopNotch* and TopMarginNotch* properties; nothing in the
	/// constructor sets them, so they stay 0 until assigned.
	/// </summary>
	protected float mXSafeZone;
	protected float mYSafeZone;
	protected float mExtraLeftX;
	protected float mExtraRightX;

	protected const float cLetterBoxSize = 150.0f;
	public const float cCharSwapHeightOffset = 0.55f;
	protected const float cMenuButtonMargin = 8.0f;

	protected bool mWorldInputEnabled = true;
	
	protected Modes mMode;
	
	protected FNode mHUDContainer;
	public FNode HUDContainer { get { return mHUDContainer; } }
	protected FUICollider mWorldCollider;

	protected FNode mMenuNode;
	protected FUIButton mMenuButton;
	protected FUIButton mMapButton;
	protected FLabel mMapButtonGlyphLabel;

	protected FNode mMoneyNode;
	protected FLabel mMoneyLabel;
	protected string mMoneyString = "";
	protected int mLastMoney = -1;

	protected FNode mNGPlusTimerNode;
	protected FLabel mNGPlusTimerLabel;

	protected FNode mMobileButtonNode;
	protected FUIButton mPlayerAbilityButton;
	protected FUIButton mBlockButton;
	protected FUIButton mBuddyAbilityButton;
	protected FUIButton mBuddyStateButton;

	protected FSprite mSkipCinematicGamepadGlyph;
	protected FLabel mSkipCinematicLabel;
	protected FUIButton mSkipCinematicButton;
	public FPanelTimer PanelTimer { get { return mPanelTimer; } }
	/// <summary>
	/// A null timer panel counts as not showing, so this never throws.
	/// </summary>
	public bool ShowingTimerPanel { get { return mPanelTimer?.OnStage ?? false; } }
	public FPanelSubtitle SubtitlePanel { get { return mSubtitlePanel; } }
	protected List<FPanelPlayer> mPlayerPanels = new List<FPanelPlayer>();
	protected List<FPanelBoltCutter> mBoltCutterPanels = new List<FPanelBoltCutter>();
	protected List<FPanelBoltCutter> mUnusedBoltCutterPanels = new List<FPanelBoltCutter>();
	protected List<FPanelMinigameHacking> mHackPanels = new List<FPanelMinigameHacking>();
	protected List<FPanelMinigameHacking> mUnusedHackPanels = new List<FPanelMinigameHacking>();
	protected List<FPanelInteractable> mInteractablePanels = new List<FPanelInteractable>();
	protected Dictionary<FNode, bool> mElementsVisible = new Dictionary<FNode, bool>();
	protected FPanelChapterProgress mPanelChapterProgress;

	protected FSlicedSprite mSplitScreenDivider;
	public FNode CoopPlayer1CameraClip { get; protected set; }
	public FNode CoopPlayer2CameraClip { get; protected set; }

	protected FSlicedSprite mFullScreenSkipFade;
	protected FNodeCarousel mCarousel;
	protected FNodeInventory mPlayerOneInventory;
	protected FNodeParty mPlayerOneParty;
	protected FNodeCrafting mPlayerOneCrafting;
	protected FPanelDungeonMap mPlayerOneDungeonMap;
	protected FPanelQuest mPlayerOneQuest;

	protected FNodeAutosave mAutosave;

	protected FPanelCipherMinigame mPanelCipherMinigame;
	protected FPanelBoss mPanelBoss;
	protected FPanelTimer mPanelTimer;

	public static float cPanelMargin = 48;
	
	public static PanelOrder CurrentPanel { get; protected set; } = PanelOrder.DungeonMap;
	/// <summary>
	/// Computed once, when the type is first initialised, from the screen size at that moment: 48
	/// margin on each side and a further 128 off the height. A 1920x1080 screen gives 1824x856.
	/// </summary>
	public static Vector2 PanelSize { get; protected set; } = new Vector2(Futile.Screen.Size.x - cPanelMargin * 2, Futile.Screen.Size.y - 128 - cPanelMargin * 2 );

	public override int RequiredInputMapCategoryID { get { return 1; } }

	protected FVisObject mCharSwapEffect;
	protected float mCharSwapTime = 0.0f;

	protected FSprite mDimmer;
	protected FPanelConversation mConversationPanel;
	protected FPanelSubtitle mSubtitlePanel;

	public FLabel mWorldTitle;

	protected FSprite mTopLetterBox;
	protected FSprite mBottomLetterBox;
	protected FSprite mPillarBoxLeft;
	protected FSprite mPillarBoxRight;

	protected FSprite mCinematicTransitScreen;

    protected bool mMapDragOn = false;
    protected KeyCode mLastHotkeyPressed = KeyCode.None;
    protected bool mTapHandled = false;
    protected bool mTapInProgress = false;
	protected List<FUnit> mRaycastUnitResults = new List<FUnit>();
	protected List<FUnit> mRaycastVisUnitLooseResults = new List<FUnit>();
	public List<FUnit> RaycastUnitResults { get { return mRaycastUnitResults; } }

	protected Vector3 mKeyScrollSpeed = Vector3.zero;
	protected Vector3 mMouseScrollSpeed = Vector3.zero;
	protected Vector3 mLastMapDragMousePosition = Vector3.zero;

	protected GameObject DebugPlane = null;
	public bool IsCinematicTransitScreenOnStage
	{
		get
		{
			return (mCinematicTransitScreen != null) && (mCinematicTransitScreen.OnStage);
		}
	}
	protected Vector2 mTapStart;
	protected float mTapStartTime;
	protected int mHoverUnitID = -1;
	protected int mTapID = -1;
	public int HoverUnitID { get { return mHoverUnitID; } }
	protected Vector3 mTapLastMoveWorldPosition = Vector3.zero;
	public bool TapInProgress { get { return mTapInProgress; } }

	protected bool mFirstInit = true;
	protected bool mHideUI = false;
	public bool HideUI { get { return mHideUI; } }
	protected bool mLetterBoxMode = false;
	public bool InLetterBoxMode { get { return mLetterBoxMode; } }
	protected bool mShowingMap = false;
	protected FUnit mLastTappedUnit = null;
	public FUnit LastTappedUnit { get { return mLastTappedUnit; } }
	protected Camera mTapCamera = null;
	public Camera TapCamera { get { return mTapCamera; } }
	protected int mTapStartFrame = -1;
	protected List<FQuestEventData> mPendingQuestEventData = new List<FQuestEventData>();

	protected int mTapCommandUnitID = -1;
	public int TapCommandUnitID { get { return mTapCommandUnitID; } }
	protected int mDragStartedOnEnemyID = -1;
	public bool DontRevertData = false;
	protected FQuestCompleteNode mQuestCompleteNode;
	protected FQuestStatusNode mActiveQuestStatusNode;
	protected FQuestStatusNode mSecondaryQuestStatusNode;
	protected FUnit mTapIndicator = null;
	protected bool mTapIndicatorCreatedForThisTap = false;
	protected Vector3 mTapIndicatorPosition = Vector3.zero;
	public bool InNormalMode { get { return mMode == Modes.Normal; } }

	public bool GameStarted { get; protected set; }

	protected FPanelInteractable mSoloQuip;

	protected bool preventTapIndicatorThisFrame = false;

	protected bool mAllowPausing = true;
	protected float mTimeUntilNextAutoAttack;
	protected float mTimeUntilNextDoMove;
	protected int mAutoAttackTargetID = -1;
	protected Vector3 mPreviousControlUnitForward = Vector3.zero;

	public bool HumanPlayerACameraPan;
	public bool HumanPlayerBCameraPan;

	protected float mMargin = 16.0f;
	protected readonly Vector2 cMoneyNodeSize = new Vector2(175.0f, 42.0f);
	protected readonly Vector2 cNGPlusTimerNodeSize = new Vector2(256.0f, 42.0f);
	protected readonly Vector2 cMenuButtonSize = new Vector2(96.0f, 96.0f);
	protected readonly Vector2 cMenuNodeSize = new Vector2(304.0f, 96.0f);

	/// <summary>
	/// Height reserved at the top left: margin, vertical safe zone and menu button height. With no
	/// safe zone this is 16 + 0 + 96 = 112.
	/// </summary>
	public float TopMarginNotchLeft { get { return mMargin + mYSafeZone + cMenuButtonSize.y; } }
	/// <summary>
	/// Stacks the heights of both quest status nodes under the top margin, so it changes when
	/// either node resizes; both nodes are created in the constructor.
	/// </summary>
	public float TopMarginNotchRight { get { return mMargin + mYSafeZone + mActiveQuestStatusNode.Size.y + mSecondaryQuestStatusNode.Size.y; } }
	/// <summary>
	/// Right edge of the top-left HUD cluster: menu node 304 + two margins 32 + money node 175 =
	/// 511, plus the horizontal safe zone.
	/// </summary>
	public float TopNotchLeft { get { return cMenuNodeSize.x + 2.0f * mMargin + mXSafeZone + cMoneyNodeSize.x; } }
	/// <summary>
	/// Left edge of the top-right cluster, measured back from the screen width by four margins, the
	/// safe zone and the wider quest node. Width 1920, no safe zone and a 400-wide node give 1920 -
	/// (64 + 0 + 400) = 1456.
	/// </summary>
	public float TopNotchRight { get { return Futile.Screen.Width - (4.0f * mMargin + mXSafeZone + Math.Max(mActiveQuestStatusNode.Size.x, mSecondaryQuestStatusNode.Size.x)); } }
	/// <summary>
	/// True only when a conversation panel exists and reports a current conversation.
	/// </summary>
	public bool IsInConversation { get { return (mConversationPanel != null) && mConversationPanel.HasCurrentConversation; } }

	public FPageWorld(string name) : base(name)
	{
		// The dimmer is sized to the page here but left without a parent; DimWorld attaches it
		// when dimming and detaches it once fully cleared.
		mDimmer = new FSprite(Name + ".Dimmer", "BlackSquare.png");
		mDimmer.ExpandToFill(this, 0, 0);

		mHUDContainer = new FNode("UIContainer");
		mHUDContainer.SetParent(this);
		mHUDContainer.ExpandToFill(this, 0.0f, 0.0f);
		mHUDContainer.DisableRenderLayerSharingRecursive(true);
		// Press, release and cancel on this collider go to the world tap handlers, so taps that
		// reach the HUD container rather than a button are treated as world input.
		mWorldCollider = new FUICollider("PageVisWorldCollider");
		mWorldCollider.SetParent(mHUDContainer);
		mWorldCollider.AddSignalPress(HandleWorldTap);
		mWorldCollider.AddSignalRelease(HandleWorldRelease);
		mWorldCollider.AddSignalCancel(HandleWorldCancel);

		// The divider and the skip fade are created without a parent, like the letterbox and
		// transit sprites further down.
		mSplitScreenDivider = new FSlicedSprite(Name + ".SplitScreenDivider", "WhiteSquare.png", -1);

		// Each co-op player gets a node that clips its children to its extents, so content for one
		// player cannot spill into the other half.
		CoopPlayer1CameraClip = new FNode("CoopPlayer1CameraClip");
		CoopPlayer1CameraClip.ClipToExtents = true;
		CoopPlayer1CameraClip.SetParent(mHUDContainer);

		CoopPlayer2CameraClip = new FNode("CoopPlayer2CameraClip");
		CoopPlayer2CameraClip.ClipToExtents = true;
		CoopPlayer2CameraClip.SetParent(mHUDContainer);

		mFullScreenSkipFade = new FSlicedSprite(Name + ".FullScreenSkipFade", "BlackSquare.png", -1);
		
		mMenuNode = new FNode("MenuNode");
		mMenuNode.SetParent(mHUDContainer);

		mMenuButton = new FUIButton(Name + ".MenuButton");
		mMenuButton.SetParent(mMenuNode);
		mMenuButton.AddHandleRelease(HandleMenuButton);
		mMenuButton.SetBackground("ButtonMenu.png");
		mMenuButton.DisableRenderLayerSharingRecursive(true);
		mMapButton = new FUIButton(Name + ".MapButton");
		mMapButton.SetParent(mMenuNode);
		mMapButton.AddHandleRelease(HandleMapButton);
		mMapButton.SetBackground("ButtonMap.png");
		// The map button's key hint stays empty unless a keyboard hotkey is bound to ShowMap; a
		// bound key's text goes through localisation first.
		string mapKeyText = "";
		string hotkeyStr = FInputManager.Instance.GetKeyboardHotkey(RewiredConsts.Action.ShowMap);
		
		if(!string.IsNullOrEmpty(hotkeyStr))
		{
			mapKeyText = FLoc.GetString(hotkeyStr);
		}
		mMapButtonGlyphLabel = new FLabel(Name + ".MapButtonGlyphLabel", "DefaultStyle", mapKeyText, 20, true, true, false);
		mMapButtonGlyphLabel.Color = FColorNames.Get("UI.Hotkey");
		mMapButtonGlyphLabel.Justify(FNode.Sides.Right, FNode.Sides.Bottom);
		mMapButtonGlyphLabel.SetParent(mMapButton);
		

		mMoneyNode = new FNode(Name + ".MoneyNode");		
		mMoneyNode.SetParent(mHUDContainer);
		// Right and top justified so the amount grows leftward from a fixed corner inside the
		// money node.
		mMoneyLabel = new FLabel(Name + ".MoneyLabel", "DefaultStyleStroke", "", 36, true, true, false);
		mMoneyLabel.Justify(FNode.Sides.Right, FNode.Sides.Top);
		mMoneyLabel.SetParent(mMoneyNode);
		mMoneyLabel.ShrinkToFitContainer(false);

		mNGPlusTimerNode = new FNode(Name + ".NGPlusTimerNode");		
		mNGPlusTimerNode.SetParent(mHUDContainer);
		mNGPlusTimerLabel = new FLabel(Name + ".NGPlusTimerLabel", "DefaultStyleStroke", "", 36, true, true, false);
		mNGPlusTimerLabel.Justify(FNode.Sides.Right, FNode.Sides.Top);
		mNGPlusTimerLabel.SetParent(mNGPlusTimerNode);
		mNGPlusTimerLabel.ShrinkToFitContainer(false);

		// Three player panels are created in a fixed order (player 1, player 3, player 3 escort)
		// and kept in a list, but none is parented here.
		FPanelPlayer playerPanel = new FPanelPlayer(Name + ".PanelPlayer1");
		mPlayerPanels.Add(playerPanel);
		playerPanel = new FPanelPlayer(Name + ".PanelPlayer3");
		mPlayerPanels.Add(playerPanel);
		playerPanel = new FPanelPlayer(Name + ".PanelPlayer3Escort");
		mPlayerPanels.Add(playerPanel);
		
		mMobileButtonNode = new FNode(Name + ".MobileButtons");
		mMobileButtonNode.ExpandToFill(mHUDContainer, 0f, 0f);
		mMobileButtonNode.SetParent(mHUDContainer);

		mPlayerAbilityButton = new FUIButton(Name + ".PlayerAbilityButton");
		mPlayerAbilityButton.SetParent(mMobileButtonNode);		
		mPlayerAbilityButton.AddHandleRelease(HandleButtonPlayerAbility);
		mPlayerAbilityButton.SetBackground("ButtonSpecial.png");
		mBlockButton = new FUIButton(Name + ".BlockButton");
		mBlockButton.SetParent(mMobileButtonNode);
		// Tap starts blocking and release ends it, so the block lasts as long as the button is
		// held; the other touch buttons act only on release.
		mBlockButton.AddHandleTap(HandleButtonBlockStart);
		mBlockButton.AddHandleRelease(HandleButtonBlockEnd);
		mBlockButton.SetBackground("ButtonBlock.png");
		mBuddyAbilityButton = new FUIButton(Name + ".BuddyAbilityButton");
		mBuddyAbilityButton.SetParent(mMobileButtonNode);
		mBuddyAbilityButton.AddHandleRelease(HandleButtonBuddyAbility);
		mBuddyAbilityButton.SetBackground("ButtonBuddySpecial.png");
		mBuddyStateButton = new FUIButton(Name + ".BuddyStateButton");
		mBuddyStateButton.SetParent(mMobileButtonNode);
		mBuddyStateButton.AddHandleRelease(HandleButtonBuddyState);
		mBuddyStateButton.SetBackground("ButtonFollow.png");


		mCarousel = new FNodeCarousel(Name + ".Carousel");
		mCarousel.SetParent(mHUDContainer);

		mPlayerOneInventory = new FNodeInventory(Name + ".PlayerOneInventory");
		mPlayerOneInventory.SetParent(mHUDContainer);

		mPlayerOneParty = new FNodeParty(Name + ".PlayerOneParty");
		mPlayerOneParty.SetParent(mHUDContainer);

		mPlayerOneCrafting = new FNodeCrafting(Name + ".PlayerOneCrafting");
		mPlayerOneCrafting.SetParent(mHUDContainer);

		mPlayerOneDungeonMap = new FPanelDungeonMap(Name + ".PlayerOneDungeonMap");
		mPlayerOneDungeonMap.SetParent(mHUDContainer);

		mPlayerOneQuest = new FPanelQuest(Name + ".PlayerOneQuest");
		mPlayerOneQuest.SetParent(mHUDContainer);

		mPanelCipherMinigame = new FPanelCipherMinigame(Name + ".CipherMinigame");
		mPanelCipherMinigame.SetParent(mHUDContainer);

		mPanelBoss = new FPanelBoss(Name + ".BossPanel");
		mPanelBoss.SetParent(mHUDContainer);

		mPanelTimer = new FPanelTimer(Name + ".TimerPanel");
		mPanelTimer.SetParent(mHUDContainer);

		mConversationPanel = new FPanelConversation();
		mConversationPanel.SetParent(mHUDContainer);
		mSubtitlePanel = new FPanelSubtitle();
		mSubtitlePanel.SetParent(mHUDContainer);

		// Quest nodes are built but not parented; the notch properties read their sizes, so they
		// must exist before those are used.
		mQuestCompleteNode = new FQuestCompleteNode("QuestComplete");
		mActiveQuestStatusNode = new FQuestStatusNode("ActiveQuestNode", true);
		mSecondaryQuestStatusNode = new FQuestStatusNode("EventQuestNode");

		mAutosave = new FNodeAutosave(name + ".Autosave");

		// The letterbox and pillarbox bars and the transit screen are plain black sprites left
		// without a parent until cinematic modes place them.
		mTopLetterBox = new FSprite(Name + ".TopLetterBox", "BlackSquare.png");
		mBottomLetterBox = new FSprite(Name + ".BottomLetterBox", "BlackSquare.png");
		mPillarBoxLeft = new FSprite(Name + ".PillarBoxLeft", "BlackSquare.png");
		mPillarBoxRight = new FSprite(Name + ".PillarBoxRight", "BlackSquare.png");

		mCinematicTransitScreen = new FSprite(Name + ".PreCinematicScreen", "BlackSquare.png");

		// If no 48-point DefaultStyle font is found, chapterFont stays null and the prefab texts
		// keep whatever font they already have.
		Font chapterFont = null;
		FFont font = Futile.AtlasManager.GetFontWithStyleAndSize("DefaultStyle", 48);
		if (font != null)
		{
			chapterFont = font.mUnityFont;
		}
		// Any scene object named TitleCamera is destroyed first; this runs on every construction,
		// before the static camera is cloned or reused.
		GameObject chapterTitleCameraOld = GameObject.Find("TitleCamera");
		if (chapterTitleCameraOld != null)
		{
			GameObject.Destroy(chapterTitleCameraOld);
		}

		// The prefab is cloned only while the static title text is unset; once found, later pages
		// reuse the existing camera instead of cloning again.
		if (ChapterTitle == null)
		{
			ChapterTitleCamera = FUtil.ClonePrefab("Prefabs/World/ChapterTitleCamera");
		}
		if (ChapterTitleCamera != null)
		{
			var canvasTransform = ChapterTitleCamera.transform.Find("Canvas");
			if (canvasTransform != null)
			{
				var titleTransform = canvasTransform.transform.Find("Title");
				if (titleTransform != null)
				{
					// An already-found Text is kept, but the font below is still reapplied on
					// every construction.
					if (ChapterTitle == null)
					{
						ChapterTitle = titleTransform.GetComponent<UnityEngine.UI.Text>();
					}
					if (chapterFont != null && ChapterTitle != null)
					{
						ChapterTitle.font = chapterFont;
					}
				}
				// The subtitle is looked up under the same Canvas, separately from the title, so
				// one can be found without the other.
				titleTransform = canvasTransform.transform.Find("SubTitle");
				if (titleTransform != null)
				{
					if (ChapterSubTitle == null)
					{
						ChapterSubTitle = titleTransform.GetComponent<UnityEngine.UI.Text>();
					}
					if (chapterFont != null && ChapterSubTitle != null)
					{
						ChapterSubTitle.font = chapterFont;
					}
				}
			}
			// The title camera starts inactive whether or not its texts were found; it stays
			// hidden until something turns it on.
			ChapterTitleCamera.SetActive(false);
		}

		mWorldTitle = new FLabel("WorldTitle", "DefaultStyle", "", 64, true, true, false);
		mWorldTitle.SetParent(mHUDContainer);
		mWorldTitle.Justify(FNode.Sides.Left, FNode.Sides.Top);
		// Hitpoint bars are switched off and GameStarted reset, so a new page always starts in the
		// not-started state.
		FApp.World.TurnOffHitpointBars();
		GameStarted = false;
	}

	/// <summary>
	/// Fades the full-page dimmer to alpha over duration seconds; an alpha at or below
	/// Mathf.Epsilon fades it out and removes it. A duration below Mathf.Epsilon applies the change
	/// at once.
	/// </summary>
	public void DimWorld(float alpha, float duration = 0.5f)
	{
		// Cancels any fade still running, so a new call replaces the old tween instead of racing
		// it.
		mDimmer.RemoveAllActions();

		if (alpha > Mathf.Epsilon)
		{
			if (!mDimmer.OnStage)
			{
				mDimmer.SetParent(mHUDContainer);
			}
			// A dimmer that is already visible is reset to 0, so every dim-in fades from clear,
			// even when moving from 0.5 to 0.7.
			if (mDimmer.Alpha > Mathf.Epsilon)
			{
				mDimmer.Alpha = 0.0f;
			}
			// A zero duration sets the alpha directly and skips the tween.
			if (duration < Mathf.Epsilon)
			{
				mDimmer.Alpha = alpha;
				return;
			}
			mDimmer.AddAction(new FEntityActionTweenPropertyToFloat(duration, "Alpha", alpha));
		}
		else if (mDimmer.OnStage)
		{
			// Fading out only matters while the dimmer is attached; when it is already detached,
			// nothing happens.
			if (duration < Mathf.Epsilon)
			{
				mDimmer.Unparent();
				return;
			}
			// The dimmer detaches only after the fade to 0 finishes, so it stays on screen through
			// the fade; RemoveAllActions at the top stops a later call from racing this detach.
			mDimmer.AddAction(new FEntityActionSequence(        
				new FEntityActionTweenPropertyToFloat(duration, "Alpha", 0.0f),
				new FEntityActionCallMethod(()=>{ mDimmer.Unparent(); })			
			));		
		}
	}

	/// <summary>
	/// Returns the power of two closest to value by doubling rangeMin until it reaches value, while
	/// rangeMax keeps the previous power. For 5 the loop ends at 8 with 4 below; 5 is nearer 4, so
	/// 4. Any value of 1 or less returns 1.
	/// </summary>
	protected int ToNearestPowerOfTwo(int value)
	{
		int rangeMin = 1;
		int rangeMax = 1;
		int loopCount = 0;
		for (; rangeMin < value && loopCount < 20; rangeMin <<= 1, ++loopCount)
		{
			rangeMax = rangeMin;
		}
		// The loop runs at most 20 times. For any value above 524288 the counter reaches 20, and
		// the method returns 1024 instead.
		if (loopCount >= 20)
		{
			return 1024;
		}
		// Only a strictly nearer lower power wins, so ties round up: 6 is 2 from both 4 and 8 and
		// returns 8.
		if (Math.Abs(value - rangeMin) > Math.Abs(value - rangeMax))
		{
			rangeMin = rangeMax;
		}
		return rangeMin;
	}
}
