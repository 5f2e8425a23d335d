using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;

/// <summary>
/// A condition checked against a context. Subclasses are named "FRequirement" + the Type attribute
/// of their XML element, e.g. &lt;Require Type="And"&gt; is FRequirementAnd.
/// </summary>
public class FRequirement<ContextType> : ISaveRef
{
	static Dictionary<string, Type> mTypesByName;

	/// <summary>
	/// Inverts the result given to EvaluateCore(bool).
	/// </summary>
	public bool Negate { get; protected set; }

	/// <summary>
	/// Shown as a line of its quest's progress.
	/// </summary>
	public bool Visible { get; protected set; }

	/// <summary>
	/// Last part of the localisation key of that line.
	/// </summary>
	public string DetailString { get; protected set; }

	/// <summary>
	/// Allocates the subclass named by the element's Type attribute and runs Init; the caller
	/// loads it (LoadXml), once. Null for an unknown type.
	/// </summary>
	public static FRequirement<ContextType> CreateFromXml(XmlElement element)
	{
		string typeName = element.GetAttribute("Type");
		Type type = FindType("FRequirement" + typeName) ?? FindType(typeName);
		if (type == null)
		{
			FCoreUtil.Error("Unknown requirement type '{0}'", typeName);
			return null;
		}

		FRequirement<ContextType> requirement = (FRequirement<ContextType>)Activator.CreateInstance(type);
		requirement.Init();
		return requirement;
	}

	static Type FindType(string name)
	{
		if (mTypesByName == null)
		{
			var types = new Dictionary<string, Type>();
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] assemblyTypes;
				try
				{
					assemblyTypes = assembly.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					assemblyTypes = e.Types;
				}
				foreach (Type type in assemblyTypes)
				{
					if (type != null && !type.IsAbstract && !type.ContainsGenericParameters && typeof(FRequirement<ContextType>).IsAssignableFrom(type))
						types[type.Name] = type;
				}
			}
			mTypesByName = types;
		}

		Type found;
		mTypesByName.TryGetValue(name, out found);
		return found;
	}

	public virtual void Init()
	{
		Negate = false;
		Visible = false;
		DetailString = "";
	}

	public virtual bool LoadXml(XmlElement root)
	{
		Negate = root.GetAttrib("Negate", Negate);
		Visible = root.GetAttrib("Visible", Visible);
		DetailString = root.GetAttrib("DetailString", DetailString);
		return true;
	}

	/// <summary>
	/// True when EvaluateCore gives True, or NA (the requirement does not apply).
	/// </summary>
	public bool Evaluate(ContextType context)
	{
		EvaluateReturnCode code = EvaluateCore(context);
		return code == EvaluateReturnCode.True || code == EvaluateReturnCode.NA;
	}

	public virtual EvaluateReturnCode EvaluateCore(ContextType context)
	{
		return EvaluateReturnCode.NA;
	}

	/// <summary>
	/// Turns a plain result into a return code, applying Negate.
	/// </summary>
	protected EvaluateReturnCode EvaluateCore(bool result)
	{
		return (result != Negate) ? EvaluateReturnCode.True : EvaluateReturnCode.False;
	}

	/// <summary>
	/// The amount a counting requirement compares; NA for requirements that count nothing.
	/// </summary>
	public virtual EvaluateReturnCode EvaluateQuantity(ContextType context, out int quantity)
	{
		quantity = 0;
		return EvaluateReturnCode.NA;
	}

	public virtual bool GetValues(out int value1, out int value2)
	{
		value1 = 0;
		value2 = 0;
		return false;
	}

	/// <summary>
	/// Progress towards passing, 1 when passing.
	/// </summary>
	public virtual float CalculateProgress(ContextType context)
	{
		return Evaluate(context) ? 1.0f : 0.0f;
	}

	protected EvaluateReturnCode EvaluateCount(int quantity, MathOperator op, int value1, int value2)
	{
		switch (op)
		{
		case MathOperator.LT: return EvaluateCore(quantity < value1);
		case MathOperator.LTE: return EvaluateCore(quantity <= value1);
		case MathOperator.EQ: return EvaluateCore(quantity == value1);
		case MathOperator.NEQ: return EvaluateCore(quantity != value1);
		case MathOperator.GT: return EvaluateCore(quantity > value1);
		case MathOperator.GTE: return EvaluateCore(quantity >= value1);
		case MathOperator.BET: return EvaluateCore(quantity >= value1 && quantity <= value2);
		case MathOperator.NBT: return EvaluateCore(quantity < value1 || quantity > value2);
		default: return EvaluateReturnCode.Fatal;
		}
	}

	/// <summary>
	/// For operators that need the quantity to reach Value1 (EQ, GT, GTE, BET) the fraction of it
	/// reached so far; otherwise 1 or 0 as the comparison passes.
	/// </summary>
	protected float CalculateProgress(int quantity, MathOperator op, int value1, int value2)
	{
		if (EvaluateCount(quantity, op, value1, value2) == EvaluateReturnCode.True)
			return 1.0f;

		int target = (op == MathOperator.GT) ? value1 + 1 : value1;
		if (!Negate && target > 0 && (op == MathOperator.EQ || op == MathOperator.GT || op == MathOperator.GTE || op == MathOperator.BET))
			return Math.Min(1.0f, Math.Max(0.0f, (float)quantity / target));
		return 0.0f;
	}

	/// <summary>
	/// Accepts the MathOperator names (any case), their symbols (&lt; &lt;= = == != &gt; &gt;=),
	/// and an empty string for EQ.
	/// </summary>
	protected static bool GetMathOperator(string opString, out MathOperator op)
	{
		op = MathOperator.EQ;
		switch (opString)
		{
		case "": return true;
		case "<": op = MathOperator.LT; return true;
		case "<=": op = MathOperator.LTE; return true;
		case "=":
		case "==": op = MathOperator.EQ; return true;
		case "!=": op = MathOperator.NEQ; return true;
		case ">": op = MathOperator.GT; return true;
		case ">=": op = MathOperator.GTE; return true;
		}
		return Enum.TryParse(opString, true, out op) && Enum.IsDefined(typeof(MathOperator), op) && op != MathOperator.None;
	}

	public virtual bool DeepCopy(FRequirement<ContextType> otherRequirement)
	{
		Negate = otherRequirement.Negate;
		Visible = otherRequirement.Visible;
		DetailString = otherRequirement.DetailString;
		return true;
	}

	public virtual FRequirement<ContextType> CreateDeepCopy()
	{
		FRequirement<ContextType> copy = (FRequirement<ContextType>)Activator.CreateInstance(GetType());
		copy.DeepCopy(this);
		return copy;
	}

	public virtual void SaveInternal(FSavegameWriter writer)
	{
		writer.Write(Negate);
		writer.Write(Visible);
		writer.WriteNullableString(DetailString);
	}

	public virtual void LoadInternal(FSavegameReader reader)
	{
		Negate = reader.ReadBool();
		Visible = reader.ReadBool();
		DetailString = reader.ReadNullableString();
	}

	/// <summary>
	/// Fills a detail line: {0} is the counted quantity, {1} and {2} the values compared with.
	/// </summary>
	public virtual string ReplaceStringTokens(ContextType context, string str)
	{
		if (str == null)
			return null;
		int quantity, value1, value2;
		EvaluateQuantity(context, out quantity);
		GetValues(out value1, out value2);
		return str.Replace("{0}", quantity.ToString()).Replace("{1}", value1.ToString()).Replace("{2}", value2.ToString());
	}

	public void Dump(string indention, string indent, Action<string> log)
	{
		log(indention + ToString());
	}

	public override string ToString()
	{
		return (Negate ? "Not " : "") + GetType().Name;
	}
}
