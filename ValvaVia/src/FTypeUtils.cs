using System;
using System.Text;

/// <summary>
/// Type name helpers for log output.
/// </summary>
public static class FTypeUtils
{
    /// <summary>
    /// Removes the base type's name (without its generic arity mark) from the front of typeName,
    /// e.g. "FEffectHeal" with FEffect&lt;T&gt; gives "Heal". A name that does not start with it, or is
    /// nothing more than it, is returned unchanged.
    /// </summary>
    public static string StripBaseTypeName(string typeName, Type baseType)
    {
        if (string.IsNullOrEmpty(typeName) || baseType == null)
        {
            return typeName;
        }

        string baseName = baseType.Name;
        int tick = baseName.IndexOf('`');
        if (tick >= 0)
        {
            baseName = baseName.Substring(0, tick);
        }

        if (typeName.Length > baseName.Length && typeName.StartsWith(baseName, StringComparison.Ordinal))
        {
            return typeName.Substring(baseName.Length);
        }

        return typeName;
    }

    /// <summary>
    /// The object's type name with its generic arguments written out, e.g. "FEffect&lt;FContext&gt;".
    /// </summary>
    public static string ExpandGenericName(object obj)
    {
        if (obj == null)
        {
            return "null";
        }

        return ExpandGenericName(obj.GetType());
    }

    static string ExpandGenericName(Type type)
    {
        if (!type.IsGenericType)
        {
            return type.Name;
        }

        string name = type.Name;
        int tick = name.IndexOf('`');
        if (tick >= 0)
        {
            name = name.Substring(0, tick);
        }

        StringBuilder sb = new StringBuilder(name);
        sb.Append('<');
        Type[] args = type.GetGenericArguments();
        for (int i = 0; i < args.Length; i++)
        {
            if (i > 0)
            {
                sb.Append(", ");
            }
            sb.Append(ExpandGenericName(args[i]));
        }
        sb.Append('>');
        return sb.ToString();
    }
}
