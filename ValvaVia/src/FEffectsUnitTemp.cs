using System.Collections.Generic;
using System.Xml;
using UnityEngine;

class FEffectDamageTypeDict : FEffectDictDeltaVariable<int, float, FDeltaFloat, FUnit>
{
	public FEffectDamageTypeDict()
		: base(GetKeyFromString, GetValueFromString)
	{
	}
	public static bool GetKeyFromString(string str, out int key)
	{
		key = FDamageTypeManager.GetDamageTypeIDFromName(str);
		return key >= 0;
	}
	public static bool GetValueFromString(string str, out float val)
	{
		if (!FParse.TryParseFloat(str, out val, 0.0f)) { return false; }
		return true;
	}

	public override bool Apply(FContext context)
	{
		Apply(context.Target, context.BuffInstanceID);
		return true;
	}

	public override bool Unapply(FContext context)
	{
		Unapply(context.Target, context.BuffInstanceID);
		return true;
	}
}

public class FEffectDamageUnit : FEffect<FContext>
{
	public float Damage { get; protected set; }
	public int DamageTypeID { get; protected set; } = FDamageTypeManager.DefaultDamageTypeID;

	public FEffectDamageUnit()
	{
	}

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root)) { return false; }

		FDamageType dType = FDamageTypeManager.GetDamageTypeByName(root.GetAttrib("DamageType", (string)null));
		if (dType != null)
		{
			DamageTypeID = dType.ID;
		}
		
		Damage = root.GetAttrib("Damage", Damage);
		return true;
	}

	protected override void DeepCopyData(FEffect<FContext> effect)
	{
		base.DeepCopyData(effect);
		FEffectDamageUnit typed = (FEffectDamageUnit)effect;
		typed.DamageTypeID = DamageTypeID;
		typed.Damage = Damage;
	}

	public override bool Apply(FContext context)
	{
		if (context == null || context.Target == null) {return false;}
		context.Target.TakeDamage(null, DamageTypeID, Damage);
		return true;
	}
}

public class FEffectDealDamage : FEffect<FContext>
{
	public FAttackInfo AttackInfo { get; protected set; }
	public float AOE { get; protected set; }
	public float ConeRadius { get; protected set; }
	public float ConeMinDot { get; protected set; }
	public bool FlashOnDamage { get; protected set; } = true;
	public float KnockbackStrength { get; protected set; } = 0.5f;
	public float KnockbackDistance { get; protected set; }
	public float KnockbackVelocity { get; protected set; }
	public float StunTime { get; protected set; }
	public float StunStrength { get; protected set; }
	public float DeathKnockbackDistance { get; protected set; }
	public float DeathKnockbackVelocity { get; protected set; }
	public int DamageTypeID { get; protected set; } = -1;
	public int DamageType2ID { get; protected set; } = -1;
	public float BaseDamageOverride { get; protected set; }
	public float DamageMultiplier { get; protected set; } = 1;
	public float DamageMultiplierIfStunned { get; protected set; } = 1;
	public FTargetTags Tags { get; protected set; }
	public string HitImpactEffectName { get; protected set; }
	public string ApplyBuffToTargets { get; protected set; }

	public FEffectDealDamage()
	{
		AttackInfo = new FAttackInfo();
	}

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root)) { return false; }
		AOE = root.GetAttrib("AOE", AOE);
		ConeRadius = root.GetAttrib("ConeRadius", ConeRadius);
		ConeMinDot = root.GetAttrib("ConeMinDot", ConeMinDot);
		FlashOnDamage = root.GetAttrib("FlashOnDamage", FlashOnDamage);
		KnockbackStrength = root.GetAttrib("KnockbackStrength", KnockbackStrength);
		KnockbackDistance = root.GetAttrib("KnockbackDistance", KnockbackDistance);
		KnockbackVelocity = root.GetAttrib("KnockbackVelocity", KnockbackVelocity);
		StunTime = root.GetAttrib("StunTime", StunTime);
		StunStrength = root.GetAttrib("StunStrength", StunStrength);
		DeathKnockbackDistance = root.GetAttrib("DeathKnockbackDistance", DeathKnockbackDistance);
		DeathKnockbackVelocity = root.GetAttrib("DeathKnockbackVelocity", DeathKnockbackVelocity);

		string attackInfoString = root.GetAttrib("DamageType", (string)null);
		DamageTypeID = FDamageTypeManager.GetDamageTypeIDFromName(attackInfoString);

		attackInfoString = root.GetAttrib("DamageType2", (string)null);
		DamageType2ID = FDamageTypeManager.GetDamageTypeIDFromName(attackInfoString);

		BaseDamageOverride = root.GetAttrib("BaseDamageOverride", BaseDamageOverride);
		DamageMultiplier = root.GetAttrib("DamageMultiplier", DamageMultiplier);
		DamageMultiplierIfStunned = root.GetAttrib("DamageMultiplierIfStunned", DamageMultiplierIfStunned);

		HitImpactEffectName = root.GetAttrib("HitImpactEffectName", HitImpactEffectName);
		ApplyBuffToTargets = root.GetAttrib("ApplyBuffToTargets", ApplyBuffToTargets);

		string tags = root.GetAttrib("Tags", "");
		Tags = new FTargetTags();
		Tags.ParseTags(tags);

		foreach(XmlElement el in root.Elements())
		{
			if (el.Name == "AttackInfo")
			{
				AttackInfo = FAttackInfo.CreateFromXml(el);
			}
		}
		return true;
	}

	protected override void DeepCopyData(FEffect<FContext> effect)
	{
		base.DeepCopyData(effect);
		FEffectDealDamage typed = (FEffectDealDamage)effect;
		if (AttackInfo == null){typed.AttackInfo = null;}
		else{typed.AttackInfo = AttackInfo.DeepCopy();}
		typed.AOE = AOE;
		typed.ConeRadius = ConeRadius;
		typed.ConeMinDot = ConeMinDot;
		typed.FlashOnDamage = FlashOnDamage;
		typed.KnockbackStrength = KnockbackStrength;
		typed.KnockbackDistance = KnockbackDistance;
		typed.KnockbackVelocity = KnockbackVelocity;
		typed.StunTime = StunTime;
		typed.StunStrength = StunStrength;
		typed.DeathKnockbackDistance = DeathKnockbackDistance;
		typed.DeathKnockbackVelocity = DeathKnockbackVelocity;
		typed.DamageTypeID = DamageTypeID;
		typed.DamageType2ID = DamageType2ID;
		typed.BaseDamageOverride = BaseDamageOverride;
		typed.DamageMultiplier = DamageMultiplier;
		typed.DamageMultiplierIfStunned = DamageMultiplierIfStunned;
		typed.HitImpactEffectName = HitImpactEffectName;
		typed.ApplyBuffToTargets = ApplyBuffToTargets;
		if (Tags == null){typed.Tags = null;}
		else{typed.Tags = Tags.DeepCopy();}
	}

	public override bool Apply(FContext context)
	{
		if (context == null || context.Target == null || context.Source == null || context.World == null){return false;}
		FUnit _target = context.Target;
		FUnit _source = context.Source;
		float useStunTime = StunTime;
		useStunTime += context.Source.StunDurationBonus.Value;
		float useStunStrength = StunStrength;

		if (_target != null)
		{
			if (StunTime <= 0 && StunStrength <= 0)
			{
				FUnitActionWork work = _target.GetFirstControlAction() as FUnitActionWork;
				if (work != null && work.State == FUnitActionWork.States.Work)
				{
					if (work.Spell != null && work.Spell.InterruptOnDamage)
					{
						useStunTime = 1.0f;
						useStunStrength = 1.0f;
					}
				}
			}
		}

		List<FDamageInfo> damageInfo = new List<FDamageInfo>();
		List<FUnit> targets = FListPool<FUnit>.Get();
		try
		{
			for(int i=0; i<FDamageTypeManager.DamageTypes.Count; ++i)
			{
				FDamageType type = FDamageTypeManager.DamageTypes[i];
				if (DamageTypeID == type.ID || DamageType2ID == type.ID || (DamageTypeID < 0 && DamageType2ID < 0))
				{
					float baseDamage = _source.GetBaseDamage(type.ID);
					if (BaseDamageOverride > 0)
					{
						baseDamage = BaseDamageOverride;
					}
					FDamageInfo damage = FDamageInfo.CreateDamageInfo(type.ID,baseDamage);
					if (damage != null)
					{
						damage.Amount *= DamageMultiplier;

						if (_target != null && _target.IsStunned)
						{
							damage.Amount *= DamageMultiplierIfStunned;
							damage.Amount *= _source.StunnedDamageModifier.Value;
						}

						damageInfo.Add(damage);
					}
				}
			}

			FAttackInfo useAttackInfo;
			if (context.AttackInfo != null)
			{
				useAttackInfo = context.AttackInfo;
			}
			else
			{
				useAttackInfo = AttackInfo;
			}

			bool _targetWasAliveAndWell = true;

			if (AOE > 0)
			{
				context.World.DealAOEDamage(targets, _source, null, _target.SimPosition, useAttackInfo, Tags, AOE + _source.GetObstructionRadius(), damageInfo, false);
			}
			else if (ConeRadius > 0)
			{
				context.World.DealConeDamage(targets, _source, null, _target.SimPosition, useAttackInfo, Tags, ConeRadius+_source.GetObstructionRadius(), ConeMinDot, damageInfo, true);
			}
			else
			{
				_targetWasAliveAndWell = _target.IsAliveAndWell;
				targets.Add(_target);
				_source.DealDamage(_target, damageInfo, useAttackInfo);
			}

			FBuff buff = null;
			if (!string.IsNullOrEmpty(ApplyBuffToTargets))
			{
				buff = FBuffManager.GetBuff(ApplyBuffToTargets);
			}

			FImpactEffect impactEffect = FImpactEffectManager.GetImpactEffect(HitImpactEffectName);


			for(int i=0; i<targets.Count; ++i)
			{
				Vector3 ta = targets[i].SimPosition;
				Vector3 sa = context.Source.SimPosition;
				Vector3 kdir;

				FUnitActionProjectile projAction = context.Source.GetFirstControlAction() as FUnitActionProjectile;
				if (context.Source.IsTag(FSimTagManager.ProjectileTagID)
					&& AOE < FUtil.Epsilon
					&& projAction != null 
					&& projAction.Direction.sqrMagnitudeXZ() > 0.0f)
				{
					kdir = projAction.Direction;
				}
				else
				{
					kdir = ta - sa;
				}

				if (kdir == Vector3.zero)
				{
					Vector2 dir = context.Source.GetDirFromFacing();
					kdir = new Vector3(dir.x, 0, dir.y);
				}
				else
				{
					kdir.y = 0;
				}
				kdir.Normalize();

				if (impactEffect != null && !targets[i].IsTag(FSimTagManager.AttackDummyTagID)) { impactEffect.SpawnOnTarget(_source, targets[i]); }

				if (!targets[i].IsAliveAndWell)
				{
					if (targets[i] != _target || _targetWasAliveAndWell)
					{
						if (DeathKnockbackDistance > 0)
						{
							targets[i].DoKnockBackPostDeath(_source.ID, kdir, DeathKnockbackDistance, DeathKnockbackVelocity);
						}
						else if (KnockbackDistance > 0)
						{
							targets[i].DoKnockBackPostDeath(_source.ID, kdir, KnockbackDistance, KnockbackVelocity);
						}
					}
				}
				else
				{
					bool applied = false;
					if (KnockbackDistance > 0)
					{
						applied = targets[i].DoKnockBack(_source.ID, KnockbackStrength, kdir, KnockbackDistance, KnockbackVelocity, useStunStrength, useStunTime);
					}

					if (!applied && useStunTime > 0)
					{
						targets[i].DoStun(_source.ID, useStunStrength, useStunTime);
					}

					if (FlashOnDamage) {targets[i].StartDamageFlash(); }

					if (buff != null)
					{
						targets[i].ApplyBuff(_source, buff);
					}
				}
			}
		}
		finally
		{
			FListPool<FDamageInfo>.Release(damageInfo);
			FListPool<FUnit>.Release(targets);
		}
		return true;
	}

}

public class FEffectDebugLog : FEffect<FContext>
{
	public enum LogTypes
	{
		Info,
		Warning,
		Error,
		Assert
	}

	public string Text { get; protected set; }
	public LogTypes LogType { get; protected set; }

	public FEffectDebugLog()
	{
	}

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root)) { return false; }

		Text = root.GetAttrib("Text", "");
		LogType = root.GetAttribEnum<LogTypes>("LogType", LogType);
		return true;
	}

	protected override void DeepCopyData(FEffect<FContext> effect)
	{
		base.DeepCopyData(effect);
		FEffectDebugLog typed = (FEffectDebugLog)effect;
		typed.Text = Text;
		typed.LogType = LogType;
	}

	public override bool Apply(FContext context)
	{
		string msg = "EffectDebugLog: " + Text;
		switch (LogType)
		{
#if UNITY_EDITOR
			case LogTypes.Info: Debug.Log(msg); break;
			case LogTypes.Warning: Debug.LogWarning(msg); break;
			case LogTypes.Error: Debug.LogError(msg); break;
			case LogTypes.Assert: Debug.LogAssertion(msg); break;
#endif
		}
		return true;
	}

}

class FEffectDeltaFloatUnit : FEffectDeltaVariable<float, FUnit>
{
	public FEffectDeltaFloatUnit()
		: base(GetValueFromString)
	{
	}

	public static bool GetValueFromString(string str, out float val)
	{
		if (!FParse.TryParseFloat(str, out val, 0.0f)) { return false; }
		return true;
	}

	public override bool Apply(FContext context)
	{
		Apply(context.Target, context.BuffInstanceID);
		return true;
	}

	public override bool Unapply(FContext context)
	{
		Unapply(context.Target, context.BuffInstanceID);
		return true;
	}
}

class FEffectDeltaIntUnit : FEffectDeltaVariable<int, FUnit>
{
	public FEffectDeltaIntUnit()
		: base(GetValueFromString)
	{
	}

	public static bool GetValueFromString(string str, out int val)
	{
		if (!FParse.TryParseInt(str, out val, 0)) { return false; }
		return true;
	}

	public override bool Apply(FContext context)
	{
		Apply(context.Target, context.BuffInstanceID);
		return true;
	}

	public override bool Unapply(FContext context)
	{
		Unapply(context.Target, context.BuffInstanceID);
		return true;
	}
}

public class FEffectDeltaVariable<T, TargetType> : FEffect<FContext>
	where T : new()
{
	public T Value;
	protected StringToValueFunc<T> mStringToValueFunc;

	public string PropertyName { get; protected set; }
	public System.Reflection.MethodInfo GetMethodInfo { get; protected set; }
	public DeltaOps Op { get; protected set; }
	public string ValueString { get; protected set; }

	public FEffectDeltaVariable(StringToValueFunc<T> stringToValueFunc)
	{
		mStringToValueFunc = stringToValueFunc;
	}

	protected virtual bool UpdateGetMethod()
	{
		System.Reflection.PropertyInfo propertyInfo = typeof(TargetType).GetProperty(PropertyName);
		if (propertyInfo == null) { return false; }

		GetMethodInfo = propertyInfo.GetGetMethod();
		if (GetMethodInfo == null) { return false; }
		return true;
	}

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root)) { return false; }

		string opText = root.GetAttrib("Op");
		DeltaOps tmpOp = Op;
		if (!FEnum.TryParse(opText, ref tmpOp)) { return false; }
		Op = tmpOp;

		PropertyName = root.GetAttrib("Property");
		if (string.IsNullOrEmpty(PropertyName)) { return false; }
		if (!UpdateGetMethod()) { return false; }

		ValueString = root.GetAttrib("Value", "");
		if (string.IsNullOrEmpty(ValueString)) { return false; }

		bool result = false;
		if (mStringToValueFunc != null)
		{
			result = mStringToValueFunc(ValueString, out Value);
		}
		if (!result) { return false; }
		return true;
	}

	protected override void DeepCopyData(FEffect<FContext> effect)
	{
		base.DeepCopyData(effect);
		FEffectDeltaVariable<T, TargetType> typed = (FEffectDeltaVariable<T, TargetType>)effect;
		typed.PropertyName = PropertyName;
		typed.GetMethodInfo = GetMethodInfo;
		typed.Op = Op;
		typed.Value = Value;
		typed.mStringToValueFunc = mStringToValueFunc;
	}

	public bool Apply(TargetType target, int uniqueID)
	{
		if (target == null) { return false; }
		IDeltaVariable<T> property = (IDeltaVariable<T>)GetProperty(target);
		switch (Op)
		{
			case DeltaOps.Set:
				property.AddSet(Value, uniqueID);
				break;
			case DeltaOps.Add:
				property.AddAdd(Value, uniqueID);
				break;
			case DeltaOps.Multiply:
				property.AddMultiply(Value, uniqueID);
				break;
			case DeltaOps.Divide:
				property.AddDivide(Value, uniqueID);
				break;
			default:
				return false;
		}
		return true;
	}

	public bool Unapply(TargetType target, int uniqueID)
	{
		if (target == null) { return false; }
		IDeltaVariable<T> property = (IDeltaVariable<T>)GetProperty(target);
		property.RemoveEntriesForID(uniqueID);
		return true;
	}

	public object GetProperty(object target)
	{
		return FCoreUtil.SafeInvoke(GetMethodInfo, target);
	}
}

public class FEffectDestroyUnit : FEffect<FContext>
{
	public string SpawnFX { get; protected set; }
	public FUnitSelector UnitSelector { get; protected set; }
	public FEffectDestroyUnit()
	{
		SpawnFX = "";
	}

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root)) { return false; }

		SpawnFX = root.GetAttrib("SpawnFX", SpawnFX);

		var selectors = FUnitSelector.LoadXml(root, -1, this);
		if (selectors != null && selectors.Count > 0)
		{
			UnitSelector = selectors[0];
		}
		return true;
	}

	protected override void DeepCopyData(FEffect<FContext> effect)
	{
		base.DeepCopyData(effect);
		FEffectDestroyUnit typed = (FEffectDestroyUnit)effect;
		typed.SpawnFX = SpawnFX;
		typed.UnitSelector = UnitSelector?.DeepCopy();
	}

	public override bool Apply(FContext context)
	{
		if (context == null) {return false;}
		FUnit _target = null;
		if (UnitSelector != null
			&& context.World != null)
		{
			List<FSimID> list = FListPool<FSimID>.Get();
			try 
			{
				UnitSelector.SelectUnits(context, list);
				if (list.Count == 0) { return false; }
				foreach (FSimID id in list)
				{
					_target = context.World.GetUnit(id.ID);
					if (_target != null)
					{
						DestroyUnit(_target);
					}
				}
			}
			finally
			{
				FListPool<FSimID>.Release(list);
			}
		}
		else
		{
			if (context.Target != null)
			{
				_target = context.Target;
				DestroyUnit(_target);
			}
			else{return false;}
		}

		return true;
	}

	protected void DestroyUnit(FUnit unit)
	{
		if (FCoreUtil.Valid(SpawnFX))
		{
			Vector3 visPos = FWorld.SimToVis(unit.SimPosition);
			FImpactEffect impactEffect = FImpactEffectManager.GetImpactEffect(SpawnFX);
			if (impactEffect != null)
			{
				impactEffect.SpawnAtPosition(visPos);
			}
		}

		unit.Destroy();
	}
}

public class FEffectDestructDestructibles : FEffect<FContext>
{
	public FEffectDestructDestructibles()
	{
	}

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root)) { return false; }
		return true;
	}

	protected override void DeepCopyData(FEffect<FContext> effect)
	{
		base.DeepCopyData(effect);
	}

	public override bool Apply(FContext context)
	{
		if (context == null) {return false;}
		FUnit _target = context.Target;
		if (_target != null && _target.GO != null)
		{
			FDestructibleHelpers.DestructDestructibles(_target.GO);
		}

		return true;
	}
}

public class FEffectDictDeltaVariable<DictKeyType, DictValueType, ConvertType, TargetType> : FEffect<FContext>
	where DictValueType : new()
	where ConvertType : IDeltaVariable<DictValueType>
{
	public DictKeyType Key;
	public DictValueType Value;
	protected StringToKeyFunc<DictKeyType> mStringToKeyFunc;
	protected StringToValueFunc<DictValueType> mStringToValueFunc;

	public string PropertyName { get; protected set; }
	public System.Reflection.MethodInfo GetMethodInfo { get; protected set; }
	public DeltaOps Op { get; protected set; }
	public string KeyString { get; protected set; }
	public string ValueString { get; protected set; }

	public FEffectDictDeltaVariable(StringToKeyFunc<DictKeyType> stringToKeyFunc, StringToValueFunc<DictValueType> stringToValueFunc)
	{
		mStringToKeyFunc = stringToKeyFunc;
		mStringToValueFunc = stringToValueFunc;
	}

	protected virtual bool UpdateGetMethod()
	{
		System.Reflection.PropertyInfo propertyInfo = typeof(TargetType).GetProperty(PropertyName);
		if (propertyInfo == null) { return false; }

		System.Reflection.MethodInfo getMethodInfo = propertyInfo.GetGetMethod();
		if (getMethodInfo == null) { return false; }

		if (!propertyInfo.PropertyType.IsGenericType) { return false; }
		if (propertyInfo.PropertyType.GetGenericTypeDefinition() != typeof(Dictionary<,>)) { return false; }
		if (propertyInfo.PropertyType.GetGenericArguments()[0] != typeof(DictKeyType)) { return false; }
		if (propertyInfo.PropertyType.GetGenericArguments()[1] != typeof(ConvertType)) { return false; }

		GetMethodInfo = getMethodInfo;
		return true;
	}

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root)) { return false; }

		string opText = root.GetAttrib("Op");
		DeltaOps tmpOp = Op;
		if (!FEnum.TryParse(opText, ref tmpOp)) { return false; }
		Op = tmpOp;

		PropertyName = root.GetAttrib("Property");
		if (string.IsNullOrEmpty(PropertyName)) { return false; }
		if (!UpdateGetMethod()) { return false; }

		KeyString = root.GetAttrib("Key", "");
		if (string.IsNullOrEmpty(KeyString)) { return false; }

		bool result = false;

		if (mStringToKeyFunc != null)
		{
			result = mStringToKeyFunc(KeyString, out Key);
		}
		if (!result) { return false; }

		ValueString = root.GetAttrib("Value", "");
		if (string.IsNullOrEmpty(ValueString)) { return false; }

		result = false;
		if (mStringToValueFunc != null)
		{
			result = mStringToValueFunc(ValueString, out Value);
		}
		if (!result) { return false; }
		return true;
	}

	protected override void DeepCopyData(FEffect<FContext> effect)
	{
		base.DeepCopyData(effect);
		FEffectDictDeltaVariable<DictKeyType, DictValueType, ConvertType, TargetType> typed = (FEffectDictDeltaVariable<DictKeyType, DictValueType, ConvertType, TargetType>)effect;
		typed.PropertyName = PropertyName;
		typed.GetMethodInfo = GetMethodInfo;
		typed.Op = Op;
		typed.Key = Key;
		typed.KeyString = KeyString;
		typed.Value = Value;
		typed.ValueString = ValueString;
		typed.mStringToKeyFunc = mStringToKeyFunc;
		typed.mStringToValueFunc = mStringToValueFunc;
	}

	public bool Apply(TargetType target, int uniqueID)
	{
		Dictionary<DictKeyType, ConvertType> property = (Dictionary<DictKeyType, ConvertType>)GetProperty(target);
		if (property == null) { return false; }

		ConvertType convert = property.GetSlow(Key);
		if (convert == null) { return false; }

		switch(Op)
		{
			case DeltaOps.Set:
				convert.AddSet(Value, uniqueID);
				break;
			case DeltaOps.Add:
				convert.AddAdd(Value, uniqueID);
				break;
			case DeltaOps.Multiply:
				convert.AddMultiply(Value, uniqueID);
				break;
			case DeltaOps.Divide:
				convert.AddDivide(Value, uniqueID);
				break;
			default:
				return false;
		}
		return true;
	}

	public bool Unapply(TargetType target, int uniqueID)
	{
		if (target == null) { return false; }
		Dictionary<DictKeyType, ConvertType> property = (Dictionary<DictKeyType, ConvertType>)GetProperty(target);
		if (property == null) { return false; }

		ConvertType convert = property.GetSlow(Key);
		if (convert == null) { return false; }
		convert.RemoveEntriesForID(uniqueID);
		return true;
	}

	public object GetProperty(object target)
	{
		return FCoreUtil.SafeInvoke(GetMethodInfo, target);
	}
}

public class FEffectEnableGameObject : FEffect<FContext>
{
	public bool State { get; protected set; }

	public FEffectEnableGameObject()
	{
		State = true;
	}

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root)) { return false; }
		State = root.GetAttrib("State", State);
		return true;
	}

	protected override void DeepCopyData(FEffect<FContext> effect)
	{
		base.DeepCopyData(effect);
		((FEffectEnableGameObject)effect).State = State;
	}

	public override bool Apply(FContext context)
	{
		if (context == null || context.Target == null)
		{
			return false;
		}
		FUnit _target = context.Target;
		if (_target.GO == null)
		{
			return false;
		}

		_target.GO.SetActive(State);

		return true;

	}
}

public class FEffectEnableInput : FEffect<FContext>
{
	public bool On { get; protected set; }
	public bool CinematicMode { get; protected set; }
	public bool LetterBox { get; protected set; } = true;

	public FEffectEnableInput()
	{
	}

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root)) { return false; }
		
		On = root.GetAttrib("On", On);
		CinematicMode = root.GetAttrib("CinematicMode", CinematicMode);
		LetterBox = root.GetAttrib("LetterBox", LetterBox);
		return true;
	}

	protected override void DeepCopyData(FEffect<FContext> effect)
	{
		base.DeepCopyData(effect);
		FEffectEnableInput typed = (FEffectEnableInput)effect;
		typed.On = On;
		typed.CinematicMode = CinematicMode;
		typed.LetterBox = LetterBox;
	}

	public override bool Apply(FContext context)
	{
		if (context == null || context.World == null) {return false;}
		context.World.EnableInput(On,CinematicMode,LetterBox);
		FApp.PageWorld?.EnablePause(On);
		return true;
	}
}

public class FEffectEndRandomEncounter : FEffect<FContext>
{

	public FEffectEndRandomEncounter()
	{
	}

	public override bool Apply(FContext context)
	{
		//return to world map on exit
		bool gotoSelection = false;

		if (ValvaVia.FMeta.WorldMapManager == null ||
			!ValvaVia.FMeta.WorldMapManager.InRandomEncounter)
		{
			gotoSelection = true;
		}

		if (gotoSelection && FApp.HUD != null)
		{
			FApp.HUD.ShowWorldMap(true, FPageWorldMap.eState.Selection);
		}
		else if (FApp.HUD != null)
		{
			FApp.HUD.ShowWorldMap(true, FPageWorldMap.eState.TravelAfterEncounter);
		}

		return true;
	}
}
public class FEffectEnergizePlayerParty : FEffect<FContext>
{
	public int FlatAmount { get; protected set; }
	public bool UseEnergyOrbBonus { get; protected set; }


	public FEffectEnergizePlayerParty()
	{
	}

	public override bool LoadXml(XmlElement root)
	{
		if (!base.LoadXml(root)) { return false; }

		FlatAmount = root.GetAttrib("FlatAmount", FlatAmount);
		UseEnergyOrbBonus = root.GetAttrib("UseEnergyOrbBonus", UseEnergyOrbBonus);
		return true;
	}

	protected override void DeepCopyData(FEffect<FContext> effect)
	{
		base.DeepCopyData(effect);
		FEffectEnergizePlayerParty typed = (FEffectEnergizePlayerParty)effect;
		typed.FlatAmount = FlatAmount;
		typed.UseEnergyOrbBonus = UseEnergyOrbBonus;
	}

	public override bool Apply(FContext context)
	{
		if (context == null || context.World == null) {return false;}

		//Get the player party
		foreach(FUnit currUnit in context.World.Units.Values)
		{

			// ignore if the unit is dead or unconscious
			if (currUnit == null || currUnit.IsAliveAndWell == false) { continue; }

			// ignore if the unit is neither a player character nor an escort
			if (!currUnit.IsTag(FSimTagManager.PlayerCharacterTagID) && 
				!currUnit.IsTag(FSimTagManager.EscortUnitTagID)) { continue; }

			// determine the energy
			int energyAmount = 0;
			if ( FlatAmount > 0 ) { energyAmount = FlatAmount; }
			else { energyAmount = currUnit.ProtoUnit.DefaultQuantity; }
			if ( UseEnergyOrbBonus == true ) { energyAmount += currUnit.EnergyOrbBonus.Value; }

			// add energy 
			currUnit.SetEnergy(currUnit.Energy + energyAmount);
		}

		return true;
	}
}

public class FEffectFloatUnit : FEffectAdjustProperty<float, FUnit>
{
	public FEffectFloatUnit()
		: base(GetValueFromString, Add, Multiply, Divide)
	{
	}

	public static bool GetValueFromString(string str, out float val)
	{
		if (!FParse.TryParseFloat(str, out val, 0.0f)) { return false; }
		return true;
	}

	public static float Add(float a, float b)
	{
		return a + b;
	}

	public static float Multiply(float a, float b)
	{
		return a * b;
	}

	public static float Divide(float a, float b)
	{
		return a / b;
	}

	public override bool Apply(FContext context)
	{
		Apply(context.Target, -1);
		return true;
	}
}
