/*
 * Effect that builds a signal from an address string and delivers it either to the logic chunk
 * behind a unit or to a room. Apply resolves the address relative to context.Source, creates the
 * signal and routes it. With CameraReveal set and a unit at the address, the signal is delivered
 * in the completion callback of a camera pan to that unit rather than immediately. Room delivery
 * handles only the power, alarm and flicker on/off pins.
 */
using System.Xml;
using UnityEngine;

public class FEffectSignal : FEffect<FContext>    
{
    #region Instance Properties
    public string Address { get; protected set; } = string.Empty;
    public bool CameraReveal { get; protected set; }
    public bool SecretDiscovered { get; protected set; }
    public int FlagIndex { get; protected set; }
    #endregion

    public override bool LoadXml(XmlElement root)
    {
        #region Sanity
        if (!base.LoadXml(root)) { return false; }    
        #endregion

        Address             = root.GetAttrib("Address", Address);
        CameraReveal        = root.GetAttrib("CameraReveal", CameraReveal);
        SecretDiscovered    = root.GetAttrib("SecretDiscovered", SecretDiscovered);
        FlagIndex           = root.GetAttrib("FlagIndex", FlagIndex);

        return true;
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData(effect);
        FEffectSignal castEffect    = (FEffectSignal)effect;
        castEffect.Address          = Address;
        castEffect.CameraReveal     = CameraReveal;
        castEffect.SecretDiscovered = SecretDiscovered;
        castEffect.FlagIndex        = FlagIndex;
    }

    public override bool Apply(FContext context)
    {
        #region Sanity
        if (context == null || context.World == null) { return false; }
        #endregion

        // Generate the signal. 
        FSignalAddress toAddress = FSignalAddress.CreateFromString(Address, context.Source, true);
        // A null from address parsing or from signal creation ends Apply with false before
        // anything is sent.
        if (toAddress == null) { return false; }
        FSignal signal = FSignal.Create(null, toAddress, CameraReveal, SecretDiscovered, FlagIndex);
        if (signal == null) { return false; }

        // Send the signal
        if (signal.ToAddress.GetUnit() != null)
        {         
            // Never send signals directly to SecretControllers, let the logic chunk decide what to do with them.
            FLogicChunk toChunk = signal.ToAddress.GetLogicChunk();
            // A unit address whose logic chunk cannot be found fails without sending anything.
            if (toChunk == null) { return false; }                        
            // Camera reveal needs a unit at the address; when GetUnit returns null, the signal is
            // sent at once below instead.
            if (CameraReveal)
            {
                FUnit triggeringUnit = toAddress.GetUnit();
                if (triggeringUnit != null)
                {
                    // Both branches stop control and escort units and pan the solo camera with the
                    // same timing, delivering the signal in that pan's callback. In co-op, a
                    // second pan moves the co-op camera to the same unit with an empty callback,
                    // so the signal is still delivered only once.
                    if (FApp.IsCoOp == false)
                    {
                        FApp.World.StopAllControlAndEscortUnits();
                        FApp.World.PanCameraToUnit(triggeringUnit, FWorld.CameraTargetType.Solo, 0.25f, 1.50f, 1.50f, 1.0f, () =>
                        {
                            toChunk.OnSignal(signal);
                        });
                        // Returning here keeps the direct OnSignal call below from delivering the
                        // signal a second time.
                        return true;
                    }
                    else
                    {
                        FApp.World.StopAllControlAndEscortUnits();
                        FApp.World.PanCameraToUnit(triggeringUnit, FWorld.CameraTargetType.Solo, 0.25f, 1.50f, 1.50f, 1.0f, () =>
                        {
                            toChunk.OnSignal(signal);
                        });

                        // If we have a coop unit, add it to the camera movement.
                        FApp.World.PanCameraToUnit(triggeringUnit, FWorld.CameraTargetType.Coop, 0.25f, 1.50f, 1.50f, 1.0f, () => { });                        
                        return true;
                    }
                }                
            }            
            toChunk.OnSignal(signal);
            return true;            
        }
        else
        {
            // Addresses without a unit are tried as rooms; the pin decides which room handler runs
            // and whether it is given true or false.
            FRoom room = signal.ToAddress.GetRoom();
            if (room != null)
            {
                switch (signal.ToAddress.Pin)
                {
                    case FPin.PowerOn:
                        room.OnPowerSignal(true);
                        return true;
                    case FPin.PowerOff:
                        room.OnPowerSignal(false);
                        return true;
                    case FPin.AlarmOn:
                        room.OnAlarmSignal(true);
                        return true;
                    case FPin.AlarmOff:
                        room.OnAlarmSignal(false);
                        return true;
                    case FPin.FlickerOn:
                        room.OnFlickerSignal(true);
                        return true;
                    case FPin.FlickerOff:
                        room.OnFlickerSignal(false);
                        return true;
                }
            }          
        }

        // Reached when there is no room or the pin is not one of the six handled, so the signal
        // goes nowhere.
        return false;
    }
}
