using UnityEngine;
using System.Collections.Generic;

public class FShaderReplacementManager
{	
	// Storage for all the replacement shaders.
	protected static Dictionary<Shader, Shader> mOpaqueToAlphaShaders = new Dictionary<Shader, Shader>();
	
	// A List of every opaque shader we want to replace with an alpha version.
	protected static string[,] cShaderOpaqueToAlphaNames = new string[,]
	{
		{ "DordeLin/BXP3DUnlit", "DordeLin/BXP3DUnlitTransparent" },
		{ "DordeLin/BXP3DUnlitColorXformSoftLight", "DordeLin/BXP3DUnlitColorXformSoftLightTransparent" },
		{ "DordeLin/BXP3DDiffuse", "DordeLin/BXP3DDiffuseTransparent" },
		{ "DordeLin/BXP3DDiffuseColorXform", "DordeLin/BXP3DDiffuseColorXformTransparent" },
		{ "Mobile/BRDFLit", "Mobile/BRDFLit_Alpha" },
		{ "Mobile/BRDFLit_ColorXform", "Mobile/BRDFLit_ColorXform_Alpha" },
		{ "Mobile/BRDFLit_ColorXformSoftLight", "Mobile/BRDFLit_ColorXformSoftLight_Alpha" },
		{ "Diffuse", "Transparent/Diffuse" },
		{ "DordeLin/BumpSpecXform", "DordeLin/BumpSpecXformTransparent" },
		{ "DordeLin/BumpSpecXformVertexColor", "DordeLin/BumpSpecXformVertexColorTransparent" },
		{ "DordeLin/BumpSpec", "DordeLin/BumpSpecTransparent" },
		{ "Standard", "Standard" },
		{ "Standard (Specular setup)", "Standard (Specular setup)" },
	};
	
	// Shaders that use the standard shader need some code to make the alpha render work.
	protected static string[] cStandardShaderFixupNames = new string[]
	{
		"Standard",
		"Standard (Specular setup)",
	};
	/// <summary>
	/// Filled only by the static constructor; shaders that Shader.Find cannot locate are skipped in
	/// both tables.
	/// </summary>
	protected static HashSet<Shader> cStandardShaderFixups = new HashSet<Shader>();

	// A static constructor makes sure all this initialization happens.
	static FShaderReplacementManager()
	{
		int shaderNum, standardShaderNum;

		// Build up our opaque->alpha mappings and throw them in a Dictionary for faster lookup.
		{
			shaderNum = cShaderOpaqueToAlphaNames.GetLength(0);
			for (int i = 0; i < shaderNum; ++i)
			{
				Shader opaqueShader = Shader.Find(cShaderOpaqueToAlphaNames[i,0]);
				if (opaqueShader == null)
					continue;
				
				Shader alphaShader = Shader.Find(cShaderOpaqueToAlphaNames[i,1]);
				if (alphaShader == null)
					continue;
				
				// Add throws on a duplicate key, so each opaque shader may appear in the name
				// table only once.
				mOpaqueToAlphaShaders.Add(opaqueShader, alphaShader);
			}
		}
		
		// Build up our list of shaders that require additional state set in the fixup function.
		{
			standardShaderNum = cStandardShaderFixupNames.GetLength(0);
			for (int i = 0; i < standardShaderNum; ++i)
			{
				Shader standardShader = Shader.Find(cStandardShaderFixupNames[i]);
				if (standardShader == null)
					continue;

				cStandardShaderFixups.Add(standardShader);
			}
		}
	}

	// This lets us quickly determine if any opaque material can (attempt to) turn into a transparent material.
	public static Shader FindAlphaReplacement(Shader opaqueShader)
	{
		if (opaqueShader == null)
			return null;
		
		// easy case
		if (mOpaqueToAlphaShaders.ContainsKey(opaqueShader))
			return mOpaqueToAlphaShaders[opaqueShader];
		
		// in case the material has been remapped because of e.g. animation LOD
		// in that case Find brings back the actual shader instead of the mirage,
		// and that isn't in the cache yet
		opaqueShader = Shader.Find(opaqueShader.name);
		// A second lookup by name, for shader instances that differ from the cached reference but
		// share its name.
		if (opaqueShader == null)
			return null;
		
		// now it should be
		if (mOpaqueToAlphaShaders.ContainsKey(opaqueShader))
			return mOpaqueToAlphaShaders[opaqueShader];
		
		// fail
		return null;
	}
	
	// This lets us quickly determine if a shader needs a fixup on alpha blended transitions.
	public static bool NeedsStandardShaderFixup(Shader opaqueShader)
	{
		if (opaqueShader == null)
			return false;

		if (cStandardShaderFixups.Contains(opaqueShader))
			return true;
		
		// in case the material has been remapped because of e.g. animation LOD
		// in that case Find brings back the actual shader instead of the mirage,
		// and that isn't in the cache yet
		opaqueShader = Shader.Find(opaqueShader.name);
		if (opaqueShader == null)
			return false;
		
		// now it should be
		if (cStandardShaderFixups.Contains(opaqueShader))
			return true;
		
		// fail
		return false;
	}
}
