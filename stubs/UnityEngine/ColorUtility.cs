// Stand-in for the Unity engine: ColorUtility, parses html colour strings as the engine does
// (#RGB, #RGBA, #RRGGBB, #RRGGBBAA and the engine's colour names).
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
	public class ColorUtility
	{
		static Dictionary<string, string> sNames = new Dictionary<string, string>
		{
			{ "red", "#ff0000" }, { "cyan", "#00ffff" }, { "blue", "#0000ff" }, { "darkblue", "#0000a0" },
			{ "lightblue", "#add8e6" }, { "purple", "#800080" }, { "yellow", "#ffff00" }, { "lime", "#00ff00" },
			{ "fuchsia", "#ff00ff" }, { "white", "#ffffff" }, { "silver", "#c0c0c0" }, { "grey", "#808080" },
			{ "black", "#000000" }, { "orange", "#ffa500" }, { "brown", "#a52a2a" }, { "maroon", "#800000" },
			{ "green", "#008000" }, { "olive", "#808000" }, { "navy", "#000080" }, { "teal", "#008080" },
			{ "aqua", "#00ffff" }, { "magenta", "#ff00ff" },
		};

		public static bool TryParseHtmlString(string htmlString, out Color color)
		{
			color = new Color(0f, 0f, 0f, 0f);
			if (string.IsNullOrEmpty(htmlString))
				return false;
			string named;
			if (sNames.TryGetValue(htmlString.ToLowerInvariant(), out named))
				htmlString = named;
			if (htmlString[0] != '#')
				return false;
			string hex = htmlString.Substring(1);
			if (hex.Length == 3 || hex.Length == 4)
			{
				string wide = "";
				foreach (char c in hex)
					wide += new string(c, 2);
				hex = wide;
			}
			if (hex.Length == 6)
				hex += "ff";
			uint value;
			if (hex.Length != 8 || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
				return false;
			color = new Color(((value >> 24) & 0xff) / 255f, ((value >> 16) & 0xff) / 255f, ((value >> 8) & 0xff) / 255f, (value & 0xff) / 255f);
			return true;
		}
	}
}
