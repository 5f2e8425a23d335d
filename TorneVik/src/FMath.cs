using System;
using System.Collections.Generic;

public static class FMath
{
	// Shared constants
	public static float Epsilon = 0.0001f; // unity epsilon = 0.00001f
	public const float cRecip255 = 1.0f / 255.0f;
	public const float cTwoPi = 6.28318548f;	// 2*Pi
	public const float cPiOver2 = 1.57079637f;	// Pi / 2
	public const float cThreePiOver2 = 4.71238899f; // Pi + Pi/2
	public const float cRecipTwoPi = 1.0f / cTwoPi;
	public const float cDegreesPerRadian = 180.0f / (float)Math.PI;
	public const float cRadiansPerDegree = (float)Math.PI / 180.0f;

	/// <summary>
	/// Each value must be a Func&lt;T,T,float,T&gt; keyed by its own T. Otherwise the cast in
	/// GetLerpFunc throws InvalidCastException.
	/// </summary>
	static Dictionary<Type, Object> mLerpFuncDictionary = new Dictionary<Type, Object>();

	static FMath()
	{
		AddLerpFunc(typeof(float), new Func<float, float, float, float>(LerpFloat));
		AddLerpFunc(typeof(int), new Func<int, int, float, int>(LerpInt));
	}

	/// <summary>
	/// Registering the same type again replaces the earlier function.
	/// </summary>
	public static void AddLerpFunc(Type type, Object func)
	{
		mLerpFuncDictionary[type] = func;
	}

	/// <summary>
	/// An unregistered T throws KeyNotFoundException. Only float and int are registered here.
	/// </summary>
	public static Func<T,T,float,T> GetLerpFunc<T>()
	{
		return (Func<T,T,float,T>) mLerpFuncDictionary[typeof(T)];
	}

	public static float Clamp01(float x)
	{
		if(x < 0.0f) return 0.0f;
		else if(x > 1.0f) return 1.0f;
		return x;
	}

	public static float LerpFloat(float a, float b, float t)
	{
		t = Clamp01(t);
		return (a + (b - a) * t);
	}

	/// <summary>
	/// The cast truncates toward zero, so LerpInt(0, 3, 0.5f) gives 1. LerpIntRound gives 2 for the
	/// same inputs.
	/// </summary>
	public static int LerpInt(int a, int b, float t)
	{
		t = Clamp01(t);
		return (int)(a + (b - a) * t);
	}

	public static int LerpIntRound(int a, int b, float t)
	{
		t = Clamp01(t);
		return RoundToInt(a + (b - a) * t);
	}

	public static int FloorToInt(double x)
	{
		return (int)Math.Floor(x);
	}

	public static int FloorToInt(float x)
	{
		return (int)Math.Floor(x);
	}

	public static int CeilingToInt(double x)
	{
		return (int)Math.Ceiling(x);
	}

	public static int CeilingToInt(float x)
	{
		return (int)Math.Ceiling(x);
	}

	/// <summary>
	/// Math.Round rounds midpoints to even: RoundToInt(2.5) is 2 and RoundToInt(3.5) is 4.
	/// </summary>
	public static int RoundToInt(double x)
	{
		return (int)Math.Round(x);
	}

	public static int RoundToInt(float x)
	{
		return (int)Math.Round(x);
	}

	/// <summary>
	/// The result is wrapped into [0, 2π]. For example, -90 degrees gives about 4.712 and 450
	/// degrees gives about 1.571.
	/// </summary>
	public static float NormalizedDegreesToRadians(float angleDegrees)
	{
		float radians = angleDegrees * cRadiansPerDegree;
		while(radians > cTwoPi) radians -= cTwoPi;
		while(radians < 0.0f) radians += cTwoPi;
		return radians;
	}

	/// <summary>
	/// Linerarly interpolates from a to b, using t. Does NOT clamp t (thus the name).
	/// </summary>
	public static float UnclampedLerp(float from, float to, float t)
	{
		return from + ((to - from) * t);
	}

	/// <summary>
	/// Performs smooth interpolation between zero and one, using the "famous" smoothstep algorithm.
	/// </summary>
	public static float smoothstep(float x)
	{
		// Expects x in [0, 1], where f(0) = 0, f(0.5) = 0.5 and f(1) = 1.
		return x * x * (3.0f - 2.0f * x);
	}

	/// <summary>
	/// Produces a smooth interpolation that blends in from minVal to maxVal.  Values of x less than minVal return 0,
	/// values of x greater than maxVal return 1.
	/// </summary>
	public static float smoothstep(float minVal, float maxVal, float x)
	{
		// For example, smoothstep(0, 10, 2.5f) maps x to 0.25 and returns 0.15625.
		x = Clamp01((x - minVal) / (maxVal - minVal));
		return smoothstep(x);
	}
	/// <summary>
	/// 求P(px,py)点到Q(qx,qy)点的曼哈顿距离：D=|px-qx|+|py-qy|。
	/// </summary>
	/// <returns>The distance.</returns>
	/// <param name="px">Px.</param>
	/// <param name="py">Py.</param>
	/// <param name="qx">Qx.</param>
	/// <param name="qy">Qy.</param>
	public static int ManhattanDistance(int px, int py, int qx, int qy)
	{
		int leftTopX = px - qx;
		if (leftTopX < 0)
		{
			leftTopX = -leftTopX;
		}

		int leftTopY = py - qy;
		if (leftTopY < 0)
		{
			leftTopY = -leftTopY;
		}

		return leftTopX + leftTopY;
	}

    /// <summary>
    /// There is no clamping, so x outside the range extrapolates. LinearMapping(5, 0, 10, 100, 200)
    /// is 150, and x = 20 gives 300.
    /// </summary>
    public static float LinearMapping(float x, float fromMin, float fromMax, float toMin, float toMax)
    {
        return toMin+((x-fromMin)*(toMax-toMin)/(fromMax-fromMin));
    }
}
