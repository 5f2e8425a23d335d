/*
 * A meter that rises by a fixed amount on each Interact call and drains at a steady rate each
 * update, calling the completion action once it reaches the maximum. The constructor subscribes it
 * to Futile's update signal and completion unsubscribes it, so it stops updating after that.
 */
using System;
using UnityEngine;

public class FInteractiveMeter
{
	protected float mMaxValue;

	protected float mIncreaseValue;

	protected float mDecreaseRate;

	protected float mCurrentValue;

	protected Action mCompleteAction;

	public float MaxValue
	{
		get
		{
			return mMaxValue;
		}
	}

	public float IncreaseValue
	{
		get
		{
			return mIncreaseValue;
		}
	}

	public float DecreaseRate
	{
		get
		{
			return mDecreaseRate;
		}
	}

	public float CurrentValue
	{
		get
		{
			return mCurrentValue;
		}
	}

	public FInteractiveMeter(float maxValue, float increaseValue, float decreaseRate, Action completeAction)
	{
		mMaxValue = maxValue;
		mIncreaseValue = increaseValue;
		mDecreaseRate = decreaseRate;
		mCompleteAction = completeAction;
		Futile.Instance.AddSignalUpdate(HandleUpdate);
	}

	public void ResetMeterProgress()
	{
		mCurrentValue = 0f;
	}

	public void Interact()
	{
		mCurrentValue += mIncreaseValue;
	}

	public void HandleUpdate()
	{
		// No draining or completion while paused or logic-paused.
		if (FApp.PauseState == FWorld.GameState.PAUSED || FApp.PauseState == FWorld.GameState.LOGIC_PAUSED)
		{
			return;
		}
		if (mCurrentValue > 0f)
		{
			// With rate 5 and fixedDeltaTime 0.02 the value falls by 0.1 each update.
			mCurrentValue -= Time.fixedDeltaTime * mDecreaseRate;
		}
		// The check runs after the drain, so the value must still reach the maximum after one
		// drain step.
		if (mCurrentValue >= mMaxValue)
		{
			if (mCompleteAction != null)
			{
				mCompleteAction();
			}
			Futile.Instance.RemoveSignalUpdate(HandleUpdate);
		}
	}
}
