using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using UnityEngine;

/// <summary>
/// Engine-side helpers shared by the framework and the game: asset and prefab loading (through
/// FAssetBundleManager, so Resources first and then asset bundles), the persistent data folder,
/// small vector and colour helpers, and the native cursor calls.
/// </summary>
public static class FUtil
{
	public const float Epsilon = 0.0001f;

	public static readonly Vector3 Vec3Epsilon = new Vector3(Epsilon, Epsilon, Epsilon);

	// Marks a vector that has no meaningful value.
	public static readonly Vector3 Vec3Min = new Vector3(float.MinValue, float.MinValue, float.MinValue);

	public static readonly Color TransparentBlack = new Color(0f, 0f, 0f, 0f);

	#region Persistent data

	private static string sPersistentDataPathStem;

	/// <summary>
	/// The engine's persistent data folder, or the folder named by the stem under it once
	/// SetPersistentDataPathStem has been called.
	/// </summary>
	public static string PersistentDataPath
	{
		get
		{
			if (string.IsNullOrEmpty(sPersistentDataPathStem))
			{
				return Application.persistentDataPath;
			}
			return Path.Combine(Application.persistentDataPath, sPersistentDataPathStem);
		}
	}

	/// <summary>
	/// Moves the persistent data into the sub folder named stem (created if missing), so several
	/// data sets can live side by side.
	/// </summary>
	public static void SetPersistentDataPathStem(string stem)
	{
		sPersistentDataPathStem = stem;
		if (!string.IsNullOrEmpty(stem))
		{
			Directory.CreateDirectory(PersistentDataPath);
		}
	}

	/// <summary>
	/// The whole file, or null when it is missing or cannot be read. Files other programs still
	/// have open for writing (logs) can be read.
	/// </summary>
	public static byte[] ReadAllBytes(string path)
	{
		try
		{
			using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
			{
				byte[] data = new byte[stream.Length];
				int read = 0;
				while (read < data.Length)
				{
					int count = stream.Read(data, read, data.Length - read);
					if (count <= 0)
					{
						break;
					}
					read += count;
				}
				return data;
			}
		}
		catch (IOException)
		{
			return null;
		}
		catch (UnauthorizedAccessException)
		{
			return null;
		}
	}

	#endregion

	#region Assets

	public static GameObject LoadPrefab(string path)
	{
		return FAssetBundleManager.Get<GameObject>(path);
	}

	/// <summary>
	/// A new instance of the prefab at the given position, turned by rotation on top of the prefab's
	/// own rotation, or null when there is no such prefab.
	/// </summary>
	public static GameObject ClonePrefab(string path, Vector3 position, Quaternion rotation)
	{
		GameObject prefab = LoadPrefab(path);
		if (prefab == null)
		{
			Debug.LogError("FUtil.ClonePrefab: no prefab " + path);
			return null;
		}
		return prefab.Clone(position, rotation);
	}

	public static GameObject ClonePrefab(string path, Vector3 position = default(Vector3))
	{
		GameObject prefab = LoadPrefab(path);
		if (prefab == null)
		{
			Debug.LogError("FUtil.ClonePrefab: no prefab " + path);
			return null;
		}
		return prefab.Clone(position);
	}

	/// <summary>
	/// Like ClonePrefab, but the instance keeps the position and rotation stored in the prefab.
	/// </summary>
	public static GameObject ClonePrefabUsePrefabPos(string path)
	{
		GameObject prefab = LoadPrefab(path);
		if (prefab == null)
		{
			Debug.LogError("FUtil.ClonePrefabUsePrefabPos: no prefab " + path);
			return null;
		}
		return prefab.Clone(prefab.transform.position);
	}

	/// <summary>
	/// The text of the text asset at path, or null when there is none.
	/// </summary>
	public static string LoadTextAsset(string path)
	{
		TextAsset asset = FAssetBundleManager.Get<TextAsset>(path);
		if (asset == null)
		{
			return null;
		}
		return asset.text;
	}

	/// <summary>
	/// The root element of the XML text asset at path, or null (logged) when the asset is missing
	/// or is not valid XML. Elements carry their line numbers (FXmlElement).
	/// </summary>
	public static XmlElement LoadXmlAsset(string path)
	{
		string text = LoadTextAsset(path);
		if (text == null)
		{
			Debug.LogError("FUtil.LoadXmlAsset: no xml asset " + path);
			return null;
		}
		return ParseXml(text, path);
	}

	/// <summary>
	/// As LoadXmlAsset, and sets hash to the SHA-1 of the asset's text (null when it is missing).
	/// </summary>
	public static XmlElement LoadXmlAsset(string path, ref byte[] hash)
	{
		string text = LoadTextAsset(path);
		if (text == null)
		{
			Debug.LogError("FUtil.LoadXmlAsset: no xml asset " + path);
			hash = null;
			return null;
		}
		hash = FCoreUtil.SHA1Hash(text);
		return ParseXml(text, path);
	}

	public static XmlElement ParseXmlAsset(TextAsset textAsset)
	{
		if (textAsset == null)
		{
			return null;
		}
		return ParseXml(textAsset.text, textAsset.name);
	}

	private static XmlElement ParseXml(string text, string sourceName)
	{
		try
		{
			FXmlDocument doc = new FXmlDocument();
			using (XmlReader reader = XmlReader.Create(new StringReader(text)))
			{
				doc.Load(reader);
			}
			return doc.DocumentElement;
		}
		catch (XmlException e)
		{
			Debug.LogError("FUtil: bad xml in " + sourceName + ": " + e.Message);
			return null;
		}
	}

	public static void UnloadUnusedAssets()
	{
		Resources.UnloadUnusedAssets();
	}

	public static void GCCollect()
	{
		GC.Collect();
	}

	#endregion

	#region GameObjects and materials

	public static T GetOrCreateComponent<T>(this GameObject gameObject) where T : Component
	{
		T component = gameObject.GetComponent<T>();
		if (component == null)
		{
			component = gameObject.AddComponent<T>();
		}
		return component;
	}

	/// <summary>
	/// The first bone with the given name, or null.
	/// </summary>
	public static Transform FindBone(string name, Transform[] bones)
	{
		if (bones == null)
		{
			return null;
		}
		for (int i = 0; i < bones.Length; i++)
		{
			if (bones[i] != null && bones[i].name == name)
			{
				return bones[i];
			}
		}
		return null;
	}

	/// <summary>
	/// The first transform named name, searching root and then its children depth first, or null.
	/// </summary>
	public static Transform FindBoneRecursive(string name, Transform root)
	{
		if (root == null)
		{
			return null;
		}
		if (root.name == name)
		{
			return root;
		}
		for (int i = 0; i < root.childCount; i++)
		{
			Transform found = FindBoneRecursive(name, root.GetChild(i));
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	/// <summary>
	/// Sets the colour only on a material that has that property.
	/// </summary>
	public static void SafeSetColor(Material material, string name, Color color)
	{
		if (material != null && material.HasProperty(name))
		{
			material.SetColor(name, color);
		}
	}

	public static void SafeSetFloat(Material material, string name, float value)
	{
		if (material != null && material.HasProperty(name))
		{
			material.SetFloat(name, value);
		}
	}

	/// <summary>
	/// The nearest hit along the ray that is not a trigger collider.
	/// </summary>
	public static bool RaycastWithoutTriggers(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask)
	{
		hit = default(RaycastHit);
		bool found = false;
		RaycastHit[] hits = Physics.RaycastAll(new Ray(origin, direction), maxDistance, layerMask);
		for (int i = 0; i < hits.Length; i++)
		{
			if (hits[i].collider != null && hits[i].collider.isTrigger)
			{
				continue;
			}
			if (!found || hits[i].distance < hit.distance)
			{
				hit = hits[i];
				found = true;
			}
		}
		return found;
	}

	/// <summary>
	/// The point on screen with (0,0) at the centre of the camera's view and ±1 at its edges.
	/// </summary>
	public static Vector3 WorldToCenteredViewportPoint(Camera camera, Vector3 position)
	{
		Vector3 viewport = camera.WorldToViewportPoint(position);
		viewport.x = viewport.x * 2f - 1f;
		viewport.y = viewport.y * 2f - 1f;
		return viewport;
	}

	#endregion

	#region Data

	/// <summary>
	/// The named property read as a bool, or val when it is missing or not a bool.
	/// </summary>
	public static bool Get(IDictionary<string, string> properties, string name, bool val)
	{
		string text;
		if (properties == null || !properties.TryGetValue(name, out text))
		{
			return val;
		}
		bool result;
		if (!text.TryParseBool(out result, val))
		{
			return val;
		}
		return result;
	}

	/// <summary>
	/// "rrggbb" or "rrggbbaa", with or without a leading '#'. Text that is not hex gives white.
	/// </summary>
	public static Color ColorFromHex(string hex)
	{
		Color color;
		if (hex != null && !hex.StartsWith("#"))
		{
			hex = "#" + hex;
		}
		if (hex != null && ColorUtility.TryParseHtmlString(hex, out color))
		{
			return color;
		}
		return Color.white;
	}

	/// <summary>
	/// The colour written in hex; the colour it is called on is not used.
	/// </summary>
	public static Color FromHex(this Color color, string hex)
	{
		return ColorFromHex(hex);
	}

	public static bool Equal(Color32 a, Color32 b)
	{
		return a.r == b.r && a.g == b.g && a.b == b.b && a.a == b.a;
	}

	#endregion

	#region Vectors

	public static bool Approximately(this Vector2 a, Vector2 b)
	{
		return Mathf.Approximately(a.x, b.x) && Mathf.Approximately(a.y, b.y);
	}

	public static bool Approximately(Vector3 a, Vector3 b)
	{
		return Mathf.Approximately(a.x, b.x) && Mathf.Approximately(a.y, b.y) && Mathf.Approximately(a.z, b.z);
	}

	/// <summary>
	/// Each component within Epsilon.
	/// </summary>
	public static bool EpsilonEqual(Vector3 a, Vector3 b)
	{
		return Mathf.Abs(a.x - b.x) <= Epsilon && Mathf.Abs(a.y - b.y) <= Epsilon && Mathf.Abs(a.z - b.z) <= Epsilon;
	}

	public static float sqrMagnitudeXZ(this Vector3 v)
	{
		return v.x * v.x + v.z * v.z;
	}

	public static float magnitudeXZ(this Vector3 v)
	{
		return Mathf.Sqrt(v.x * v.x + v.z * v.z);
	}

	/// <summary>
	/// v rotated counter-clockwise.
	/// </summary>
	public static Vector2 RotateRadians(Vector2 v, float radians)
	{
		float sin = Mathf.Sin(radians);
		float cos = Mathf.Cos(radians);
		return new Vector2(v.x * cos - v.y * sin, v.x * sin + v.y * cos);
	}

	public static Vector2 RangeVector2(FRandom random, Vector2 min, Vector2 max)
	{
		return new Vector2(random.RangeFloat(min.x, max.x), random.RangeFloat(min.y, max.y));
	}

	/// <summary>
	/// Which side of a unit facing forward something moving along incoming (from its source to the
	/// unit, in the XZ plane) arrives at: Front when it comes from ahead, Back from behind, Left or
	/// Right from the sides.
	/// </summary>
	public static Cardinal IncomingDirection2D(Vector3 incoming, Vector3 forward)
	{
		Vector2 dir = new Vector2(incoming.x, incoming.z);
		Vector2 ahead = new Vector2(forward.x, forward.z);
		Vector2 right = new Vector2(forward.z, -forward.x);
		float alongAhead = Vector2.Dot(dir, ahead);
		float alongRight = Vector2.Dot(dir, right);
		if (Mathf.Abs(alongAhead) >= Mathf.Abs(alongRight))
		{
			return alongAhead <= 0f ? Cardinal.Front : Cardinal.Back;
		}
		return alongRight > 0f ? Cardinal.Left : Cardinal.Right;
	}

	/// <summary>
	/// Whether the segment from start to end touches the box with the corners a and b (in either
	/// order). hit is set to the first point of contact.
	/// </summary>
	public static bool IntersectLineAABB(Vector2 start, Vector2 end, Vector2 a, Vector2 b, ref Vector2 hit)
	{
		Vector2 boxMin = Vector2.Min(a, b);
		Vector2 boxMax = Vector2.Max(a, b);
		Vector2 delta = end - start;
		float tMin = 0f;
		float tMax = 1f;
		for (int axis = 0; axis < 2; axis++)
		{
			float origin = start[axis];
			float d = delta[axis];
			if (Mathf.Abs(d) < Epsilon)
			{
				if (origin < boxMin[axis] || origin > boxMax[axis])
				{
					return false;
				}
				continue;
			}
			float t1 = (boxMin[axis] - origin) / d;
			float t2 = (boxMax[axis] - origin) / d;
			if (t1 > t2)
			{
				float temp = t1;
				t1 = t2;
				t2 = temp;
			}
			tMin = Mathf.Max(tMin, t1);
			tMax = Mathf.Min(tMax, t2);
			if (tMin > tMax)
			{
				return false;
			}
		}
		hit = start + delta * tMin;
		return true;
	}

	#endregion

	#region Mouse and cursor

	private static float sForceAspectMin;
	private static float sForceAspectMax;

	/// <summary>
	/// Keeps the picture between the two width/height ratios: a wider screen is pillarboxed and a
	/// taller one letterboxed, and mousePosition is then measured from the picture's corner.
	/// </summary>
	public static void SetupForceAspect(float minAspect, float maxAspect)
	{
		sForceAspectMin = minAspect;
		sForceAspectMax = maxAspect;
	}

	/// <summary>
	/// The engine's mouse position in pixels, measured from the lower left of the picture.
	/// </summary>
	public static Vector3 mousePosition
	{
		get
		{
			Vector3 position = Input.mousePosition;
			float width = Screen.width;
			float height = Screen.height;
			if (width <= 0f || height <= 0f)
			{
				return position;
			}
			float aspect = width / height;
			if (sForceAspectMax > 0f && aspect > sForceAspectMax)
			{
				position.x -= (width - height * sForceAspectMax) * 0.5f;
			}
			else if (sForceAspectMin > 0f && aspect < sForceAspectMin)
			{
				position.y -= (height - width / sForceAspectMin) * 0.5f;
			}
			return position;
		}
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct RECT
	{
		public int Left;
		public int Top;
		public int Right;
		public int Bottom;
	}

	// The window system's cursor clip. This build has no window system to ask, so the clip is
	// kept here: it starts as the whole screen and holds what was last set.
	private static RECT sCursorClip = new RECT { Right = Screen.width, Bottom = Screen.height };

	public static bool ClipCursor(ref RECT rect)
	{
		sCursorClip = rect;
		return true;
	}

	public static bool GetClipCursor(ref RECT rect)
	{
		rect = sCursorClip;
		return true;
	}

	// The client area of the game's window, which here is the screen.
	public static void BXP_GetClientRect(ref int left, ref int right, ref int bottom, ref int top)
	{
		left = 0;
		top = 0;
		right = Screen.width;
		bottom = Screen.height;
	}

	#endregion
}
