/// <summary>
/// Counts down a spell cooldown for one gear unit and holds an optional visual effect. Update
/// subtracts elapsed time and clamps at zero, so IsComplete turns true once the time has passed.
/// ClearEffects disposes the effect and drops it, so a second call does nothing. Saving writes the
/// unit ID, spell name and remaining time but not the effect, so a loaded entry has no effect to
/// clear.
/// </summary>
[SaveVersion(0)]
public class FGearSpellCooldown : ISaveRef {

    public int GearUnitID { get; set; }
    public string SpellName { get; set; }

    protected float mCooldown;
    public float Cooldown { get { return mCooldown; } }

    public bool IsComplete { get { return mCooldown <= 0; } }

    private FVisObject mEffect;

    public FGearSpellCooldown() { }

    public FGearSpellCooldown(int gearUnitID, string spellName, float cooldown, FVisObject effectObject) {
        GearUnitID = gearUnitID;
        SpellName = spellName;
        mCooldown = cooldown;
        mEffect = effectObject;
    }

    public void SetCooldown(float v) {
        mCooldown = v;
    }

    public void Update(float deltaTime) {
        mCooldown -= deltaTime;
        if (mCooldown < 0) {
            mCooldown = 0;
        }
    }


    public void SaveInternal(FSavegameWriter writer) {
        writer.Write(GearUnitID);
        writer.Write(SpellName);
        writer.Write(mCooldown);
    }

    public void LoadInternal(FSavegameReader reader) {
        GearUnitID = reader.ReadInt();
        SpellName = reader.ReadString();
        mCooldown = reader.ReadFloat();
    }

    internal void ClearEffects() {
        if (mEffect != null) {
            mEffect.DelayedDispose();
            mEffect = null;
        }
    }
}
