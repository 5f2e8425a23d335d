using System;
using System.Text.RegularExpressions;

public class FCommandLineParser
{
	/// <summary>
	/// Splits off a leading "-" or "--" and the first "=". Example: "--size=4" gives "", "size",
	/// "4"; "-v" gives "", "v".
	/// </summary>
	protected static Regex mSplitter = new Regex(@"^-{1,2}|=", RegexOptions.IgnoreCase | RegexOptions.Compiled);
	/// <summary>
	/// Removes one optional quote at each end of a value.
	/// </summary>
	protected static Regex mRemover = new Regex(@"^['""]?(.*?)['""]?$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

	/*
	 * Parser is: Split up each item from the start if it starts with - or -- (whichever matches first, use that as the switch)
	 * Then search for the next match.
	 * If there is another - , then it started with - and there are no subsequent values.  So go back and add just the key and the default value.
	 * If there is a = , item from the start to the equals is the key.  Then remove quotes to left and right of equals, and that is the value.
	 */
	public static FMultiDictionary<string, string> Parse( string[] commandLine, bool lowerParams = false, string defaultValue="" ) {
		FMultiDictionary<string, string> results = new FMultiDictionary<string, string>();
		if( commandLine == null ) {
			return results;
		}

		string curKey = null;
		string[] splits;
		foreach(string item in commandLine) {
			splits = mSplitter.Split(item, 3);
			switch(splits.Length) {
				// A key=value item; any pending key with no value gets defaultValue first.
				case 3:
					// we have a complete set, so we just need to add it and go on;
					if ( curKey != null ) {
						Add(results, curKey, defaultValue, lowerParams);
					}
					curKey = splits[1];
					splits[2] = mRemover.Replace(splits[2], "$1");
					Add( results, curKey, splits[2], lowerParams );
					curKey = null; // clear our key
				break;
				case 2:
					if (splits[0].Length > 0) {
						// no leading dash, so the whole item is a value
						splits = new string[] { item };
						goto case 1;
					}
					// found one - 
					if ( curKey != null ) {
						Add(results, curKey, defaultValue, lowerParams);
					}
					curKey = splits[1]; // keep this key around until we find a value
				break;
				// A bare value belongs to the pending key; with no pending key it is dropped.
				case 1:
					if (curKey == null) {
						continue; // throw it away. Can't have foo="bar" out of nowhere.
					}
					splits[0] = mRemover.Replace(splits[0], "$1");
					Add( results, curKey, splits[0], lowerParams );
					curKey = null;
				break;
				default:
					continue;
			}
			

		}

		// A trailing switch with no value receives defaultValue.
		if( curKey != null ) {
			Add(results, curKey, defaultValue, lowerParams);
		}


		return results;
	}

	/// <summary>
	/// Lowercasing uses the current culture, and only the key is changed.
	/// </summary>
	public static void Add(FMultiDictionary<string, string> dict, string parameter, string val, bool lowerParams) {
		if(lowerParams ) {
			parameter = parameter.ToLower();
		}

		dict.Add(parameter, val);
	}
}
