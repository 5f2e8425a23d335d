using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class MainMenuTests
{
	[Fact]
	public void BootReachesMainMenu()
	{
		Assert.True(FApp.HUD.PageMainMenu.OnStage);
	}
}
