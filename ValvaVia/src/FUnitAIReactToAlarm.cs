/*
 * Mirrors an alarmable chunk's state in the unit's animation by looping "AlarmOn" or "AlarmOff".
 * This happens once in PostCreate from the current state and again on AlarmTurnedOn or
 * AlarmTurnedOff notifications. It keeps no state of its own, so save and load just call the base
 * class.
 */
using UnityEngine;
[SaveVersion(0)]
public class FUnitAIReactToAlarm : FUnitAI
{
    public FUnitAIReactToAlarm()
    {

    }

    public override void Init(FUnit unit)
    {
        base.Init(unit);
    }

    public override void PostCreate()
    {
        base.PostCreate();

        // A unit without an alarmable chunk, or in any other state, keeps its current animation.
        FLogicChunkAlarmable alarmable = GetOneLogicChunk<FLogicChunkAlarmable>();
        if (alarmable != null)
        {
            if (alarmable.State == FLogicChunkAlarmable.eState.AlarmOn)
            {
                HandleAlarmTurnedOn();
            }
            else if (alarmable.State == FLogicChunkAlarmable.eState.AlarmOff)
            {
                HandleAlarmTurnedOff();
            }
        }
    }

    void HandleAlarmTurnedOn()
    {
        // A unit that lacks this animation is left as it is, so units with only one or neither
        // alarm animation can still use this AI.
        if(Unit.HasAnimation("AlarmOn") == false)
        {
            return;
        }

        Unit.PlayAnim("AlarmOn", -1, true);
    }

    void HandleAlarmTurnedOff()
    {
        if (Unit.HasAnimation("AlarmOff") == false)
        {
            return;
        }

        Unit.PlayAnim("AlarmOff", -1, true);
    }

    public override void OnLogicChunkNotification(FLogicChunk state, FPin pin, bool isInitOrLoad)
    {
        // Notifications from chunks this AI does not own, or for pins the chunk does not output,
        // are dropped.
        if (state == null || !LogicChunks.Contains(state) || !state.HasOutputPin(pin))
        {
            return;
        }

        if (pin == FPin.AlarmTurnedOn)
        {
            HandleAlarmTurnedOn();
        }
        else if (pin == FPin.AlarmTurnedOff)
        {
            HandleAlarmTurnedOff();
        }
    }

    public override void Update(float deltaTime)
    {
        base.Update(deltaTime);
    }

    #region save/load
    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);
    }
    #endregion
}
