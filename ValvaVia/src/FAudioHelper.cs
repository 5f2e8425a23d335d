/*
 * Plays one clip on this object's AudioSource, either at a fixed point or following a GameObject,
 * and while the source plays it recomputes volume and stereo pan each frame from where the sound
 * sits in the closest camera's view. The play methods store the base volume, the in-world flag and
 * the two fade thresholds that ComputeFadePan reads later. Fades run as coroutines. SetVolume,
 * FadeIn and FadeOut each stop every running coroutine first, so starting one cancels any fade or
 * pending self-release already running. Self-destructing plays schedule WaitThenRelease. Release
 * hands the helper to FApp.SoundManager, and OnReleaseObject resets the source and cancels every
 * coroutine.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Rubber band looping sound to follow the object
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class FAudioHelper : MonoBehaviour
{
    /// <summary>
    /// When this is set and has at least one position, ComputeFadePan averages fade and pan over
    /// its Positions. It then passes the fade to its SetVolume instead of writing the AudioSource
    /// volume.
    /// </summary>
    public PositionalExistSoundEntry mPositionalExist;

    /// <summary>
    /// While the source plays, Update copies this object's position onto the helper every frame. A
    /// destroyed Unity object compares equal to null, which ends the following.
    /// </summary>
    public GameObject TrackGameObject
    {
        get;
        set;
    }

    private void Start()
    {
    }

    /// <summary>
    /// Fades from baseVolume toward zero. t is the fraction of fadeTime still left, so with
    /// fadeTime 2 and 0.5 s elapsed, t is 0.75 before smoothing. A fadeTime of zero or less skips
    /// the loop and goes straight to the stop and release step.
    /// </summary>
    protected IEnumerator DoFadeOut(float baseVolume, float fadeTime, bool releaseWhenDone, bool stopWhenDone)
    {
        float fadeTimeRemaining = fadeTime;
        while (fadeTimeRemaining > 0)
        {
            float t = fadeTimeRemaining / fadeTime;
            t = FMath.smoothstep(t);

            GetComponent<AudioSource>().volume = t * baseVolume;

            fadeTimeRemaining -= Time.deltaTime;
            yield return null;
        }

        // Either flag stops the source, but only releaseWhenDone also returns the helper to the
        // sound manager.
        if (releaseWhenDone || stopWhenDone)
        {
            GetComponent<AudioSource>().Stop();
        }

        if (releaseWhenDone)
        {
            Release();
        }
    }

    /// <summary>
    /// After the delay, the source is started only if restarting is requested or it is not already
    /// playing. Volume then rises from 0 toward targetVolume. Once the loop ends, the volume is
    /// set to the target.
    /// </summary>
    protected IEnumerator DoFadeIn(float targetVolume, float fadeTime, float startDelayTime, bool restartTrackIfPlaying)
    {
        if(startDelayTime > 0)
        {
            // Stops the source so the delay is silent. With no delay, a source that is already
            // playing keeps going.
            GetComponent<AudioSource>().Stop();
        }

        float delayTimeRemaining = startDelayTime;
        while (delayTimeRemaining > 0)
        {
            delayTimeRemaining -= Time.deltaTime;
            yield return null;
        }

        if (restartTrackIfPlaying || !GetComponent<AudioSource>().isPlaying)
        {
            GetComponent<AudioSource>().Play();
        }

        float fadeTimeRemaining = fadeTime;
        while (fadeTimeRemaining > 0)
        {
            float t = fadeTimeRemaining / fadeTime;
            t = FMath.smoothstep(t);

            // Using (1 - t) mirrors DoFadeOut. Volume is 0 at the start and approaches
            // targetVolume as the remaining time runs out.
            GetComponent<AudioSource>().volume = (1f - t) * targetVolume;

            fadeTimeRemaining -= Time.deltaTime;
            yield return null;
        }

        // The loop's last write uses a remaining time above zero, so the exact target is set here.
        GetComponent<AudioSource>().volume = targetVolume;
    }

    /// <summary>
    /// Puts the source back to its defaults and drops tracking, so a reused helper carries nothing
    /// over from its last sound. StopAllCoroutines also cancels any pending WaitThenRelease or
    /// fade.
    /// </summary>
    public void OnReleaseObject()
    {
        GetComponent<AudioSource>().Stop();
        GetComponent<AudioSource>().clip = null;
        GetComponent<AudioSource>().pitch = 1f;
        GetComponent<AudioSource>().volume = 1f;
        GetComponent<AudioSource>().loop = false;
        TrackGameObject = null;
        mTrackingObject = false;
        StopAllCoroutines();
    }

    /// <summary>
    /// With a null clip there is nothing to play, so a self-destructing helper is released at once.
    /// minAttenuateDistance and maxAttenuateDistance become the screen-space fade thresholds.
    /// Playback starts only when alwaysPlay is set or volume is above FMath.Epsilon, but the
    /// self-release timer runs either way.
    /// </summary>
    public void PlayAtPoint(AudioClip clip, Vector3 position, float volume, float pitch, bool looping = false, bool selfDestruct = true, bool inWorld = false, float minAttenuateDistance = 1f, float maxAttenuateDistance = 1.5f, bool alwaysPlay = false)
    {
        if (clip == null)
        {
            if (selfDestruct)
            {
                Release();
            }
            return;
        }

        transform.position = position;
        GetComponent<AudioSource>().clip = clip;
        GetComponent<AudioSource>().volume = volume;
        GetComponent<AudioSource>().pitch = pitch;
        GetComponent<AudioSource>().loop = looping;
        GetComponent<AudioSource>().panStereo = 0f;

        mBaseVolume = volume;
        mInWorld = inWorld;
        mStartFadePct = minAttenuateDistance;
        mEndFadePct = maxAttenuateDistance;

        if(alwaysPlay || volume > FMath.Epsilon)
        {
            // Computing fade and pan before Play gives the first audible frame its position-based
            // volume and pan.
            ComputeFadePan();
            GetComponent<AudioSource>().Play();
        }

        if (selfDestruct)
        {
            StartCoroutine(WaitThenRelease());
        }
    }

    /// <summary>
    /// Set only by PlayAtGameObject without selfDestruct. Update then releases the helper once the
    /// tracked object is gone.
    /// </summary>
    protected bool mTrackingObject;

    /// <summary>
    /// mBaseVolume is the volume before the screen fade is applied. mInWorld gates ComputeFadePan.
    /// The two Pct fields are where the screen-space fade starts and ends, in the same units as the
    /// view offset.
    /// </summary>
    protected float mBaseVolume = 1f;
    protected bool mInWorld = true;
    protected float mStartFadePct = 1f;
    protected float mEndFadePct = 1.5f;

    public void PlayAtGameObject(AudioClip clip, GameObject parentGO, float volume, float pitch, bool looping = false, bool selfDestruct = true, bool inWorld = false, float minAttenuateDistance = 1f, float maxAttenuateDistance = 1.5f)
    {
        if (clip == null)
        {
            if (selfDestruct)
            {
                Release();
            }
            return;
        }

        TrackGameObject = parentGO;

        // A self-destructing sound is released by its timer, so only persistent sounds depend on
        // the tracked object's lifetime for release.
        if (!selfDestruct)
        {
            mTrackingObject = true;
        }

        GetComponent<AudioSource>().clip = clip;
        GetComponent<AudioSource>().volume = volume;
        GetComponent<AudioSource>().pitch = pitch;
        GetComponent<AudioSource>().loop = looping;
        GetComponent<AudioSource>().panStereo = 0f;

        mBaseVolume = volume;
        mInWorld = inWorld;
        mStartFadePct = minAttenuateDistance;
        mEndFadePct = maxAttenuateDistance;

        // Unlike PlayAtPoint, there is no alwaysPlay override, so a near-silent volume leaves the
        // source stopped.
        if (volume > FMath.Epsilon)
        {
            ComputeFadePan();
            GetComponent<AudioSource>().Play();
        }

        if (selfDestruct)
        {
            StartCoroutine(WaitThenRelease());
        }
    }

    /// <summary>
    /// Stopping all coroutines also cancels a pending WaitThenRelease, so a self-destructing helper
    /// no longer releases itself on its timer after this call. mBaseVolume is updated so later
    /// screen fades scale from the new value.
    /// </summary>
    public void SetVolume(float volume)
    {
        StopAllCoroutines();
        if (!GetComponent<AudioSource>().isPlaying)
        {
            GetComponent<AudioSource>().Play();
        }
        GetComponent<AudioSource>().volume = volume;
        mBaseVolume = volume;
    }

    public void FadeOut(float fadeTime, bool releaseWhenDone = true, bool stopWhenDone = true)
    {
        StopAllCoroutines();
        // The fade starts from the source's current volume, which may already include a screen
        // fade.
        StartCoroutine(DoFadeOut(GetComponent<AudioSource>().volume, fadeTime, releaseWhenDone, stopWhenDone));
    }

    public void FadeIn(float fadeTime, float targetVolume, float startDelayTime, bool restartTrackIfPlaying = true)
    {
        StopAllCoroutines();
        if (startDelayTime > 0)
        {
            GetComponent<AudioSource>().Stop();
        }
        StartCoroutine(DoFadeIn(targetVolume, fadeTime, startDelayTime, restartTrackIfPlaying));
    }

    public void Release()
    {
        FApp.SoundManager.ReleaseHelper(this);
    }

    protected IEnumerator WaitThenRelease()
    {
        // Adds a 0.1 s margin, so a 2 s clip releases after 2.1 s. WaitForSeconds uses scaled game
        // time, and the clip's length is used as stored, not adjusted for pitch.
        float clipLen = GetComponent<AudioSource>().clip.length + 0.1f;
        yield return new WaitForSeconds(clipLen);
        Release();
    }

    public void Update()
    {
        // Tracking, auto-release and fade/pan updates happen only while the source plays. A
        // stopped helper is left alone.
        if (!GetComponent<AudioSource>().isPlaying)
        {
            return;
        }

        if (TrackGameObject != null)
        {
            transform.position = TrackGameObject.transform.position;

        }

        if (mTrackingObject && (TrackGameObject == null))
        {
            Release();
        }

        ComputeFadePan();
    }

    /// <summary>
    /// When there is no world or camera, the defaults stay: full volume, centred pan and zero
    /// distance. dist is the larger of |x| and |y|, so the fade region is a square around the view
    /// centre. With thresholds 1 and 1.5, a dist of 1.25 gives (1.5 - 1.25) / 0.5 = 0.5. A dist at
    /// or under 1 gives full volume, and at or over 1.5 gives silence. Pan is 0.75 of x, so x = 0.4
    /// gives pan 0.3.
    /// </summary>
    protected void ComputeScreenSpaceFadePan(Vector3 pos, out float fade, out float pan, out float distSS)
    {
        fade = 1.0f;
        pan = 0.0f;
        distSS = 0f;

        if (FApp.World == null)
        {
            return;
        }

        Camera camera = FApp.World.GetClosestCamera(pos);
        if (camera == null)
        {
            return;
        }

        Vector3 pt = FUtil.WorldToCenteredViewportPoint(camera, pos);
        float x = pt.x;
        float y = pt.y;
        distSS = Mathf.Sqrt((x * x) + (y * y));

        float dist = Mathf.Max(Mathf.Abs(x), Mathf.Abs(y));
        fade = Mathf.Clamp((mEndFadePct - dist) / (mEndFadePct - mStartFadePct), 0f, 1f);
        pan = x * 0.75f;
    }

    /// <summary>
    /// Does nothing unless the sound is in the world and a world exists. With positional entries,
    /// each position is weighted by 1 / its screen distance, floored at 0.01 so the weight is at
    /// most 100. For example, fades 1 and 0 at distances 0.5 and 2 have weights 2 and 0.5, giving 2
    /// / 2.5 = 0.8. Otherwise the helper's own position sets the volume to mBaseVolume times fade.
    /// </summary>
    protected void ComputeFadePan()
    {
        if (mInWorld && (FApp.World != null))
        {
            float fade = 0f;
            float pan = 0f;
            if((mPositionalExist != null) && (mPositionalExist.Positions.Count > 0))
            {
                float totalWeight = 0f;
                for (int i = 0; i < mPositionalExist.Positions.Count; ++i)
                {
                    float t_fade = 1.0f;
                    float t_pan = 0.0f;
                    float distSS = 0.01f;
                    ComputeScreenSpaceFadePan(mPositionalExist.Positions[i], out t_fade, out t_pan, out distSS);
                    distSS = Mathf.Max(distSS, 0.01f);

                    float weight = 1f / distSS;

                    fade += (t_fade * weight);
                    pan += (t_pan * weight);
                    totalWeight += weight;
                }

                fade = fade / totalWeight;
                pan = pan / totalWeight;

                mPositionalExist.SetVolume(fade);
                GetComponent<AudioSource>().panStereo = pan;
            }
            else
            {
                float distSS = 0.01f;
                ComputeScreenSpaceFadePan(transform.position, out fade, out pan, out distSS);
                GetComponent<AudioSource>().volume = mBaseVolume * fade;
                GetComponent<AudioSource>().panStereo = pan;
            }
        }
    }

    public void OnDestroy()
    {
        if (FPluginRelay.IsAppShuttingDown)
        {
            // If it's shutting down, mono behaviours are
            // being destroyed out of order, so we don't know
            // if its okay to touch other things
            return;
        }
    }

    /// <summary>
    /// Produces text such as "clipName vol: 0.50 playing 1.2/3.0", and returns "null" when the
    /// object has no AudioSource.
    /// </summary>
    public string GetDebugInfo()
    {
        AudioSource src = GetComponent<AudioSource>();
        if (src == null)
        {
            return ("null");
        }
        string info = string.Format("{0} vol: {1:N2}", src.clip.name, src.volume);
        if (src.isPlaying)
        {
            info += string.Format(" playing {0:N1}/{1:N1}", src.time, src.clip.length);
        }
        else
        {
            info += " stopped";
        }
        return (info);
    }
}
