using System;
using System.Collections.Generic;
using System.Linq;

public static class FEnum
{
    /// <summary>
    /// Counts names, so two names with the same value count twice.
    /// </summary>
    public static int GetLength<T>()
    {
        return Enum.GetNames(typeof(T)).Length;
    }
    /// <summary>
    /// Returns the highest value found in the enum.
    /// 
    /// Note that GetLength only *very rarely* returns the right count if enum 
    /// values aren't numbered from 0.
    /// 
    /// This function returns the highest enum value which can be used to index
    /// an array, not taking holes into account. To count contiguous enum entries,
    /// you should use GetLength<T> as usual.
    /// </summary>
    public static int GetHighestValue<T>()
    {
        // An enum with no members returns Int32.MinValue.
        int highest = Int32.MinValue;

        // Unboxing to int requires the enum's underlying type to be int. Otherwise this throws
        // InvalidCastException.
        foreach(int val in Enum.GetValues(typeof(T)))
        {
            if(val > highest)
            {
                highest = val;
            }
        }

        return highest;
    }

    /// <summary>
    /// IsDefined with a string is case-sensitive and matches single names only. Numeric text and
    /// "A, B" combinations are rejected, and result is left untouched.
    /// </summary>
    public static bool TryParse<T>(String name, ref T result)
    {
        if (name == null) return false;
        if (!Enum.IsDefined(typeof(T), name)) return false;

        result = (T)Enum.Parse(typeof(T), name);
        return true;
    }

    public static T Parse<T>(String name, T defaultVal)
    {
        TryParse<T>(name, ref defaultVal);
        return defaultVal;
    }

    public static T FromInt<T>(int val) where T : struct, IConvertible
    {
        // Throws InvalidEnumArgumentException for any value with no declared member.
        if (!Enum.IsDefined(typeof(T), val)) throw new System.ComponentModel.InvalidEnumArgumentException();
        return (T)Enum.ToObject(typeof(T), val);
    }

    public static bool FromInt<T>(int val, out T result, T defaultResult = default(T)) where T : struct, IConvertible
    {
        // Enum.IsDefined throws ArgumentException unless T's underlying type is int.
        if (!Enum.IsDefined(typeof(T), val))
        {
            result = defaultResult;
            return false;
        }

        result = (T)Enum.ToObject(typeof(T), val);
        return true;
    }

    public static bool FromInt<T>(uint val, out T result, T defaultResult = default(T)) where T : struct, IConvertible
    {
        // This overload needs a uint underlying type for the same reason.
        if (!Enum.IsDefined(typeof(T), val))
        {
            result = defaultResult;
            return false;
        }

        result = (T)Enum.ToObject(typeof(T), val);
        return true;
    }

    /// <summary>
    /// Returns null when the value has no single declared name, such as an undeclared number or a
    /// combination of flags.
    /// </summary>
    public static T GetEnumAttrib<T>(this Enum e) where T : Attribute
    {
        // Get the type
        var mi = e.GetType().GetMember(e.ToString());

        if (mi.Length == 0) return null;

        // Get the attributes associated with it
        var attributes = mi[0].GetCustomAttributes(typeof(T), false);

        if (attributes == null || attributes.Length == 0) return null;

        return (T)attributes[0];
    }

    public static Dictionary<Type, EnumType> BuildCreatesTypeToEnumDict<EnumType>()
    {
        var enumDict = new Dictionary<Type, EnumType>();

        // If two values name the same CreatesType, the later one in GetValues order wins. Values
        // without the attribute are skipped.
        foreach (EnumType enumValue in Enum.GetValues(typeof(EnumType)))
        {
            Enum enumValueEnum = enumValue as Enum;

            if (enumValueEnum != null)
            {
                var createsAttribute = enumValueEnum.GetEnumAttrib<CreatesAttribute>();
                if (createsAttribute != null)
                {
                    enumDict[createsAttribute.CreatesType] = enumValue;
                }
            }
        }
        return enumDict;
    }

    /// <summary>
    /// Returns the first member of the enumType
    /// </summary>
    public static T First<T>() where T : IComparable, IConvertible, IFormattable
    {
        // Types such as int meet the generic constraints, so enums are checked here at run time.
        if (!typeof(T).IsSubclassOf(typeof(Enum)))
            throw new InvalidCastException(typeof(T).ToString() + " is not an enum");

        // GetValues sorts by unsigned magnitude, not declaration order, so a negative member comes
        // after all non-negative ones.
        return FCoreUtil.First(Enum.GetValues(typeof(T)).Cast<T>());
    }
    
    /// <summary>
    /// Returns the last member of the enumType
    /// </summary>
    public static T Last<T>() where T : IComparable, IConvertible, IFormattable
    {
        if (!typeof(T).IsSubclassOf(typeof(Enum)))
            throw new InvalidCastException(typeof(T).ToString() + " is not an enum");

        return Enum.GetValues(typeof(T)).Cast<T>().Last();
    }
}
