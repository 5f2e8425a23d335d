/*
 * Abstract base for requirements that measure an integer and compare it with two configured values
 * through an operator. Subclasses supply the measurement through EvaluateQuantity. EvaluateCore
 * and CalculateProgress both call it and pass the quantity, with Operator, Value1 and Value2, to
 * the shared comparison and progress helpers. Subclasses call base first for DeepCopy, XML and
 * saves, so these three values come before subclass fields in the stream.
 */
using System.Xml;
using FactoryGame.FSim;
using JetBrains.Annotations;
using UnityEngine;


#region FRequirementTwoValueIntOperator

public abstract class FRequirementTwoValueIntOperator : FContextRequirement
{
	public int      Value1 { get; protected set; }
	public int      Value2 { get; protected set; }
	public MathOperator Operator { get; protected set; }

	public override void Init()
	{
		base.Init();
		// -1 is the default for both values; LoadXml keeps it when Value1 or Value2 is absent.
		Value1          = -1;
		Value2       = -1;
		Operator = MathOperator.Equal;
	}

	public override bool DeepCopy(FRequirement<FContext> otherRequirement)
	{
		base.DeepCopy(otherRequirement);
		FRequirementTwoValueIntOperator other = otherRequirement as FRequirementTwoValueIntOperator;
		if (other == null)
			return false;
		Value1    = other.Value1;
		Value2 = other.Value2;
		Operator     = other.Operator;
		return true;
	}

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root))
			return false;

		Value1 = root.GetAttrib("Value1", Value1);
		Value2 = root.GetAttrib("Value2", Value2);

		string  opString = root.GetAttrib("Op", "");
		MathOperator opEnum;
		// An Op string that GetMathOperator cannot map fails the whole load; a missing attribute
		// is passed as an empty string.
		if (!GetMathOperator(opString, out opEnum))
			return false;

		Operator = opEnum;

		return true;
	}


	public override bool GetValues(out int value1, out int value2)
	{
		value1 = Value1;
		value2 = Value2;
		return true;
	}

	public override EvaluateReturnCode EvaluateCore(FContext context)
	{
		int quantity;
		var result = EvaluateQuantity(context, out quantity);
		// Fail and Failure from EvaluateQuantity are returned unchanged, so a missing unit, room
		// or timer never reaches the comparison.
		if (result != EvaluateReturnCode.Success)
			return result;


		var r2 = EvaluateCount(quantity, Operator, Value1, Value2);
		return r2;
	}

	public override float CalculateProgress([NotNull] FContext context)
	{
		int quantity;
		if (EvaluateQuantity(context, out quantity) != EvaluateReturnCode.Success)
			return 0f;
		return CalculateProgress(quantity, Operator, Value1, Value2);
	}


	public override void SaveInternal(FSavegameWriter writer)
	{
		base.SaveInternal(writer);
		writer.Write(Value1);
		writer.Write(Value2);
		writer.WriteEnum(Operator);
	}

	public override void LoadInternal(FSavegameReader reader)
	{
		base.LoadInternal(reader);
		Value1    = reader.ReadInt();
		Value2 = reader.ReadInt();
		// Values are read back in the order they were written: Value1, Value2, then Operator, with
		// Equal as the fallback passed to ReadEnum.
		Operator     = reader.ReadEnum<MathOperator>(MathOperator.Equal);
	}

	protected string ToString(object val1, object val2, object val3)
	{
		// With Value1 5, Value2 -1 and Operator Equal, ToString() below appends "(5 Equal -1 -1)"
		// after the base text.
		return base.ToString() + string.Format("({0} {1} {2} {3})",val1, Operator.ToString(), val2, val3);
	}

	public override string ToString()
	{
		return base.ToString() + ToString( Value1, Value2,-1);
	}

} //end of FRequirementTwoValueintOperator

#endregion
