// Stand-in for GoKit's GoTweenConfig: the fluent description of a tween (properties, delay,
// iterations and loop type, ease, handlers) that a GoTween copies when it is made.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GoTweenConfig
{
	public List<AbstractTweenProperty> tweenProperties = new List<AbstractTweenProperty>();
	public float delay;
	public int iterations = 1;
	public GoLoopType loopType = GoLoopType.RestartFromBeginning;
	public GoEaseType easeType = Go.defaultEaseType;
	public Action<AbstractGoTween> onCompleteHandler;

	GoTweenConfig Add(AbstractTweenProperty prop)
	{
		tweenProperties.Add(prop);
		return this;
	}

	public GoTweenConfig floatProp(string propertyName, float endValue, bool isRelative = false) { return Add(TweenProperties.Float(propertyName, endValue, isRelative)); }
	public GoTweenConfig vector2Prop(string propertyName, Vector2 endValue, bool isRelative = false) { return Add(TweenProperties.Vector2(propertyName, endValue, isRelative)); }
	public GoTweenConfig colorProp(string propertyName, Color endValue, bool isRelative = false) { return Add(TweenProperties.Color(propertyName, endValue, isRelative)); }

	/// <summary>Transform targets: their localScale.</summary>
	public GoTweenConfig scale(Vector3 endValue, bool isRelative = false) { return Add(TweenProperties.Vector3("localScale", endValue, isRelative)); }
	public GoTweenConfig scale(float endValue, bool isRelative = false) { return scale(new Vector3(endValue, endValue, endValue), isRelative); }

	public GoTweenConfig setDelay(float seconds)
	{
		delay = seconds;
		return this;
	}

	public GoTweenConfig setIterations(int iterations, GoLoopType loopType)
	{
		this.iterations = iterations;
		this.loopType = loopType;
		return this;
	}

	public GoTweenConfig setEaseType(GoEaseType easeType)
	{
		this.easeType = easeType;
		return this;
	}

	public GoTweenConfig onComplete(Action<AbstractGoTween> onComplete)
	{
		onCompleteHandler = onComplete;
		return this;
	}
}
