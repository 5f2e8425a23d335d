// Stand-in for the Unity engine: Rendering.CommandBuffer, a list of rendering commands that is
// kept but never run.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.Rendering
{
	/// <summary>
	/// Records each call only as a text entry and never runs it, unlike Unity, where a buffer
	/// executes on a camera; sizes, colours, materials and values are dropped.
	/// </summary>
	public class CommandBuffer
	{
		List<string> mCommands = new List<string>();

		public string name { get; set; } = "";

		void Add(string command)
		{
			mCommands.Add(command);
		}

		public void Clear()
		{
			mCommands.Clear();
		}

		public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer = 0, FilterMode filter = FilterMode.Point)
		{
			Add("GetTemporaryRT " + nameID);
		}

		public void ReleaseTemporaryRT(int nameID)
		{
			Add("ReleaseTemporaryRT " + nameID);
		}

		public void SetRenderTarget(RenderTargetIdentifier rt)
		{
			Add("SetRenderTarget " + rt);
		}

		public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor)
		{
			Add("ClearRenderTarget");
		}

		public void DrawRenderer(Renderer renderer, Material material, int submeshIndex = 0, int shaderPass = -1)
		{
			Add("DrawRenderer");
		}

		public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest)
		{
			Add("Blit " + source + " " + dest);
		}

		public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat, int pass = -1)
		{
			Add("Blit " + source + " " + dest);
		}

		public void SetGlobalColor(int nameID, Color value)
		{
			Add("SetGlobalColor " + nameID);
		}

		public void SetGlobalVector(int nameID, Vector4 value)
		{
			Add("SetGlobalVector " + nameID);
		}

		public void SetGlobalVector(string name, Vector4 value)
		{
			Add("SetGlobalVector " + name);
		}

		public void SetGlobalTexture(string name, RenderTargetIdentifier value)
		{
			Add("SetGlobalTexture " + name);
		}
	}
}
