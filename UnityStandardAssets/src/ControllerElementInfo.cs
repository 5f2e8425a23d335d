/*
 * Parses one Element node of a controller description into a read-only record of id, name, type,
 * glyphs and optional prompt sprite names. ControllerInfo.CreateFromXML calls this for each child
 * node and treats a null result as failure of the whole controller.
 */
using System.Xml;
using Rewired;

public class ControllerElementInfo {
	
	public int ID {get; protected set;}
	public string Name {get; protected set;}
	public ControllerElementType Type {get; protected set;}
	public string Glyph {get; protected set;}
	public string SmallGlyph {get; protected set;}
	public string PromptSprite {get; protected set;}
	public string SecondaryPromptSprite {get; protected set;}
	
	
	private ControllerElementInfo() {
	}
	
	// Creates A ControllerElementInfo from an xml node
	// Returns null on failure
	public static ControllerElementInfo CreateFromXML(XmlNode node) {
		XmlElement rootElement = node as XmlElement;
		if(rootElement == null) {
			return null;
		}
		
		if(rootElement.Name != "Element") {
			return null;
		}

		// A missing ID falls to the default -1 and fails, so ids must be zero or more.
		int id = rootElement.GetAttrib("ID", -1);
		if(id < 0) {
			return null;
		}
		
		string name = rootElement.GetAttrib("Name", string.Empty);
		if(string.IsNullOrEmpty(name)) {
			return null;
		}
		
		string elementType = rootElement.GetAttrib("Type", string.Empty);
		if(string.IsNullOrEmpty(elementType)) {
			return null;
		}
		ControllerElementType type = default(ControllerElementType);
		// Type must parse as a ControllerElementType name; anything else rejects the element.
		if(!FEnum.TryParse(elementType, ref type)) {
			return null;
		}

		// DefaultGlyph is the fallback passed in, but an empty result still rejects the element.
		string glyph = rootElement.GetAttrib("Glyph", ControllerDatabase.DefaultGlyph);
		if(string.IsNullOrEmpty(glyph)) {
			return null;
		}

		// SmallGlyph is optional
		string smallGlyph = rootElement.GetAttrib("SmallGlyph", (string)null);
		// Example: Glyph="A.png" with no SmallGlyph gives SmallGlyph "A.png".
		if(string.IsNullOrEmpty(smallGlyph)) {
			smallGlyph = glyph;
		}
		
		// Prompt Sprite is Optional
		string promptSprite = rootElement.GetAttrib("PromptSprite", (string)null);
		
		// Secondary Prompt Sprite is Optional
		string secondaryPromptSprite = rootElement.GetAttrib("SecondaryPromptSprite", (string)null);

		return new ControllerElementInfo(){ID = id, Name = name, Type = type, Glyph = glyph, SmallGlyph = smallGlyph, PromptSprite = promptSprite, SecondaryPromptSprite = secondaryPromptSprite};
	}
}
