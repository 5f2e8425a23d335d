using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

/// <summary>
/// Owns the cinematic catalogue loaded from XML, the list of entries already played, and a queue of
/// timelines waiting until no conversation is on stage.
/// </summary>
public class FCinematicManager
{
	// Variables for XML reading and writing
	protected string mDirectoryName = "";
	protected Dictionary<string, FCinematicEntry> mCinematicEntries = new Dictionary<string, FCinematicEntry>();
	/// <summary>
	/// Entries are added when a scene starts, not when it finishes, so a skipped scene still counts
	/// as played.
	/// </summary>
	protected List<FCinematicEntry> mCinematicEntriesPlayed = new List<FCinematicEntry>();
	public List<FCinematicEntry> CinematicEntriesPlayed { get { return mCinematicEntriesPlayed; } }

	public bool AllowSkipAtAll { get; set; } = true;	// if false, skip button will not show up at all
	protected float mTimePlayed = 0;	// how long into the current cinematic have we played
	protected const float cAllowSkipTime = 0.5f;
	protected bool mIsSkipping = false;
	/// <summary>
	/// The skip button shows only after cAllowSkipTime seconds of play and hides again once Skip
	/// has been pressed.
	/// </summary>
	public bool AllowSkip
	{
		get
		{
			if (!AllowSkipAtAll)
				return false;
			if (mTimePlayed < cAllowSkipTime)	//  after a brief time-based delay
				return false;
			if (mIsSkipping)	// have we already activated Skip
				return false;	// then don't show the skip button
			return true;
		}
	}


	public bool InCinematicMode { get; set; }      // if true, then another script is in cinematic mode, and this script need not invoke cinematic mode
	public bool EnteredWithFade { get; set; }     // did we enter via fade (if so, exit via fade)
	public bool BlockedInput { get; set; }		// did we block the world input?
	public float LetterBoxHeightScreenRatio { get; set; } = 0.2f; // this is used when we put a letter box (up top and bottom) during cinematics.

	public GameObject TimelineManager { get; set; }
	public PlayableDirector TimelineDirector { get; set; }
	protected List<PlayableAsset> mPendingPlayableAsset = new List<PlayableAsset>();

	/// <summary>
	/// Returns null when the TimelineManager object or its PlayableDirector is missing; XMLs load
	/// only after Init succeeds.
	/// </summary>
	public static FCinematicManager CreateFromFolder(string filePath)
	{
		FCinematicManager temp = new FCinematicManager();

		if (temp.Init() == false)
		{
			return null;
		}
			temp.LoadXMLs(filePath);

		return temp;
	}

	public bool Init()
	{
		TimelineManager = GameObject.Find("TimelineManager");		// let's hope this exists
			
		if (TimelineManager == null)
		{
			return false;
		}

		TimelineDirector = TimelineManager.GetComponent<PlayableDirector>();

		if (TimelineDirector == null)
		{
			return false;
		}

		// These handlers re-enable pause and world input when a timeline stops, so they must be
		// attached before anything plays.
		TimelineDirector.played += this.OnTimelineDirectorPlayed;
		TimelineDirector.paused += this.OnTimelineDirectorPaused;
		TimelineDirector.stopped += this.OnTimelineDirectorStopped;

		// The director outlives scene loads, so its event subscriptions last for the life of the
		// app.
		GameObject.DontDestroyOnLoad(TimelineManager);

		Futile.Instance.AddSignalUpdate(HandleUpdate);

		return true;
	}

	public void ResetCinematicProgressFromSave()
	{
		mCinematicEntriesPlayed.Clear();
		LoadCinematicScenesPlayed();
	}

	public void LoadCinematicScenesPlayed()
	{
		if (FFateSaveGameManager.HaveCurrentGame)
		{
			foreach (string name in FFateSaveGameManager.CurrentGame.Campaign.CinematicScenesPlayed)
			{
				// A saved name counts only when exactly one loaded entry carries it; unknown or
				// ambiguous names are dropped.
				if (FCoreUtil.Valid(name) && mCinematicEntries.Where(e => e.Value.Name == name).Count() == 1)
				{
					var cinematicEntryKV = mCinematicEntries.Where(e => e.Value.Name == name).First();
					if (cinematicEntryKV.Value != null)
						mCinematicEntriesPlayed.Add(cinematicEntryKV.Value);
				}
			}
		}
	}

	protected void OnTimelineDirectorPaused(PlayableDirector obj)
	{
	}

	protected void OnTimelineDirectorPlayed(PlayableDirector obj)
	{
		FApp.PageWorld?.EnablePause(false);
	}

	/// <summary>
	/// Every stop, whether natural, skipped or forced, clears cinematic mode and the skip flag and
	/// gives back input and pause.
	/// </summary>
	protected void OnTimelineDirectorStopped(PlayableDirector obj)
	{
		InCinematicMode = false;
		mIsSkipping = false;		// done skipping (if we were)

		if (BlockedInput)
		{
			if (FApp.PageWorld != null)
				FApp.PageWorld.EnableWorldInput(true);
			BlockedInput = false;
		}

		FApp.PageWorld?.EnablePause(true);
	}

	public void Stop()
	{
		if (TimelineDirector != null)
		{
			TimelineDirector.Stop();
		}
	}

	public void Pause()
	{
		if (TimelineDirector != null)
		{
			TimelineDirector.Pause();
		}
	}

	public void Resume()
	{
		if (TimelineDirector != null)
		{
			TimelineDirector.Resume();			
		}
	}

	/// <summary>
	/// The skip flag is set right away so the button hides at once, even before the exit callback
	/// runs.
	/// </summary>
	public void Skip()
	{
		if (FApp.PageWorld != null)
			FApp.PageWorld.ExitCinematicMode(DoSkipOnAllClipEvent);
		mIsSkipping = true;
	}

	/// <summary>
	/// Event clips that start after the current time get their Skip call, so their side effects
	/// still happen when the cinematic is cut short.
	/// </summary>
	protected void DoSkipOnAllClipEvent()
    {
		if (TimelineDirector != null && TimelineDirector.playableAsset != null)
		{
			// The time must be read before Stop, which resets the director's position.
			double tCinTime = TimelineDirector.time;
			TimelineDirector.Stop();

			List<TimelineClip> tAllClips = new List<TimelineClip>();
			foreach (var tBinding in TimelineDirector.playableAsset.outputs)
			{
				if (tBinding.sourceObject == null)
					continue;

				if (tBinding.sourceObject is CustomTimelineEvents.TimelineEventTrack)
				{
					CustomTimelineEvents.TimelineEventTrack tETrack = tBinding.sourceObject as CustomTimelineEvents.TimelineEventTrack;
					foreach (var tClip in tETrack.GetClips())
                    {
						if (tClip.asset == null)
							continue;
						
						var tEClip = tClip.asset as CustomTimelineEvents.TimelineEventClip;
						if (tEClip != null)
							tAllClips.Add(tClip);
                    }
				}
			}
			// Sorting by start time makes the skipped events fire in timeline order.
			List<TimelineClip> tAllSortedClip = tAllClips.OrderBy(c => c.start).ToList();
			for (int i = 0; i < tAllSortedClip.Count; ++i)
            {
				if (tAllSortedClip[i].start <= tCinTime)
					continue;			// already been processed, move on

				(tAllSortedClip[i].asset as CustomTimelineEvents.TimelineEventClip).Skip();
            }
			TimelineDirector.playableAsset = null;		// just in case
		}
    }

	// This loads all the cinematic entry XML files from the given directory and parses them
	public void LoadXMLs(string filePath)
	{
		mDirectoryName = filePath;
		UnityEngine.Object[] files = Resources.LoadAll(filePath, typeof(TextAsset));
		foreach (UnityEngine.Object file in files)
		{
			TextAsset xmlDataFile = file as TextAsset;
			if (xmlDataFile == null) continue;

			FCinematicEntry entry = new FCinematicEntry();
			entry.ParseXml(xmlDataFile);
			entry.FilePath = filePath + "/" + xmlDataFile.name;
			// Dictionary.Add throws when two files share an entry Name, which halts loading.
			mCinematicEntries.Add(entry.Name, entry);
		}
	}

	// Module for querying about existence of Cinematic Entry instances
	public bool HasCinematicEntry(string name)
	{
		if (mCinematicEntries.Keys.Contains(name))
			return true;
		return false;
	}

	public FCinematicEntry GetCinematicEntry(string name)
	{
		if (!mCinematicEntries.ContainsKey(name))
			return null;
		return mCinematicEntries[name];
	}




	// this is our HandleUpdate callback, registered with Futile
	public void HandleUpdate()
	{
		// The timer drives the skip delay and restarts from zero whenever cinematic mode is off.
		if (InCinematicMode)
			mTimePlayed += Time.deltaTime;
		else
			mTimePlayed = 0;	// reset to start

		CheckSkipButton();
		CheckCinematicEntries();
	}

	// decide if we want to switch the skip button on or off
	protected void CheckSkipButton()
	{
		if (FApp.PageWorld == null)
			return;
		if (AllowSkip)
			FApp.PageWorld.TurnOnSkipCinematicButton();
		else
			FApp.PageWorld.TurnOffSkipCinematicButton();
	}

	protected void CheckCinematicEntries()
	{
		if (mCinematicEntries == null || mPendingPlayableAsset == null)
			return;

		if (!CanEnterCinematicNow())
		{
			return;
		}

		// Pending timelines go first, one per update, and the method returns before the entry scan
		// below.
		if (mPendingPlayableAsset.Count > 0)
		{
			var tTempTimeline = mPendingPlayableAsset[0];
			mPendingPlayableAsset.RemoveAt(0);

			TimelineDirector.playableAsset = tTempTimeline;
			TimelineDirector.Play();
			return;
		}

		// Entries run in dictionary order; once a scene sets InCinematicMode, the entries after it
		// are skipped for this update.
		foreach (KeyValuePair<string, FCinematicEntry> kvpair in mCinematicEntries)
		{
			if (InCinematicMode)
				continue;		// already playing, go with it
			var entry = kvpair.Value;

			if (entry == null)
				continue;
			if (entry.CheckRequirements() == false)
				continue;
			StartCinematicScene(entry); // this will handle all necessary actions, including deciding when to do the queueing
		}

	}

	/// <summary>
	/// force replays an entry already played; without it each entry plays only once per save
	/// progress.
	/// </summary>
	public void StartCinematicScene(FCinematicEntry e, bool force=false)
	{
		UnityEngine.Object obj = Resources.Load("Timelines/" + e.TimelineFile);

		if (obj == null)
		{
			return;			// resource not found
		}

		PlayableAsset tTimeline = obj as PlayableAsset;

		if (tTimeline == null)
		{
			return;				// won't be able to play this
		}

		if (!force && mCinematicEntriesPlayed.Contains(e))
		{
			return;			// already played. 
		}
		if (!mCinematicEntriesPlayed.Contains(e))
			mCinematicEntriesPlayed.Add(e);

		TimelineDirector.playableAsset = tTimeline;

		TimelineDirector.Play();
		mTimePlayed = 0;
		mIsSkipping = false;		// done skipping (if we were)
	}

	/// <summary>
	/// Unknown names are ignored without any message.
	/// </summary>
	public void StartCinematicScene(string name, bool force)
	{
		if (!mCinematicEntries.Keys.Contains(name))
			return;
		StartCinematicScene(mCinematicEntries[name], force);
	}

	/// <summary>
	/// A dead solo unit cancels the cinematic; a dead co-op partner is revived first, but only on
	/// the host side.
	/// </summary>
	public void PlayCinematicFile(string filename)
	{
		if (FApp.World?.SoloUnit != null)
		{
			if (FApp.World?.CoopUnit != null)
			{
				if (!FApp.World.SoloUnit.IsAliveAndWell)
				{
					return; // dead solo unit should block all cinematics
				}

				if (!FApp.World.CoopUnit.IsAliveAndWell)
				{
					// Co-op on means the client is supposed to trigger 
					// Co-op off means the host is supposed to trigger
					if (FApp.IsCoOp)
					{
						return;
					}

					FApp.World.CoopUnit.DoStop(true);
					FApp.World.CoopUnit.DoRevive();
				}
			}
		}

		// open up the file and play it
		UnityEngine.Object obj = Resources.Load("Timelines/" + filename);

		if (obj == null)
		{
			return;			// resource not found
		}

		PlayableAsset tTimeline = obj as PlayableAsset;

		if (tTimeline == null)
		{
			return;				// won't be able to play this
		}

		// Plays at once when possible, otherwise queues for CheckCinematicEntries to play later.
		if (CanEnterCinematicNow())
		{
			TimelineDirector.playableAsset = tTimeline;
			TimelineDirector.Play();
			mTimePlayed = 0;
			mIsSkipping = false;		// done skipping (if we were)
			return;
		}

		mPendingPlayableAsset.Add(tTimeline);
	}

	/// <summary>
	/// A cinematic may start only while the world page exists and no conversation is on stage.
	/// </summary>
	protected bool CanEnterCinematicNow()
	{
		if (FApp.PageWorld == null)
			return false;
		if (FApp.PageWorld.AnyConversationsOnStage(-1))
			return false;
		return true;
	}
}
