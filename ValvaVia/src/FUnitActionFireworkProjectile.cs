/*
 * Moves a projectile along a straight path with a spiral wobble that widens and then narrows.
 * Start randomises the extra speed and the spiral shape once, after the base start succeeds, and
 * GetNewProjectilePosition applies them on every step.
 */
using UnityEngine;

[SaveVersion(0)]
public class FUnitActionFireworkProjectile : FUnitActionProjectile
{
    const float cAdditionalSpeedFromDistanceMin = 0.8f;
    const float cAdditionalSpeedFromDistanceMax = 1.2f;
    const float cSpiralRotationSpeedMin = 16.0f;
    const float cSpiralRotationSpeedMax = 20.0f;
    const float cSpiralRadiusMin = 0.7f;
    const float cSpiralRadiusMax = 1.3f;
    const float cSpiralApexTMin = 0.3f;
    const float cSpiralApexTMax = 0.6f;
    const float cSpiralApexExponentMin = 1.5f;
    const float cSpiralApexExponentMax = 2.5f;
	
    float mSpiralRotationSpeed = 17;
    float mSpiralRadius = 1.25f;
    float mSpiralApexT = 0.4f;
    float mSpiralApexExponent = 2.0f;
    float mSpiralDirectionMultiplier = 1;

    public FUnitActionFireworkProjectile(FUnit unit, FUnit ownerUnit, FUnit targetUnit, FSpell spell, FAttackInfo attackInfo) : base(unit, ownerUnit, targetUnit, spell, attackInfo)
    {
    }

    protected override bool Start()
    {
        if (!base.Start())
        {
            return false;
        }

        // Speed grows with the estimated distance; for example, a 10-unit flight adds 8 to 12
        // units per second.
        mSpeed += mEstimatedTotalDistance * FRandom.Generic.RangeFloat(cAdditionalSpeedFromDistanceMin, cAdditionalSpeedFromDistanceMax);

        mSpiralRotationSpeed = FRandom.Generic.RangeFloat(cSpiralRotationSpeedMin, cSpiralRotationSpeedMax);
        mSpiralRadius = FRandom.Generic.RangeFloat(cSpiralRadiusMin, cSpiralRadiusMax);
        mSpiralApexT = FRandom.Generic.RangeFloat(cSpiralApexTMin, cSpiralApexTMax);
        mSpiralApexExponent = FRandom.Generic.RangeFloat(cSpiralApexExponentMin, cSpiralApexExponentMax);
        mSpiralDirectionMultiplier = FRandom.Generic.RandBool() ? 1 : -1;

        return true;
    }
    
    protected override Vector3 GetNewProjectilePosition(float deltaTime, out float distanceToMove)
    {
        distanceToMove = mSpeed * deltaTime;
        Vector3 newPosition = Unit.SimPosition + mDirection * distanceToMove;

        // t is the fraction of the estimated distance already travelled, clamped to 0–1. y and z
        // are interpolated from start to target by t, replacing what the direction step gave,
        // while x keeps the direction step.
        float t = Mathf.Clamp01(mDistanceTraveled / mEstimatedTotalDistance);
        newPosition.y = Mathf.Lerp(mStartPosition.y, mLastTargetPosition.y, t);
        newPosition.z = Mathf.Lerp(mStartPosition.z, mLastTargetPosition.z, t);

        // The spiral grows from 0 at launch to 1 at mSpiralApexT, then shrinks back to 0 on
        // arrival, shaped by the exponent. Example with apex 0.4 and exponent 2: t = 0.2 gives
        // 0.5² = 0.25, and t = 0.7 gives ((0.7 − 1)/(0.4 − 1))² = 0.25.
        float spiralMagnitude = Mathf.Pow(Mathf.InverseLerp(t < mSpiralApexT ? 0 : 1, mSpiralApexT, t), mSpiralApexExponent);
        // The spiral phase comes from Time.time, not from the projectile's own age.
        newPosition.y += spiralMagnitude * Mathf.Sin(Time.time * mSpiralRotationSpeed) * mSpiralRadius;
        newPosition.z += spiralMagnitude * Mathf.Cos(Time.time * mSpiralRotationSpeed * mSpiralDirectionMultiplier) * mSpiralRadius;

        return newPosition;
    }
}
