// Stand-in for GoKit's GoTweenUtils: ease functions by type, reflected property getters and
// setters, and unclamped lerps (from + diff * value, so overshooting eases go past the ends).
using System;
using System.Reflection;
using UnityEngine;

public static class GoTweenUtils
{
	public static Func<float, float, float, float, float> easeFunctionForType(GoEaseType easeType)
	{
		switch (easeType)
		{
			case GoEaseType.SineIn: return GoEaseSinusoidal.EaseIn;
			case GoEaseType.SineOut: return GoEaseSinusoidal.EaseOut;
			case GoEaseType.QuadIn: return GoEaseQuadratic.EaseIn;
			case GoEaseType.QuadOut: return GoEaseQuadratic.EaseOut;
			case GoEaseType.QuadInOut: return GoEaseQuadratic.EaseInOut;
			case GoEaseType.CubicOut: return GoEaseCubic.EaseOut;
			case GoEaseType.QuintIn: return GoEaseQuintic.EaseIn;
			case GoEaseType.QuintOut: return GoEaseQuintic.EaseOut;
			case GoEaseType.ExpoOut: return GoEaseExponential.EaseOut;
			case GoEaseType.CircIn: return GoEaseCircular.EaseIn;
			case GoEaseType.ElasticOut: return GoEaseElastic.EaseOut;
			case GoEaseType.BackIn: return GoEaseBack.EaseIn;
			case GoEaseType.BackOut: return GoEaseBack.EaseOut;
			case GoEaseType.BounceOut: return GoEaseBounce.EaseOut;
			default: return GoEaseLinear.EaseNone;
		}
	}

	/// <summary>
	/// The public instance property with this exact name, looked up from the most derived class
	/// down, so a property hidden by a derived class resolves to the derived one.
	/// </summary>
	static PropertyInfo FindProperty(object target, string propertyName)
	{
		if (target == null)
			return null;
		for (Type t = target.GetType(); t != null; t = t.BaseType)
		{
			PropertyInfo prop = t.GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
			if (prop != null)
				return prop;
		}
		return null;
	}

	/// <summary>A delegate of type T bound to the property's setter, or null when there is none.</summary>
	public static T setterForProperty<T>(object targetObject, string propertyName)
	{
		PropertyInfo prop = FindProperty(targetObject, propertyName);
		MethodInfo setter = prop != null ? prop.GetSetMethod() : null;
		if (setter == null)
		{
			Debug.Log("could not find property with name: " + propertyName);
			return default(T);
		}
		return (T)(object)Delegate.CreateDelegate(typeof(T), targetObject, setter);
	}

	/// <summary>A delegate of type T bound to the property's getter, or null when there is none.</summary>
	public static T getterForProperty<T>(object targetObject, string propertyName)
	{
		PropertyInfo prop = FindProperty(targetObject, propertyName);
		MethodInfo getter = prop != null ? prop.GetGetMethod() : null;
		if (getter == null)
		{
			Debug.Log("could not find property with name: " + propertyName);
			return default(T);
		}
		return (T)(object)Delegate.CreateDelegate(typeof(T), targetObject, getter);
	}

	public static Vector2 unclampedVector2Lerp(Vector2 from, Vector2 diff, float value)
	{
		return new Vector2(from.x + diff.x * value, from.y + diff.y * value);
	}

	public static Vector3 unclampedVector3Lerp(Vector3 from, Vector3 diff, float value)
	{
		return new Vector3(from.x + diff.x * value, from.y + diff.y * value, from.z + diff.z * value);
	}

	public static Vector4 unclampedVector4Lerp(Vector4 from, Vector4 diff, float value)
	{
		return new Vector4(from.x + diff.x * value, from.y + diff.y * value, from.z + diff.z * value, from.w + diff.w * value);
	}

	public static Color unclampedColorLerp(Color c1, Color diff, float value)
	{
		return new Color(c1.r + diff.r * value, c1.g + diff.g * value, c1.b + diff.b * value, c1.a + diff.a * value);
	}
}
