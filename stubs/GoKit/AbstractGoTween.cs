// Stand-in for GoKit's AbstractGoTween: the timing of a tween. Time runs over duration for each
// iteration (-1 iterations: for ever); with PingPong every second iteration runs backwards. When
// the last iteration ends the tween completes, fires its complete handler once and is removed.
// A destroyed (killed) tween stops where it is and fires nothing more.
using System;

public abstract class AbstractGoTween
{
	protected Action<AbstractGoTween> mOnComplete;
	protected bool mDidComplete;

	public GoTweenState state { get; protected set; }
	public float duration { get; protected set; }
	public int iterations { get; protected set; } = 1;
	public GoLoopType loopType { get; protected set; }
	public float timeScale { get; set; } = 1f;
	public bool autoRemoveOnComplete { get; set; } = true;
	public float totalElapsedTime { get; protected set; }
	/// <summary>Time into the current iteration, 0 to duration.</summary>
	public float elapsedTime { get; protected set; }
	public int completedIterations { get; protected set; }
	public bool isLoopingBackOnPingPong { get; protected set; }
	/// <summary>The whole running time over all iterations; infinite when it repeats for ever.</summary>
	public float totalDuration { get { return iterations < 0 ? float.PositiveInfinity : duration * iterations; } }

	public void setOnCompleteHandler(Action<AbstractGoTween> onComplete) { mOnComplete = onComplete; }

	/// <summary>
	/// Moves the time on by deltaTime and works out the iteration and the time in it. Returns true
	/// when the tween is finished and should be removed.
	/// </summary>
	public virtual bool update(float deltaTime)
	{
		totalElapsedTime += deltaTime;
		bool finished = iterations >= 0 && totalElapsedTime >= totalDuration;
		if (finished)
			totalElapsedTime = totalDuration;

		if (duration <= 0f)
		{
			completedIterations = Math.Max(iterations, 1) - 1;
			elapsedTime = 0f;
		}
		else if (finished)
		{
			completedIterations = Math.Max(iterations, 1) - 1;
			elapsedTime = duration;
		}
		else
		{
			completedIterations = (int)Math.Floor(totalElapsedTime / duration);
			elapsedTime = totalElapsedTime - completedIterations * duration;
		}
		isLoopingBackOnPingPong = loopType == GoLoopType.PingPong && completedIterations % 2 == 1;

		if (finished || duration <= 0f)
			state = GoTweenState.Complete;
		return state == GoTweenState.Complete;
	}

	/// <summary>Stops the tween for good; no handler fires.</summary>
	public void destroy()
	{
		state = GoTweenState.Destroyed;
		Go.removeTween(this);
	}

	/// <summary>Fires the complete handler once, after the state has become Complete.</summary>
	protected void FinishIfComplete()
	{
		if (state != GoTweenState.Complete || mDidComplete)
			return;
		mDidComplete = true;
		if (mOnComplete != null)
			mOnComplete(this);
	}
}
