/*
 * Reads a named world timer as an integer and hands it to the two-value operator base for
 * comparison with Value1 and Value2. Timer is the only added state, and it is copied, read from
 * XML and saved after the base values.
 */
using System.Xml;
using FactoryGame.FSim;
using JetBrains.Annotations;
using UnityEngine;

namespace FactoryGame.FSim
{
	public class FRequirementTimer : FRequirementTwoValueIntOperator
	{

		/// <summary>
		/// Unlike the other fields in these requirements, this has a public setter, so code outside
		/// the class can point the requirement at another timer.
		/// </summary>
		public string Timer { get; set; }

		public override bool DeepCopy(FRequirement<FContext> otherRequirement)
		{
			base.DeepCopy(otherRequirement);
			FRequirementTimer other = otherRequirement as FRequirementTimer;
			if (other == null)
				return false;
			Timer      = other.Timer;
			return true;
		}

		public override FRequirement<FContext> CreateDeepCopy()
		{
			var other = new FRequirementTimer();
			other.DeepCopy(this);
			return other;
		}

		public override bool LoadXml(XmlElement root)
		{
			if (!base.LoadXml(root))
				return false;

			Timer = root.GetAttrib("Timer", Timer);

			return true;
		}

		public override EvaluateReturnCode EvaluateQuantity(FContext context, out int quantity)
		{
			quantity = 0;

			if (context == null) return EvaluateReturnCode.Failure;
			FWorld world = context.World;
			if (world == null) return EvaluateReturnCode.Failure;

			var t = world.GetTimer(Timer);
			// An unknown timer name gives Failure, so the base's CalculateProgress reports 0 for
			// it.
			if (t == null) return EvaluateReturnCode.Failure;
			quantity = t.GetTimerAsInt();
			return EvaluateReturnCode.Success;
		}

		public override void SaveInternal(FSavegameWriter writer)
		{
			base.SaveInternal(writer);
			writer.Write(Timer);
		}

		public override void LoadInternal(FSavegameReader reader)
		{
			base.LoadInternal(reader);
			Timer  = reader.ReadString();
		}

		public override string ToString()
		{
			return base.ToString() + string.Format(" Timer={0}", Timer);
		}



	} //end of FRequirementTimer
}
