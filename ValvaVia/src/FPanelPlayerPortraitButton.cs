/// <summary>
/// On release, looks up the panel's unit and hands it to PageWorld.HandlePlayerPortrait, passing
/// false for button ID 1 and true otherwise; a false result plays the UIFail sound. Exits early
/// without a world, page or unit.
/// </summary>
public class FPanelPlayerPortraitButton : FUIButton
{
	protected FPanelPlayer panelPlayer;

	public FPanelPlayerPortraitButton(string name, FPanelPlayer newPanelPlayer)
		: base(name)
	{
		panelPlayer = newPanelPlayer;
	}

	public override void HandleTouchRelease(FUICollider button, FTouch touch)
	{
		base.HandleTouchRelease(button, touch);
		if (FApp.World == null || FApp.PageWorld == null)
		{
			return;
		}
		FUnit unit = FApp.World.GetUnit(panelPlayer.UnitID);
		if (unit == null)
		{
			return;
		}
		bool flag = false;
		flag = (touch.ButtonID == 1) ? FApp.PageWorld.HandlePlayerPortrait(unit, false) : FApp.PageWorld.HandlePlayerPortrait(unit, true);
		if (!flag)
		{
			FApp.SoundManager.PlaySoundSet("UIFail");
		}
	}
}
