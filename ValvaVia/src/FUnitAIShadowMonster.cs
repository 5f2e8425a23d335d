/*
 * Runs a shadow-monster boss that idles until one of two game-state trip flags is raised, then
 * plays a stomp or a longer head-opening sequence. CheckThink consumes the flags and watches two
 * countdowns. FireEndTag advances the states that wait for a one-shot animation to end: Stomping
 * and ClosingHead return to Normal, and OpeningHead moves to HeadOpen. Entering PanningToMonster
 * or HeadOpen moves a boss-camera lerp target. Update eases toward that target and pushes it to
 * the solo camera or to every coop camera.
 */
using UnityEngine;

[SaveVersion(0)]
public class FUnitAIShadowMonster : FUnitAI
{
	public enum States
	{
		Normal,
		Stomping,
		PanningToMonster,
		OpeningHead,
		HeadOpen,
		ClosingHead
	}

	public enum SpecialAttackType
	{
		Stomp,
		Assaultacles
	}
    
	protected States mState;
    public States State
    {
        get { return this.mState; }
    }
    protected int mSpecialActionID = -1;

	protected FUnit mWeaponGear;
    protected FSpell mStompSpell;
    protected float mHeadOpenDurationRemaining = 0.0f;
    
    /// <summary>
    /// Camera lerp is 1.0 while focused on the boss and 0.4 by default.
    /// </summary>
    private const float cBossCamLerpFocusedOnBoss = 1.0f;
    private const float cBossCamLerpDefault = 0.4f;

    protected float mCurrentBossCameraLerpT = cBossCamLerpDefault;
    protected float mTargetBossCameraLerpT = cBossCamLerpDefault;
    /// <summary>
    /// Seconds to hold before the camera starts easing; set to 1 on entering HeadOpen.
    /// </summary>
    protected float mWaitForCameraPan = 0.0f;
	protected float mStateTimeRemaining = 0.0f;

    public FUnitAIShadowMonster()
    {
		
	}

	/// <summary>
	/// Zeroes both trip flags where they exist, so neither pending sequence fires on a later think.
	/// </summary>
	protected void ClearTripwires()
	{
		FGameStateVariable stompApproachingGSV = FApp.PlayerMeta.GameStateVariables.ContainsKey("BeginShadowStomp") ? FApp.PlayerMeta.GameStateVariables["BeginShadowStomp"] : null;
		if(stompApproachingGSV != null)
		{
			stompApproachingGSV.SetValue(0);
		}

		FGameStateVariable assaultaclesApproachingGSV = FApp.PlayerMeta.GameStateVariables.ContainsKey("BeginAssaultacles") ? FApp.PlayerMeta.GameStateVariables["BeginAssaultacles"] : null;
		if (assaultaclesApproachingGSV != null)
		{
			assaultaclesApproachingGSV.SetValue(0);
		}
	}

    public override void Init(FUnit unit)
    {
        base.Init(unit);
        mWeaponGear = Unit.EquippedItems.GetFast(FGearSlot.Slots.Weapon);
        mStompSpell = mWeaponGear?.ProtoUnit.Gear.UseSpell.GetFirstSpellByActionType(
            "Charge");
	}

    public override void Update(float deltaTime)
    {
        if (mUnit.ProtoUnit == null) { return; }
        if (!mUnit.IsAliveAndWell) { return; }
        
        if (mHeadOpenDurationRemaining > 0.0f)
        {
            // These two countdowns use Unity's Time.deltaTime, not the deltaTime argument.
            mHeadOpenDurationRemaining -= Time.deltaTime;
        }

        mForcedThinkTimer += deltaTime;
        if (mStateTimeRemaining > 0.0f)
        {
            mStateTimeRemaining -= Time.deltaTime;
        }
		if (mWaitForCameraPan > 0.0f)
        {
            mWaitForCameraPan -= deltaTime;
        }

        // Each frame this closes 4 × frame time of the remaining gap. For example, going from 0.4
        // toward 1.0 with a 0.016 step gives 0.4 + 0.6 × 0.064 ≈ 0.438. Once it roughly equals the
        // target, the max-distance limit is switched on only if the target is the default 0.4.
        if (mWaitForCameraPan <= 0.0f)
        {
            mCurrentBossCameraLerpT = Mathf.Lerp(mCurrentBossCameraLerpT, mTargetBossCameraLerpT, Time.deltaTime * 4.0f);
            SetBossCameraLerpT(mCurrentBossCameraLerpT);

            if (Mathf.Approximately(mCurrentBossCameraLerpT, mTargetBossCameraLerpT))
            {
                SetBossCameraLimitMaxDistance(Mathf.Approximately(mCurrentBossCameraLerpT, cBossCamLerpDefault));
            }
        }

        if (mNeedThink || mUnit.ProtoUnit.ForcedThinkTimeout > 0.0f && mForcedThinkTimer >= mUnit.ProtoUnit.ForcedThinkTimeout)
        {
            CheckThink();
            mForcedThinkTimer = 0.0f;
        }

        base.Update(deltaTime);
    }

    protected override void CheckThink()
    {
        if (!mUnit.World.IsInputEnabled())
        {
            return;
        }

        mNeedThink = false;

        States oldState = mState;
        switch (mState)
        {
            case States.Normal:
				FGameStateVariable stompApproachingGSV = FApp.PlayerMeta.GameStateVariables.ContainsKey("BeginShadowStomp") ? FApp.PlayerMeta.GameStateVariables["BeginShadowStomp"] : null;
				FGameStateVariable assaultaclesApproachingGSV = FApp.PlayerMeta.GameStateVariables.ContainsKey("BeginAssaultacles") ? FApp.PlayerMeta.GameStateVariables["BeginAssaultacles"] : null;

				// Stomp wins when both flags are raised. A consumed flag is reset to 0 so it fires
				// once, and the other stays raised for a later think in Normal.
				if (stompApproachingGSV != null && stompApproachingGSV.Value > 0)
				{
					stompApproachingGSV.SetValue(0);
					SetState(States.Stomping);
				}
				else if(assaultaclesApproachingGSV != null && assaultaclesApproachingGSV.Value > 0)
				{
					assaultaclesApproachingGSV.SetValue(0);
					SetState(States.PanningToMonster);
					// Assigned after SetState, which doesn't touch this timer, to give the camera
					// half a second before the head opens.
					mStateTimeRemaining = 0.5f;
				}
				break;
			case States.PanningToMonster:
				// The test is strictly below zero, and it runs only when CheckThink does, so the
				// real delay can exceed 0.5 seconds.
				if(mStateTimeRemaining < 0.0f)
				{
					SetState(States.OpeningHead);
                }
				break;
			case States.HeadOpen:
				if (mHeadOpenDurationRemaining <= 0.0f)
				{
					SetState(States.ClosingHead);
				}
				break;
        }
        base.CheckThink();
    }

    protected void SetBossCameraLerpT(float lerpT)
    {
        if (FApp.World == null)
        {
            return;
        }

        if (FApp.World.CoopCamerasActive)
        {
            for (int i = 0; i < FApp.World.CoopCameras.Count; ++i)
            {
                FApp.World.CoopCameras[i].SetBossUnitLerpT(lerpT);
            }
        }
        else
        {
            FApp.World.SoloCamera?.SetBossUnitLerpT(lerpT);
        }
    }

    protected void SetBossCameraLimitMaxDistance(bool limit)
    {
        if (FApp.World == null)
        {
            return;
        }

        if (FApp.World.CoopCamerasActive)
        {
            for (int i = 0; i < FApp.World.CoopCameras.Count; ++i)
            {
                FApp.World.CoopCameras[i].SetBossUnitLimitMaxDistanceFromCharacter(limit);
            }
        }
        else
        {
            FApp.World.SoloCamera?.SetBossUnitLimitMaxDistanceFromCharacter(limit);
        }
    }

    /// <summary>
    /// Sets IgnoreReactAnims on the unit's current play-animation action, if there is one. It is
    /// called right after each special-state animation starts.
    /// </summary>
    protected void IgnoreReactAnimsForCurrentAnimationAction()
    {
        FUnitActionPlayAnimation playerActionAnim = Unit.GetPlayAnimationAction();
        if (playerActionAnim != null)
        {
            playerActionAnim.IgnoreReactAnims = true;
        }
    }

    /// <summary>
    /// The unit is stopped only on an actual change, but the entry work always runs, so re-entering
    /// HeadOpen rereads the duration and restarts its loop.
    /// </summary>
    public bool SetState(States newState)
    {
        if (mState != newState)
        {
            mUnit.DoStop();
        }
		mState = newState;
        switch (newState)
        {
            case States.Normal:
                Unit.DoPlayAnimation("Idle");
				break;
            case States.Stomping:
                Unit.DoPlayAnimation("Stomp", false);
                IgnoreReactAnimsForCurrentAnimationAction();
                break;
            case States.PanningToMonster:
                // Only the target is set here, and Update eases toward it. The max-distance limit
                // is lifted at once.
                mTargetBossCameraLerpT = cBossCamLerpFocusedOnBoss;
                SetBossCameraLimitMaxDistance(false);
                break;
            case States.OpeningHead:
                Unit.DoPlayAnimation("HeadOpen", false);
                IgnoreReactAnimsForCurrentAnimationAction();
                break;
            case States.HeadOpen:
                Unit.DoPlayAnimation("HeadOpenLoop");
                IgnoreReactAnimsForCurrentAnimationAction();
                
                // The open duration comes from "AssaultaclesDuration" when that variable exists,
                // and is 3 seconds otherwise.
                var durationGSV = FApp.PlayerMeta.GameStateVariables.ContainsKey("AssaultaclesDuration") ? FApp.PlayerMeta.GameStateVariables["AssaultaclesDuration"] : null;
                
                if (durationGSV != null)
                {
                    mHeadOpenDurationRemaining = durationGSV.Value;
                }
                else
                {
                    mHeadOpenDurationRemaining = 3.0f;
                }

                mTargetBossCameraLerpT = cBossCamLerpDefault;
                mWaitForCameraPan = 1.0f;

                break;
            case States.ClosingHead:
                Unit.DoPlayAnimation("HeadClose", false);
                IgnoreReactAnimsForCurrentAnimationAction();
                break;
        }

        return true;
    }

    public override bool SetState(string newStateName)
    {
        States newState = States.Normal;
        if(!FEnum.TryParse(newStateName, ref newState))
        {
            return false;
        }

        return SetState(newState);
    }
    
    public override string GetState()
    {
        return mState.ToString();
    }
    
    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);
    }

    public override void FireEndTag(FAnimation animation, int actionID)
    {
		// Normal replays Idle, and HeadOpen and PanningToMonster ignore the tag.
		switch (mState)
		{
			case States.Normal:
				Unit.DoPlayAnimation("Idle");
				break;
			case States.Stomping:
				SetState(States.Normal);
				break;
			case States.OpeningHead:
				SetState(States.HeadOpen);
				break;
			case States.ClosingHead:
				SetState(States.Normal);
				break;
		}
		
        base.FireEndTag(animation, actionID);
    }

    public override void OverrideReactAnim(FUnit attacker, ref string reactAnimation)
    {
        if (attacker == null)
        {
            return;
        }

        // For a unit-length attackDir, a dot above 0.707 means within about 45 degrees of (0.707,
        // 0, -0.707). (0.707, 0, -0.707) gives about 1.0, so HitUp. (1, 0, 0) gives exactly 0.707,
        // which is not above it, then 0.707 on the second axis, so HitLeft. (0, 0, -1) gives
        // -0.707 there, so HitRight.
        Vector3 attackDir = attacker.GetDirectionToUnit(Unit);
        if (Vector3.Dot(attackDir, new Vector3(0.707f, 0.0f, -0.707f)) > 0.707f)
        {
            reactAnimation = "HitUp";
        }
        else if (Vector3.Dot(attackDir, new Vector3(0.707f, 0.0f, 0.707f)) > 0.0f)
        {
            reactAnimation = "HitLeft";
        }
        else
        {
            reactAnimation = "HitRight";
        }

        base.OverrideReactAnim(attacker, ref reactAnimation);
    }

    public override void DoTakeDamage(int attackerUnitID)
    {
        // HitRight stays when the attacker isn't found, because OverrideReactAnim returns at once
        // on null.
        string reactAnim = "HitRight";
        OverrideReactAnim(FApp.World?.GetUnit(attackerUnitID), ref reactAnim);
        // Reactions play only in Normal, so special-state animations aren't replaced.
        if (mState == States.Normal)
        {
            Unit.DoPlayAnimation(reactAnim, false);
        }
        base.DoTakeDamage(attackerUnitID);
    }
}
