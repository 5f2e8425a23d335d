using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Video;
using Xunit;

[Collection("Game")]
public class ScriptMediaTests
{
	static AudioSource[] PlayingSources(string clipName)
	{
		return Object.FindObjectsOfType<FAudioHelper>().Select(h => h.GetComponent<AudioSource>())
			.Where(s => s.clip != null && s.clip.name == clipName).ToArray();
	}

	// The talker's "music" answer sets the music (SetMusic, Data/SoundSets.xml) and plays a
	// sound set (PlaySoundSet): pooled audio helpers (the AudioHelper prefab) play the sets' clips,
	// the music looping at the music volume, until the main menu plays its own.
	[Fact]
	public void MusicAnswerPlaysMusicAndSoundSet()
	{
		try
		{
			ScriptTestUtil.LoadMap("Script");
			ScriptTestUtil.WalkToTalker();
			ScriptTestUtil.Talk();
			ScriptTestUtil.NextLine();
			ScriptTestUtil.Choose(1);

			Assert.Single(PlayingSources("ScriptCheer"));
			Assert.Equal("ScriptTune", FApp.SoundManager.CurrentMusic);
			// The music fades in after a quarter of a second.
			Assert.True(EngineLoop.RunUntil(() => FApp.SoundManager.IsMusicPlaying(), 30), "the music did not start");
			AudioSource music = Assert.Single(PlayingSources("ScriptTune"));
			Assert.True(music.loop);
			EngineLoop.Step(60);
			// The cheer's helper goes back to the pool after its clip; the music goes on.
			Assert.Empty(PlayingSources("ScriptCheer"));
			Assert.True(music.isPlaying);
			Assert.Equal("ScriptTune", music.clip.name);

			// Back at the main menu its own music takes over.
			WorldTestHelpers.QuitToMainMenu();
			Assert.Equal("MainMenuLoop", FApp.SoundManager.CurrentMusic);
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}

	// The talker's "film" answer plays a video (PlayVideo, Resources/Videos): a VideoPlayer
	// on the world camera plays the clip (given a length of one second here) while the HUD's menu
	// and character panels are hidden (the film pauses the world, and the conversation's end
	// resumes it); at the clip's end the HUD comes back. A clip that does not exist gives the game
	// back at once.
	[Fact]
	public void FilmAnswerPlaysVideoThenGameResumes()
	{
		try
		{
			ScriptTestUtil.LoadMap("Script");
			ScriptTestUtil.WalkToTalker();
			Resources.Load<VideoClip>("Videos/ScriptFilm").length = 1.0;
			FNode menu = WorldTestHelpers.Field<FNode>(FApp.PageWorld, "mMenuNode");
			FNode panel = WorldTestHelpers.Field<List<FPanelPlayer>>(FApp.PageWorld, "mPlayerPanels")[0];
			Assert.True(menu.Visible && panel.Visible);
			ScriptTestUtil.Talk();
			ScriptTestUtil.NextLine();
			ScriptTestUtil.Choose(0);

			VideoPlayer player = FApp.World.DefaultCamera.GetComponent<VideoPlayer>();
			Assert.NotNull(player);
			Assert.Equal("ScriptFilm", player.clip.name);
			Assert.False(player.isLooping);
			Assert.True(player.isPlaying, "the film is not playing");
			Assert.False(menu.Visible || panel.Visible, "the film does not hide the HUD");
			Assert.True(EngineLoop.RunUntil(() => !player.isPlaying && !FApp.World.Paused && menu.Visible && panel.Visible, 90), "the game did not come back after the film");

			FApp.World.RequestPauseGame(false);
			FVideoPlayer.Play("Videos/NoSuchFilm");
			Assert.False(FApp.World.Paused);
			Assert.Equal("ScriptFilm", player.clip.name);
			Assert.False(player.isPlaying);
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}
}
