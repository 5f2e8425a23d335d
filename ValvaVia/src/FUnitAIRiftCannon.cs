/*
 * Drives a rift cannon prop that stays idle until the "ActivateRiftCannon" game-state variable
 * turns positive. After that it loops through three timed states. Normal waits out an
 * intermission. ChargingZap picks pylons near the player control units and shows a tell on them.
 * ZapPylons strikes those pylons with lightning and then hands back to Normal. Update only counts
 * mNextStateTransition down and calls SetState, while SetState does all the entry work and sets
 * the next countdown itself. mTargetedPylons carries the picks from the charge to the zap.
 */
using System.Collections.Generic;
using UnityEngine;

[SaveVersion(0)]
public class FUnitAIRiftCannon : FUnitAI
{
	public enum States
	{
		Normal,
		ChargingZap,
		ZapPylons
	}

	public enum Phase
	{
		Phase1,
		Phase2,
		Phase3
	}

	public enum LightningMode
	{
		ArcedLightning,
		ForkedLightning
	}

	protected States mState;

	/// <summary>
	/// Starts as ArcedLightning. SetState returns early when asked for the state already held, so
	/// the first zap is arced, and after that the mode alternates every cycle.
	/// </summary>
	protected LightningMode mLightningMode;

	protected int mSpecialActionID = -1;

	protected FUnit mWeaponGear;

	protected FSpell mBlastSpell;

	protected FSpell mStrikeSpell;

	private const int cPylonCountIncrement = 2;

	private const int cPylonMaxCount = 7;

	private const float cMaxPylonSearchRangeFromControlUnit = 6f;

	private const float cTEMP_IntermissionIntervalMin = 3f;

	private const float cTEMP_IntermissionIntervalMax = 6f;

	private const float cTEMP_ChargingTime = 2.1333f;

	private const string cBossArmorDebuffName = "RiftCannonArmorDebuff";

	private const float cBossArmorDebuffRange = 3f;

	/// <summary>
	/// Counts down only after activation. It is set to the charge time on entering ChargingZap and
	/// to a random intermission on entering ZapPylons. Entering Normal leaves it untouched.
	/// </summary>
	protected float mNextStateTransition = 6f;

	/// <summary>
	/// Number of pylons to pick at the next charge, cycling 1, 3, 5, 7 and back to 1.
	/// </summary>
	protected int mNextNumPylons = 1;

	protected FTargetTags mPylonTargetTags = new FTargetTags("RiftCannonPylon");

	protected FTargetTags mGrigoriTargetTags = new FTargetTags("GrigoriFinalBoss");

	protected List<FUnit> mTargetedPylons = new List<FUnit>();

	protected FGameStateVariable mGSVActivateRiftCannon;

	protected bool mRiftCannonActivated;

    public States State
    {
        get { return this.mState; }
    }

    /// <summary>
    /// Reuses the shared variable if it exists and otherwise registers one at 0, so Update always
    /// has one to read and the cannon starts inactive.
    /// </summary>
    public FUnitAIRiftCannon()
        : base()
    {
        if (FApp.PlayerMeta.GameStateVariables.ContainsKey("ActivateRiftCannon") == false)
        {
            mGSVActivateRiftCannon = new FGameStateVariable();
            mGSVActivateRiftCannon.SetValue(0);
            FApp.PlayerMeta.GameStateVariables["ActivateRiftCannon"] = mGSVActivateRiftCannon;
        }
        else
        {
            mGSVActivateRiftCannon = FApp.PlayerMeta.GameStateVariables["ActivateRiftCannon"];
        }
    }

	public override void Init(FUnit unit)
	{
		base.Init(unit);
		mWeaponGear = Unit.EquippedItems.GetFast(FGearSlot.Slots.Weapon);
		mBlastSpell = mWeaponGear?.ProtoUnit.Gear.UseSpell.GetSpell("Blast");
		mStrikeSpell = mWeaponGear?.ProtoUnit.Gear.UseSpell.GetSpell("Strike");

		Unit.DoPlayAnimation("Off");
	}

	public override void Update(float deltaTime)
	{
		if (mUnit.ProtoUnit == null)
		{
			return;
		}
		if (!mUnit.IsAliveAndWell)
		{
			return;
		}

		mForcedThinkTimer += deltaTime;

		// The flag latches, so activation and the idle sound happen only once.
		if (!mRiftCannonActivated && mGSVActivateRiftCannon.Value > 0)
		{
            mRiftCannonActivated = true;
			Unit.DoPlayAnimation("Spinning");

            if (FApp.SoundManager != null)
            {
                FApp.SoundManager.PlayExistSoundAtPoint(
                    "RiftCannonIdle",
                    Unit.VisPosition);
            }
		}

		// Before activation this never moves, which keeps the cannon in Normal.
		if (mRiftCannonActivated && mNextStateTransition > 0f)
		{
			mNextStateTransition -= deltaTime;
		}

		switch (mState)
		{
			case States.Normal:
				if (mNextStateTransition <= 0f)
				{
					SetState("ChargingZap");
				}
				break;
			case States.ChargingZap:
				if (mNextStateTransition <= 0f)
				{
					SetState("ZapPylons");
				}
				break;
			// ZapPylons does all its work on entry, so the next Update leaves it at once.
			case States.ZapPylons:
				SetState("Normal");
				break;
		}

		// && binds tighter than ||, so this thinks when flagged or when a positive forced timeout
		// has elapsed. The timer resets even if CheckThink returned early.
		if (mNeedThink || mUnit.ProtoUnit.ForcedThinkTimeout > 0f && mForcedThinkTimer >= mUnit.ProtoUnit.ForcedThinkTimeout)
		{
			CheckThink();
			mForcedThinkTimer = 0f;
		}

		base.Update(deltaTime);
	}

	protected override void CheckThink()
	{
		// mNeedThink stays set here, so Update retries on a later frame.
		if (!mUnit.World.IsInputEnabled())
		{
			return;
		}

		mNeedThink = false;
		base.CheckThink();
	}

	/// <summary>
	/// Unknown names and a missing world return false with nothing changed. Repeating the current
	/// state returns true without re-running its entry work. mState is assigned only after the
	/// entry work.
	/// </summary>
	public override bool SetState(string newStateName)
	{
		States newState = States.Normal;
		if (!FEnum.TryParse(newStateName, ref newState))
		{
			return false;
		}

		if (mState == newState)
		{
			return true;
		}

		if (Unit.World == null)
		{
			return false;
		}

        switch (newState)
		{
			case States.Normal:
				Unit.DoPlayAnimation("Spinning");
				if (mLightningMode == LightningMode.ForkedLightning)
				{
					mLightningMode = LightningMode.ArcedLightning;
				}
				else
				{
					mLightningMode = LightningMode.ForkedLightning;
				}
				break;
			case States.ChargingZap:
			{
				// Set before the pylon loop because the forked tell beams take this value as their
				// lifespan, so they last exactly as long as the charge.
				mNextStateTransition = cTEMP_ChargingTime;
				Unit.DoPlayAnimation("Idle");
                Unit.PlaySoundSet("RiftCannonRevUpShort");

				List<FUnit> rifts = FListPool<FUnit>.Get();
				try
				{
					mPylonTargetTags.ResetCurrentTagIndex();
					FApp.World.GetUnitsByTags(null, null, mPylonTargetTags, null, false, rifts, null);

					//Remove all units that are not within range:
					for (int i = rifts.Count - 1; i >= 0; --i)
					{
						FUnit pylon = rifts[i];
						if (pylon != null)
						{
							bool nearControlUnit = false;
							foreach (FUnit controlUnit in Unit.World.ControlUnits)
							{
								if (pylon.GetDistanceToUnit(controlUnit) <= cMaxPylonSearchRangeFromControlUnit)
								{
									nearControlUnit = true;
									break;
								}
							}

							if (!nearControlUnit)
							{
								rifts.RemoveAt(i);
							}
						}
					}

					//Randomly select from available units:
					for (int i = 0; i < mNextNumPylons && rifts.Count > 0; ++i)
					{
						int randomIndex = FRandom.Generic.RangeInt(0, rifts.Count - 1);
						FUnit pylon = rifts[randomIndex];
						rifts.RemoveAt(randomIndex);
						if (pylon != null)
						{
							mTargetedPylons.Add(pylon);

							if (mLightningMode == LightningMode.ArcedLightning)
							{
								pylon.SpawnImpactEffect("ArcedLightningTell");
							}
							else
							{
								FBeamHelper helper = new FBeamHelper(this.Unit, pylon, "Prefabs/FX/FX_RiftCannonBeamTell", "Launch_Bone");
								if (helper != null)
								{
									helper.Lifespan = mNextStateTransition;
									Unit?.World?.AddBeamHelper(helper);
								}
							}

							pylon.DoPlayAnimation("Idle");
						}
					}
				}
				finally
				{
					FListPool<FUnit>.Release(rifts);
				}

				// Advances by 2 modulo 8 no matter how many pylons were actually picked: 1, 3, 5,
				// 7, then (7 + 2) % 8 = 1.
				mNextNumPylons = ((mNextNumPylons + cPylonCountIncrement) % (cPylonMaxCount + 1));
			}
				break;
			case States.ZapPylons:
			{
				// Only the first unit tagged as the final boss becomes the debuff target. The list
				// returns to the pool, but the unit reference stays in monster.
				List<FUnit> bosses = FListPool<FUnit>.Get();
				FUnit monster = null;
				try
				{
					mGrigoriTargetTags.ResetCurrentTagIndex();
					Unit.World.GetUnitsByTags(null, null, mGrigoriTargetTags, null, false, bosses, null);
					if (bosses != null && bosses.Count > 0 && bosses[0] != null)
					{
						monster = bosses[0];
					}
				}
				finally
				{
					FListPool<FUnit>.Release(bosses);
				}

				FUnit sourceUnit = this.Unit;
				string sourceLaunchBone = "Launch_Bone";
				
				for (int i = 0; i < mTargetedPylons.Count; ++i)
				{
					FUnit pylon = mTargetedPylons[i];
					if (pylon != null)
					{
						if (mLightningMode == LightningMode.ArcedLightning)
						{
							pylon.SpawnImpactEffect("ArcedLightningImpactEffect");
							pylon.PlaySoundSet("RiftCannonLightningStrike");
                        }
						else
						{
							pylon.PlaySoundSet("RiftCannonLightningChain");
						}

						switch (mLightningMode)
						{
							case LightningMode.ArcedLightning:
							{
								// The blast originates at the pylon rather than at the cannon. The
								// boss gets the armor debuff if it stands within 3 units of that
								// pylon.
								FSpellTargetData spellData = new FSpellTargetData();
								spellData.SourceID = pylon.SimID;
								spellData.AttackInfo = null;
								spellData.CameraID = Unit.PlayerID;
								mBlastSpell.Apply(Unit.World, spellData);
								
								//buff the monster:
								if (monster != null && monster.GetDistanceToUnit(pylon) <= cBossArmorDebuffRange)
								{
									monster.ApplyBuff(monster, cBossArmorDebuffName);
								}
							}
								break;
							case LightningMode.ForkedLightning:
							{
								List<FTile> allAffectedTiles = FListPool<FTile>.Get();
								List<FUnit> allAffectedUnitsWithinTiles = FListPool<FUnit>.Get();
								FSpellTargetData spellData = new FSpellTargetData();
								spellData.SourceID = pylon.SimID;
								spellData.AttackInfo = null;
								spellData.CameraID = Unit.PlayerID;
								try
								{
									// Forked lightning strikes every live unit on the tiles along
									// the straight line from the cannon to this pylon.
									FTileHelper.GetLineSegmentTiles(Unit.World, Unit.SimPosition, pylon.SimPosition, allAffectedTiles);

									foreach (var cell in allAffectedTiles)
									{
										// The tile's units are copied into a scratch list first,
										// so the strikes loop over that copy rather than over
										// cell.Units itself.
										allAffectedUnitsWithinTiles.Clear();
										for (int j = 0; j < cell.Units.Count; ++j)
										{
											allAffectedUnitsWithinTiles.Add(cell.Units[j]);
										}

										//Make 1d strikes from the original unit to any units on the target line:
										for (int j = 0; j < allAffectedUnitsWithinTiles.Count; ++j)
										{
											FUnit unit = allAffectedUnitsWithinTiles[j];
											if (unit != null && unit.IsAliveAndWell)
											{
												// Targets are cleared before each add so every
												// Strike call carries exactly one unit. The boss is
												// debuffed each time it is struck on the line.
												spellData.Targets.Clear();
												spellData.AddTarget(unit.SimID, Unit.World);
												mStrikeSpell.Apply(Unit.World, spellData, true);
												
												if (unit == monster)
												{
													monster.ApplyBuff(monster, cBossArmorDebuffName);
												}
											}
										}
									}
								}
								finally
								{
									FListPool<FTile>.Release(allAffectedTiles);
									FListPool<FUnit>.Release(allAffectedUnitsWithinTiles);
								}
								break;
							}
						}

						if (mLightningMode == LightningMode.ForkedLightning)
						{
							if (sourceUnit != this.Unit)
							{
								sourceLaunchBone = null;
							}
							FBeamHelper helper = new FBeamHelper(sourceUnit, pylon, "Prefabs/FX/FX_RiftLightningBeam", sourceLaunchBone);
							helper.Lifespan = 0.35f;
							Unit.World.AddBeamHelper(helper);
						}

						pylon.DoPlayAnimation("Idle_off");

						if (mLightningMode == LightningMode.ArcedLightning)
						{
							sourceUnit = pylon;
						}
					}
				}
				// Clears the picks so the next charge starts empty. Then it sets the intermission,
				// between 3 and 6 seconds, that the following Normal state counts down.
				mTargetedPylons.Clear();

				mNextStateTransition = FRandom.Generic.RangeFloat(cTEMP_IntermissionIntervalMin, cTEMP_IntermissionIntervalMax);
			}
				break;
		}

		mState = newState;
		return true;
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

	/// <summary>
	/// Stops the idle loop that started on activation, addressed by the cannon's current visual
	/// position.
	/// </summary>
	public override void Destroy()
    {
        if (FApp.SoundManager != null && Unit != null)
        {
            FApp.SoundManager.StopExistSoundAtPoint(
                "RiftCannonIdle",
                Unit.VisPosition);
        }

        base.Destroy();
	}
}
