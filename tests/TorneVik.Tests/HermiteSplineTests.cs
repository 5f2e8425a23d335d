using Xunit;

public class FloatSplineHelper : ISplineHelper<float>
{
	public float Add(float a, float b) { return a + b; }
	public float Subtract(float a, float b) { return a - b; }
	public float MultiplyScalar(float a, float b) { return a * b; }
	public void BinWrite(FBinWriter writer, float a) { writer.Write(a); }
	public float BinRead(FBinReader reader) { return reader.ReadFloat(); }
}

public class HermiteSplineTests
{
	[Fact]
	public void CatmullRomPassesThroughKeysAndFollowsALine()
	{
		FHermiteSpline<float> spline = FHermiteSpline<float>.CreateCatmullRom(new FloatSplineHelper(),
			new float[] { 0, 2, 4, 6 }, new float[] { 10, 11, 12, 13 }, false);

		Assert.Equal(2f, spline.Evaluate(11f), 4);
		Assert.Equal(3f, spline.Evaluate(11.5f), 4);
		Assert.Equal(1f, spline.Evaluate(10.5f), 4);
		Assert.Equal(6f, spline.Evaluate(99f), 4);
		Assert.Equal(2f, spline.EvaluateTangent(12.25f), 4);
		Assert.Equal(6f, spline.GetLastKey(), 4);
	}
}
