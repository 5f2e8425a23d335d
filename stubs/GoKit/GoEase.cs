// Stand-in for GoKit's easing equations (Robert Penner's): each takes the elapsed time t, the
// start value b, the change c and the duration d, and returns the eased value.
using System;

public static class GoEaseLinear
{
	public static float EaseNone(float t, float b, float c, float d) { return c * t / d + b; }
}

public static class GoEaseSinusoidal
{
	public static float EaseIn(float t, float b, float c, float d) { return -c * (float)Math.Cos(t / d * (Math.PI / 2)) + c + b; }
	public static float EaseOut(float t, float b, float c, float d) { return c * (float)Math.Sin(t / d * (Math.PI / 2)) + b; }
}

public static class GoEaseQuadratic
{
	public static float EaseIn(float t, float b, float c, float d) { t /= d; return c * t * t + b; }
	public static float EaseOut(float t, float b, float c, float d) { t /= d; return -c * t * (t - 2) + b; }
	/// <summary>Over a duration of 1.</summary>
	public static float EaseOut(float t, float b, float c) { return EaseOut(t, b, c, 1f); }
	public static float EaseInOut(float t, float b, float c, float d)
	{
		t /= d / 2;
		if (t < 1)
			return c / 2 * t * t + b;
		t--;
		return -c / 2 * (t * (t - 2) - 1) + b;
	}
}

public static class GoEaseCubic
{
	public static float EaseOut(float t, float b, float c, float d) { t = t / d - 1; return c * (t * t * t + 1) + b; }
}

public static class GoEaseQuintic
{
	public static float EaseIn(float t, float b, float c, float d) { t /= d; return c * t * t * t * t * t + b; }
	public static float EaseOut(float t, float b, float c, float d) { t = t / d - 1; return c * (t * t * t * t * t + 1) + b; }
}

public static class GoEaseExponential
{
	public static float EaseOut(float t, float b, float c, float d) { return t == d ? b + c : c * (float)(-Math.Pow(2, -10 * t / d) + 1) + b; }
}

public static class GoEaseCircular
{
	public static float EaseIn(float t, float b, float c, float d) { t /= d; return -c * ((float)Math.Sqrt(1 - t * t) - 1) + b; }
}

public static class GoEaseBack
{
	const float cOvershoot = 1.70158f;

	public static float EaseIn(float t, float b, float c, float d) { t /= d; return c * t * t * ((cOvershoot + 1) * t - cOvershoot) + b; }
	public static float EaseOut(float t, float b, float c, float d) { t = t / d - 1; return c * (t * t * ((cOvershoot + 1) * t + cOvershoot) + 1) + b; }
}

public static class GoEaseBounce
{
	public static float EaseOut(float t, float b, float c, float d)
	{
		t /= d;
		if (t < 1 / 2.75f)
			return c * (7.5625f * t * t) + b;
		if (t < 2 / 2.75f)
		{
			t -= 1.5f / 2.75f;
			return c * (7.5625f * t * t + 0.75f) + b;
		}
		if (t < 2.5f / 2.75f)
		{
			t -= 2.25f / 2.75f;
			return c * (7.5625f * t * t + 0.9375f) + b;
		}
		t -= 2.625f / 2.75f;
		return c * (7.5625f * t * t + 0.984375f) + b;
	}
}

public static class GoEaseElastic
{
	public static float EaseOut(float t, float b, float c, float d)
	{
		if (t == 0)
			return b;
		t /= d;
		if (t == 1)
			return b + c;
		float p = d * 0.3f;
		float s = p / 4;
		return c * (float)Math.Pow(2, -10 * t) * (float)Math.Sin((t * d - s) * (2 * Math.PI) / p) + c + b;
	}
}
