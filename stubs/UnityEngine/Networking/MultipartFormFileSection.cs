// Stand-in for the Unity engine: Networking.MultipartFormFileSection, a file part of a form.
namespace UnityEngine.Networking
{
	public class MultipartFormFileSection : IMultipartFormSection
	{
		public MultipartFormFileSection(string name, byte[] data, string fileName, string contentType)
		{
			sectionName = name;
			sectionData = data;
			this.fileName = fileName;
			this.contentType = contentType;
		}

		public string sectionName { get; private set; }
		public byte[] sectionData { get; private set; }
		public string fileName { get; private set; }
		public string contentType { get; private set; }
	}
}
