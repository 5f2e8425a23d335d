/// <summary>
/// Each adder takes a value and uniqueID and returns T; RemoveEntriesForID drops entries by that
/// ID.
/// </summary>
public interface IDeltaVariable<T>
{
	T AddAdd(T value, int uniqueID);

	T AddMultiply(T value, int uniqueID);

	T AddDivide(T value, int uniqueID);

	T AddSet(T value, int uniqueID);

	void RemoveEntriesForID(int uniqueID);
}
