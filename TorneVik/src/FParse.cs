/*
 * Extension methods that turn strings into numbers, booleans and dates without throwing. Each
 * Parse method calls the matching TryParse method, ignores its bool result and returns the value,
 * which is the caller's default whenever parsing fails, so "abc".ParseInt(5) gives 5. Numeric
 * parsing uses the invariant culture, so a comma is only ever a thousands separator: "1,234.5"
 * reads as 1234.5 whatever the machine's locale.
 */
using System;
using System.Globalization;

public static class FParse
{
	public static float ParseFloat(this string str, float defaultVal = 0)
	{
		float val;
		FParse.TryParseFloat(str, out val, defaultVal); 
		return val;
	}

	public static DateTime ParseDateTime(this string str)
	{
		return FParse.ParseDateTime(str, default(DateTime));
	}

	public static DateTime ParseDateTime(this string str, DateTime defaultVal)
	{
		DateTime val;
		FParse.TryParseDateTime(str, out val, defaultVal);

		return val;
	}

	public static double ParseDouble(this string str, double defaultVal = 0)
	{
		double val;
		FParse.TryParseDouble(str, out val, defaultVal); 
		return val;
	}

	public static int ParseInt(this string str, int defaultVal = 0)
	{
		int val;
		FParse.TryParseInt(str, out val, defaultVal); 
		return val;
	}

	public static uint ParseUint(this string str, uint defaultVal = 0)
	{
		uint val;
		FParse.TryParseUint(str, out val, defaultVal); 
		return val; 
	}

	public static long ParseLong(this string str, long defaultVal = 0)
	{
		long val;
		FParse.TryParseLong(str, out val, defaultVal); 
		return val;
	}

	public static ulong ParseUlong(this string str, ulong defaultVal = 0)
	{
		ulong val;
		FParse.TryParseUlong(str, out val, defaultVal); 
		return val;
	}

	public static bool ParseBool(this string str, bool defaultVal = false)
	{
		bool val;
		FParse.TryParseBool(str, out val, defaultVal);
		return val;
	}

	public static bool TryParseFloat(this string str, out float val, float defaultVal = 0)
	{
		if(float.TryParse(str, 
			NumberStyles.Float | NumberStyles.AllowThousands,
			CultureInfo.InvariantCulture,
			out val)) return true;
		// On failure the library TryParse has already written 0 to val; this line replaces it with
		// the caller's default.
		val = defaultVal;
		return false;
	}

	public static bool TryParseDateTime(this string str, out DateTime val)
	{
		return FParse.TryParseDateTime(str, out val, default(DateTime));
	}

	public static bool TryParseDateTime(this string str, out DateTime val, DateTime defaultVal)
	{
		// Unlike the numeric parsers, this overload uses the current culture's date formats, so
		// the same text can parse differently on different machines.
		if(DateTime.TryParse(str, out val))
			return true;
		
		val = defaultVal;
		return false;
	}

	public static bool TryParseDouble(this string str, out double val, double defaultVal = 0)
	{
		if(double.TryParse(str, 
			NumberStyles.Float | NumberStyles.AllowThousands,
			CultureInfo.InvariantCulture,
			out val)) return true;
		val = defaultVal;
		return false;
	}

	public static bool TryParseInt(this string str, out int val, int defaultVal = 0)
	{
		// AllowExponent lets integer text such as "1e3" parse as 1000. A value outside the int
		// range makes the call fail and return the default.
		if(int.TryParse(str, 
			NumberStyles.Integer | NumberStyles.AllowThousands | NumberStyles.AllowExponent, 
			CultureInfo.InvariantCulture, 
			out val)) return true; 
		val = defaultVal;
		return false;
	}

	public static bool TryParseUint(this string str, out uint val, uint defaultVal = 0)
	{
		if(uint.TryParse(str, 
			NumberStyles.Integer | NumberStyles.AllowThousands | NumberStyles.AllowExponent,
			CultureInfo.InvariantCulture,
			out val)) return true;
		val = defaultVal;
		return false;
	}

	public static bool TryParseLong(this string str, out long val, long defaultVal = 0)
	{
		if(long.TryParse(str,
			NumberStyles.Integer | NumberStyles.AllowThousands | NumberStyles.AllowExponent,
			CultureInfo.InvariantCulture,
			out val)) return true;
		val = defaultVal;
		return false;
	}

	public static bool TryParseUlong(this string str, out ulong val, ulong defaultVal = 0)
	{
		if(ulong.TryParse(str,
			NumberStyles.Integer | NumberStyles.AllowThousands | NumberStyles.AllowExponent,
			CultureInfo.InvariantCulture,
			out val)) return true;
		val = defaultVal;
		return false;
	}

	public static bool TryParseBool(this string str, out bool val, bool defaultVal = false)
	{
		// bool.TryParse accepts "true" or "false" in any letter case; any other text falls through
		// to the numeric check below.
		if(bool.TryParse(str, out val)) return true;

		// Sometimes the string might be a 0 or 1?
		int intVal;
		// Only 0 and 1 count as booleans. "2" parses as an int but still ends in the default and a
		// false result.
		if(int.TryParse(str, out intVal))
		{
			if(intVal == 0)
			{
				val = false;
				return true;
			}
			else if(intVal == 1)
			{
				val = true;
				return true;
			}
		}

		val = defaultVal;
		return false;
	}
}
