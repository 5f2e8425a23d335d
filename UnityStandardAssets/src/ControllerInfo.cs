/*
 * Builds a controller description from a Controller XML node. Names, a Guid and the menu and close
 * sprites are required; the controller and d-pad sprites are optional. Its elements are parsed by
 * ControllerElementInfo into an ordered list. ControllerDatabase stores the result by Guid, and
 * GetElementInfo maps an element id straight to a list slot.
 */
using System;
using System.Collections.Generic;
using System.Xml;

public class ControllerInfo {
	
	public string Name {get; protected set;}
	public string EditorName {get; protected set;}
	public Guid Guid {get; protected set;}
	public string MenuButtonSprite {get; protected set;}
	public string CloseButtonSprite {get; protected set;}
	public string ControllerSprite {get; protected set;}
	public string DPadSprite {get; protected set;}
	public List<ControllerElementInfo> ControllerElements {get; protected set;}
	
	private ControllerInfo() {
	}

	/// <summary>
	/// Relies on each element id equalling its list index, which CreateFromXML enforces. Negative
	/// or out-of-range ids give null, and the ID check also returns null if the two ever differ.
	/// </summary>
	public ControllerElementInfo GetElementInfo(int elementID) {
		if(elementID < 0) {
			return null;
		}
		if(elementID >= ControllerElements.Count) {
			return null;
		}
		ControllerElementInfo result = ControllerElements[elementID];
		if(result.ID != elementID) {
			return null;
		}
		return result;
	}
	
	// Creates a ControllerInfo and its elements from an xml node
	// Returns null on failure
	public static ControllerInfo CreateFromXML(XmlNode node) {
		XmlElement rootElement = node as XmlElement;
		if(rootElement == null) {
			return null;
		}

		if(rootElement.Name != "Controller") {
			return null;
		}

		string name = rootElement.GetAttrib("Name", string.Empty);
		if(string.IsNullOrEmpty(name)) {
			return null;
		}


		string editorName = rootElement.GetAttrib("EditorName", string.Empty);
		if(string.IsNullOrEmpty(editorName)) {
			return null;
		}

		string guidStr = rootElement.GetAttrib("Guid", string.Empty);
		if(string.IsNullOrEmpty(guidStr)) {
			return null;
		}
		// The Guid constructor throws FormatException on a malformed string rather than returning
		// null.
		Guid guid = new Guid(guidStr);


		string menuButtonSprite = rootElement.GetAttrib("MenuButtonSprite", string.Empty);
		if(string.IsNullOrEmpty(menuButtonSprite)) {
			return null;
		}


		string closeButtonSprite = rootElement.GetAttrib("CloseButtonSprite", string.Empty);
		if(string.IsNullOrEmpty(closeButtonSprite)) {
			return null;
		}

		string controllerSprite = rootElement.GetAttrib("ControllerSprite", string.Empty);
		// These two are optional and may come back empty.
		string dpadSprite = rootElement.GetAttrib("DPadSprite", string.Empty);

		// Gather Up The Elements
		List<ControllerElementInfo> controllerElements = new List<ControllerElementInfo>();
		// Every child node must parse as an Element; any other node, such as an XML comment, makes
		// the whole controller fail.
		foreach(XmlNode childNode in rootElement.ChildNodes) {
			ControllerElementInfo elementInfo = ControllerElementInfo.CreateFromXML(childNode);
			if(elementInfo == null) {
				return null;
			}

			// Ids must run 0, 1, 2 in document order. For example, an element with ID 2 in the
			// second position fails.
			if(elementInfo.ID != controllerElements.Count) {
				return null;
			}

			controllerElements.Add(elementInfo);
		}
		
		return new ControllerInfo(){Name = name, EditorName = editorName, Guid = guid, MenuButtonSprite = menuButtonSprite, CloseButtonSprite = closeButtonSprite, ControllerSprite = controllerSprite, DPadSprite = dpadSprite, ControllerElements = controllerElements};
	}
}
