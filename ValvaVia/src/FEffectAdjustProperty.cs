/*
 * Changes a named property or public field of a TargetType object by a DeltaOps operation. The
 * member is found by reflection at load time, and the result is a pair of get and set delegates.
 * LoadXml needs an op, a member name whose type is exactly T, and a Value that the conversion
 * function can parse. Any missing piece makes the load fail. Apply reads the old value, combines
 * it with Value using the injected add, multiply or divide function, and writes the result back.
 * DeepCopyData shares the resolved delegates and functions with the copy instead of resolving them
 * again.
 */
using System;
using System.Reflection;
using System.Xml;

public class FEffectAdjustProperty<T, TargetType> : FEffect<FContext> where T : new()
{
    public DeltaOps Op { get; protected set; }
    public string PropertyName { get; protected set; }
    /// <summary>
    /// Operand parsed from the Value attribute. Set writes it directly, and the other ops combine
    /// it with the current value.
    /// </summary>
    public T Value;

    /// <summary>
    /// Injected by the four-argument constructor. The parameterless constructor leaves these null,
    /// and a null string converter then fails LoadXml.
    /// </summary>
    protected StringToValueFunc<T> mStringToValueFunc;
    protected Func<T, T, T> mAddFunc;
    protected Func<T, T, T> mMultiplyFunc;
    protected Func<T, T, T> mDivideFunc;

    /// <summary>
    /// Built by UpdateGetSetMethods. Apply calls them without checking, so they must have been
    /// resolved by a successful LoadXml or copied by DeepCopyData.
    /// </summary>
    protected Func<TargetType, T> GetValue;
    protected Action<TargetType, T> SetValue;

    public FEffectAdjustProperty()
    {
    }

    public FEffectAdjustProperty(StringToValueFunc<T> stringToValueFunc, Func<T, T, T> addFunc, Func<T, T, T> multiplyFunc, Func<T, T, T> divideFunc)
    {
        mStringToValueFunc = stringToValueFunc;
        mAddFunc = addFunc;
        mMultiplyFunc = multiplyFunc;
        mDivideFunc = divideFunc;
    }

    protected bool UpdateGetSetMethods()
    {
        // Public instance properties are tried first, and public fields are the fallback only when
        // no property has that name.
        PropertyInfo propertyInfo = typeof(TargetType).GetProperty(PropertyName);
        if (propertyInfo != null)
        {
            return UpdateGetSetMethods(propertyInfo);
        }

        FieldInfo fieldInfo = typeof(TargetType).GetField(PropertyName);
        return fieldInfo != null && UpdateGetSetMethods(fieldInfo);
    }

    protected bool UpdateGetSetMethods(PropertyInfo propertyInfo)
    {
        // Type match is exact. For example, with T = int a float property is rejected, and so the
        // load fails.
        if (propertyInfo.PropertyType != typeof(T))
        {
            return false;
        }

        // Both accessors must be public, because the parameterless GetGetMethod and GetSetMethod
        // return only public ones. A read-only or private-setter property is rejected.
        MethodInfo getMethodInfo = propertyInfo.GetGetMethod();
        if (getMethodInfo == null)
        {
            return false;
        }

        MethodInfo setMethodInfo = propertyInfo.GetSetMethod();
        if (setMethodInfo == null)
        {
            return false;
        }

        // The delegates capture the accessor MethodInfos and call them through
        // FCoreUtil.SafeInvoke on each read and write.
        GetValue = delegate (TargetType target)
        {
            return (T)FCoreUtil.SafeInvoke(getMethodInfo, target, null);
        };
        SetValue = delegate (TargetType target, T val) { FCoreUtil.SafeInvoke(setMethodInfo, target, new object[] { val }); };
        return true;
    }

    protected bool UpdateGetSetMethods(FieldInfo fieldInfo)
    {
        if (fieldInfo.FieldType != typeof(T))
        {
            return false;
        }

        // Fields are read and written through FieldInfo directly, with no wrapper call.
        GetValue = delegate (TargetType target) { return (T)fieldInfo.GetValue(target); };
        SetValue = delegate (TargetType target, T val) { fieldInfo.SetValue(target, val); };
        return true;
    }

    public override bool LoadXml(XmlElement root)
    {
        if (!base.LoadXml(root))
        {
            return false;
        }

        string sOp = root.GetAttrib("Op");
        DeltaOps op = Op;
        // The parse starts from the current Op. If the Op attribute cannot be parsed as a
        // DeltaOps, the load fails and Op is left unchanged.
        if (!FEnum.TryParse(sOp, ref op))
        {
            return false;
        }

        Op = op;
        PropertyName = root.GetAttrib("Property");
        if (string.IsNullOrEmpty(PropertyName))
        {
            return false;
        }

        // Resolution needs PropertyName, so it runs only after the name is known.
        if (!UpdateGetSetMethods())
        {
            return false;
        }

        string sVal = root.GetAttrib("Value", "");
        if (string.IsNullOrEmpty(sVal))
        {
            return false;
        }

        // Parses straight into the Value field. An empty string or a rejected parse fails the
        // load.
        if (mStringToValueFunc == null || !mStringToValueFunc(sVal, out Value))
        {
            return false;
        }

        return true;
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData(effect);

        FEffectAdjustProperty<T, TargetType> rhs = (FEffectAdjustProperty<T, TargetType>)effect;
        rhs.PropertyName = PropertyName;
        // The delegates are bound to a TargetType member and not to an instance, so the copy can
        // share them.
        rhs.GetValue = GetValue;
        rhs.SetValue = SetValue;
        rhs.Op = Op;
        rhs.Value = Value;
        rhs.mStringToValueFunc = mStringToValueFunc;
        rhs.mAddFunc = mAddFunc;
        rhs.mMultiplyFunc = mMultiplyFunc;
        rhs.mDivideFunc = mDivideFunc;
    }

    public bool Apply(TargetType target, int uniqueID)
    {
        T oldValue = GetValue(target);

        T newValue;
        // Example with int functions: old value 10, Value 5. Add gives mAddFunc(10, 5), which is
        // 15. Multiply gives 50. Set gives 5.
        switch (Op)
        {
            case DeltaOps.Set:
                newValue = Value;
                break;
            case DeltaOps.Add:
                newValue = mAddFunc(oldValue, Value);
                break;
            case DeltaOps.Multiply:
                newValue = mMultiplyFunc(oldValue, Value);
                break;
            case DeltaOps.Divide:
                newValue = mDivideFunc(oldValue, Value);
                break;
            default:
                // An unhandled op returns false before SetValue, so the target is left untouched.
                return false;
        }

        SetValue(target, newValue);
        return true;
    }

    public bool Unapply(TargetType target, int uniqueID)
    {
        return true;
    }
}
