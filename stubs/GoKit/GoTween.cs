// Stand-in for GoKit's GoTween: tweens the properties of one target. Start values are read on the
// first update; the delay runs before the time starts; each update sets every property for the
// current time (run backwards on PingPong's return legs).
using System;
using System.Collections.Generic;

public class GoTween : AbstractGoTween
{
	readonly List<AbstractTweenProperty> mProperties = new List<AbstractTweenProperty>();
	bool mDidInit;
	float mElapsedDelay;

	public object target { get; protected set; }
	public float delay { get; protected set; }
	public GoEaseType easeType { get; protected set; }
	public Func<float, float, float, float, float> easeFunction { get; protected set; }

	public GoTween(object target, float duration, GoTweenConfig config, Action<AbstractGoTween> onComplete = null)
	{
		this.target = target;
		this.duration = duration;
		delay = config.delay;
		iterations = config.iterations;
		loopType = config.loopType;
		easeType = config.easeType;
		easeFunction = GoTweenUtils.easeFunctionForType(config.easeType);
		state = GoTweenState.Running;
		mOnComplete = onComplete ?? config.onCompleteHandler;

		foreach (AbstractTweenProperty prop in config.tweenProperties)
			addTweenProperty(prop);
	}

	public void addTweenProperty(AbstractTweenProperty prop)
	{
		prop.init(this);
		mProperties.Add(prop);
	}

	public bool removeTweenProperty(AbstractTweenProperty prop)
	{
		return mProperties.Remove(prop);
	}

	public List<AbstractTweenProperty> allTweenProperties()
	{
		return new List<AbstractTweenProperty>(mProperties);
	}

	public bool containsTweenProperty(AbstractTweenProperty prop)
	{
		foreach (AbstractTweenProperty p in mProperties)
		{
			if (p.drivesSameProperty(prop))
				return true;
		}
		return false;
	}

	public override bool update(float deltaTime)
	{
		if (!mDidInit)
		{
			mDidInit = true;
			foreach (AbstractTweenProperty prop in mProperties)
				prop.prepareForUse();
		}

		if (mElapsedDelay < delay)
		{
			mElapsedDelay += deltaTime;
			if (mElapsedDelay < delay)
				return false;
			deltaTime = mElapsedDelay - delay;
		}

		bool finished = base.update(deltaTime);

		float time = isLoopingBackOnPingPong ? duration - elapsedTime : elapsedTime;
		foreach (AbstractTweenProperty prop in mProperties.ToArray())
			prop.tick(time);

		FinishIfComplete();
		return finished && autoRemoveOnComplete;
	}
}
