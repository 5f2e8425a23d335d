/*
 * Adds door settings to unit start data: whether it is locked, whether it closes on spawn, whether
 * an unlock persists, whether it can be toggled, the item that unlocks it, a count of plates
 * needed, four named pressure plates, and a room it reveals. It is Serializable, and the base
 * class lists it through XmlInclude, so XML serialization of a base-typed value can write and read
 * it. Binary saving goes through the base class's SaveInternal and LoadInternal, which cover only
 * the base fields.
 */
using System;

[Serializable]
public class FProtoDoorStartData : FProtoUnitStartData
{
    public bool Locked
    {
        get;
        set;
    }

    public bool CloseOnSpawn
    {
        get;
        set;
    }

    public bool UnlockPersists
    {
        get;
        set;
    }

    public bool Toggleable
    {
        get;
        set;
    }

    public string ItemToUnlock
    {
        get;
        set;
    }

    public int NumPlatesNeeded
    {
        get;
        set;
    }

    public string PressurePlate01
    {
        get;
        set;
    }

    public string PressurePlate02
    {
        get;
        set;
    }

    public string PressurePlate03
    {
        get;
        set;
    }

    public string PressurePlate04
    {
        get;
        set;
    }

    public string RevealsRoom
    {
        get;
        set;
    }

    /// <summary>
    /// The base default constructor runs first, so the unit fields get their defaults before the
    /// door fields are set here; RevealsRoom is not set and so stays null.
    /// </summary>
    public FProtoDoorStartData()
    {
        this.Locked = false;
        this.CloseOnSpawn = false;
        this.UnlockPersists = false;
        this.Toggleable = false;
        this.ItemToUnlock = string.Empty;
        this.NumPlatesNeeded = 0;
        this.PressurePlate01 = string.Empty;
        this.PressurePlate02 = string.Empty;
        this.PressurePlate03 = string.Empty;
        this.PressurePlate04 = string.Empty;
    }

    /// <summary>
    /// The base copy constructor copies the unit fields, with the same sharing of lists and arrays
    /// that it has; the door fields, all bools, ints and strings, are then copied here one by one.
    /// </summary>
    public FProtoDoorStartData(FProtoDoorStartData other)
        : base(other)
    {
        this.Locked = other.Locked;
        this.CloseOnSpawn = other.CloseOnSpawn;
        this.UnlockPersists = other.UnlockPersists;
        this.Toggleable = other.Toggleable;
        this.ItemToUnlock = other.ItemToUnlock;
        this.NumPlatesNeeded = other.NumPlatesNeeded;
        this.PressurePlate01 = other.PressurePlate01;
        this.PressurePlate02 = other.PressurePlate02;
        this.PressurePlate03 = other.PressurePlate03;
        this.PressurePlate04 = other.PressurePlate04;
        this.RevealsRoom = other.RevealsRoom;
    }
}
