/// <summary>
/// Add, subtract, scalar multiply and binary storage for values of type T.
/// </summary>
public interface ISplineHelper<T>
{
	T Add(T a, T b);
	T Subtract(T a, T b);
	T MultiplyScalar(float a, T b);

	void BinWrite(FBinWriter writer, T a);
	T BinRead(FBinReader reader);
}
