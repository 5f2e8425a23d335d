/*
 * Records one unit's pending attack: the attacker, the ID of the action it will use, the target
 * unit and a world position. Both units are saved as references. LoadInternal reads the fields in
 * the same order SaveInternal writes them, and the two must stay in step.
 */
using UnityEngine;

[SaveVersion(0)]
public class FAttackReservation : ISaveRef {
    public FUnit Attacker { get; set; }
    public int AttackerActionID { get; set; }

    public FUnit Target { get; set; }
    public Vector3 Position { get; set; }

    public FAttackReservation() { }

    public FAttackReservation(FUnit attacker, int actionID, FUnit target, Vector3 position) {
        Attacker = attacker;
        AttackerActionID = actionID;

        Target = target;
        Position = position;
    }

    public void SaveInternal(FSavegameWriter writer) {
        writer.WriteRef(Attacker);
        writer.Write(AttackerActionID);
        writer.WriteRef(Target);
        writer.Write(Position);
    }

    public void LoadInternal(FSavegameReader reader) {
        Attacker = reader.ReadRef<FUnit>();
        AttackerActionID = reader.ReadInt();
        Target = reader.ReadRef<FUnit>();
        Position = reader.ReadVector3();
    }
}
