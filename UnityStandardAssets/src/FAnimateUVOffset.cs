/*
 * Scrolls texture offsets on one material every frame. The offset grows by AnimSpeed ×
 * UVAnimationRate × deltaTime and is written to each named texture property.
 */
using UnityEngine;
public class FAnimateUVOffset : MonoBehaviour
{
	public int MaterialIndex = 0;
	
	public Vector2 UVAnimationRate = new Vector2( 0.0f, 1.0f );
	public string[] Textures =
	{
		"_MainTex",
		"_BumpMap"
	};
	
	public bool Animate = true;
	public float AnimSpeed = 1.0f;
	protected Vector2 mUVOffset = Vector2.zero;
	
	void LateUpdate()
	{
		if (!Animate)
		{
			return;
		}

		// Keeps advancing even while the renderer is disabled; each axis is pulled back by 10 once
		// it passes ±10, so 10.3 becomes 0.3.
		mUVOffset += ( AnimSpeed * UVAnimationRate * Time.deltaTime );
		if( mUVOffset.x > 10.0f )
		{
			mUVOffset.x -= 10.0f;
		}
		
		if( mUVOffset.y > 10.0f )
		{
			mUVOffset.y -= 10.0f;
		}
		
		if( mUVOffset.x < -10.0f )
		{
			mUVOffset.x += 10.0f;
		}
		
		if( mUVOffset.y < -10.0f )
		{
			mUVOffset.y += 10.0f;
		}
		
		if( !GetComponent<Renderer>().enabled )
			return;

		if(MaterialIndex < 0 || MaterialIndex >= GetComponent<Renderer>().materials.Length)
		{
			return;
		}
		
		if( Textures == null )
			return;

		for( int i = 0; i < Textures.Length; ++i )
		{
			GetComponent<Renderer>().materials[ MaterialIndex ].SetTextureOffset( Textures[ i ], mUVOffset );
		}
	}
}
