/*
 * Passes when any child requirement passes, checking them in list order and stopping at the first
 * success; an empty list returns Fail.
 */
using FactoryGame.FSim;
using JetBrains.Annotations;

public class FRequirementOr : FRequirementList
{
	public override FRequirement<FContext> CreateDeepCopy()
	{
		var other = new FRequirementOr();
		other.DeepCopy(this);
		return other;
	}

	public override EvaluateReturnCode EvaluateCore(FContext context)
	{
		foreach (var requirement in mRequirements)
		{
			if (requirement.Evaluate(context))
				return EvaluateReturnCode.Success;
		}

		return EvaluateReturnCode.Fail;
	}


} //end of FRequirementOr
