/// <summary>
/// Spawn rotation taken from the proto, from the editor, or forced random.
/// </summary>
public enum SpawnRotationMode
{
	DefaultFromProto,
	UseEditorRotation,
	ForceRandom
}
