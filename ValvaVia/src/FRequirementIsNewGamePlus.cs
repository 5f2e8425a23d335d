/*
 * Holds two requirements with no fields of their own. One passes the player's New Game Plus flag
 * to the boolean EvaluateCore overload, and the other passes the input manager's gamepad mode.
 * Their DeepCopy only copies base state and reports whether the source is the same type.
 */
using FactoryGame.FSim;
using JetBrains.Annotations;


#region New Game Plus

public class FRequirementIsNewGamePlus : FContextRequirement
{
	public override EvaluateReturnCode EvaluateCore(FContext context)
	{
		// Without player metadata there is no flag to test, so the result is Failure rather than a
		// false result.
		if (FApp.PlayerMeta == null)
			return EvaluateReturnCode.Failure;
		
		return EvaluateCore(FApp.PlayerMeta.IsNewGamePlus);
	}

	public override bool DeepCopy(FRequirement<FContext> otherRequirement)
	{
		base.DeepCopy(otherRequirement);
		if((otherRequirement as FRequirementIsNewGamePlus) == null)
			return false;

		return true;
	}

	public override FRequirement<FContext> CreateDeepCopy()
	{
		var other = new FRequirementIsNewGamePlus();
		other.DeepCopy(this);
		return other;
	}
}

#endregion

#region Gamepad

	public class FRequirementOnGamePad : FContextRequirement
	{
		public override EvaluateReturnCode EvaluateCore(FContext context)
		{
			return EvaluateCore(FInputManager.GamepadMode);
		}

		public override bool DeepCopy(FRequirement<FContext> otherRequirement)
		{
			base.DeepCopy(otherRequirement);
			if ((otherRequirement as FRequirementOnGamePad) == null)
				return false;

			return true;
		}

		public override FRequirement<FContext> CreateDeepCopy()
		{
			var other = new FRequirementOnGamePad();
			other.DeepCopy(this);
			return other;
		}
	}

#endregion
