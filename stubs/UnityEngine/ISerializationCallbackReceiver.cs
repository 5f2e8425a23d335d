// Stand-in for the Unity engine: ISerializationCallbackReceiver; Instantiate calls it around the copy.
namespace UnityEngine
{
	public interface ISerializationCallbackReceiver
	{
		void OnBeforeSerialize();
		void OnAfterDeserialize();
	}
}
