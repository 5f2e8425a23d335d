/*
 * Wraps a Unity shader or a prepared material under a name and a running index, and builds the
 * built-in shaders once in the static constructor. ParseFontShader maps a font style name to one
 * of the dynamic font shaders.
 */
using UnityEngine;

public class FShader
{
	public static int NextShaderIndex;

	public static FShader DefaultShader;

	public static FShader Normal;

	public static FShader Additive;

	public static FShader DynamicFont;

	public static FShader DynamicFontOutline;

	public static FShader DynamicFontShadow;

	public static FShader DynamicFontOutlineShadow;

	public static FShader DefaultMaskShader;

	public int Index;

	public string Name;

	public Shader Shader;

	public Material CustomMaterial;

	public bool UpdateCustomMaterialWithAtlas;

	public FShader(string name, Shader shader)
	{
		// Each instance takes the next index in creation order, so the built-ins made in the
		// static constructor get the lowest numbers, starting with Normal at 0.
		Index = NextShaderIndex++;
		Name = name;
		Shader = shader;
	}

	public FShader(string name, Material customMaterial)
	{
		Index = NextShaderIndex++;
		Name = name;
		CustomMaterial = customMaterial;
	}

	static FShader()
	{
		string text = "";
		Normal = new FShader("Normal", Shader.Find(text + "DordeLin/UI/BXPUIDefault"));
		DefaultShader = Normal;
		DefaultMaskShader = new FShader("DefaultMask", Shader.Find(text + "DordeLin/UI/BXPUIDefaultMasked"));
		Additive = new FShader("Additive", Shader.Find(text + "DordeLin/UI/BXPUIAdditive"));
		DynamicFont = new FShader("DynamicFont", Shader.Find(text + "DordeLin/BXPDynamicFont4"));
		DynamicFontShadow = new FShader("DynamicFontShadow", Shader.Find(text + "DordeLin/BXPDynamicFontShadow4"));
		// Both outline variants use the same shader but get separate materials with different
		// _OutlineParams, and both are marked to be updated with the atlas.
		Material material = new Material(Shader.Find(text + "DordeLin/BXPDynamicFontOutlineVertShadow"));
		material.SetVector("_OutlineParams", new Vector4(2f, 2f, 2f, 0.7f));
		DynamicFontOutline = new FShader("DynamicFontOutline", material);
		DynamicFontOutline.UpdateCustomMaterialWithAtlas = true;
		// This instance is replaced three lines below by the custom-material one, which is the
		// value kept. It still takes up an index.
		DynamicFontOutlineShadow = new FShader("DynamicFontOutlineShadow", Shader.Find(text + "DordeLin/BXPDynamicFontOutlineVertShadow"));
		Material material2 = new Material(Shader.Find(text + "DordeLin/BXPDynamicFontOutlineVertShadow"));
		material2.SetVector("_OutlineParams", new Vector4(1.5f, 3.5f, 6f, 0.7f));
		DynamicFontOutlineShadow = new FShader("DynamicFontOutlineShadow", material2);
		DynamicFontOutlineShadow.UpdateCustomMaterialWithAtlas = true;
	}

	public static FShader ParseFontShader(string name)
	{
		// Replacements run before lowercasing and are case-sensitive. DynamicFontOutline becomes
		// outline, but a lowercase dynamicfontshadow stays unmatched and, like any unknown name,
		// yields DynamicFont.
		name = name.Replace("DynamicFont", "");
		name = name.Replace("Dynamic", "");
		name = name.ToLower();
		if (name == "outlineshadow")
		{
			return DynamicFontOutlineShadow;
		}
		if (name == "outline")
		{
			return DynamicFontOutline;
		}
		if (name == "shadow")
		{
			return DynamicFontShadow;
		}
		if (name == "plain")
		{
			return DynamicFont;
		}
		return DynamicFont;
	}
}
