/*
 * Requires every unit a selector picks to be inside a room looked up by name in the context's
 * world. There is no any-unit option: the first unit outside the room, or the first non-unit ID,
 * gives WARNING. The room name comes from a Room attribute and is saved as a nullable string.
 * Evaluation borrows a pooled ID list and releases it in a finally block.
 */
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// Requires that the unit ist inside a specific room
/// </summary>
[SaveVersion(1)]
public class FRequirementUnitInsideRoom : FContextRequirement
{
    public FUnitSelector UnitSelector { get; protected set; }
    public string Room { get; protected set; }

    public override bool DeepCopy(FRequirement<FContext> otherRequirement)
    {
        base.DeepCopy(otherRequirement);
        FRequirementUnitInsideRoom o = otherRequirement as FRequirementUnitInsideRoom;
        if (o == null)
        {
            return false;
        }
        UnitSelector = o.UnitSelector.DeepCopy();
        Room = o.Room;
        return true;
    }

    public override FRequirement<FContext> CreateDeepCopy()
    {
        FRequirementUnitInsideRoom r = new FRequirementUnitInsideRoom();
        r.DeepCopy(this);
        return r;
    }


    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }
        // Room is read before the selectors, and a missing attribute keeps its current value.
        Room = root.GetAttrib("Room", Room);
        List<FUnitSelector> selectorList = FUnitSelector.LoadXml(root, 1, this);
        if (selectorList.Count != 1)
        {
            return false;
        }
        UnitSelector = selectorList[0];
        return true;
    }

    public override EvaluateReturnCode EvaluateCore(FContext data)
    {
        if (data == null)
        {
            return EvaluateReturnCode.ERROR;
        }
        if (data.World == null)
        {
            return EvaluateReturnCode.ERROR;
        }
        if (UnitSelector == null)
        {
            return EvaluateReturnCode.ERROR;
        }
        List<FSimID> unitIDs = FListPool<FSimID>.Get();
        try
        {

            UnitSelector.SelectUnits(data, unitIDs);

            // The room is looked up by name on each evaluation; an unknown name gives WARNING.
            FRoom pRoom = data.World.GetRoomByName(Room);
            if (pRoom == null)
            {
                return EvaluateReturnCode.WARNING;
            }

            // An empty selection skips the loop and reaches OK.
            for (int i = 0; i < unitIDs.Count; i++)
            {
                if (unitIDs[i].IDType != FSimID.IDTypes.Unit)
                {
                    return EvaluateReturnCode.WARNING;
                }

                FUnit unit = data.World.GetUnit(unitIDs[i].ID);
                if (!pRoom.ContainsUnit(unit))
                {
                    return EvaluateReturnCode.WARNING;
                }
            }
            return EvaluateReturnCode.OK;
        }
        finally
        {
            FListPool<FSimID>.Release(unitIDs);
        }
    }

    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);
        writer.WriteRef(UnitSelector);
        writer.WriteNullableString(Room);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);
        UnitSelector = reader.ReadRef<FUnitSelector>();
        // Saves from version 0 hold no Room.
        if (reader.GetVersion(typeof(FRequirementUnitInsideRoom)) >= 1)
        {
            // When this read is skipped, Room keeps whatever value it held before LoadInternal
            // ran.
            Room = reader.ReadNullableString();
        }
    }


    public override string ToString()
    {
        return base.ToString() + string.Format("Unit[{0}], Room={1}", UnitSelector.ToString(), Room);
    }
}
