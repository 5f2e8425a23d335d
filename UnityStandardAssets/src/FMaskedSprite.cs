/*
 * Extends the sprite with a named mask: SetMask looks up an atlas element and feeds its corner UVs
 * to the mask shader as a second UV set.
 */
using UnityEngine;

public class FMaskedSprite : FSprite
{
	protected string mMaskName;

	// Constructors
	public FMaskedSprite() : base() {}
	public FMaskedSprite(string elementName) : base(elementName) {}
	public FMaskedSprite(string name, string elementName): base(name, elementName) {}

	// methods
	public void SetMask(string mask)
	{
	    mMaskName = mask;
	    FAtlasElement mask_element = Futile.AtlasManager.GetElementWithName(mask, false);
	    
	    // Reference comparison skips rebuilding when the same element is set again.
	    if((object)mask_element != (object)mMaskElement)
	    {
	        SecondUVsList = new Vector2[4];
	        SecondUVsList[0] = mask_element.uvTopLeft;
	        SecondUVsList[1] = mask_element.uvTopRight;
	        SecondUVsList[2] = mask_element.uvBottomRight;
	        SecondUVsList[3] = mask_element.uvBottomLeft;
	        
	        AlphaIsDirty = true;
	      	UpdateLocalVertices();
	        mMaskElement = mask_element;
	        SecondUVs = true;
	    }
	    
	    // Applied even when the mask is unchanged.
	    mShader = FShader.DefaultMaskShader;
	}
}
