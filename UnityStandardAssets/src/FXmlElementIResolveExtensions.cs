/*
 * Attribute readers like the plain XmlElement extensions, except that every raw attribute string
 * first passes through IResolveDefines.ResolveDefines. Values may therefore be written as defines
 * and are parsed only after substitution. String, float, bool, Vector2 and Vector3 forms are
 * provided. The ref forms without a default leave the caller's value unchanged when parsing fails.
 */
using System.Xml;
using UnityEngine;

public static class FXmlElementIResolveExtensions {

    public static string GetAttribStr(this XmlElement element, string attribName, IResolveDefines resolver) {
		// An absent attribute is passed to the resolver as an empty string.
		return resolver.ResolveDefines(element.GetAttribute(attribName));
    }
    
    public static string GetAttribStr(this XmlElement element, string attribName, IResolveDefines resolver, string defaultResult) {
		// Only a missing attribute returns the default; a present but empty attribute is still
		// resolved and returned.
		if(!element.HasAttribute(attribName)) {
			return defaultResult;
		}
		return resolver.ResolveDefines(element.GetAttribute(attribName));
    }

    public static bool GetAttrib(this XmlElement element, string attribName, IResolveDefines resolver, ref float result) {
		float temp;
		// Parsing happens on the resolved text, so a define that expands to a number parses even
		// though the raw attribute does not.
		if(FParse.TryParseFloat(resolver.ResolveDefines(element.GetAttribute(attribName)), out temp)) {
			result = temp;
			return true;
		}
		return false;
    }
    
    /// <summary>
    /// Unlike the float form this returns nothing, so callers cannot tell whether result was
    /// changed.
    /// </summary>
    public static void GetAttrib(this XmlElement element, string attribName, IResolveDefines resolver, ref bool result) {
		bool temp;
		if(FParse.TryParseBool(resolver.ResolveDefines(element.GetAttribute(attribName)), out temp)) {
			result = temp;
		}
    }

    public static bool GetAttrib(this XmlElement element, string attribName, IResolveDefines resolver, ref Vector2 result, Vector2 defaultResult) {
        return FParseUnityTypes.TryParseVector2(resolver.ResolveDefines(element.GetAttribute(attribName)), out result, defaultResult);
    }

    public static Vector2 GetAttrib(this XmlElement element, string attribName, IResolveDefines resolver, Vector2 defaultResult) {
        return FParseUnityTypes.ParseVector2(resolver.ResolveDefines(element.GetAttribute(attribName)), defaultResult);
    }
    

    public static bool GetAttrib(this XmlElement element, string attribName, IResolveDefines resolver, ref Vector3 result) {
        Vector3 temp;
        if(FParseUnityTypes.TryParseVector3(resolver.ResolveDefines(element.GetAttribute(attribName)), out temp)) {
            result = temp;
            return true;
        }
        return false;
    }

    public static bool GetAttrib(this XmlElement element, string attribName, IResolveDefines resolver, ref Vector3 result, Vector3 defaultResult) {
        return FParseUnityTypes.TryParseVector3(resolver.ResolveDefines(element.GetAttribute(attribName)), out result, defaultResult);
    }

    public static Vector3 GetAttrib(this XmlElement element, string attribName, IResolveDefines resolver, Vector3 defaultResult) {
        return FParseUnityTypes.ParseVector3(resolver.ResolveDefines(element.GetAttribute(attribName)), defaultResult);
    }
	
}
