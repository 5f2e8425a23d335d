/*
 * Shows a unit's power state through animation. It plays "Idle" when powered on and "Idle_off"
 * when powered off, once from the powerable chunk's state in PostCreate and again on later
 * PoweredOn or PoweredOff notifications. It keeps no state of its own, so save and load just call
 * the base class.
 */
using UnityEngine;
[SaveVersion(0)]
public class FUnitAIPowerOnly2 : FUnitAI
{
    public FUnitAIPowerOnly2()
    {

    }

    public override void Init(FUnit unit)
    {
        base.Init(unit);
    }

    public override void PostCreate()
    {
        base.PostCreate();

        // The chunk is looked up here rather than cached, and unlike the notification path this
        // does not check that it is enabled. States other than on or off play nothing.
        FLogicChunkPowerable powerable = GetOneLogicChunk<FLogicChunkPowerable>();
        if (powerable != null)
        {
            if (powerable.State == FLogicChunkPowerable.eState.PoweredOn)
            {
                HandlePoweredOn();
            }
            else if (powerable.State == FLogicChunkPowerable.eState.PoweredOff)
            {
                HandlePoweredOff();
            }
        }
    }

    void HandlePoweredOn()
    {
        Unit.PlayAnim("Idle", -1, true);
    }

    void HandlePoweredOff()
    {
        Unit.PlayAnim("Idle_off", -1, true);
    }

    public override void OnLogicChunkNotification(FLogicChunk state, FPin pin, bool isInitOrLoad)
    {
        // Only pins that a chunk owned by this AI actually outputs are handled.
        if (state == null || !LogicChunks.Contains(state) || !state.HasOutputPin(pin))
        {
            return;
        }

        if (pin == FPin.PoweredOn)
        {
            HandlePoweredOn();
        }
        else if (pin == FPin.PoweredOff)
        {
            HandlePoweredOff();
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
