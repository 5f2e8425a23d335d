using System;
using System.Globalization;
using UnityEngine;

// New file for Unity types TryParse/Parse that mirror built-ins. This is used
// by storm game data.
public static class FParseUnityTypes
{
	// Try to parse a vector2 from a string (space or comma delimited)
	public static bool TryParseVector2(this string str, out Vector2 val, Vector2 defaultVal = default(Vector2))
	{
		// Default output value
		val = defaultVal;

		// Null check
		if(str == null)
			return(false);

		// Split along space/comma tokens
        char[] delimiterChars = {' ', ','};
		// Empty entries are dropped, so "1, 2" and "1  2" both split into two parts.
		var segs = str.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);

		// Must be exactly 2 segmenents
		if(segs == null || segs.Length != 2)
			return(false);

		// Parse in order
		for(int i=0; i<segs.Length; ++i)
		{
			float value = 0;
			// Invariant culture so "1.5" reads the same under any system locale.
			if(float.TryParse(segs[i], NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out value) == false)
				return(false);

			// Vector2 indexer: 0 is x, 1 is y.
			val[i] = value;
		}

		return(true);
	}

	public static Vector2 ParseVector2(this string str, Vector2 defaultVal = default(Vector2))
	{
		Vector2 val;
		// The success result is dropped; on failure val is defaultVal or partly parsed.
		TryParseVector2(str, out val, defaultVal);

		return(val); 
	}

	// Try to parse a vector3 from a string (space or comma delimited)
	public static bool TryParseVector3(this string str, out Vector3 val, Vector3 defaultVal = default(Vector3))
	{
		// Default output value
		val = defaultVal;

		// Null check
		if(str == null)
			return(false);

		// Split along space/comma tokens
        char[] delimiterChars = {' ', ','};
		// Same rules as the Vector2 parser, needing exactly 3 parts.
		var segs = str.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);

		// Must be exactly 3 segmenents
		if(segs == null || segs.Length != 3)
			return(false);

		// Parse in order
		for(int i=0; i<segs.Length; ++i)
		{
			float value = 0;
			if(float.TryParse(segs[i], NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out value) == false)
				return(false);

			val[i] = value;
		}

		return(true);
	}

	public static Vector3 ParseVector3(this string str, Vector3 defaultVal = default(Vector3))
	{
		Vector3 val;
		TryParseVector3(str, out val, defaultVal);

		return(val); 
	}

	// Try to parse a vector4 from a string (space or comma delimited)
	public static bool TryParseVector4(this string str, out Vector4 val, Vector4 defaultVal = default(Vector4))
	{
		// Default output value
		val = defaultVal;

		// Null check
		if(str == null)
			return(false);

		// Split along space/comma tokens
        char[] delimiterChars = {' ', ','};
		// Same rules as the Vector2 parser, needing exactly 4 parts.
		var segs = str.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);

		// Must be exactly 4 segmenents
		if(segs == null || segs.Length != 4)
			return(false);

		// Parse in order
		for(int i=0; i<segs.Length; ++i)
		{
			float value = 0;
			if(float.TryParse(segs[i], NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out value) == false)
				return(false);

			val[i] = value;
		}

		return(true);
	}

	public static Vector4 ParseVector4(this string str, Vector4 defaultVal = default(Vector4))
	{
		Vector4 val;
		TryParseVector4(str, out val, defaultVal);

		return(val); 
	}
}
