// Stand-in for the Unity engine: Networking.MultipartFormDataSection, a text field of a form.
using System.Text;

namespace UnityEngine.Networking
{
	public class MultipartFormDataSection : IMultipartFormSection
	{
		public MultipartFormDataSection(string name, string data)
		{
			sectionName = name;
			sectionData = Encoding.UTF8.GetBytes(data ?? "");
		}

		public string sectionName { get; private set; }
		public byte[] sectionData { get; private set; }
		public string fileName { get { return null; } }
		public string contentType { get { return "text/plain; encoding=utf-8"; } }
	}
}
