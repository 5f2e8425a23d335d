using System.Xml;
using UnityEngine;
using Xunit;

[Collection("Game")]
public class ScriptTriggerTests
{
	static int Variable(string name)
	{
		FGameStateVariable variable = FApp.PlayerMeta.GetVariable(name);
		Assert.NotNull(variable);
		return variable.Value;
	}

	// The Script world's triggers (Data/Triggers/ScriptTriggers.xml) create game-state
	// variables and a count-down timer shown in the timer panel; when the timer runs out, one
	// trigger fires once, sets a variable and switches on another, which fires three times half a
	// second of game time apart and then completes.
	[Fact]
	public void TimerRunsOutAndVariableChainsTriggers()
	{
		try
		{
			ScriptTestUtil.LoadMap("Script");
			FWorld world = FApp.World;
			FWorldTimer timer = world.GetTimer("ScriptClock");
			Assert.NotNull(timer);
			Assert.True(timer.CountDown);
			Assert.InRange(timer.Timer, 0.1f, 1.95f);
			Assert.Equal(0, Variable("ScriptStage"));
			Assert.Equal(FTrigger.States.Inactive, world.Triggers.GetTrigger("ScriptTick").State);

			FPanelTimer panel = FApp.PageWorld.PanelTimer;
			Assert.True(panel.OnStage, "the timer panel is not shown");
			Assert.Equal("ScriptClock", panel.TimerName);
			Assert.Equal("Hurry!", WorldTestHelpers.Field<FLabel>(panel, "mTitleText").Text);
			FUIProgressBar bar = WorldTestHelpers.Field<FUIProgressBar>(panel, "mBar");
			Assert.InRange(bar.Percentage, 0.05f, 0.97f);

			Assert.True(EngineLoop.RunUntil(() => Variable("ScriptStage") != 0, 300), "the clock trigger did not fire");
			Assert.Equal(0f, timer.Timer);
			Assert.True(world.GameTime >= 2f);
			EngineLoop.Step(2);
			Assert.False(panel.OnStage, "the timer panel stayed up");

			// The tick trigger is on now and fires at most every 0.5 s of game time.
			FTrigger tick = world.Triggers.GetTrigger("ScriptTick");
			Assert.True(EngineLoop.RunUntil(() => Variable("ScriptTicks") == 1, 10));
			float first = tick.LastInvokeTime;
			Assert.True(EngineLoop.RunUntil(() => Variable("ScriptTicks") == 2, 120));
			Assert.InRange(tick.LastInvokeTime - first, 0.5f, 0.55f);
			Assert.True(EngineLoop.RunUntil(() => Variable("ScriptTicks") == 3, 120));
			Assert.InRange(tick.LastInvokeTime - first, 1f, 1.1f);
			EngineLoop.Step(120);
			Assert.Equal(3, Variable("ScriptTicks"));
			Assert.Equal(1, Variable("ScriptStage"));
			Assert.True(tick.IsComplete);
			Assert.True(world.Triggers.GetTrigger("ScriptClockDone").IsComplete);
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}

	// Walking into the North room fires a trigger once (InvokeOnce): it counts the visit and
	// takes 10 hit points through a reflected unit property (FloatUnit Hitpoints); it stays off
	// while the player stays there, and a visit to the South room switches it on again.
	[Fact]
	public void RoomTriggerFiresOncePerVisitWhenSwitchedOnAgain()
	{
		try
		{
			ScriptTestUtil.LoadMap("Script");
			FUnit unit = WorldTestHelpers.PlayerUnit();
			float hitpoints = unit.Hitpoints;
			FRoom north = FApp.World.GetRoomByName("North");
			Assert.NotNull(north);

			WorldTestHelpers.HoldKey(KeyCode.W, 60);
			Assert.Same(north, FApp.World.GetRoomForTile(unit.TilePosition));
			Assert.True(EngineLoop.RunUntil(() => Variable("ScriptNorthVisits") == 1, 60), "the room trigger did not fire");
			Assert.Equal(hitpoints - 10f, unit.Hitpoints);
			EngineLoop.Step(90);
			Assert.Equal(1, Variable("ScriptNorthVisits"));
			Assert.Equal(FTrigger.States.Inactive, FApp.World.Triggers.GetTrigger("ScriptNorth").State);

			WorldTestHelpers.HoldKey(KeyCode.S, 90);
			Assert.Equal(FTrigger.States.Active, FApp.World.Triggers.GetTrigger("ScriptNorth").State);
			Assert.Equal(1, Variable("ScriptNorthVisits"));
			WorldTestHelpers.HoldKey(KeyCode.W, 90);
			Assert.True(EngineLoop.RunUntil(() => Variable("ScriptNorthVisits") == 2, 60), "the room trigger did not fire again");
			Assert.Equal(hitpoints - 20f, unit.Hitpoints);
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}

	// An effect list written into a savegame and read back keeps its target tags: its group
	// tagged for the talker still destroys the talker.
	[Fact]
	public void EffectListKeepsItsTargetTagsThroughASavegame()
	{
		try
		{
			ScriptTestUtil.LoadMap("Script");
			Assert.NotNull(FApp.World.GetUnitByUniqueName("Talker"));
			FEffectList effects = WorldTestHelpers.SaveAndLoad(FEffectList.CreateFromXml(Xml(
				"<Effects><Target Tags='Units.ScriptNPC'><Effect Type='DestroyUnit'/></Target></Effects>")));
			effects.Apply(FApp.World.CreateContext());
			EngineLoop.Step(2);
			Assert.Null(FApp.World.GetUnitByUniqueName("Talker"));
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}

	// A room requirement written into a savegame and read back still looks at its room: with the
	// player's unit in the North room it holds.
	[Fact]
	public void RoomRequirementKeepsItsRoomThroughASavegame()
	{
		try
		{
			ScriptTestUtil.LoadMap("Script");
			XmlElement xml = Xml("<Require Type='UnitInsideRoom' Room='North'><Unit Tags='Units.SoloUnit'/></Require>");
			FRequirement<FContext> inside = FRequirement<FContext>.CreateFromXml(xml);
			Assert.True(inside.LoadXml(xml));
			WorldTestHelpers.HoldKey(KeyCode.W, 60);
			Assert.True(inside.Evaluate(FApp.World.CreateContext()));
			Assert.True(WorldTestHelpers.SaveAndLoad(inside).Evaluate(FApp.World.CreateContext()));
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}

	// A zone count requirement written into a savegame and read back still counts in its zone:
	// no unit stands in the empty zone, so "count = 0" holds.
	[Fact]
	public void ZoneCountRequirementKeepsItsZoneThroughASavegame()
	{
		GameObject zoneObject = new GameObject("ScriptZone");
		try
		{
			ScriptTestUtil.LoadMap("Script");
			FZoneInfo info = zoneObject.AddComponent<FZoneInfo>();
			info.ZoneName = "ScriptZone";
			WorldTestHelpers.Field<System.Collections.Generic.Dictionary<string, FZone>>(FApp.World, "mZonesByName").Add("ScriptZone", new FZone(info));
			XmlElement xml = Xml("<Require Type='UnitCountInZone' Zone='ScriptZone' Tags='Units' Op='EQ' Value1='0'/>");
			FRequirement<FContext> count = FRequirement<FContext>.CreateFromXml(xml);
			Assert.True(count.LoadXml(xml));
			Assert.True(count.Evaluate(FApp.World.CreateContext()));
			Assert.True(WorldTestHelpers.SaveAndLoad(count).Evaluate(FApp.World.CreateContext()));
		}
		finally
		{
			Object.Destroy(zoneObject);
			WorldTestHelpers.EnsureMainMenu();
		}
	}

	static XmlElement Xml(string text)
	{
		XmlDocument document = new XmlDocument();
		document.LoadXml(text);
		return document.DocumentElement;
	}

	// The trigger manager's rules: a duplicate name is refused unless the first one is Replaceable;
	// an unknown requirement type keeps a trigger out; a Negate requirement and an unset variable
	// (read as 0) decide firing; a completed trigger only comes back with ResetInvoke; a stopped
	// world timer waits for StartTimer.
	[Fact]
	public void TriggerManagerRules()
	{
		try
		{
			ScriptTestUtil.LoadMap("Script");
			FGameStateVariable count = FApp.PlayerMeta.GetOrCreateVariable("ScriptRuleCount");
			count.SetValue(0);
			FTriggerManager manager = new FTriggerManager();
			manager.LoadXml(Xml(@"<Triggers>
				<Trigger Name='Count'>
					<Require Type='GameStateVariable' Variable='ScriptRuleUnset' Op='EQ' Value1='0'/>
					<Target><Effect Type='ModifyGameStateVariable' Variable='ScriptRuleCount' Op='Add' Value1='1'/></Target>
				</Trigger>
				<Trigger Name='Count'>
					<Target><Effect Type='ModifyGameStateVariable' Variable='ScriptRuleCount' Op='Add' Value1='100'/></Target>
				</Trigger>
				<Trigger Name='Broken'>
					<Require Type='NoSuchRequirement'/>
				</Trigger>
				<Trigger Name='Never'>
					<Require Type='GameStateVariable' Variable='ScriptRuleUnset' Op='EQ' Value1='0' Negate='true'/>
					<Target><Effect Type='ModifyGameStateVariable' Variable='ScriptRuleCount' Op='Add' Value1='1000'/></Target>
				</Trigger>
				<Trigger Name='Swap' Replaceable='true'/>
				<Trigger Name='Swap' Replace='true' State='Inactive'/>
				<Trigger Name='Clock'>
					<Target>
						<Effect Type='CreateTimer' Timer='ScriptRuleClock' Value1='5' CountDown='true'/>
						<Effect Type='StopTimer' Timer='ScriptRuleClock'/>
					</Target>
				</Trigger>
				<Trigger Name='Go' State='Inactive'>
					<Target><Effect Type='StartTimer' Timer='ScriptRuleClock'/></Target>
				</Trigger>
			</Triggers>"));
			Assert.True(manager.Initialize(FApp.World.CreateContext()));
			Assert.Null(manager.GetTrigger("Broken"));
			Assert.Equal(FTrigger.States.Inactive, manager.GetTrigger("Swap").State);

			manager.Update(0.1f);
			manager.Update(0.1f);
			Assert.Equal(1, count.Value);
			Assert.True(manager.GetTrigger("Count").IsComplete);
			Assert.True(manager.GetTrigger("Never").IsActive);

			Assert.False(manager.ActivateTrigger("Count", false));
			manager.Update(0.1f);
			Assert.Equal(1, count.Value);
			Assert.True(manager.ActivateTrigger("Count", true));
			manager.Update(0.1f);
			manager.Update(0.1f);
			Assert.Equal(2, count.Value);

			// A stopped world timer keeps its time until a StartTimer effect runs it again.
			FWorldTimer clock = FApp.World.GetTimer("ScriptRuleClock");
			Assert.True(clock.Stopped);
			EngineLoop.Step(30);
			Assert.Equal(5f, clock.Timer);
			Assert.True(manager.ActivateTrigger("Go", false));
			manager.Update(0.1f);
			Assert.True(clock.Stopped);
			manager.Update(0.1f);
			EngineLoop.Step(30);
			Assert.False(clock.Stopped);
			Assert.InRange(clock.Timer, 4f, 4.6f);
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}
}
