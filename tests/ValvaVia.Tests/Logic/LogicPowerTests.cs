using UnityEngine;
using Xunit;

[Collection("Game")]
public class LogicPowerTests
{
	// The breaker's proto signals (Activated -> Rooms.Lab.PowerOn) power the room "Lab";
	// its room-powered devices follow (FLogicChunkPowerable): the laser (FUnitAILaser2) lays a beam
	// over the free tiles in front of it, the camera zone (FUnitAISecurityCameraZone2) starts
	// throwing the player back out with a bubble, the gate in the doorway (a door outside the room,
	// crossed along x, so it takes power from the room beside it) powers on, and the map trigger
	// that waits for the powered room (FRequirementIsRoomPowered, FEffectSignal) opens the lab door.
	// Switching the breaker off takes it all down again. Without power the camera lets the player
	// through.
	[Fact]
	public void BreakerPowersTheLabsLaserCameraAndDoor()
	{
		LogicTestHelpers.LoadWorld("LogicLab");
		try
		{
			FUnit player = WorldTestHelpers.PlayerUnit();
			FRoom lab = FApp.World.GetRoomByName("Lab");
			FLogicChunkPowerable gate = LogicTestHelpers.Chunk<FLogicChunkPowerable>("LabGate");
			Assert.False(lab.IsPowered());
			Assert.Equal(FLogicChunkPowerable.eState.PoweredOff, gate.State);
			Assert.Equal(0, LogicTestHelpers.CountUnits("LaserBeam"));
			Assert.Equal(FLogicChunkOpenable.eState.Closed, LogicTestHelpers.Chunk<FLogicChunkOpenable>("LabDoor").State);
			LogicTestHelpers.StandOn(9, 2);
			Assert.True(LogicTestHelpers.WalkUntil(() => player.TilePosition.x >= 11, 60, KeyCode.S, KeyCode.D), "the dark camera zone stopped the player");

			LogicTestHelpers.StandOn(2, 6);
			LogicTestHelpers.Interact();
			EngineLoop.Step(5);
			Assert.True(lab.IsPowered());
			Assert.Equal(FLogicChunkPowerable.eState.PoweredOn, LogicTestHelpers.Chunk<FLogicChunkPowerable>("LabLaser").State);
			Assert.Equal(FLogicChunkPowerable.eState.PoweredOn, gate.State);
			Assert.Equal(5, LogicTestHelpers.CountUnits("LaserBeam"));
			foreach (FUnit unit in FApp.World.Units.Values)
			{
				if (unit.ProtoUnitName == "LaserBeam")
				{
					Assert.Equal(4, unit.TilePosition.z);
				}
			}
			Assert.Equal(FLogicChunkOpenable.eState.Open, LogicTestHelpers.Chunk<FLogicChunkOpenable>("LabDoor").State);

			LogicTestHelpers.StandOn(9, 2);
			Assert.False(LogicTestHelpers.WalkUntil(() => player.TilePosition.x >= 11, 60, KeyCode.S, KeyCode.D), "the camera zone let the player through");
			Assert.Contains("The camera spotted me!", LogicTestHelpers.Bubbles(player));

			LogicTestHelpers.StandOn(2, 6);
			LogicTestHelpers.Interact();
			EngineLoop.Step(5);
			Assert.False(lab.IsPowered());
			Assert.Equal(0, LogicTestHelpers.CountUnits("LaserBeam"));
			Assert.Equal(FLogicChunkPowerable.eState.PoweredOff, LogicTestHelpers.Chunk<FLogicChunkPowerable>("LabCamera").State);
			Assert.Equal(FLogicChunkPowerable.eState.PoweredOff, gate.State);
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}

	// With the lab unpowered and the player inside, the alarm keeps the room in its
	// alarm state frame after frame rather than flipping to the unpowered state and back.
	[Fact]
	public void AlarmInTheUnpoweredLabHoldsTheAlarmState()
	{
		LogicTestHelpers.LoadWorld("LogicLab");
		try
		{
			FRoom lab = FApp.World.GetRoomByName("Lab");
			LogicTestHelpers.StandOn(5, 6);
			LogicTestHelpers.Interact(10);
			Assert.True(lab.AlarmOn);
			Assert.False(lab.IsPowered());
			LogicTestHelpers.StandOn(12, 4);
			for (int i = 0; i < 10; i++)
			{
				EngineLoop.Step(1);
				Assert.Equal(FRoom.RoomStates.ActiveAlarm, lab.State);
			}
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}

	// The alarm switch signals Rooms.Lab.AlarmOn; the room's alarm turns the alarm
	// light's chunk on (FLogicChunkAlarmable with RoomAlarmOn, FUnitAIReactToAlarm), wakes the
	// lockdown trigger (group Rooms.Lab.AlarmOn, FRequirementAnyAlarmsActive) that shuts the lab
	// door, and starts the room's countdown (AlarmDuration 3 s); when it runs out the AlarmExpire
	// trigger turns the alarm off again (FEffectAlarm).
	[Fact]
	public void AlarmLocksTheLabUntilItsCountdownRunsOut()
	{
		LogicTestHelpers.LoadWorld("LogicLab");
		try
		{
			FRoom lab = FApp.World.GetRoomByName("Lab");
			FLogicChunkOpenable door = LogicTestHelpers.Chunk<FLogicChunkOpenable>("LabDoor");
			FLogicChunkAlarmable light = LogicTestHelpers.Chunk<FLogicChunkAlarmable>("AlarmLight");
			LogicTestHelpers.StandOn(2, 6);
			LogicTestHelpers.Interact();
			Assert.Equal(FLogicChunkOpenable.eState.Open, door.State);

			LogicTestHelpers.StandOn(5, 6);
			LogicTestHelpers.Interact(10);
			Assert.True(lab.AlarmOn);
			Assert.Equal(FLogicChunkAlarmable.eState.AlarmOn, light.State);
			Assert.Equal(FLogicChunkOpenable.eState.Closed, door.State);
			Assert.NotNull(FApp.World.GetTimer("Rooms.Lab.Alarm"));

			Assert.True(EngineLoop.RunUntil(() => !lab.AlarmOn, 600), "the alarm did not run out");
			EngineLoop.Step(5);
			Assert.Equal(FLogicChunkAlarmable.eState.AlarmOff, light.State);
			Assert.True(FApp.World.GetTimer("Rooms.Lab.Alarm").Stopped);
		}
		finally
		{
			WorldTestHelpers.EnsureMainMenu();
		}
	}
}
