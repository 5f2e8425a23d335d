/*
 * Signal wiring between units and rooms. FProtoSignalAddress holds raw from and to address
 * strings. FSignalAddress resolves a dotted string into either a unit's chunk pin or one of six
 * room pins. Its chunk, room and unit lookups go through FApp.World at call time. FSignal pairs
 * two addresses with camera, secret and flag data; it is valid only when the source chunk outputs
 * its pin and the target accepts its pin. Each class writes and reads its fields in one fixed
 * order, and FSignal uses its save version to skip fields older saves lack.
 */
using UnityEngine;

// The prototype of a signal, holding the from and to address strings.
public class FProtoSignalAddress : ISaveRef
{
    public string FromAddressString { get; protected set; } = string.Empty;
    public string ToAddressString { get; protected set; } = string.Empty;

    public FProtoSignalAddress()
    {
    }

    /// <summary>
    /// Both strings are required; either one null or empty gives null.
    /// </summary>
    public static FProtoSignalAddress Create(string fromAddressString, string toAddressString)
    {
        if (string.IsNullOrEmpty(fromAddressString))
        {
            return null;
        }

        if (string.IsNullOrEmpty(toAddressString))
        {
            return null;
        }

        FProtoSignalAddress protoPlacement = new FProtoSignalAddress()
        {
            FromAddressString = fromAddressString,
            ToAddressString = toAddressString,
        };

        return protoPlacement;
    }

    /// <summary>
    /// Cloning goes through Create, so a source with an empty address string clones to null.
    /// </summary>
    public static FProtoSignalAddress Clone(FProtoSignalAddress other)
    {
        if (other == null)
        {
            return null;
        }

        return FProtoSignalAddress.Create(other.FromAddressString, other.ToAddressString);
    }

    public virtual void SaveInternal(FSavegameWriter writer)
    {
        // Order must match LoadInternal: from, then to.
        writer.WriteNullableString(FromAddressString);
        writer.WriteNullableString(ToAddressString);
    }

    public virtual void LoadInternal(FSavegameReader reader)
    {
        FromAddressString = reader.ReadNullableString();
        ToAddressString = reader.ReadNullableString();
    }

    public override string ToString()
    {
        return FromAddressString + " -> " + ToAddressString;
    }
}

// An instance of a signal (versus a prototype for signals)
[SaveVersion(2)]
public class FSignal : ISaveRef
{
    #region Versions

    /// <summary>
    /// Save versions at which fields were added; loading reads a field only when the save version
    /// is at least its constant.
    /// </summary>
    public const int cVersionAddedSecretDiscovered = 2;
    public const int cVersionAddedIndex = 1;

    #endregion

    public FSignalAddress FromAddress { get; protected set; }
    public FSignalAddress ToAddress { get; protected set; }
    public bool CameraReveal { get; protected set; }
    public bool SecretDiscovered { get; protected set; }
    public int FlagIndex { get; protected set; }

    // Constructors
    public FSignal()
    {
    }

    /// <summary>
    /// A signal is sendable only if its source chunk still exists and lists the pin among its
    /// OutputPins.
    /// </summary>
    public bool IsFromAddressValid()
    {
        if (FromAddress == null)
        {
            return false;
        }

        FLogicChunk fromLogicChunk = FromAddress.GetLogicChunk();
        if (fromLogicChunk == null)
        {
            return false;
        }

        // Check to make sure the logic chunk the signal is originating from can actually send this pin out.
        if (!fromLogicChunk.OutputPins.Contains(FromAddress.Pin))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// A unit chunk takes priority: when one resolves, only its InputPins decide. The room check
    /// runs only when no chunk is found, and allows just the six power, alarm and flicker pins.
    /// </summary>
    public bool IsToAddressValid()
    {
        if (ToAddress == null)
        {
            return false;
        }

        FLogicChunk toLogicChunk = ToAddress.GetLogicChunk();
        if (toLogicChunk != null)
        {
            if (toLogicChunk.InputPins.Contains(ToAddress.Pin))
            {
                return true;
            }

            return false;
        }

        if (ToAddress.GetRoom() != null)
        {
            if (ToAddress.Pin == FPin.PowerOn || ToAddress.Pin == FPin.PowerOff ||
                ToAddress.Pin == FPin.AlarmOn  || ToAddress.Pin == FPin.AlarmOff ||
                ToAddress.Pin == FPin.FlickerOn || ToAddress.Pin == FPin.FlickerOff)
            {                
                return true;
            }

            return false;
        }

        return false;
    }

    public bool IsValid()
    {
        // Both sides are evaluated every time and must both pass.
        bool fromAddressValid = IsFromAddressValid();
        bool toAddressValid = IsToAddressValid();

        if (!fromAddressValid || !toAddressValid)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Only the target is required; a signal created with a null fromAddress is returned but fails
    /// IsValid.
    /// </summary>
    public static FSignal Create(FSignalAddress fromAddress, FSignalAddress toAddress, bool cameraReveal = false, bool secretDiscovered = false, int flagIndex = 0)
    {
        if (toAddress == null)
        {
            return null;
        }
        
        FSignal signal = new FSignal()
        {
            FromAddress = fromAddress,
            ToAddress = toAddress,
            CameraReveal = cameraReveal,
            SecretDiscovered = secretDiscovered,
            FlagIndex = flagIndex
        };

        return signal;
    }   

    public FSignal DeepCopy()
    {
        FSignal clone = new FSignal();

        // Null addresses stay null in the copy; others get their own copies.
        if (FromAddress != null)
        {
            clone.FromAddress = FromAddress.DeepCopy();
        }

        if (ToAddress != null)
        {
            clone.ToAddress = ToAddress.DeepCopy();
        }

        clone.CameraReveal = CameraReveal;
        clone.SecretDiscovered = SecretDiscovered;
        clone.FlagIndex = FlagIndex;
        
        return clone;
    }

    public virtual void SaveInternal(FSavegameWriter writer)
    {
        // Order must match LoadInternal: two address refs, then CameraReveal, SecretDiscovered and
        // FlagIndex.
        FSaveRef.WriteRef<FSignalAddress>(writer, FromAddress);
        FSaveRef.WriteRef<FSignalAddress>(writer, ToAddress);

        writer.Write(CameraReveal);
        writer.Write(SecretDiscovered);
        writer.Write(FlagIndex);
    }

    public virtual void LoadInternal(FSavegameReader reader)
    {
        int version = reader.GetVersion(typeof(FSignal));

        FromAddress = FSaveRef.ReadRef<FSignalAddress>(reader);
        ToAddress = FSaveRef.ReadRef<FSignalAddress>(reader);
        CameraReveal = reader.ReadBool();

        // Version 0 saves leave SecretDiscovered false and FlagIndex 0; version 1 saves have
        // FlagIndex but no SecretDiscovered, and the reads keep the write order.
        if (version >= cVersionAddedSecretDiscovered)
        {
            SecretDiscovered = reader.ReadBool();
        }
        if (version >= cVersionAddedIndex)
        {
            FlagIndex = reader.ReadInt();
        }
    }
}

// An FSignalAddress is used to address a signal at a specific UnitID/StateName combo.
[SaveVersion(0)]
public class FSignalAddress : ISaveRef
{
    /// <summary>
    /// -1 marks the unused side: unit addresses have RoomID -1 and room addresses have UnitID -1.
    /// </summary>
    public int RoomID { get; protected set; } = -1;

    public int UnitID { get; protected set; } = -1;
    public string StateName { get; protected set; } = string.Empty;
    public FPin Pin { get; protected set; } = FPin.None;


    public FSignalAddress()
    {
    }

    /// <summary>
    /// Stores the values as given; nothing is checked against the world.
    /// </summary>
    public static FSignalAddress Create(int unitID, string chunkName, FPin pin)
    {
        FSignalAddress signalAddress = new FSignalAddress()
        {
            UnitID = unitID,
            StateName = chunkName,
            Pin = pin
        };

        return signalAddress;
    }

    /// <summary>
    /// Accepted forms: "Unit.Alias" resolved through the unit's input pin aliases, "Rooms.Room.Pin"
    /// for a room, and "Unit.Chunk.Pin". For example "Door1.Main.Activate" finds the unit named
    /// Door1 and its chunk Main, then checks the Activate pin. isInput picks whether the pin must
    /// be an input or an output of that chunk.
    /// </summary>
    public static FSignalAddress CreateFromString(string addressString, FUnit sourceUnit, bool isInput = true)
    {
        if (string.IsNullOrEmpty(addressString))
        {
            return null;
        }

        FWorld world = FApp.World;
        if (world == null)
        {
            return null;
        }

        string[] tokens = addressString.Split('.');
        if (tokens.Length != 2 && tokens.Length != 3)
        {
            return null;
        }

        FUnit toUnit = null;
        FRoom toRoom = null;
        string roomName = null;
        string toOrFromName = null;
        string toUnitOrChunkNameString = null;
        string toPinString = null;

        // two tokens
        if (tokens.Length == 2)
        {
            toOrFromName = tokens[0];
            toUnit = world.GetUnitByUniqueName(toOrFromName);
            if (toUnit != null)
            {
                // The two-token form always looks up an input pin alias, whatever isInput says.
                FProtoPinAlias inputPinAlias = toUnit.ProtoUnit.GetInputPinAliasByName(tokens[1]);
                if (inputPinAlias != null)
                {
                    toUnitOrChunkNameString = inputPinAlias.ChunkName;
                    toPinString = inputPinAlias.Pin.ToString();
                }
            }
        }
        // three tokens
        else if (tokens.Length == 3)
        {
            // The literal first token "Rooms" always selects the room form, so a unit with that
            // unique name is reachable only through the two-token alias form.
            if (tokens[0] == "Rooms")
            {
                roomName = tokens[1];
                toPinString = tokens[2];
            }
            else
            {
                toOrFromName = tokens[0];
                toUnitOrChunkNameString = tokens[1];
                toPinString = tokens[2];
            }
        }

        // we didnt find a unit yet, try the unique name
        if (toUnit == null)
        {
            toUnit = world.GetUnitByUniqueName(toOrFromName);
        }

        toRoom = world.GetRoomByName(roomName);

        if (toUnit == null && toRoom == null)
        {
            return null;
        }

        // unit
        if (toUnit != null)
        {
            FUnitAI unitAI = toUnit.AI;
            if (unitAI == null)
            {
                return null;
            }

            // toUnitOrChunkNameString
            FLogicChunk logicChunk = unitAI.GetLogicChunkByName(toUnitOrChunkNameString);
            if (logicChunk == null)
            {
                return null;
            }

            // An unparsable pin string becomes None and then stands or falls by the chunk's
            // HasInputPin or HasOutputPin.
            FPin pin = FEnum.Parse<FPin>(toPinString, FPin.None);

            bool pinValid = false;
            if (isInput)
            {
                pinValid = logicChunk.HasInputPin(pin);
            }
            else
            {
                pinValid = logicChunk.HasOutputPin(pin);
            }

            if (!pinValid)
            {
                return null;
            }


            FSignalAddress unitAddress = new FSignalAddress()
            {
                RoomID = -1,
                UnitID = toUnit.ID,
                StateName = logicChunk.Name,
                Pin = pin,
            };

            return unitAddress;
        }
        // room
        else if (toRoom != null)
        {
            // The same six pins IsToAddressValid accepts for rooms; anything else gives null.
            FPin pin = FEnum.Parse<FPin>(toPinString, FPin.None);

            // No room pins besides these are valid for wiring.
            if (pin != FPin.PowerOn && pin != FPin.PowerOff && 
                pin != FPin.AlarmOn  && pin != FPin.AlarmOff &&
                pin != FPin.FlickerOn && pin != FPin.FlickerOff)
            {
                return null;
            }

            FSignalAddress roomAddress = new FSignalAddress()
            {
                RoomID = toRoom.ID,
                UnitID = -1,
                StateName = null,
                Pin = pin
            };

            return roomAddress;
        }

        return null;
    }

    // The address of a signal is stored in one of these... 
    public FSignalAddress DeepCopy()
    {
        FSignalAddress clone = new FSignalAddress();
        clone.RoomID = RoomID;
        clone.UnitID = UnitID;
        clone.StateName = StateName;
        clone.Pin = Pin;
        return clone;
    }

    /// <summary>
    /// Resolved on each call from UnitID and StateName; null if the world, unit, AI or named chunk
    /// is missing.
    /// </summary>
    public FLogicChunk GetLogicChunk()
    {
        FWorld world = FApp.World;
        if (world == null)
        {
            return null;
        }

        FUnit unit = world.GetUnit(UnitID);
        if (unit == null)
        {
            return null;
        }

        FUnitAI unitAI = unit.AI;
        if (unitAI == null)
        {
            return null;
        }

        FLogicChunk logicChunk = unitAI.GetLogicChunkByName(StateName);
        if (logicChunk == null)
        {
            return null;
        }

        return logicChunk;
    }

    public FRoom GetRoom()
    {
        FWorld world = FApp.World;
        if (world == null)
        {
            return null;
        }

        // For a unit address RoomID is -1, and the result is whatever GetRoomByID returns for it.
        return world.GetRoomByID(RoomID);
    }

    public FUnit GetUnit()
    {
        FWorld world = FApp.World;
        if (world == null)
        {
            return null;
        }

        FUnit unit = world.GetUnit(UnitID);
        if (unit == null)
        {
            return null;
        }
        
        return unit;
    }

    public virtual void SaveInternal(FSavegameWriter writer)
    {
        // Order must match LoadInternal: RoomID, UnitID, StateName, Pin.
        writer.Write(RoomID);
        writer.Write(UnitID);
        writer.WriteNullableString(StateName);
        writer.WriteEnum<FPin>(Pin);
    }

    public virtual void LoadInternal(FSavegameReader reader)
    {
        RoomID = reader.ReadInt();
        UnitID = reader.ReadInt();
        StateName = reader.ReadNullableString();
        Pin = reader.ReadEnum<FPin>(FPin.None);
    }
}
