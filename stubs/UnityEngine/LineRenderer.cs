// Stand-in for the Unity engine: LineRenderer, a holder of points and width (draws nothing).
namespace UnityEngine
{
	public class LineRenderer : Renderer
	{
		Vector3[] mPositions = new Vector3[0];

		public float widthMultiplier { get; set; } = 1f;

		public int positionCount
		{
			get { return mPositions.Length; }
			set { System.Array.Resize(ref mPositions, System.Math.Max(0, value)); }
		}

		public void SetPosition(int index, Vector3 position)
		{
			mPositions[index] = position;
		}
	}
}
