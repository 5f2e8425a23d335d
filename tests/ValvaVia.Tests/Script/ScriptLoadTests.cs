using UnityEngine;
using Xunit;

[Collection("Game")]
public class ScriptLoadTests
{
	// Job J (console Load): typed in the console from the main menu, "Load combat" loads the Combat
	// map, matched in any case, under the world's own name and with its level objects (the thug);
	// a map name that no world holds is reported and loads nothing.
	[Fact]
	public void ConsoleLoadStartsTheNamedMap()
	{
		try
		{
			ScriptTestUtil.TypeInConsole("Load Nowhere");
			Assert.Equal("Invalid map name.", System.Linq.Enumerable.Last(FConsoleCore.History).Text);
			EngineLoop.Step(10);
			Assert.Null(FApp.World);
			Assert.Same(FApp.HUD.PageMainMenu, FApp.HUD.TopPage);

			ScriptTestUtil.TypeInConsole("Load combat");
			WorldTestHelpers.WaitForWorld();
			Assert.Equal("Combat", FApp.World.WorldName);
			Assert.NotNull(FApp.World.GetUnitByUniqueName("Thug1"));
			Assert.Equal(new FPoint2(2, 2), WorldTestHelpers.PlayerUnit().TilePosition);
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}
}
