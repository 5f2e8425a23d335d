/*
 * Runs camera output through the inherited material each frame, first passing it the slider's
 * sepia strength.
 */
using System;
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	[ExecuteInEditMode]
	public class FSepiaImageEffect : ImageEffectBase
	{
        [Range(0f, 1f)]
        public float SepiaFactor = 1f;

		private void OnRenderImage(RenderTexture source, RenderTexture destination)
		{
            // Set every frame so slider edits show at once.
            material.SetFloat("_SepiaFactor", SepiaFactor);
            Graphics.Blit(source, destination, material);
		}
	}
}
