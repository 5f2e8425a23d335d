/// <summary>
/// Requires implementers to return a deep copy of themselves as an IClientInfo.
/// </summary>
public interface IClientInfo
{
	IClientInfo DeepCopy();
}
