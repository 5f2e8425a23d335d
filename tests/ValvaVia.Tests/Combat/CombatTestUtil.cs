using UnityEngine;
using Xunit;

/// <summary>
/// Shared helpers of the combat tests. Their worlds (Data/Worlds.xml): "Combat" (map
/// Data/Maps/Combat.xml, 13 x 5 tiles, floor x 1-11, z 1-3): the player starts on tile (2, 2),
/// Joyce beside him, and the thug "Thug1" (proto CombatThug: 20 hitpoints, notices players within
/// 3, knife cuts of 5 + 4 bleeding, drops two medkits and a coffee to whoever knocks it out) waits
/// on tile (10, 2). "CombatPit" (9 x 5 tiles): the brute "Brute1" (CombatBrute: 60 + 4 a cut,
/// notices players within 2) on tile (6, 2); the pit saves the game as the player enters it.
/// "CombatEscort" (as Combat): Barb (CombatEscort, 10 hitpoints, made the player's escort by a
/// trigger) on tile (7, 2) and the thug "Thug2" on tile (9, 2).
/// The player's fists (proto Fists) punch for his base damage of 10 (Interact), land a haymaker of
/// one and a half punches for one energy (Special) and block (Block).
/// </summary>
public static class CombatTestUtil
{
	/// <summary>
	/// Loads a world the way the debug console does: backquote, "Load name", Return, backquote.
	/// </summary>
	public static void LoadWorld(string name)
	{
		Assert.True(FApp.HUD.PageMainMenu.OnStage, "not at the main menu");
		Input.SimulateKeyPress(KeyCode.BackQuote);
		EngineLoop.Step(3);
		Assert.True(FApp.HUD.PageDebug.Console.OnStage, "the console did not open");
		Input.SimulateString("Load " + name);
		EngineLoop.Step(2);
		Input.SimulateKeyPress(KeyCode.Return);
		EngineLoop.Step(3);
		Input.SimulateKeyPress(KeyCode.BackQuote);
		EngineLoop.Step(3);
		WorldTestHelpers.WaitForWorld();
		Assert.Equal(name, FApp.World.WorldName);
	}

	/// <summary>
	/// The unit action params of a type ("Charge", "Beam") named "Test" and the type, added to
	/// FUnitActionParamsManager as a params file adds them (the game's file has none).
	/// </summary>
	public static T ActionParams<T>(string type) where T : FUnitActionParams
	{
		string name = "Test" + type;
		if (FUnitActionParamsManager.GetUnitActionParams<T>(name, null) == null)
		{
			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
			doc.LoadXml("<UnitActionParams><Params Type=\"" + type + "\" Name=\"" + name + "\"/></UnitActionParams>");
			Assert.True(FUnitActionParamsManager.LoadXml(doc.DocumentElement));
		}
		T parms = FUnitActionParamsManager.GetUnitActionParams<T>(name, null);
		Assert.NotNull(parms);
		return parms;
	}

	public static FUnit Unit(string uniqueName)
	{
		FUnit unit = FApp.World.GetUnitByUniqueName(uniqueName);
		Assert.NotNull(unit);
		return unit;
	}

	/// <summary>
	/// Walks the player's unit with the walk keys until it is within the given distance of the
	/// point (ground plane) or the frames run out; true when it got there. D walks +x +z, A -x -z,
	/// W -x +z, S +x -z.
	/// </summary>
	public static bool WalkTo(Vector3 point, float within, int maxFrames = 600)
	{
		FUnit unit = WorldTestHelpers.PlayerUnit();
		KeyCode[] keys = { KeyCode.D, KeyCode.A, KeyCode.W, KeyCode.S };
		bool[] held = new bool[4];
		bool arrived = false;
		for (int frame = 0; frame < maxFrames; frame++)
		{
			Vector3 delta = point - unit.SimPosition;
			delta.y = 0f;
			if (delta.magnitude <= within)
			{
				arrived = true;
				break;
			}
			float horiz = delta.x + delta.z;
			float vert = delta.z - delta.x;
			bool[] want = { horiz > 0.1f, horiz < -0.1f, vert > 0.1f, vert < -0.1f };
			for (int i = 0; i < 4; i++)
			{
				if (want[i] != held[i])
				{
					if (want[i]) Input.SimulateKeyDown(keys[i]); else Input.SimulateKeyUp(keys[i]);
					held[i] = want[i];
				}
			}
			EngineLoop.Step();
		}
		for (int i = 0; i < 4; i++)
		{
			if (held[i]) Input.SimulateKeyUp(keys[i]);
		}
		EngineLoop.Step(5);
		return arrived;
	}

	/// <summary>
	/// Presses a key (down one frame, up) and lets a few frames run.
	/// </summary>
	public static void Press(KeyCode key, int framesAfter = 5)
	{
		Input.SimulateKeyDown(key);
		EngineLoop.Step();
		Input.SimulateKeyUp(key);
		EngineLoop.Step(framesAfter);
	}

	/// <summary>
	/// Runs frames for the given seconds of game time.
	/// </summary>
	public static void RunSeconds(float seconds)
	{
		float end = Time.time + seconds;
		Assert.True(EngineLoop.RunUntil(() => Time.time >= end, (int)(seconds * 200) + 10));
	}
}
