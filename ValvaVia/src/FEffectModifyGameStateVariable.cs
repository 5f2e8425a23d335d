/*
 * Changes an integer game-state variable held in the player's meta data by setting it to Value1,
 * or by adding, multiplying or dividing with Value1. LoadXml requires Op to name a DeltaOps value
 * and reports a bad one through root.Fail. Apply reads the current value, computes the new one and
 * writes it back with SetValue.
 */
using System.Xml;
using UnityEngine;

public class FEffectModifyGameStateVariable : FEffect<FContext>
{
    public string Variable { get; protected set; }
    
    public int Value1 { get; protected set; }
    public DeltaOps Op { get; protected set; }
    

    public override string ToString()
    {
         return "Variable: Variable = " + Variable + ", Value1 = " + Value1 + ", Op = "
                              + Op + ", " + base.ToString();
    }
    
    
    public FEffectModifyGameStateVariable()
    {
        Variable = "";
        Value1 = 0;
        Op = DeltaOps.None;
    }

    public override bool LoadXml(XmlElement root)
    {
        if (base.LoadXml(root) == false)
        {
            return false;
        }

        Variable = root.GetAttrib("Variable", Variable);
        Value1 = root.GetAttrib("Value1", Value1);
        string opStr = root.GetAttrib("Op");
        
        DeltaOps op = DeltaOps.None;
        // An Op that does not parse fails the whole load.
        if(!FEnum.TryParse(opStr, ref op))
        {
            root.Fail("Variable: Invalid Op '" + opStr + "'.");
            return false;
        }
        
        Op = op;

        return true;
    }

    protected override void DeepCopyData(FEffect<FContext> effect)
    {
        base.DeepCopyData(effect);

        FEffectModifyGameStateVariable rhs = (FEffectModifyGameStateVariable)effect;
        rhs.Variable = this.Variable;
        rhs.Value1 = this.Value1;
        rhs.Op = this.Op;
    }

    public override bool Apply(FContext context)
    {
        // The variable is looked up by name each time the effect applies. An unknown name logs a
        // warning and fails the effect.
        FGameStateVariable varObj = FApp.PlayerMeta.GetVariable(Variable);
       
        if(varObj == null)
        {
            FSim.Warning("Variable: '" + Variable + "' does not exist.");
            return false;
        }

        int val = varObj.Value;

        // Example with a current value of 10: Set 4 gives 4, Add 5 gives 15, Multiply 3 gives 30,
        // and Divide 3 gives 3 because integer division truncates.
        switch(Op)
        {
            case DeltaOps.Set: {
                val = Value1;
                break;
            }

            case DeltaOps.Add: {
                val += Value1;
                break;
            }

            case DeltaOps.Multiply: {
                val *= Value1;
                break;
            }

            case DeltaOps.Divide: {
                // Dividing by zero writes 0 rather than leaving the value unchanged.
                if (Value1 == 0)
                { 
                    val = 0;    // Just to avoid div by zero
                }
                else
                {
                    val /= Value1;
                }
                
                break;
            }

            // Any other Op, including None, fails without writing the variable.
            default: {
                return false;
            }
        }


        varObj.SetValue(val);
        return true;
    }
}
