// Stand-in for the Unity engine: Font, a dynamic font with no glyph pictures. Glyphs have plain
// fixed-width metrics (half the point size wide) and a blank texture, and as in the engine they are
// found only once requested into the texture at that size and style.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Font : Object
	{
		HashSet<long> mRequested = new HashSet<long>();

		public static event Action<Font> textureRebuilt;

		public Font()
		{
			Texture2D texture = new Texture2D(64, 64);
			material = new Material(Shader.Find("GUI/Text Shader"));
			material.mainTexture = texture;
		}

		public Material material { get; set; }
		public int fontSize { get; set; } = 16;
		public int lineHeight { get { return (int)Math.Ceiling(fontSize * 1.15); } }

		static long Key(char c, int size, FontStyle style)
		{
			return ((long)size << 24) | ((long)style << 16) | c;
		}

		public bool HasCharacter(char c)
		{
			return !char.IsControl(c);
		}

		public void RequestCharactersInTexture(string characters, int size, FontStyle style)
		{
			if (size <= 0)
				size = fontSize;
			foreach (char c in characters)
			{
				if (HasCharacter(c))
					mRequested.Add(Key(c, size, style));
			}
		}

		public bool GetCharacterInfo(char ch, out CharacterInfo info, int size, FontStyle style)
		{
			info = new CharacterInfo();
			if (size <= 0)
				size = fontSize;
			if (!mRequested.Contains(Key(ch, size, style)))
				return false;
			info.index = ch;
			info.advance = (size + 1) / 2;
			if (!char.IsWhiteSpace(ch))
			{
				info.maxX = info.advance;
				info.minY = -(int)Math.Round(size * 0.2);
				info.maxY = (int)Math.Round(size * 0.8);
			}
			return true;
		}
	}
}
