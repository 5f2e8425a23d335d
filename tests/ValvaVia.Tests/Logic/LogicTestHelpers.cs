using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// Shared helpers of the world-interaction tests. The worlds "Logic", "LogicLab" and "LogicYard"
/// (Data/Maps/Logic*.xml, level objects in the tests' Resources/Scenes/Default.scene, map triggers in
/// Data/Triggers/Logic*Triggers.xml) hold the devices; a test starts a new game and then goes
/// there with the debug console's Load command, as a developer reaches a map.
/// </summary>
public static class LogicTestHelpers
{
	public static void LoadWorld(string worldName)
	{
		// A new game first, so every test starts from the same party and inventory.
		WorldTestHelpers.StartNewGame(FWorld.GameDifficultyLevel.Standard);
		FConsoleCore.Execute("Load " + worldName, false);
		Assert.True(EngineLoop.RunUntil(() => FApp.World == null || FApp.World.WorldName == worldName, 600), "the world did not change");
		WorldTestHelpers.WaitForWorld();
		Assert.Equal(worldName, FApp.World.WorldName);
	}

	public static FUnit Device(string uniqueName)
	{
		FUnit unit = FApp.World.GetUnitByUniqueName(uniqueName);
		Assert.NotNull(unit);
		return unit;
	}

	public static T Chunk<T>(string uniqueName) where T : FLogicChunk
	{
		T chunk = Device(uniqueName).AI.GetOneLogicChunk<T>();
		Assert.NotNull(chunk);
		return chunk;
	}

	/// <summary>
	/// Sets the player's unit down on the centre of a tile (test setup; the tests then act through
	/// the game's keys).
	/// </summary>
	public static void StandOn(int x, int z)
	{
		FUnit unit = WorldTestHelpers.PlayerUnit();
		unit.DoStop(true);
		unit.SetSimPosition(FWorld.TileCenterToSim(x, z), true, true);
		EngineLoop.Step(5);
		Assert.Equal(new FPoint2(x, z), unit.TilePosition);
	}

	/// <summary>
	/// Presses the Interact key (E) and lets the work action run.
	/// </summary>
	public static void Interact(int frames = 60)
	{
		Input.SimulateKeyPress(KeyCode.E);
		EngineLoop.Step(frames);
	}

	/// <summary>
	/// Holds the walk keys until the condition holds (or maxFrames pass), then lets them go. W, A,
	/// S and D walk up, left, down and right on screen; two held together walk along one tile axis
	/// (S + A is -z, W + D is +z, S + D is +x, W + A is -x).
	/// </summary>
	public static bool WalkUntil(System.Func<bool> condition, int maxFrames, params KeyCode[] keys)
	{
		foreach (KeyCode key in keys)
		{
			Input.SimulateKeyDown(key);
		}
		try
		{
			return EngineLoop.RunUntil(condition, maxFrames);
		}
		finally
		{
			foreach (KeyCode key in keys)
			{
				Input.SimulateKeyUp(key);
			}
			EngineLoop.Step(5);
		}
	}

	public static int CountUnits(string protoUnitName)
	{
		int count = 0;
		foreach (FUnit unit in FApp.World.Units.Values)
		{
			if (unit.ProtoUnitName == protoUnitName && !unit.IsInInventory)
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// The texts of the interact bubbles (FPanelInteractable) that are up for the unit.
	/// </summary>
	public static List<string> Bubbles(FUnit sourceUnit)
	{
		List<string> texts = new List<string>();
		foreach (FPanelInteractable panel in WorldTestHelpers.Field<List<FPanelInteractable>>(FApp.PageWorld, "mInteractablePanels"))
		{
			if (panel.SourceUnit == sourceUnit && panel.OnStage)
			{
				texts.Add(WorldTestHelpers.Field<FLabel>(panel, "mTextLabel").Text);
			}
		}
		return texts;
	}
}
