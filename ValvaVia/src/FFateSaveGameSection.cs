/*
 * Base class for save sections. It declares DebugDump and provides helpers that write indented
 * text into a StringBuilder, with indentLevel counted in spaces. The collection helpers skip null
 * or empty collections and walk a sorted copy, leaving the caller's own ordering alone. Calls to
 * the members marked Conditional FALSE are kept only in builds that define a FALSE symbol.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

public abstract class FFateSaveGameSection
{
    [Conditional("FALSE")]
    public abstract void DebugDump(StringBuilder builder, int indentLevel);

    [Conditional("FALSE")]
    protected void DebugAppendLine(StringBuilder builder, int indentLevel, string body, params object[] parms)
    {
        // The indent is one space per level; for example, indentLevel 4 puts four spaces before
        // the formatted text.
        builder.Append(new string(' ', indentLevel));
        builder.AppendLine(string.Format(body, parms));
    }

    /// <summary>
    /// Unlike the format-string overload, this one carries no Conditional attribute. It indents,
    /// lets the callback write, then ends the line.
    /// </summary>
    protected void DebugAppendLine(StringBuilder builder, int indentLevel, Action<StringBuilder> builderCallback)
    {
        this.DebugAppend(builder, indentLevel, builderCallback);
        builder.AppendLine();
    }

    protected void DebugAppend(StringBuilder builder, int indentLevel, string body, params object[] parms)
    {
        builder.Append(new string(' ', indentLevel));
        builder.Append(string.Format(body, parms));
    }

    protected void DebugAppend(StringBuilder builder, int indentLevel, Action<StringBuilder> builderCallback)
    {
        builder.Append(new string(' ', indentLevel));
        builderCallback.Invoke(builder);
    }

    protected void DebugAppend<T>(StringBuilder builder, int indentLevel, HashSet<T> collection, string title)
    {
        if (collection != null && collection.Count > 0)
        {
            var sortedCollection = collection.ToSortedList();
            foreach (var obj in sortedCollection)
            {
            }
        }
    }

    protected void DebugAppend<T>(StringBuilder builder, int indentLevel, List<T> collection, string title)
    {
        if (collection != null && collection.Count > 0)
        {
            // The caller's list keeps its order because the sort works on a copy. List.Sort uses
            // each element's default comparer, which for units is FFateSaveGameUnit.CompareTo by
            // proto name.
            List<T> sortedCollection = new List<T>(collection);
            sortedCollection.Sort();

            foreach (var obj in sortedCollection)
            {
                FFateSaveGameSection section = obj as FFateSaveGameSection;

            }
        }
    }

    protected void DebugAppend<K, V>(StringBuilder builder, int indentLevel, Dictionary<K, V> collection, string title)
    {
        if (collection != null && collection.Count > 0)
        {
            var keys = collection.GetSortedKeys();

            foreach (var key in keys)
            {
                var collectionValue = collection[key];

                FFateSaveGameSection section = collectionValue as FFateSaveGameSection;

            }
        }
    }
}
