/*
 * Loads controller descriptions, keyboard-and-mouse action aliases and prompt sprites from one XML
 * asset, then answers lookups over them. InitializeFromXML hands each Controller child to
 * ControllerInfo.CreateFromXML, which builds its ControllerElementInfo entries. It then loads a
 * Sprite from Resources for every prompt sprite name those elements mention. Callers use
 * GetControllerInfoFromGuid, typically with the guid Rewired reports for the last active
 * controller, and GetPromptSprite with an element's sprite name. Lookups only return data after a
 * successful initialize.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Rewired;
using UnityEngine;

public class ControllerDatabase {

	// Actual Controllers
	public List<ControllerInfo> mControllers = new List<ControllerInfo>();
	/// <summary>
	/// Indexes the same ControllerInfo objects as mControllers, keyed by Guid. InitializeFromXML
	/// keeps the two in step and rejects a second controller whose Guid is already used.
	/// </summary>
	public Dictionary<Guid, ControllerInfo> mControllersByGuid = new Dictionary<Guid, ControllerInfo>();

	// Sprites
	public Dictionary<string, Sprite> mPromptSprites = new Dictionary<string, Sprite>();

	// Keyboard and Mouse Aliases
	public Dictionary<int, string> mActionToGlyphAlias = new Dictionary<int, string>();
	public Dictionary<int, string> mActionToLocStringAlias = new Dictionary<int, string>();	
	public Dictionary<int, string> mActionToHotkeyAlias = new Dictionary<int, string>();

	public const string DefaultGlyph = @"BlackSquare.png";
	public const string DefaultPromptSpriteName = "BlackSquare_PromptSprite";
	public const string DefaultMenuButtonSprite = "ButtonMenu.png";
	public const string DefaultCloseButtonSprite = "ButtonClose.png";

	public Sprite DefaultPromptSprite {get; protected set;}

	// Returns the Prompt Sprite, or null if not found
	public Sprite GetPromptSprite(string promptSpriteName) {
		if(string.IsNullOrEmpty(promptSpriteName)) {
			return null;
		}
		Sprite sprite = null;
		// Absent names, including prompt sprites whose Resources load failed, yield null rather
		// than throwing.
		if(!mPromptSprites.TryGetValue(promptSpriteName, out sprite)) {
			return null;
		}
		return sprite;
	}
	
	// Helper Methods
	// Use these with the guid of the input device that tells you the last input mode
	// Rewired.ReInput.controllers.GetLastActiveControllerTypeAndGuid(out lastInputType, out lastGuid);
	public ControllerInfo GetControllerInfoFromGuid(Guid g) {
		ControllerInfo result = null;
		if(!mControllersByGuid.TryGetValue(g, out result)) {
			result = null;
		}
		return result;
	}
	
	
	/// <summary>
	/// Leaves the three alias dictionaries untouched.
	/// </summary>
	void Clear() {
		mControllers.Clear();
		mControllersByGuid.Clear();
		mPromptSprites.Clear();
	}
	
	// Initializes the Database from XML
	// Returns true on success, false on failure
	public bool InitializeFromXML(string xmlFilePath) {
		// Clearing comes first, so a failed load of an unreadable file leaves controllers and
		// sprites empty. A failure partway through keeps the controllers added before the failing
		// node.
		Clear();
		
		XmlElement rootElement = FUtil.LoadXmlAsset(xmlFilePath);
		if(rootElement == null) {
			return false;
		}
		
		if(rootElement.Name != "ControllerDatabase") {
			return false;
		}

		foreach(XmlNode childNode in rootElement.ChildNodes) {
			// Top-level children with other names are ignored. Inside KeyboardAndMouseAliases,
			// however, any child not named Alias fails the whole load.
			if(childNode.Name == "Controller") {
				// Create the ControllerInfo
				ControllerInfo info = ControllerInfo.CreateFromXML(childNode);
				if(info == null) {
					return false;
				}
				if(mControllersByGuid.ContainsKey(info.Guid)) {
					return false;
				}
				mControllers.Add(info);
				mControllersByGuid.Add(info.Guid, info);
			} else if(childNode.Name == "KeyboardAndMouseAliases") {
				foreach(XmlNode aliasNode in childNode.ChildNodes) {
					if(aliasNode.Name != "Alias") {
						return false;
					}
					
					XmlElement aliasElement = aliasNode as XmlElement;
					if(aliasElement == null) {
						return false;
					}
					
					// Get the Action
					string action = aliasElement.GetAttrib("RewiredAction", (string)null);
					// An alias whose action is blank or unknown to Rewired (id -1) is skipped
					// without failing. Glyph, LocString and Hotkey are each stored only when
					// non-empty.
					if(!string.IsNullOrEmpty(action)) {
						// Find the action id
						int actionID = ReInput.mapping.GetActionId(action);
						if(actionID != -1) {
							string glyph = aliasElement.GetAttrib("Glyph", (string)null);
							if(!string.IsNullOrEmpty(glyph)) {
								mActionToGlyphAlias[actionID] = glyph;
							}

							string locString = aliasElement.GetAttrib("LocString", (string)null);
							if(!string.IsNullOrEmpty(locString)) {
								mActionToLocStringAlias[actionID] = locString;
							}

							string hotkeyStr = aliasElement.GetAttrib("Hotkey", (string)null);
							if(!string.IsNullOrEmpty(hotkeyStr)) {
								mActionToHotkeyAlias[actionID] = hotkeyStr;
							}
						}
					}
				}
			}
		}

		// The default prompt sprite is loaded before the controller sprites, so it is present even
		// when no element names it.
		if(!mPromptSprites.ContainsKey(DefaultPromptSpriteName)) {
			Sprite sprite = Resources.Load<Sprite>(string.Format("Sprites/PromptSprites/{0}", DefaultPromptSpriteName));
			if(sprite != null) {
				mPromptSprites.Add(DefaultPromptSpriteName, sprite);
			}
		}

		// Load The Prompt Sprite Info
		foreach(ControllerInfo info in mControllers) {
			foreach(ControllerElementInfo eleInfo in info.ControllerElements) {
				// Primary and secondary names share the Resources path
				// Sprites/PromptSprites/<name>. The ContainsKey checks load each distinct name
				// once across all controllers.
				if(!string.IsNullOrEmpty(eleInfo.PromptSprite) && !mPromptSprites.ContainsKey(eleInfo.PromptSprite)) {
					Sprite sprite = Resources.Load<Sprite>(string.Format("Sprites/PromptSprites/{0}", eleInfo.PromptSprite));
					if(sprite != null) {
						mPromptSprites.Add(eleInfo.PromptSprite, sprite);
					}
				}

				if(!string.IsNullOrEmpty(eleInfo.SecondaryPromptSprite) && !mPromptSprites.ContainsKey(eleInfo.SecondaryPromptSprite)) {
					Sprite sprite = Resources.Load<Sprite>(string.Format("Sprites/PromptSprites/{0}", eleInfo.SecondaryPromptSprite));
					if(sprite != null) {
						mPromptSprites.Add(eleInfo.SecondaryPromptSprite, sprite);
					}
				}
			}
		}
		
		return true;
	}

	
}
