/*
 * Holds a unit in a timed block. The first update enters Block, which plays the Block animation,
 * starts the timer from the unit's block duration, spawns a bubble effect and applies the
 * BlockStart buff. Each update counts the timer down; reaching zero fails the block, with a stun
 * when the unit defines one. End() turns a running block into Success, TakeDamage answers the
 * first attacker and lengthens the block, and QueueForRemoval removes the buff and effect.
 */
using UnityEngine;

[SaveVersion(0)]
public class FUnitActionBlock : FUnitAction
{
	[SaveEnum]
	public enum States
	{
		None,
		Block,
		Success,
		Fail
	}

	protected FUnitActionBlock.States mState;

	protected float mTimer;

	protected FSpell mSpell;

	protected bool mTookDamage;

	protected FVisObject mBlockBubbleFXObject;

	public override bool IsSuccess => mState == States.Success;

	public override bool IsFail => mState == States.Fail;

	public override bool IsComplete => IsFail || IsSuccess;

	public FUnitActionBlock()
	{
	}

	public FUnitActionBlock(FUnit unit, int commandID, FSpell spell)
		: base(unit, commandID)
	{
		mSpell = spell;
	}

	public override void Dump(string indention, string indent, System.Action<string> log)
	{
		log(indention + "Block: ID=" + ID + ", State=" + mState + ", Timer=" + mTimer + ", TookDamage=" + mTookDamage);
	}

	public override bool GetRequiresUnitControl()
	{
		return true;
	}

	public override bool GetIsInterruptible()
	{
		return false;
	}

	/// <summary>
	/// Entering Block without a Block animation diverts straight to Fail.
	/// </summary>
	protected void SetState(FUnitActionBlock.States newState)
	{
		if (newState == FUnitActionBlock.States.Block)
		{
			string text = "Block";
			if (!Unit.HasAnimation(text))
			{
				SetState(FUnitActionBlock.States.Fail);
				return;
			}
			Unit.PlayAnim(text, ID, false);
			mTimer = Unit.BlockDuration.Value;
			mBlockBubbleFXObject = Unit.SpawnImpactEffect("BlockBubble");
			Transform transform = mBlockBubbleFXObject?.GO?.transform?.GetChild(0);
			// Scales the bubble particles to the block length: a 2 second block gives a simulation
			// speed of 0.5.
			if (mTimer > 0f && (Object)transform != (Object)null)
			{
				ParticleSystem particleSystem = transform.GetComponent<ParticleSystem>();
				if ((Object)particleSystem != (Object)null)
				{
					ParticleSystem.MainModule main = particleSystem.main;
					main.simulationSpeed = 1f / mTimer;
				}
			}
			Unit.ApplyBuff(Unit, "BlockStart");
		}
		mState = newState;
	}

	public override void OnUpdate(float deltaTime)
	{
		if (IsQueuedForRemoval)
		{
			return;
		}
		// Losing world input for the unit's player fails the block at once, even before it starts.
		if ((object)FApp.PageWorld != null && !FApp.PageWorld.GetWorldInputEnabled(Unit.PlayerID))
		{
			SetState(FUnitActionBlock.States.Fail);
			return;
		}
		if (IsFirstUpdate && mState != States.Success)
		{
			IsFirstUpdate = false;
			SetState(States.Block);
		}
		if (mState != States.Block)
		{
			return;
		}
		mTimer -= deltaTime;
		if (mTimer < FUtil.Epsilon)
		{
			mTimer = 0f;
			// When a fail-stun duration is set, the unit is also stunned.
			// Either way the block fails.
			if (Unit.ProtoUnit.BlockFailStunDuration > 0f)
			{
				Unit.Player.PlayerController.HackRumbleTest(1);
				Unit.DoStun(-1, 1f, Unit.ProtoUnit.BlockFailStunDuration, "", "", false, false);
				Unit.SpawnImpactEffect("BlockBubbleExplode");
				Unit.PlaySoundSet("BlockFail");
				SetState(States.Fail);
			}
			else
			{
				SetState(States.Fail);
			}
		}
	}

	/// <summary>
	/// Only the first attacker counts: it is hit with the block spell and the timer grows by a
	/// quarter of the prototype block duration, e.g. 0.5 s for a 2 s block.
	/// </summary>
	public void TakeDamage(FUnit damagingUnit)
	{
		if (!mTookDamage && damagingUnit != null)
		{
			Unit.DoSpellOn(mSpell, damagingUnit);
			mTimer += Unit.ProtoUnit.BlockDuration / 4f;
			mTookDamage = true;
		}
	}

	/// <summary>
	/// Returns false once the block has succeeded or failed, so a finished block is never turned
	/// into Success.
	/// </summary>
	public bool End()
	{
		if (IsComplete)
		{
			return false;
		}
		SetState(FUnitActionBlock.States.Success);
		return true;
	}

	public override void QueueForRemoval()
	{
		base.QueueForRemoval();
		Unit.RemoveBuff("BlockStart");
		if (mBlockBubbleFXObject != null)
		{
			mBlockBubbleFXObject.DelayedDispose();
			mBlockBubbleFXObject = null;
		}
	}

    public override void SaveInternal(FSavegameWriter writer)
    {
        base.SaveInternal(writer);
        writer.WriteEnum(mState);
        writer.Write(mTimer);
    }

    public override void LoadInternal(FSavegameReader reader)
    {
        base.LoadInternal(reader);
        mState = reader.ReadEnum(States.None);
        mTimer = reader.ReadFloat();
    }
}
