/*
 * FQuestEventData pairs a quest with an event type. Its Create returns null when there is no
 * quest. FQuestCompleteNode plays a quest-complete banner. InitFromQuestEventData accepts only
 * Completed events; it fills in and docks the labels and starts FadeIn. The caller must then call
 * Update every frame to move through FadeIn, Hold and FadeOut to None, which takes 3 seconds in
 * all. None detaches the node and resets its scale and alpha so it is ready for the next quest.
 */
using UnityEngine;

public class FQuestEventData
{
	public FProtoQuest Quest { get; protected set; }
	public QuestEventType EventType { get; protected set; } = QuestEventType.Updated;

	/// <summary>
	/// Private, so instances come only from Create, which never builds one without a quest.
	/// </summary>
	private FQuestEventData()
	{
	}

	static public FQuestEventData Create(FProtoQuest protoQuest, QuestEventType eventType)
	{
		FQuestEventData ret = null;

		if (protoQuest != null)
		{
			ret = new FQuestEventData();
			ret.Quest = protoQuest;
			ret.EventType = eventType;
		}

		return ret;
	}
}

public class FQuestCompleteNode : FNode
{
	protected const float cFadeInTime = 0.75f;
	protected const float cHoldTime = 1.5f;
	protected const float cFadeOutTime = 0.75f;

	public enum States
	{
		None,
		FadeIn,
		Hold,
		FadeOut
	}

	protected FLabel mQuestName;
	protected FSlicedSprite mDivider;
	protected FLabel mQuestComplete;
	protected States mState;
	protected float mCurrentStateTime;

	public States State
	{
		get { return mState; }
	}

	public FQuestCompleteNode(string nodeName) : base(nodeName)
	{
		mQuestName = new FLabel(Name + ".QuestNameLabel", "DefaultStyle", "", 96, true, true, false);
		mQuestName.Color = FColorNames.Get("UI.Title");
		mQuestName.SetParent(this);

		mDivider = new FSlicedSprite("Divider", "Divider.png");
		mDivider.SetParent(this);

		mQuestComplete = new FLabel(Name + ".QuestCompleteLabel", "DefaultStyle", "", 96, true, true, false);
		mQuestComplete.Color = FColorNames.Get("UI.Title");
		mQuestComplete.SetParent(this);
	}

	public void HardReset()
	{
		SetState(States.None);
	}

	public void InitFromQuestEventData(FQuestEventData qed)
	{
		if (qed == null || qed.Quest == null || qed.EventType != QuestEventType.Completed)
		{
			return;
		}

		mQuestName.Text = qed.Quest.VisibleName;
		mQuestComplete.Text = FLoc.GetString("Quest.Complete");

		// Docking uses Extents.width, so the node's extents must be set before this call.
		mDivider.DockInside(this, InnerDock.MiddleCenter, Extents.width, 20, 0, 0);
		mQuestName.DockOutside(mDivider, OuterDock.TopCenter, Extents.width, 100, 0, 0);
		mQuestComplete.DockOutside(mDivider, OuterDock.BottomCenter, Extents.width, 100, 0, 0);

		SetState(States.FadeIn);
	}

	protected void SetAlpha(float a)
	{
		mQuestName.Alpha = a;
		mDivider.Alpha = a;
		mQuestComplete.Alpha = a;
	}

	protected void SetState(States newState)
	{
		if (newState == States.None)
		{
			// Entering None detaches the node. HardReset uses this to cancel a banner part way
			// through.
			Unparent();

			Scale = 1;
			SetAlpha(0.0f);
		}
		else if (newState == States.FadeIn)
		{
			FApp.SoundManager.PlaySoundSet("ChapterIntro");

			Scale = 1;
			SetAlpha(0.0f);
		}
		else if (newState == States.Hold)
		{
			SetAlpha(1.0f);
		}
		else if (newState == States.FadeOut)
		{
			SetAlpha(1.0f);
		}

		// The timer restarts on every change of state, and any time past the limit in that frame
		// is dropped. For example, FadeIn ending at 0.8 starts Hold at 0, not 0.05.
		mCurrentStateTime = 0.0f;
		mState = newState;
	}

	public void Update(float deltaTime)
	{
		// Time also builds up in None, but SetState zeroes it before it is used.
		mCurrentStateTime += deltaTime;

		if (mState == States.None)
		{
			return;
		}
		else if (mState == States.FadeIn)
		{
			float fi = Mathf.Clamp01(mCurrentStateTime / cFadeInTime);
			SetAlpha(fi);

			if (mCurrentStateTime >= cFadeInTime)
			{
				SetState(States.Hold);
			}
		}
		else if (mState == States.Hold)
		{
			float hp = Mathf.Clamp01(mCurrentStateTime / cHoldTime);
			// Grows from scale 1 to 3 across the hold; at 0.75 seconds, hp is 0.5 and the scale is
			// 2.
			Scale = 1.0f + 2 * hp;

			if (mCurrentStateTime >= cHoldTime)
			{
				SetState(States.FadeOut);
			}
		}
		else if (mState == States.FadeOut)
		{
			float fp = Mathf.Clamp01(mCurrentStateTime / cFadeOutTime);

			float fo = 1.0f - fp;
			SetAlpha(fo);

			// Carries on from the scale of 3 where Hold ended, reaching 5 as the alpha reaches 0.
			Scale = 3.0f + 2 * fp;

			if (mCurrentStateTime >= cFadeOutTime)
			{
				SetState(States.None);
			}
		}
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
	}
}
