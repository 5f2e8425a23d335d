/*
 * Extension overloads that read Vector2, Vector3 and Vector4 attributes from an XmlElement by
 * handing the attribute text to FParseUnityTypes. Each vector type has three forms. The first ref
 * form changes result only on a successful parse and reports success. The second ref form also
 * passes a default to the parser. The value form returns the parsed vector or the default.
 * XmlElement.GetAttribute returns an empty string for an absent attribute, so a missing attribute
 * reaches the parser as empty text.
 */
using System.Xml;
using UnityEngine;

public static class FXmlElementExtensionsUnityTypes {
	
    public static bool GetAttrib(this XmlElement element, string attribName, ref Vector2 result) {
        // Parsing into a temporary leaves the caller's result untouched when the text does not
        // parse.
        Vector2 temp;
        if(FParseUnityTypes.TryParseVector2(element.GetAttribute(attribName), out temp)) {
            result = temp;
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// What result holds after a failed parse is decided by TryParseVector2 together with
    /// defaultResult.
    /// </summary>
    public static bool GetAttrib(this XmlElement element, string attribName, ref Vector2 result, Vector2 defaultResult) {
        return FParseUnityTypes.TryParseVector2(element.GetAttribute(attribName), out result, defaultResult);
    }

    public static Vector2 GetAttrib(this XmlElement element, string attribName, Vector2 defaultResult) {
        return FParseUnityTypes.ParseVector2(element.GetAttribute(attribName), defaultResult);
    }
    
    
    /// <summary>
    /// Same pattern as the Vector2 form: result is written only on success, and the return value
    /// reports whether it was.
    /// </summary>
    public static bool GetAttrib(this XmlElement element, string attribName, ref Vector3 result) {
        Vector3 temp;
        if(FParseUnityTypes.TryParseVector3(element.GetAttribute(attribName), out temp)) {
            result = temp;
            return true;
        }
        return false;
    }

    public static bool GetAttrib(this XmlElement element, string attribName, ref Vector3 result, Vector3 defaultResult) {
        return FParseUnityTypes.TryParseVector3(element.GetAttribute(attribName), out result, defaultResult);
    }

    /// <summary>
    /// Returns whatever ParseVector3 produces from the text, with defaultResult supplied for text
    /// it cannot parse.
    /// </summary>
    public static Vector3 GetAttrib(this XmlElement element, string attribName, Vector3 defaultResult) {
        return FParseUnityTypes.ParseVector3(element.GetAttribute(attribName), defaultResult);
    }
    
    
    public static bool GetAttrib(this XmlElement element, string attribName, ref Vector4 result) {
        Vector4 temp;
        if(FParseUnityTypes.TryParseVector4(element.GetAttribute(attribName), out temp)) {
            result = temp;
            return true;
        }
        return false;
    }
    
    public static bool GetAttrib(this XmlElement element, string attribName, ref Vector4 result, Vector4 defaultResult) {
        return FParseUnityTypes.TryParseVector4(element.GetAttribute(attribName), out result, defaultResult);
    }

    public static Vector4 GetAttrib(this XmlElement element, string attribName, Vector4 defaultResult) {
        return FParseUnityTypes.ParseVector4(element.GetAttribute(attribName), defaultResult);
    }

}
