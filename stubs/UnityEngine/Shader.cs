// Stand-in for the Unity engine: Shader, a named holder; Find hands out one holder per name.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Find makes a shader for any name, even an unknown one, where Unity returns null.
	/// </summary>
	public class Shader : Object
	{
		static Dictionary<string, Shader> sShaders = new Dictionary<string, Shader>();
		static Dictionary<string, int> sPropertyIDs = new Dictionary<string, int>();
		static Dictionary<string, float> sGlobalFloats = new Dictionary<string, float>();

		public static int globalMaximumLOD { get; set; } = int.MaxValue;

		public static Shader Find(string name)
		{
			Shader shader;
			if (!sShaders.TryGetValue(name, out shader) || shader == null)
			{
				shader = new Shader();
				shader.name = name;
				sShaders[name] = shader;
			}
			return shader;
		}

		public static int PropertyToID(string name)
		{
			int id;
			if (!sPropertyIDs.TryGetValue(name, out id))
			{
				id = sPropertyIDs.Count + 1;
				sPropertyIDs[name] = id;
			}
			return id;
		}

		public static void SetGlobalFloat(string name, float value)
		{
			sGlobalFloats[name] = value;
		}
	}
}
