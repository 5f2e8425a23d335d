/*
 * Hides a GameObject's visible parts and later brings back exactly those parts. SaveState disables
 * every enabled renderer in the hierarchy and pauses every playing particle system, recording each
 * one; RestoreState re-enables and replays what was recorded, then empties both lists.
 */
using UnityEngine;
using System.Collections.Generic;

public class FVisObjectRestoreState : MonoBehaviour {
    public List<Renderer> mRenderEnabled = new List<Renderer>();
    public List<ParticleSystem> mParticleEnabled = new List<ParticleSystem>();

    public void SaveState() {
        Renderer[] renders = gameObject.GetComponentsInChildren<Renderer>();
        ParticleSystem[] particles = gameObject.GetComponentsInChildren<ParticleSystem>();
        foreach (var render in renders) {
            if (render.enabled) {
                mRenderEnabled.Add(render);
                render.enabled = false;
            }
        }

        foreach (var particle in particles) {
            // A paused system no longer reports isPlaying and disabled renderers are skipped, so
            // calling SaveState twice before RestoreState records nothing new the second time.
            if (particle.isPlaying) {
                mParticleEnabled.Add(particle);
                particle.Pause(true);

                var particleRenders = particle.GetComponentsInChildren<Renderer>();
                foreach (var render in particleRenders) {
                    if (render.enabled) {
                        render.enabled = false;
                        mRenderEnabled.Add(render);
                    }
                }
            }
        }
    }


    public void RestoreState() {
        foreach(var render in mRenderEnabled) {
            // The null checks skip renderers and particle systems that were destroyed after
            // SaveState.
            if(render != null) {
                render.enabled = true;
            }
        }

        foreach (var particle in mParticleEnabled) {
            if (particle != null) {
                particle.Play(true);
            }
        }

        // Clearing the lists lets each SaveState and RestoreState pair start fresh.
        mRenderEnabled.Clear();
        mParticleEnabled.Clear();
    }
}
