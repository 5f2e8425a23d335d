using System.Collections.Generic;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class LogicMinigameTests
{
	static FPanelCipherMinigame CipherPanel()
	{
		return WorldTestHelpers.Field<FPanelCipherMinigame>(FApp.PageWorld, "mPanelCipherMinigame");
	}

	/// <summary>
	/// Types a guess into the cipher's current row with the arrow keys (Up cycles the selected
	/// blank through the symbols, Right moves on; past the last blank the submit button is
	/// selected) and submits it with Return.
	/// </summary>
	static void EnterCipherGuess(FPanelCipherMinigame panel, List<char> symbols)
	{
		List<int> blanks = WorldTestHelpers.Field<List<int>>(panel, "mBlankIndexes");
		for (int b = 0; b < blanks.Count; b++)
		{
			int target = System.Array.IndexOf(FPanelCipherMinigame.cSymbols, symbols[blanks[b]]);
			for (int k = 0; k <= target; k++)
			{
				Input.SimulateKeyPress(KeyCode.UpArrow);
				EngineLoop.Step(2);
			}
			Input.SimulateKeyPress(KeyCode.RightArrow);
			EngineLoop.Step(2);
		}
		Input.SimulateKeyPress(KeyCode.Return);
		EngineLoop.Step(5);
	}

	/// <summary>
	/// Enters a guess into the cipher's current row with the mouse: clicks each blank's up arrow
	/// until it shows its symbol, then clicks Submit.
	/// </summary>
	static void ClickCipherGuess(FCipherGuessNode row, List<int> blanks, List<char> symbols)
	{
		List<FCipherGuessInput> inputs = WorldTestHelpers.Field<List<FCipherGuessInput>>(row, "mGuesses");
		foreach (int b in blanks)
		{
			for (int k = 0; k <= FPanelCipherMinigame.cSymbols.Length && inputs[b].CurrentGuess != symbols[b]; k++)
			{
				WorldTestHelpers.Click(WorldTestHelpers.Field<FUIButton>(inputs[b], "mUpArrow"));
			}
			Assert.Equal(symbols[b], inputs[b].CurrentGuess);
		}
		WorldTestHelpers.Click(WorldTestHelpers.Field<FUIButton>(row, "mSubmitButton"));
		EngineLoop.Step(5);
	}

	// The cipher door's prompt (FPromptBoolCipher) opens the cipher minigame
	// (FPageWorld.ShowCipherMinigame -> FPanelCipherMinigame). Three wrong guesses fail it: the
	// panel closes, the door stays shut and can be tried again; the right symbols in the blanks
	// (FCipherGuessNode / FCipherGuessInput, scored by FCipherGuessResult) open the door. The
	// second guess is entered with the mouse after the keys entered the first.
	[Fact]
	public void CipherOpensTheDoorOnlyWhenSolved()
	{
		LogicTestHelpers.LoadWorld("Logic");
		try
		{
			FLogicChunkOpenable door = LogicTestHelpers.Chunk<FLogicChunkOpenable>("CipherDoor");
			FLogicChunkPrompt prompt = LogicTestHelpers.Chunk<FLogicChunkPrompt>("CipherDoor");
			LogicTestHelpers.StandOn(20, 6);

			LogicTestHelpers.Interact();
			FPanelCipherMinigame panel = CipherPanel();
			Assert.True(panel.OnStage, "the cipher did not open");
			Assert.Equal(FLogicChunkPrompt.eState.Prompting, prompt.State);
			List<char> answer = new List<char>(WorldTestHelpers.Field<List<char>>(panel, "mCorrectGuess"));
			List<int> blanks = WorldTestHelpers.Field<List<int>>(panel, "mBlankIndexes");
			Assert.Equal(4, answer.Count);
			Assert.Equal(2, blanks.Count);

			// A guess with no symbol right: a symbol the answer does not hold in any blank.
			List<char> wrong = new List<char>(answer);
			char missing = 'A';
			foreach (char c in FPanelCipherMinigame.cSymbols)
			{
				if (!answer.Contains(c))
				{
					missing = c;
					break;
				}
			}
			foreach (int b in blanks)
			{
				wrong[b] = missing;
			}
			List<FCipherGuessNode> rows = WorldTestHelpers.Field<List<FCipherGuessNode>>(panel, "mEntries");
			for (int i = 0; i < 3; i++)
			{
				if (i == 1)
				{
					ClickCipherGuess(rows[i], blanks, wrong);
				}
				else
				{
					EnterCipherGuess(panel, wrong);
				}
				Assert.Equal("0-0-2", WorldTestHelpers.Field<FLabel>(WorldTestHelpers.Field<FCipherGuessResult>(rows[i], "mGuessResult"), "mTempLabel").Text);
			}
			Assert.False(panel.OnStage, "the cipher stayed up after the last guess");
			Assert.Equal(FLogicChunkOpenable.eState.Closed, door.State);
			Assert.Equal(FLogicChunkPrompt.eState.None, prompt.State);

			LogicTestHelpers.Interact();
			Assert.True(panel.OnStage, "the cipher did not open again");
			answer = WorldTestHelpers.Field<List<char>>(panel, "mCorrectGuess");
			EnterCipherGuess(panel, answer);
			Assert.False(panel.OnStage);
			EngineLoop.Step(10);
			Assert.Equal(FLogicChunkOpenable.eState.Open, door.State);
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}

	static List<FPanelMinigameHacking> HackPanels()
	{
		return WorldTestHelpers.Field<List<FPanelMinigameHacking>>(FApp.PageWorld, "mHackPanels");
	}

	// The hack door needs hacking skills, so the Interact key switches control to Joyce
	// (the character with them), who starts the hacking minigame (FPromptHackingMinigame ->
	// FPageWorld.TurnOnHackPanel -> FPanelMinigameHacking). Typing the keys each segment shows
	// (three segments) opens the door and closes the panel.
	[Fact]
	public void HackingTheKeysShownOpensTheDoor()
	{
		LogicTestHelpers.LoadWorld("Logic");
		try
		{
			LogicTestHelpers.StandOn(23, 6);
			LogicTestHelpers.Interact();
			FUnit hacker = WorldTestHelpers.PlayerUnit();
			Assert.Equal("Joyce", hacker.ProtoUnitName);
			Assert.Single(HackPanels());
			FPanelMinigameHacking panel = HackPanels()[0];
			Assert.Equal(hacker.ID, panel.InitiatingUnitID);

			for (int segment = 0; segment < 3; segment++)
			{
				foreach (FLabel label in WorldTestHelpers.Field<FLabel[]>(panel, "mCurrentLabels"))
				{
					Input.SimulateKeyPress((KeyCode)System.Enum.Parse(typeof(KeyCode), label.Text));
					EngineLoop.Step(2);
				}
			}
			EngineLoop.Step(10);
			Assert.Equal(FPanelMinigameHacking.Results.Success, panel.Result);
			Assert.Empty(HackPanels());
			Assert.Equal(FLogicChunkOpenable.eState.Open, LogicTestHelpers.Chunk<FLogicChunkOpenable>("HackDoor").State);
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}

	// A second symbol key in the same frame as the key that solves the last segment is ignored:
	// the hack stays a success and the panel closes.
	[Fact]
	public void HackingIgnoresAKeyAfterTheLastSegment()
	{
		LogicTestHelpers.LoadWorld("Logic");
		try
		{
			LogicTestHelpers.StandOn(23, 6);
			LogicTestHelpers.Interact();
			Assert.Single(HackPanels());
			FPanelMinigameHacking panel = HackPanels()[0];
			KeyCode key = KeyCode.None;
			for (int segment = 0; segment < 3; segment++)
			{
				foreach (FLabel label in WorldTestHelpers.Field<FLabel[]>(panel, "mCurrentLabels"))
				{
					if (key != KeyCode.None)
					{
						Input.SimulateKeyPress(key);
						EngineLoop.Step(2);
					}
					key = (KeyCode)System.Enum.Parse(typeof(KeyCode), label.Text);
				}
			}
			using (MenusTestUtil.LogCapture log = new MenusTestUtil.LogCapture())
			{
				Input.SimulateKeyPress(key);
				Input.SimulateKeyPress(key == KeyCode.A ? KeyCode.S : KeyCode.A);
				EngineLoop.Step(10);
				Assert.False(log.Has("[Exception]"), string.Join("\n", log.Lines));
			}
			Assert.Equal(FPanelMinigameHacking.Results.Success, panel.Result);
			Assert.Empty(HackPanels());
			Assert.Equal(FLogicChunkOpenable.eState.Open, LogicTestHelpers.Chunk<FLogicChunkOpenable>("HackDoor").State);
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}

	// A hack left to run out of time fails: the hacker takes the
	// prompt's FailDamage (10) and the door stays shut; a hack cancelled (FPageWorld.CancelHack, as
	// entering a cinematic does) costs nothing; either way the door can be hacked again.
	[Fact]
	public void HackFailsOnTimeoutWithDamageAndCancelsWithout()
	{
		LogicTestHelpers.LoadWorld("Logic");
		try
		{
			FLogicChunkPrompt prompt = LogicTestHelpers.Chunk<FLogicChunkPrompt>("HackDoor");
			LogicTestHelpers.StandOn(23, 6);
			LogicTestHelpers.Interact();
			FUnit hacker = WorldTestHelpers.PlayerUnit();
			float hitpoints = hacker.Hitpoints;
			Assert.Single(HackPanels());
			Assert.True(EngineLoop.RunUntil(() => HackPanels().Count == 0, 2000), "the hack did not time out");
			EngineLoop.Step(5);
			Assert.Equal(hitpoints - 10f, hacker.Hitpoints, 2);
			Assert.Equal(FLogicChunkPrompt.eState.None, prompt.State);
			Assert.Equal(FLogicChunkOpenable.eState.Closed, LogicTestHelpers.Chunk<FLogicChunkOpenable>("HackDoor").State);

			LogicTestHelpers.Interact();
			Assert.Single(HackPanels());
			FApp.PageWorld.CancelHack(hacker.ID);
			EngineLoop.Step(5);
			Assert.Empty(HackPanels());
			Assert.Equal(hitpoints - 10f, hacker.Hitpoints, 2);
			Assert.Equal(FLogicChunkPrompt.eState.None, prompt.State);
			Assert.Equal(FLogicChunkOpenable.eState.Closed, LogicTestHelpers.Chunk<FLogicChunkOpenable>("HackDoor").State);
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}

	static List<FPanelBoltCutter> CutterPanels()
	{
		return WorldTestHelpers.Field<List<FPanelBoltCutter>>(FApp.PageWorld, "mBoltCutterPanels");
	}

	static float TimerPercentage(FPanelBoltCutter panel)
	{
		return WorldTestHelpers.Field<float>(panel, "mTimer") / WorldTestHelpers.Field<float>(panel, "mTimeLimit");
	}

	// The bolt-cutter gate (FPromptBoltCutter -> FPageWorld.TurnOnBoltCutterPanel ->
	// FPanelBoltCutter) is worked by Joyce, who carries the cutters. A cut outside the marked
	// window fails and hurts her by the prompt's FailDamage (10); cutting (the Interact key)
	// inside the window of each of the two phases opens the gate.
	[Fact]
	public void BoltCutterFailsOutsideTheWindowAndCutsInsideIt()
	{
		LogicTestHelpers.LoadWorld("Logic");
		try
		{
			LogicTestHelpers.StandOn(20, 2);
			LogicTestHelpers.Interact(5);
			FUnit cutter = WorldTestHelpers.PlayerUnit();
			Assert.Equal("Joyce", cutter.ProtoUnitName);
			float hitpoints = cutter.Hitpoints;
			Assert.Single(CutterPanels());
			FPanelBoltCutter panel = CutterPanels()[0];
			Assert.True(TimerPercentage(panel) < WorldTestHelpers.Field<float>(panel, "mMinWindow"));
			Input.SimulateKeyPress(KeyCode.E);
			EngineLoop.Step(5);
			Assert.Equal(FPanelBoltCutter.Results.Fail, panel.Result);
			Assert.Empty(CutterPanels());
			Assert.Equal(hitpoints - 10f, cutter.Hitpoints, 2);
			Assert.Equal(FLogicChunkOpenable.eState.Closed, LogicTestHelpers.Chunk<FLogicChunkOpenable>("BoltGate").State);

			LogicTestHelpers.Interact(5);
			Assert.Single(CutterPanels());
			panel = CutterPanels()[0];
			for (int phase = 0; phase < 2; phase++)
			{
				FPanelBoltCutter p = panel;
				Assert.True(EngineLoop.RunUntil(() => TimerPercentage(p) >= WorldTestHelpers.Field<float>(p, "mMinWindow") + 0.02f
					&& TimerPercentage(p) <= WorldTestHelpers.Field<float>(p, "mMaxWindow") - 0.02f, 600), "the window did not come");
				Input.SimulateKeyPress(KeyCode.E);
				EngineLoop.Step(1);
			}
			EngineLoop.Step(10);
			Assert.Equal(FPanelBoltCutter.Results.Success, panel.Result);
			Assert.Equal(FLogicChunkOpenable.eState.Open, LogicTestHelpers.Chunk<FLogicChunkOpenable>("BoltGate").State);
			Assert.Equal(hitpoints - 10f, cutter.Hitpoints, 2);
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}

	// The cutter's cancel keys, Backspace (the world's Cancel action) and Escape
	// (the keymapper's Cancel key, the key the pages cancel with), each call a cut off; the panel
	// reports it as a fail, so the gate stays shut and Joyce takes the FailDamage.
	[Fact]
	public void BoltCutterCancelsFromTheKeyboard()
	{
		LogicTestHelpers.LoadWorld("Logic");
		try
		{
			LogicTestHelpers.StandOn(20, 2);
			foreach (KeyCode key in new[] { KeyCode.Backspace, KeyCode.Escape })
			{
				LogicTestHelpers.Interact(5);
				FUnit cutter = WorldTestHelpers.PlayerUnit();
				float hitpoints = cutter.Hitpoints;
				Assert.Single(CutterPanels());
				FPanelBoltCutter panel = CutterPanels()[0];
				Input.SimulateKeyPress(key);
				EngineLoop.Step(5);
				Assert.Equal(FPanelBoltCutter.Results.Fail, panel.Result);
				Assert.Empty(CutterPanels());
				Assert.False(FApp.HUD.PagePause.OnStage, key + " opened the pause page");
				Assert.Equal(hitpoints - 10f, cutter.Hitpoints, 2);
				Assert.Equal(FLogicChunkOpenable.eState.Closed, LogicTestHelpers.Chunk<FLogicChunkOpenable>("BoltGate").State);
				EngineLoop.Step(30);
			}
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}

	// Pause → Main Menu → Yes in the middle of a cut ends the world with the
	// cutter's panel on it and leaves the main menu on top.
	[Fact]
	public void QuittingMidCutLeavesTheMainMenuOnTop()
	{
		LogicTestHelpers.LoadWorld("Logic");
		try
		{
			LogicTestHelpers.StandOn(20, 2);
			LogicTestHelpers.Interact(5);
			Assert.Single(CutterPanels());
			FPanelBoltCutter panel = CutterPanels()[0];
			WorldTestHelpers.QuitToMainMenu();
			Assert.False(panel.OnStage);
			MenusTestUtil.AssertMainMenuOnTop();
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}
}
