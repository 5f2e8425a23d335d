// Stand-in for the Unity engine: TextAsset, the bytes of a text or binary file under Resources.
// text is the bytes read as UTF-8 (a byte order mark is dropped).
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		byte[] mBytes;

		internal TextAsset(byte[] bytes) { mBytes = bytes; }

		public byte[] bytes { get { return (byte[])mBytes.Clone(); } }

		public string text
		{
			get
			{
				int skip = mBytes.Length >= 3 && mBytes[0] == 0xEF && mBytes[1] == 0xBB && mBytes[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(mBytes, skip, mBytes.Length - skip);
			}
		}

		public override string ToString() { return text; }
	}
}
