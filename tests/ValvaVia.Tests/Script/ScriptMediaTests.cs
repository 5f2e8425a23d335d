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

	// Job 57: the talker's "music" answer sets the music (SetMusic, Data/SoundSets.xml) and plays a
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

	// Job 56: the talker's "film" answer plays a video (PlayVideo, Resources/Videos): a VideoPlayer
	// on the world camera plays the clip while the HUD is hidden and the world paused; at the clip's
	// end the game comes back. A clip that does not exist gives the game back at once.
	[Fact]
	public void FilmAnswerPlaysVideoThenGameResumes()
	{
		try
		{
			ScriptTestUtil.LoadMap("Script");
			ScriptTestUtil.WalkToTalker();
			ScriptTestUtil.Talk();
			ScriptTestUtil.NextLine();
			ScriptTestUtil.Choose(0);

			VideoPlayer player = FApp.World.DefaultCamera.GetComponent<VideoPlayer>();
			Assert.NotNull(player);
			Assert.Equal("ScriptFilm", player.clip.name);
			Assert.False(player.isLooping);
			// The placeholder clip is empty, so it ends on the next frame and the game comes back.
			Assert.True(EngineLoop.RunUntil(() => !player.isPlaying && !FApp.World.Paused && FApp.PageWorld.HUDContainer.Visible, 30), "the game did not come back after the film");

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
