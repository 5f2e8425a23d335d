/// <summary>
/// Applies one damage type to a target in repeated ticks. SetData sets the amount, period and tick
/// count, and each Update call advances a timer and deals at most one tick. A tick builds a
/// single-entry damage list and looks up optional death parameters for the damage type. It then
/// damages the target on behalf of the initiating unit, which is found by ID in the target's world.
/// If the target took the damage, the initiator also gets ApplyDamageLinkFromTarget. IsComplete
/// turns true once Count reaches zero.
/// </summary>
[SaveVersion(0)]
public class FDamageOverTimeEntry : ISaveRef {
    public int InitiatingUnitID { get; protected set; } = -1;
    public int FlyoffAttackingUnitID { get; protected set; } = -1;
    public int DamageTypeID { get; protected set; } = -1;
    public float Amount { get; protected set; }
    public float Period { get; protected set; } = 1;
    public int Count { get; protected set; }

    public bool IsComplete { get { return Count <= 0; } }

    public float Timer { get; protected set; }

    public FDamageOverTimeEntry() { }

    public void SetData(int initiatingUnitID, int flyoffAttackingUnitID, int damageTypeID, float amount, float period, int count) {
        InitiatingUnitID = initiatingUnitID;
        FlyoffAttackingUnitID = flyoffAttackingUnitID;
        DamageTypeID = damageTypeID;
        Amount = amount;
        Period = period;
        Count = count;
        Timer = 0;
    }

    public bool Update(float deltaTime, FUnit targetUnit) {
        // It is assumed at this point that this Target Unit is alive
        if (targetUnit == null || !targetUnit.IsAliveAndWell) { return false; }

        Timer += deltaTime;
        if (Timer < Period) {
            return false;
        }

        Count--;
        // Keeps the overshoot: with Period 1 and Timer 0.7, a 0.5 step gives 1.2, one tick and 0.2
        // left over; a step spanning several periods still deals only one tick.
        Timer %= Period;
        FUnit initUnit = targetUnit.World.GetUnit(InitiatingUnitID);
        var damageInfoList = new System.Collections.Generic.List<FDamageInfo>();
        FDamageInfo dInfo = FDamageInfo.CreateDamageInfo(DamageTypeID, Amount);
        if (dInfo == null) { return false; }
        damageInfoList.Add(dInfo);
        var atkInfo = new FAttackInfo {
            AllowRumble = false,
            FlyoffAttackingUnitID = FlyoffAttackingUnitID
        };
        FDeathParams deathParams = null;
        FDamageType dType = FDamageTypeManager.GetDamageTypeByID(DamageTypeID);
        if (dType != null && !string.IsNullOrEmpty(dType.DeathParams)) {
            deathParams = FDeathParamsManager.Get(dType.DeathParams);
        }
        
        if (targetUnit.TakeDamageRaw(initUnit, damageInfoList, true, false, false, false, atkInfo, deathParams)) {
            if (initUnit != null) {
                initUnit.ApplyDamageLinkFromTarget(targetUnit, damageInfoList, false, false, atkInfo, deathParams);
            }
        }
        return true;
    }

    public void SaveInternal(FSavegameWriter writer) { }

    public void LoadInternal(FSavegameReader reader) { }
}
