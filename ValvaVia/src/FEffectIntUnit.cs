/*
 * Adjusts an integer property on the context's target unit. The base class is handed the parse and
 * arithmetic helpers it uses for int values.
 */
using UnityEngine;

public class FEffectIntUnit : FEffectAdjustProperty<int, FUnit>
{
    public FEffectIntUnit() : base(GetValueFromString, Add, Multiply, Divide)
    {
        
    }

    public static bool GetValueFromString(string str, out int val)
    {
        if (int.TryParse(str, out val) == false)
        {
            return false;
        }
        return true;
    }
    
    public static int Add(int a, int b)
    {
        return a + b;
    }
    
    public static int Multiply(int a, int b)
    {
        return a * b;
    }
    
    /// <summary>
    /// Integer division truncates toward zero: 7 / 2 gives 3, and -7 / 2 gives -3.
    /// </summary>
    public static int Divide(int a, int b)
    {
        return a / b;
    }
    
    /// <summary>
    /// Apply and Unapply both forward the target and the buff instance id to the base overloads.
    /// Both report success regardless of what those overloads do.
    /// </summary>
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
