// Stand-in for the Unity engine: Material, a holder of a shader, named properties and keywords.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		Dictionary<string, object> mProperties = new Dictionary<string, object>();
		HashSet<string> mKeywords = new HashSet<string>();
		int mRenderQueue = -1;

		public Material(Shader shader)
		{
			this.shader = shader;
			name = shader != null ? shader.name : "";
		}

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			mRenderQueue = source.mRenderQueue;
			mProperties = new Dictionary<string, object>(source.mProperties);
			mKeywords = new HashSet<string>(source.mKeywords);
		}

		public Shader shader { get; set; }

		// -1 means the shader's queue (the engine's default geometry queue, 2000).
		public int renderQueue
		{
			get { return mRenderQueue >= 0 ? mRenderQueue : 2000; }
			set { mRenderQueue = value; }
		}

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		// The colour and main texture every material keeps, and whatever was set on it.
		public bool HasProperty(string name)
		{
			// Unity answers this from the properties the shader declares. This stub ignores the
			// shader: any name stored by a Set method counts, and _Color and _MainTex count even
			// when never set.
			return name == "_Color" || name == "_MainTex" || mProperties.ContainsKey(name);
		}

		T Get<T>(string name, T fallback)
		{
			object value;
			return mProperties.TryGetValue(name, out value) && value is T ? (T)value : fallback;
		}

		public void SetFloat(string name, float value) { mProperties[name] = value; }
		public void SetInt(string name, int value) { mProperties[name] = (float)value; }
		public void SetColor(string name, Color value) { mProperties[name] = value; }
		public void SetVector(string name, Vector4 value) { mProperties[name] = value; }
		public void SetTexture(string name, Texture value) { mProperties[name] = value; }
		public void SetTextureOffset(string name, Vector2 value) { mProperties[name + "_ST.offset"] = value; }

		public Color GetColor(string name) { return Get(name, name == "_Color" ? Color.white : new Color(0f, 0f, 0f, 0f)); }
		public Texture GetTexture(string name) { return Get<Texture>(name, null); }

		public void EnableKeyword(string keyword) { mKeywords.Add(keyword); }
		public void DisableKeyword(string keyword) { mKeywords.Remove(keyword); }
	}
}
