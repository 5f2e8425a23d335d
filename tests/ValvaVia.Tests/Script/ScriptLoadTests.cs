using UnityEngine;
using Xunit;

[Collection("Game")]
public class ScriptLoadTests
{
	// Job J (console Load): typed in the console from the main menu, "Load Start" loads the Start
	// map; a map name that no world holds is reported and loads nothing.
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

			ScriptTestUtil.LoadMap("Start");
			Assert.Equal(new FPoint2(3, 2), WorldTestHelpers.PlayerUnit().TilePosition);
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}
}
