using Path = System.IO.Path;
using File = System.IO.File;
using FileMode = System.IO.FileMode;
using UInt32 = System.UInt32;
using Regex = System.Text.RegularExpressions.Regex;
using UnityEngine;
using System;
using System.Globalization;
using System.Collections.Generic;

using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Schema;
using System.IO;

/// <summary>
/// FLineBreak
/// 
/// Description
/// This provides a Unicode line breaking service with language-specific
/// enhancements to it.
/// </summary>
public partial class FLineBreak
{
	/// <summary>
	/// Classes a character for line breaking; LBP_Undefined is zero and marks the end of a property
	/// table, so get_char_lb_class stops scanning there.
	/// </summary>
	public enum FLineBreakClass
	{
		LBP_Undefined,	
		LBP_OP,	// Opening Punctuation
		LBP_CL,		// Closing Punctuation
		LBP_CP,		// Closing Parenthesis
		LBP_QU,		// Ambiguous Quotation
		LBP_GL,		// Glue
		LBP_NS,		// Non-starters
		LBP_EX,		// Exclamation/Interrogation
		LBP_SY,		// Symbols Allowing Breaks
		LBP_IS,		// Infix Separator (Numeric)
		LBP_PR,		// Prefix (Numeric)
		LBP_PO,		// Postfix (Numeric)
		LBP_NU,		// Numeric
		LBP_AL,	// Alphabetic
		LBP_ID,	// Ideographic
		LBP_IN,	// Inseparable characters
		LBP_HY,	// Hyphen
		LBP_BA,	// Break After
		LBP_BB,	// Break Before
		LBP_B2,	// Break Opportunity Before and After
		LBP_ZW,	// Zero Width Space
		LBP_CM,	// Combining Mark
		LBP_WJ,	// Word Joiner
		LBP_H2,	// Hangul LV Syllable
		LBP_H3,	// Hangul LVT Syllable
		LBP_JL,	// Hangul L Jamo
		LBP_JV,	// Hangul V Jamo
		LBP_JT,	// Hangul T Jamo
		LBP_AI,	// The ambiguous category for ‘East Asian Ambiguous Width’ characters (quotation marks area)
		LBP_BK,	// Hard break required, such as a line feed or Unicode line break character
		LBP_CB,	// Contingent break opportunity
		LBP_CR,	// Carriage return
		LBP_LF,	// Line Feed
		LBP_NL,	// Next Line
		LBP_SA,	// "Southeast Asian" character sequences
		LBP_SG,	// surrogates
		LBP_SP,	// space characters
		LBP_XX		// Unknown
	}

	public enum BreakAction
	{
		DIR_BRK,
		IND_BRK,
		CMI_BRK,
		CMP_BRK,
		PRH_BRK,
	}

	/// <summary>
	/// One inclusive code point range [start, end] that shares a single break class.
	/// </summary>
	public class FLineBreakProperties
	{
		public FLineBreakProperties(uint s, uint e, FLineBreakClass p)
		{
			start = s;
			end = e;
			prop= p;
		}
		
		public uint start;
		public uint end;
		public FLineBreakClass prop;
	}

	/// <summary>
	/// Entry in the default index: characters up to end are looked up in lbpArray starting at
	/// lbpIndex.
	/// </summary>
	public class FLineBreakPropertiesIndex
	{
		public uint end;
		public FLineBreakProperties[] lbpArray;
		public int lbpIndex;
	}

	/// <summary>
	/// Returns null when no per-language override table is registered for lang.
	/// </summary>
	protected static FLineBreakProperties[] get_lb_prop_lang(string lang)
	{
		FLineBreakProperties[] r;
		if (!lb_prop_lang_map.TryGetValue(lang, out r))
			return null;
		return r;
	}

	/// <summary>
	/// Scans ranges from lbpIndex, which must be sorted by start and end with a zero prop. The scan
	/// stops at the terminator or at the first range starting above ch. Returns LBP_XX when ch
	/// falls in a gap.
	/// </summary>
	protected static FLineBreakClass get_char_lb_class(uint ch, FLineBreakProperties[] lbpArray, int lbpIndex)
	{
		for (int j = lbpIndex; lbpArray[j].prop != 0 && ch >= lbpArray[j].start; ++j) {
			if (ch <= lbpArray[j].end)
				return lbpArray[j].prop;
		}

		return FLineBreakClass.LBP_XX;
	}

	/// <summary>
	/// Walks the index until a block's end covers ch; the last index entry must reach the top of
	/// the code point range or this runs past the array.
	/// </summary>
	protected static FLineBreakClass get_char_lb_class_default(uint ch)
	{
		int i = 0;
		while (ch > lb_prop_index[i].end) {
			i++;
		}
	
		return get_char_lb_class(ch, lb_prop_index[i].lbpArray, lb_prop_index[i].lbpIndex);
	}

	/// <summary>
	/// A language table hit wins; LBP_XX from it means "not overridden", so the default tables are
	/// consulted instead.
	/// </summary>
	protected static FLineBreakClass get_char_lb_class_lang(uint ch, FLineBreakProperties[] lbpLang)
	{
		if (lbpLang != null)
		{
			FLineBreakClass result = get_char_lb_class(ch, lbpLang, 0);
			if (result != FLineBreakClass.LBP_XX)
				return result;
		}
	
		return get_char_lb_class_default(ch);
	}

	/// <summary>
	/// Maps classes the line breaker does not handle directly onto ones it does. Ambiguous width
	/// becomes ideographic for Chinese, Japanese and Korean and alphabetic otherwise. Southeast
	/// Asian, surrogate and unknown also become alphabetic.
	/// </summary>
	protected static FLineBreakClass resolve_lb_class(FLineBreakClass lbc, string lang)
	{
		if (lbc == FLineBreakClass.LBP_AI)
		{
			// LBP_AI is the property for quotation marks
			// AI means "ambiguous"
			if (lang != null)
			{
				if (lang == "zh" || lang == "ja" || lang == "ko")
					return FLineBreakClass.LBP_ID;		// Treat as ideographic
			}
			return FLineBreakClass.LBP_AL;				// Treat as alphabetic
		}
		else if (lbc == FLineBreakClass.LBP_SA || lbc == FLineBreakClass.LBP_SG || lbc == FLineBreakClass.LBP_XX)
		{
			return FLineBreakClass.LBP_AL;
		}
		
		return lbc;
	}
}

/// <summary>
/// FLoc
/// 
/// Description
/// This provides language localization of raw text strings.
/// </summary>
public class FLoc
{
	public static string FontXml;

	protected static string mLanguageDirectoryStem;
	protected static string mLanguageDirectory;
	
	protected static List<string> mStringTableNames = new List<string>();

	// These are the results of loading string tables in language xml
	protected static Dictionary<string, string> mStrings = new Dictionary<string, string>();

	// Tables that map image names to files in our language xmls
	protected static Dictionary<string, string> mImageNames = new Dictionary<string, string>();

	// Tables that map font color names to in our language xmls
	protected static Dictionary<string, string> mFontColors = new Dictionary<string, string>();
	
	// Additional atlases (could have been created at runtime, might not currently exist on the file system)
	protected static List<string> mAdditionalAtlases = new List<string>();

	// Cached System culture info
	protected static CultureInfo mSystemCulture = null;
	
	// Read only access
	public static List<string> AdditionalAtlases
	{
		get { return mAdditionalAtlases; }
	}

	[DllImport("KERNEL32.DLL")]
	protected static extern int GetSystemDefaultLCID();

	[DllImport("KERNEL32.DLL")]
	protected static extern int GetSystemDefaultLangID();

	[DllImport("BXPCorePlugin")]
	[return: MarshalAs (UnmanagedType.LPWStr)]
	public static extern string BXP_GetUserDefaultLanguage();

	// Return language directory root
	public static string LanguageDirectoryStem
	{
		get { return mLanguageDirectoryStem; }
	}

	protected static event Func<XmlNode, int, FTextSpan> mSpecialXMLNodeFunc = null;

	/// <summary>
	/// Removing before adding keeps each handler subscribed at most once, so repeated subscriptions
	/// do not make it run twice.
	/// </summary>
	public static event Func<XmlNode, int, FTextSpan> SpecialXMLNodeFunc
	{
		add
		{
			mSpecialXMLNodeFunc -= value;
			mSpecialXMLNodeFunc += value;
		}
		remove
		{
			mSpecialXMLNodeFunc -= value;
		}
	}

	// Return the system locale name (e.g. en-US).
	public static string SystemLocale
	{
		// Computed once and cached; later changes to the system locale are not seen.
		get {
			if(mSystemLocale == null)
			{
				try
				{
					mSystemLocale = new CultureInfo(GetSystemDefaultLCID()).Name;
				}
				catch(Exception /*e*/)
				{
					// Exception will be thrown when attempting to create the culture info because the call above
					// will produce a language code that cannot be parsed to a full culture spec (e.g. "ja" instead
					// of "ja-JP")
					String locale;

					// Second attempt maps the raw LCID through a lookup table; if that also fails,
					// mSystemLocale stays null and the check below falls back to en-US.
					if(FWindowsLCIDLookup.TryGetLanguage(GetSystemDefaultLCID(), out locale))
					{
						mSystemLocale = locale; // Successfully translated LCID to Language culture
					}
				}

				if(string.IsNullOrEmpty(mSystemLocale))
				{
					// Failed to map LCID to language name (unrecognized language value?) or
					// default lang ID request failed.  Use US English.
					mSystemLocale = "en-US";
				}
				else
				{
					// Language codes may be formed with an underscore, but dash is the proper format
					mSystemLocale = mSystemLocale.Replace("_", "-");
				}
			}
			return mSystemLocale;
		}
	}

	public static string SystemLanguage
	{
		get
		{
			if(mSystemLanguage==null)
			{
				try
				{
					// Calls a native plugin; if the library or entry point is missing the
					// exception is swallowed and English is used.
					mSystemLanguage = BXP_GetUserDefaultLanguage();
				}
				catch(Exception /*e*/)
				{
					// ignore, we'll return English as our default
				}

				if (string.IsNullOrEmpty(mSystemLanguage))
					mSystemLanguage = "en-US";
				else
					mSystemLanguage = mSystemLanguage.Replace("_", "-");
			}
			return mSystemLanguage;
		}
	}

	public static string SystemLanguage2CharISO
	{
		get
		{
			// For "en-US" this gives "en"; a result shorter than two characters also yields "en".
			string lang = SystemLanguage;
			if (lang.Length >= 2)
				return lang.Substring(0, 2);
			return "en";
		}
	}
	
	/// <summary>
	/// Returns the .NET Globalization Culture Info based on the system language.  Can be used for comparisons and string formatting.
	/// </summary>
	public static CultureInfo SystemCulture
	{
		get
		{
			// Tries the locale, then the language, then en-US, so this never stays null after the
			// first read.
			if(mSystemCulture == null)
			{
				try
				{
					mSystemCulture = CultureInfo.CreateSpecificCulture(SystemLocale);
				}
				catch
				{
					// Fall to the language value as the default
					try
					{
						mSystemCulture = CultureInfo.CreateSpecificCulture(SystemLanguage);
					}
					catch
					{
						mSystemCulture = CultureInfo.CreateSpecificCulture("en-US");	// At least it will be 'good enough'
					}
				}
			}

			return mSystemCulture;
		}
	}

	public static CultureInfo UICulture
	{
		get { return mUICulture; }
	}
	public static string UILanguage
	{
		get { return mUILanguage; }
	}
	public static string UILanguageShort
	{
		get { return mUILanguageShort; }
	}
	public static string DesiredLanguage
	{
		get { return mDesiredLanguage; }
	}

	// Culture corresponding to the UI locale.
	protected static CultureInfo mUICulture = CultureInfo.InvariantCulture;

	/// <summary>
	/// Missing keys give an empty string, never null; quiet has no effect here.
	/// </summary>
	public static string GetString(string name, bool quiet = false)
	{
		string ret;
		mStrings.TryGetValue(name, out ret);

		if (ret == null)
			return "";

		return ret;
	}

	// Get the string associated with formatName, but do an text substitution on it before returing
	public static string Format(string formatName, params object[] arguments)
	{
		// A missing key formats "" and returns ""; a malformed format string or too few arguments
		// also returns "" instead of throwing.
		string format = GetString(formatName, false);
		try
		{
			return string.Format(mUICulture, format, arguments);
		}
		catch (Exception /*e*/)
		{
			return "";
		}
	}


	// Get the string associated with formatName, escape any strings in the sub-argument list
	// and then do an text substitution on it before returing
	public static string FormatEscapeText(string formatName, params object[] arguments)
	{
		// Escape any string arguments so they won't parse as markers
		for (int i = 0; i < arguments.Length; i++)
			if (arguments[i] is string)
				arguments[i] = FCoreUtil.EscapeXML((string)arguments[i]);

		return FLoc.Format(formatName, arguments);
	}

	public static string FormatRaw(string rawFormatString, params object[] arguments)
	{
		try
		{
			return string.Format(mUICulture, rawFormatString, arguments);
		}
		catch (Exception /*e*/)
		{
			return "";
		}
	}

	/// <summary>
	/// Wraps text in dashes to spot untranslated strings; text starting with '&lt;' is left alone
	/// so markup stays parseable.
	/// </summary>
	protected static string PseudoLocString(string str)
	{
		if (str.StartsWith("<"))
			return str;
		return "---" + str + "---";
	}

	public static string GetImageName(string name, bool quiet = false)
	{
		string ret;
		mImageNames.TryGetValue(name, out ret);
		
		if (ret == null)
			return "";

		return ret;
	}
	
	public static string GetFontColorAsHexString(string fontColorName)
	{
		string hexValue;
		
		// Check for a color value in the language
		mFontColors.TryGetValue(fontColorName, out hexValue);
		
		// If this value is not found we return an empty string
		if(hexValue == null)
			return "";
		
		return hexValue;
	}
	
	// Converts our stored hex string to a color value and returns it
	public static Color GetFontColor(string fontColorName, Color defaultColor)
	{
		Color color = defaultColor;
		string hexValue = GetFontColorAsHexString(fontColorName);
		
		// If we have a value parse it to a Color
		if(!string.IsNullOrEmpty(hexValue))
			color = FUtil.ColorFromHex(hexValue);
		
		return color;
	}

	public static void AddStringTable(string name)
	{
		mStringTableNames.Add(name);
	}

	// Given locale e.g. en-US, get language
	// Resets language to new language
	// Set UI language based on input language and locale
	public static void SetLocaleAndLanguage(string locale, string language)
	{
		mUILanguage = language;
		mDesiredLanguage = language;

		try
		{
			mUICulture = CultureInfo.CreateSpecificCulture(locale);
		}
		catch
		{
			mUICulture = CultureInfo.CreateSpecificCulture("en-US");
		}

		string prefix = "Languages/";
		mLanguageDirectoryStem = prefix + locale;
		
		if (!LoadStrings()) {
			mLanguageDirectoryStem = prefix + language;
			
			if (!LoadStrings()) {
				// Split on a string without '-' returns the whole string, so "de" stays "de".
				mUILanguage = language.Split('-')[0];
				mLanguageDirectoryStem = prefix + mUILanguage;

				if (!LoadStrings()) {
					mUILanguage = locale.Split('-')[0];
					mLanguageDirectoryStem = prefix + mUILanguage;
					
					if (!LoadStrings()) {
						mLanguageDirectoryStem = prefix + "en";
						// English strings are loaded, but mUILanguage is reset to the requested
						// language, so UILanguage does not report "en" here.
						mUILanguage = language;
						LoadStrings();
					}
				}
			}
		}

		mUILanguageShort = mUILanguage.Split('-')[0];

		// Load English image names as fallback
		LoadImageNames(prefix + "en/LocImageNames");
		
		mImageNamesLanguageDirectoryStem = prefix + locale;
		if (!LoadImageNames(mImageNamesLanguageDirectoryStem + "/LocImageNames")) {
			mImageNamesLanguageDirectoryStem = prefix + language;

			if (!LoadImageNames(mImageNamesLanguageDirectoryStem + "/LocImageNames")) {
				string l = language.Split('-')[0];
				mImageNamesLanguageDirectoryStem = prefix + l;

				if (!LoadImageNames(mImageNamesLanguageDirectoryStem + "/LocImageNames")) {
					l = locale.Split('-')[0];
					mImageNamesLanguageDirectoryStem = prefix + l;
					
					// The English table was already loaded above, so it is not reloaded when the
					// locale is English.
					if (l != "en" && !LoadImageNames(mImageNamesLanguageDirectoryStem + "/LocImageNames"))
						mImageNamesLanguageDirectoryStem = prefix + "en";
				}
			}
		}
	}

	protected static string mSystemLocale = null;
	protected static string mSystemLanguage = null;

	// Default language as given by language and locale
	protected static string mUILanguage = "en";
	// Short language as given by language
	protected static string mUILanguageShort = "en";

    protected static string mDesiredLanguage = "en";

	/// <summary>
	/// Clears before loading, so a failed attempt leaves only the tables read before the failure.
	/// One missing table fails the whole language.
	/// </summary>
	protected static bool LoadStrings()
	{
		mStrings.Clear();
		if (mLanguageDirectoryStem == null)
			return false;

		foreach (string tableName in mStringTableNames)
			if (!LoadStringXml(tableName))
				return false;
		return true;
	}

	/// <summary>
	/// Returns false only when the asset is missing; an existing file is treated as success even if
	/// it holds no string elements.
	/// </summary>
	protected static bool LoadStringXml(string filename)
	{
		// Read string table file
		string language_path = mLanguageDirectoryStem + "/" + filename;
		string text = FUtil.LoadTextAsset(language_path);
		if (text == null)
			return false;
		XmlReader reader = XmlReader.Create(new StringReader(text));
		reader.MoveToContent();
		while (reader.Read())
		{
			if (reader.NodeType == XmlNodeType.Element && reader.Name == "string")
			{
				string name = reader.GetAttribute("name");
				if (name != null)
				{
					string cEscapes = reader.GetAttribute("CEscape");
					// C-style escapes such as \n are unescaped by default; CEscape="false" keeps
					// the text literal.
					bool useCEscaping = true;
					if (cEscapes != null)
						useCEscaping = FParse.ParseBool(cEscapes, useCEscaping);
		
					string value = reader.ReadInnerXml();
					if (useCEscaping)
						value = System.Text.RegularExpressions.Regex.Unescape(value);
					
					// Keep first value encountered, get rid of subsequent dups
					try
					{
						// Add throws on a duplicate name; catching it keeps the first value read.
						mStrings.Add(name, value);
					}
					catch (ArgumentException /*ex*/)
					{
					}
				}
			}
		}
		return true;
	}

	// Read XML in specific container form and invoke Add on name-value pairs
	// Container must have attributes name and CEscape(optional)
	protected static void LoadStringsXml(XmlElement root)
	{
		foreach (XmlNode node in root.ChildNodes)
		{
			if (node.NodeType == XmlNodeType.Element)
			{
				XmlElement element = node as XmlElement;
				string name = element.GetAttribute("name");
				string value = element.InnerText;
				if (name != null && value != null)
				{
					if (element.GetAttrib("CEscape", false))
						value = System.Text.RegularExpressions.Regex.Unescape(value);
					// Keep first value encountered, get rid of subsequent dups
					try
					{
						mStrings.Add(name, value);
					}
					catch (ArgumentException /*ex*/)
					{
					}
				}
			}
		}
	}

	protected static string mImageNamesLanguageDirectoryStem;

	protected static bool LoadImageNames(string filename)
	{
		XmlElement doc = FUtil.LoadXmlAsset(filename);
		if (doc == null)
			return false;
		LoadImageNamesXml(doc);
		return true;
	}

	/// <summary>
	/// Editor-time pass that rewrites each string table under Assets/Resources, marking entries
	/// whose IDs were recorded as referenced. It writes to a _temp file and swaps it in.
	/// </summary>
	public static void MarkReferencedLocEntryInStringTable()
	{
		foreach (string tableName in mStringTableNames)
		{
			string oldFilePath = "Assets/Resources/" + mLanguageDirectoryStem + "/" + tableName + ".xml";
			string newFilePath = "Assets/Resources/" + mLanguageDirectoryStem + "/" + Path.GetFileNameWithoutExtension(tableName) + "_temp.xml";
			XmlReader newReader = null;
			XmlWriter newWriter = null;
			FileStream oldFileStream = null;
			try
			{
				if (File.Exists(newFilePath))
				{
					File.Delete(newFilePath);
				}
				oldFileStream = File.Open(oldFilePath, FileMode.Open);
				newReader = XmlReader.Create(oldFileStream);
				newWriter = XmlWriter.Create(newFilePath);
			}
			catch(Exception)
			{
				continue;
			}
			
			if (newReader == null)
				continue;
			
			if (newWriter == null)
				continue;
			
			while (newReader.Read())
			{
				if (newReader.NodeType == XmlNodeType.XmlDeclaration)
				{
					newWriter.WriteStartDocument();
					newWriter.WriteRaw("\n");
					continue;
				}
				else if (newReader.NodeType == XmlNodeType.Element)
				{
					if (newReader.Name == "string")
					{
						string name = newReader.GetAttribute("name");
						newWriter.WriteStartElement(newReader.Name);
						newWriter.WriteAttributes(newReader, true);
						// An existing referenced attribute is already copied by WriteAttributes,
						// so it is not written twice.
						if (mReferencedLocIDs.Contains(name) && null == newReader.GetAttribute("referenced"))
						{
							newWriter.WriteAttributeString("referenced", "true");
						}
						
						// The value of the node is added as raw, so we need to convert certain characters to get delivered properly
						string tmp = newReader.ReadInnerXml();
						tmp.Replace("&lt;", "<"); tmp.Replace("&gt;", ">"); tmp.Replace("&quot;", "\""); tmp.Replace("&apos;", "'");
						
						// The value of the node is added as raw to prevent xml namespace declarations inside of nodes
						newWriter.WriteRaw(tmp);
						
						newWriter.WriteEndElement();
					}
					else
					{
						newWriter.WriteStartElement(newReader.Name);
					}
					newWriter.WriteRaw("\n");
				}
				else if (newReader.NodeType == XmlNodeType.EndElement)
				{
					newWriter.WriteEndElement();
					newWriter.WriteRaw("\n");
				}
				else if (newReader.NodeType == XmlNodeType.Comment)
				{
					newWriter.WriteRaw("\n");
					newWriter.WriteComment(newReader.Value);
					newWriter.WriteRaw("\n");
				}
			}
			newWriter.Flush();
			newWriter.Close();
			newReader.Close();
			oldFileStream.Close();
			// Replaces the table with the rewritten copy and keeps the previous one as a .bak
			// beside it.
			HandleReplaceFile(oldFilePath, newFilePath);
		}
	}

	protected static void HandleReplaceFile(string oldFilePath, string newFilePath)
	{
		try
		{
			if(File.Exists(oldFilePath) && File.Exists(newFilePath))
			{
				string fileName = Path.GetFileName(oldFilePath);
				string backupPath = Path.GetDirectoryName(oldFilePath) + @"\" + fileName + ".bak";
				File.Replace(newFilePath, oldFilePath, backupPath);
			}
		}
		catch(Exception e)
		{
			Console.WriteLine("Error in HandleReplaceFile(): " + e.Message);
		}
	}

	/// <summary>
	/// Resets FontXml and the atlas list on every call, so a later localized load replaces the
	/// English atlas list rather than extending it. Image and colour entries are overwritten by
	/// key.
	/// </summary>
	protected static void LoadImageNamesXml(XmlElement root)
	{
		FontXml = null;
		mAdditionalAtlases.Clear();
		
		foreach (XmlNode node in root.ChildNodes)
		{
			if (node.NodeType == XmlNodeType.Element)
			{
				XmlElement element = node as XmlElement;
				if (node.Name == "Image")
				{
					string name = element.GetAttribute("Name");
					string value = element.InnerText;
					if (name != null && value != null)
					{
						mImageNames[name] = value;
					}
				}
				else if (node.Name == "AdditionalAtlas")
				{
					string name = element.GetAttribute("Name");
					if(!string.IsNullOrEmpty(name))
					{
						mAdditionalAtlases.Add(name);
					}
				}
				else if (node.Name == "FontColor")
				{
					string fontColorName = element.GetAttribute("Name");
					string value = element.InnerText;
					if (fontColorName != null && value != null)
					{
						mFontColors[fontColorName] = value;
					}
				}
			}
		}
	}

	protected static List<string> mReferencedLocIDs = new List <string>();

	protected static void AddReferencedLocEntry(string entryID)
	{
		if (!mReferencedLocIDs.Contains(entryID))
			mReferencedLocIDs.Add(entryID);
	}
	
	/// <summary>
	/// Returns null when no handler is subscribed; with several subscribers only the last one's
	/// result is returned.
	/// </summary>
	public static FTextSpan ParseSpecialTag(XmlNode node, int playerContextID)
	{
		if (mSpecialXMLNodeFunc != null)
			return mSpecialXMLNodeFunc(node, playerContextID);
		return null;
	}
}
