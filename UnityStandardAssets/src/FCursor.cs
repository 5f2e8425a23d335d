using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// Keeps named cursors loaded from XML and tracks which one is set.
/// </summary>
public static class FCursor {
	
	public class FCursorEntry {
		public string Name;
		public Texture2D Texture;
		public Vector2 Hotspot = Vector2.zero;

		public FCursorEntry(string name, Texture2D texture, Vector2 hotspot) {
			Name = name;
			Texture = texture;
			Hotspot = hotspot;
		}

		public FCursorEntry() {
		}

		public bool LoadXml(XmlElement root) {
			if(root == null) {
				return false;
			}

			// Name and Texture attributes are required; the hotspot keeps its zero default when
			// absent.
			Name = root.GetAttrib("Name");
			if(string.IsNullOrEmpty(Name)) {
				return false;
			}

			string textureName = root.GetAttrib("Texture");
			if(string.IsNullOrEmpty(textureName)) {
				return false;
			}			
			
			// The texture must already be available from the asset bundle manager, otherwise the
			// entry is rejected.
			Texture = FAssetBundleManager.Get<Texture2D>(textureName);
			if(Texture == null) {
				return false;
			}
			
			Hotspot = root.GetAttrib("Hotspot", Hotspot);

			return true;
		}

		public static FCursorEntry CreateFromXml(XmlElement root) {
			FCursorEntry result = new FCursorEntry();
			if(!result.LoadXml(root)) {
				return null;
			}
			return result;
		}
		
		public void SetActive() {
			// Skips the SetCursor call when this entry is already current, but visibility is not
			// refreshed in that case.
			if(CurrentEntry == this) {
				return;
			}
			Cursor.SetCursor(Texture, Hotspot, CursorMode.Auto);
			CurrentEntry = this;
			// Visible unless cursor hiding in gamepad mode is on and gamepad mode is active.
			FCursor.SetVisible(!FConfigCore.HideCursorInGamepadMode || !FInputManager.GamepadMode);
		}	

	}

	static Dictionary<string, FCursorEntry> mCursors = new Dictionary<string, FCursorEntry>();

	public static FCursorEntry DefaultEntry {get; private set;}
	public static FCursorEntry CurrentEntry {get; private set;}
	
	public static bool IsVisible {
		get { return Cursor.visible; }
	}

	public static void Init(string filename) {
		XmlElement root = FUtil.LoadXmlAsset(filename);
		if(root == null) {
			return;
		}

		// Repeated names overwrite earlier entries; bad entries are dropped without failing Init.
		foreach(var ele in root.Elements()) {
			if(ele.Name == "Cursor") {
				var entry = FCursorEntry.CreateFromXml(ele);
				if(entry != null) {
					mCursors[entry.Name] = entry;
				}
			}
		}

		// Pull out the default
		DefaultEntry = GetEntry("Default");
	
		// Hide The Eclipse Cursor
		Cursor.visible = false;
	}

	public static void SetVisible(bool visible) {
		Cursor.visible = visible;
	}

	/// <summary>
	/// Called when input switches between mouse and gamepad.
	/// </summary>
	public static void OnInputModeChanged(bool gamepad) {
		if(gamepad && FConfigCore.HideCursorInGamepadMode) {
			// The cursor hotspot is where the cursor is focused, even if it's not visible.  So it's important to remove the
			// cursor when it's not visible, or the hard coded position is where the mouse is focused.
			SetVisible(false);
		} else {
			// Revert to the current, or default if current isn't set for some reason, cursor.  
			var cursor = (CurrentEntry != null) ? CurrentEntry : DefaultEntry;
			// If neither current nor default exists, visibility is left unchanged.
			if(cursor != null) {
				cursor.SetActive();
				SetVisible(true);
			}
		}
	}

	public static FCursorEntry GetEntry(string name) {
		return mCursors.Get(name, null);
	}

	/// <summary>
	/// Unknown names fall back to the default cursor.
	/// </summary>
	public static void SetCursor(string name) {
		FCursorEntry entry = GetEntry(name);
		if(entry == null) {
			SetDefault();
		} else {
			entry.SetActive();
		}
	}

	public static void SetDefault() {
		if(DefaultEntry == null) {
			return;
		}
		DefaultEntry.SetActive();
	}

}
