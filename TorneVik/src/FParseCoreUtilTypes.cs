/*
 * Parses text such as "3, 4" or "3 4" into an FPoint2. It splits on spaces and commas, drops empty
 * pieces, requires exactly two integers and writes them through the point's indexer.
 */
using System;
using System.Globalization;

public static class FParseCoreUtilTypes
{
	public static bool TryParseFPoint2(this string str, out FPoint2 val)
	{
		return TryParseFPoint2(str, out val, default(FPoint2));
	}
	
	public static bool TryParseFPoint2(this string str, out FPoint2 val, FPoint2 defaultVal)
	{
		val = defaultVal;
		
		if(str == null)
			return false;
		
		char[] delims = {' ', ','};
		string[] split = str.Split(delims, StringSplitOptions.RemoveEmptyEntries);
		if(split == null || split.Length != 2)
			return false;
		
		// x is assigned before z is parsed, so text like "3 abc" returns false with x already set
		// to 3 and z still taken from the default.
		for(int i = 0; i < split.Length; ++i)
		{
			int temp = 0;
			if(!int.TryParse(split[i], 
				NumberStyles.Float | NumberStyles.AllowThousands,
				CultureInfo.InvariantCulture,
				out temp))
			{
				return false;
			}
			val[i] = temp;
		}
		
		return true;
	}

	public static FPoint2 ParseFPoint2(this string str)
	{
		return FParseCoreUtilTypes.ParseFPoint2(str, default(FPoint2));
	}

	public static FPoint2 ParseFPoint2(this string str, FPoint2 defaultVal)
	{
		FPoint2 temp;
		FParseCoreUtilTypes.TryParseFPoint2(str, out temp, defaultVal);

		return temp;
	}
}
