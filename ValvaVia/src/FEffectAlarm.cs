/*
 * Signals a named room's alarm on or off. LoadXml reads the room name and the On flag, keeping
 * current values for missing attributes. DeepCopyData copies them. Apply looks the room up in the
 * world by name and forwards On to it.
 */
using System.Xml;

public class FEffectAlarm : FEffect<FContext>
{
    public string Room { get; protected set; }
    public bool On { get; protected set; }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }

        Room = root.GetAttrib("Room", Room);
        On = root.GetAttrib("On", On);
        return true;
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData(effect);

        FEffectAlarm _this = (FEffectAlarm)effect;
        _this.Room = Room;
        _this.On = On;
    }

    public override bool Apply(FContext context)
    {
        // With no context or no world there is nothing to look the room up in, so the effect
        // fails.
        if (context == null || context.World == null)
        {
            return false;
        }

        // An unknown or missing room name yields no room, so the effect fails without signalling
        // anything.
        FRoom room = context.World.GetRoomByName(Room);
        if (room == null)
        {
            return false;
        }

        room.OnAlarmSignal(On);
        return true;
    }
}
