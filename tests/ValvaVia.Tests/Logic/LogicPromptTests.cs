using UnityEngine;
using Xunit;

[Collection("Game")]
public class LogicPromptTests
{
	// A door with a prompt chunk (FLogicChunkPrompt with a BoolDialog FProtoPrompt)
	// asks first: the Interact key opens the game's yes/no dialog (FHUD.OpenYesNoDialog) with the
	// prompt's strings. "No" leaves the door shut and the prompt ready again; "Yes" opens it.
	[Fact]
	public void ConfirmPromptOpensTheDoorOnlyOnYes()
	{
		LogicTestHelpers.LoadWorld("Logic");
		try
		{
			FLogicChunkOpenable door = LogicTestHelpers.Chunk<FLogicChunkOpenable>("PromptDoor");
			FLogicChunkPrompt prompt = LogicTestHelpers.Chunk<FLogicChunkPrompt>("PromptDoor");
			LogicTestHelpers.StandOn(5, 6);

			LogicTestHelpers.Interact();
			FPageOkDialog dialog = FApp.HUD.TopPage as FPageOkDialog;
			Assert.NotNull(dialog);
			Assert.Equal(FLogicChunkPrompt.eState.Prompting, prompt.State);
			WorldTestHelpers.AnswerTopDialog(false);
			EngineLoop.Step(10);
			Assert.Equal(FLogicChunkOpenable.eState.Closed, door.State);
			Assert.Equal(FLogicChunkPrompt.eState.None, prompt.State);

			LogicTestHelpers.Interact();
			Assert.True(FApp.HUD.TopPage is FPageOkDialog, "the prompt did not open again");
			WorldTestHelpers.AnswerTopDialog(true);
			EngineLoop.Step(10);
			Assert.Equal(FLogicChunkOpenable.eState.Open, door.State);
			Assert.Equal(FLogicChunkPrompt.eState.Complete, prompt.State);
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}
}
