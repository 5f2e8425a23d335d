using UnityEngine;

/// <summary>
/// Scrolls one texture of one material on this object's renderer at a constant rate, applied after
/// all Update calls each frame.
/// </summary>
public class ScrollingUVs : MonoBehaviour
{
	public int materialIndex;							// WHich material will be scrolled
	public Vector2 uvAnimationRate = new Vector2( 1.0f, 0.0f );		// The UV scroll speed and direction
	public string textureName = "_MainTex";				// What texture is being scrolled
	Vector2 uvOffset = Vector2.zero;					// The offset of the texture X and Y to be applied to the material

	void LateUpdate() 
	{
		// The offset keeps accumulating even while the renderer is disabled, so scrolling resumes
		// at the position it would have reached.
		uvOffset += ( uvAnimationRate * Time.deltaTime );

		if( GetComponent <Renderer>().enabled )						// If the active Renderer is enabled...
		{
			// Reading materials gives this renderer its own material instances, so the scroll does
			// not affect other objects sharing the material.
			GetComponent <Renderer>().materials[ materialIndex ].SetTextureOffset( textureName, uvOffset );		// Get this material and change it's texture offset which has been specified in the varibles
		}
	}
}
