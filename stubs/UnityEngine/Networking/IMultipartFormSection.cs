// Stand-in for the Unity engine: Networking.IMultipartFormSection, one part of a multipart form.
namespace UnityEngine.Networking
{
	public interface IMultipartFormSection
	{
		string sectionName { get; }
		byte[] sectionData { get; }
		string fileName { get; }
		string contentType { get; }
	}
}
