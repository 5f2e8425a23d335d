// Stand-in for the Unity engine: Resources, assets read from the Resources folders on disk.
// The folders searched, in this order: each folder listed in the environment variable
// VALVAVIA_RESOURCES (separated by ':'), then AppContext.BaseDirectory/Resources (the build copies
// ValvaVia/Resources and UnityStandardAssets/Resources there). Paths are given without
// extension and matched without regard to case, as in the engine.
// - TextAsset: a file .txt .xml .bytes .json .csv .htm .html .yaml .fnt (text and bytes).
// - GameObject (or a component type): a prefab, the text file <path>.prefab (see PrefabReader);
//   the loaded prefab is a template outside the scene, and Instantiate clones it.
// - Art and other assets (Texture2D, Sprite, AudioClip, Font, Material, VideoClip...): a blank
//   placeholder of the asked type, only when a file of that name exists (e.g. X.png); a Texture2D
//   (and a Sprite's texture) takes its size from a PNG/JPEG header.
// - Timeline.TimelineAsset: read from its .playable text (see Timeline/TimelineAsset.cs).
// - Otherwise null, as the engine returns null for a missing asset.
// The same path and type give the same object each time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public sealed class Resources
	{
		static readonly string[] sTextExtensions = { ".txt", ".xml", ".bytes", ".json", ".csv", ".htm", ".html", ".yaml", ".fnt" };

		// Extension -> the type an untyped Load gives (first type that exists).
		static readonly Dictionary<string, string[]> sTypeOfExtension = new Dictionary<string, string[]>
		{
			{ ".png", new[] { "UnityEngine.Texture2D" } }, { ".jpg", new[] { "UnityEngine.Texture2D" } }, { ".jpeg", new[] { "UnityEngine.Texture2D" } },
			{ ".tga", new[] { "UnityEngine.Texture2D" } }, { ".psd", new[] { "UnityEngine.Texture2D" } }, { ".bmp", new[] { "UnityEngine.Texture2D" } },
			{ ".gif", new[] { "UnityEngine.Texture2D" } }, { ".tif", new[] { "UnityEngine.Texture2D" } }, { ".exr", new[] { "UnityEngine.Texture2D" } },
			{ ".wav", new[] { "UnityEngine.AudioClip" } }, { ".ogg", new[] { "UnityEngine.AudioClip" } }, { ".mp3", new[] { "UnityEngine.AudioClip" } },
			{ ".aif", new[] { "UnityEngine.AudioClip" } }, { ".aiff", new[] { "UnityEngine.AudioClip" } },
			{ ".mat", new[] { "UnityEngine.Material" } }, { ".shader", new[] { "UnityEngine.Shader" } },
			{ ".ttf", new[] { "UnityEngine.Font" } }, { ".otf", new[] { "UnityEngine.Font" } }, { ".fontsettings", new[] { "UnityEngine.Font" } },
			{ ".mp4", new[] { "UnityEngine.Video.VideoClip" } }, { ".webm", new[] { "UnityEngine.Video.VideoClip" } }, { ".mov", new[] { "UnityEngine.Video.VideoClip" } },
			{ ".playable", new[] { "UnityEngine.Timeline.TimelineAsset" } },
			{ ".anim", new[] { "UnityEngine.AnimationClip" } },
			{ ".controller", new[] { "UnityEngine.RuntimeAnimatorController" } },
		};

		static Dictionary<string, List<string>> sIndex;      // lower-case path without extension -> files
		static List<string> sSortedKeys;
		static readonly Dictionary<string, Object> sCache = new Dictionary<string, Object>();

		internal static void Reset()
		{
			sIndex = null;
			sSortedKeys = null;
			sCache.Clear();
		}

		internal static IEnumerable<string> Roots()
		{
			string env = Environment.GetEnvironmentVariable("VALVAVIA_RESOURCES");
			if (!string.IsNullOrEmpty(env))
				foreach (string dir in env.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries)) yield return dir;
			yield return Path.Combine(AppContext.BaseDirectory, "Resources");
		}

		static Dictionary<string, List<string>> Index
		{
			get
			{
				if (sIndex != null) return sIndex;
				Dictionary<string, List<string>> index = new Dictionary<string, List<string>>();
				foreach (string root in Roots())
				{
					if (!Directory.Exists(root)) continue;
					string full = Path.GetFullPath(root);
					foreach (string file in Directory.EnumerateFiles(full, "*", SearchOption.AllDirectories))
					{
						if (file.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) continue;
						string rel = file.Substring(full.Length).TrimStart(Path.DirectorySeparatorChar, '/').Replace(Path.DirectorySeparatorChar, '/');
						string ext = Path.GetExtension(rel);
						string key = rel.Substring(0, rel.Length - ext.Length).ToLowerInvariant();
						List<string> list;
						if (!index.TryGetValue(key, out list)) index[key] = list = new List<string>();
						list.Add(file);
					}
				}
				sSortedKeys = index.Keys.OrderBy(k => k, StringComparer.Ordinal).ToList();
				sIndex = index;
				return index;
			}
		}

		static string Key(string path) { return (path ?? "").Replace('\\', '/').Trim('/').ToLowerInvariant(); }

		static bool IsText(string file) { return sTextExtensions.Contains(Path.GetExtension(file).ToLowerInvariant()); }
		static bool IsPrefab(string file) { return Path.GetExtension(file).ToLowerInvariant() == ".prefab"; }

		static Type FindEngineType(string fullName) { return typeof(Object).Assembly.GetType(fullName); }

		// The asset of a file as the given type, or null when the file cannot be one.
		static Object LoadFile(string file, Type type)
		{
			bool wantsComponent = typeof(Component).IsAssignableFrom(type);
			Type concrete = null;
			if (IsPrefab(file))
			{
				if (type.IsAssignableFrom(typeof(GameObject))) concrete = typeof(GameObject);
				else if (!wantsComponent) return null;
			}
			else if (IsText(file))
			{
				if (!type.IsAssignableFrom(typeof(TextAsset))) return null;
				concrete = typeof(TextAsset);
			}
			else
			{
				if (wantsComponent || type == typeof(GameObject)) return null;
				if (!type.IsAbstract && type != typeof(Object) && type != typeof(TextAsset)) concrete = type;
				else
				{
					string[] names;
					if (!sTypeOfExtension.TryGetValue(Path.GetExtension(file).ToLowerInvariant(), out names)) return null;
					foreach (string n in names)
					{
						Type t = FindEngineType(n);
						if (t != null && !t.IsAbstract && type.IsAssignableFrom(t)) { concrete = t; break; }
					}
					if (concrete == null) return null;
				}
			}

			string cacheKey = file + "|" + (concrete ?? typeof(GameObject)).FullName;
			Object asset;
			if (!sCache.TryGetValue(cacheKey, out asset) || asset == null)
			{
				asset = Create(file, concrete ?? typeof(GameObject));
				if (asset == null) return null;
				sCache[cacheKey] = asset;
			}
			if (wantsComponent)
			{
				GameObject go = asset as GameObject;
				return go != null ? go.GetComponent(type) : null;
			}
			return asset;
		}

		static Object Create(string file, Type type)
		{
			string name = Path.GetFileNameWithoutExtension(file);
			Object asset;
			if (type == typeof(GameObject)) return PrefabReader.LoadPrefab(file);
			if (type == typeof(TextAsset)) asset = new TextAsset(File.ReadAllBytes(file));
			else if (type == typeof(Texture2D)) asset = LoadTexture(file);
			else if (type == typeof(Timeline.TimelineAsset)) asset = Timeline.TimelineAsset.Load(file);
			else if (type == typeof(Sprite))
			{
				Texture2D tex = LoadTexture(file);
				tex.name = name;
				asset = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
			}
			else asset = Placeholder(type);
			if (asset != null) asset.name = name;
			return asset;
		}

		static Texture2D LoadTexture(string file)
		{
			Texture2D tex = new Texture2D(2, 2);
			try { tex.LoadImage(File.ReadAllBytes(file)); }
			catch (IOException) { }
			return tex;
		}

		// A blank object of the type: made by its parameterless constructor, or by its shortest
		// constructor given default arguments, or left unconstructed.
		static Object Placeholder(Type type)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			foreach (ConstructorInfo ctor in type.GetConstructors(flags).OrderBy(c => c.GetParameters().Length))
			{
				try
				{
					object[] args = ctor.GetParameters().Select(p => p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray();
					return (Object)ctor.Invoke(args);
				}
				catch (TargetInvocationException) { }
			}
			Object o = (Object)RuntimeHelpers.GetUninitializedObject(type);
			o.InitClone();
			return o;
		}

		static Object LoadPath(string path, Type type)
		{
			List<string> files;
			if (!Index.TryGetValue(Key(path), out files)) return null;
			foreach (string file in files)
			{
				Object asset = LoadFile(file, type);
				if (asset != null) return asset;
			}
			return null;
		}

		public static Object Load(string path) { return LoadPath(path, typeof(Object)); }
		public static Object Load(string path, Type systemTypeInstance) { return LoadPath(path, systemTypeInstance); }
		public static T Load<T>(string path) where T : Object { return (T)LoadPath(path, typeof(T)); }

		public static ResourceRequest LoadAsync<T>(string path) where T : Object { return new ResourceRequest(Load<T>(path)); }

		// Every asset of the type at the path: the file itself, or all files in the folder and below.
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			Dictionary<string, List<string>> index = Index;
			string key = Key(path);
			List<Object> found = new List<Object>();
			foreach (string k in sSortedKeys)
			{
				if (k != key && key.Length > 0 && !k.StartsWith(key + "/", StringComparison.Ordinal)) continue;
				foreach (string file in index[k])
				{
					Object asset = LoadFile(file, systemTypeInstance);
					if (asset != null) { found.Add(asset); break; }
				}
			}
			Array result = Array.CreateInstance(systemTypeInstance, found.Count);
			for (int i = 0; i < found.Count; i++) result.SetValue(found[i], i);
			return (Object[])result;
		}

		public static T[] LoadAll<T>(string path) where T : Object { return (T[])LoadAll(path, typeof(T)); }

		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
		public static void UnloadAsset(Object assetToUnload) { }

		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			List<Object> found = Object.AllLiveObjects().Where(o => type.IsInstanceOfType(o)).ToList();
			Array result = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++) result.SetValue(found[i], i);
			return (Object[])result;
		}

		public static T[] FindObjectsOfTypeAll<T>() where T : Object { return (T[])FindObjectsOfTypeAll(typeof(T)); }
	}
}
