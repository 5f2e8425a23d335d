/*
 * Extension methods that save and load lists, linked lists and dictionaries through FBinWriter and
 * FBinReader, with a caller-supplied function for each element. The format is a bool for whether
 * the collection exists, then an int count. For reference types each item is a bool for non-null
 * followed, when true, by its data. For example, a list [a, null] is written as true, 2, true, a's
 * data, false. Each Write method must be read back with its matching Read method, or the stream
 * falls out of step.
 */
using System.Collections.Generic;

public static class FSavegameHelpers
{
    /// <summary>
    /// The class constraint lets null items be flagged. The flag lets null entries round-trip, not
    /// just non-null ones.
    /// </summary>
    public static void WriteList<T>(this FBinWriter writer, List<T> list, System.Action<FBinWriter, T> saveFunc) where T : class
    {
        if (list == null)
        {
            writer.Write(false);
        }
        else
        {
            writer.Write(true);

            int num = list.Count;
            writer.Write(num);

            for (int i = 0; i < num; ++i)
            {
                if (list[i] == null)
                {
                    writer.Write(false);
                }
                else
                {
                    writer.Write(true);
                    saveFunc(writer, list[i]);
                }
            }
        }
    }

    /// <summary>
    /// A null list is read back as null. If the load function returns null for an item flagged as
    /// present, the whole result is also null, which looks the same as a list saved as null.
    /// </summary>
    public static List<T> ReadList<T>(this FBinReader reader, System.Func<FBinReader, T> createAndLoadFunc) where T : class
    {
        if (reader.ReadBool() == false)
        {
            return null;
        }

        int num = reader.ReadInt();

        List<T> list = new List<T>();

        for (int i = 0; i < num; ++i)
        {
            if (reader.ReadBool())
            {
                T obj = createAndLoadFunc(reader);
                if (obj == null) { return null; }
                list.Add(obj);
            }
            else
            {
                list.Add(null);
            }
        }
        return list;
    }


    public static void WriteLinkedList<T>(this FBinWriter writer, System.Collections.Generic.LinkedList<T> list, System.Action<FBinWriter, T> saveFunc) where T : class
    {
        if (list == null)
        {
            writer.Write(false);
        }
        else
        {
            writer.Write(true);

            int num = list.Count;
            writer.Write(num);

            foreach(var l in list)
            {
                if (l == null)
                {
                    writer.Write(false);
                }
                else
                {
                    writer.Write(true);
                    saveFunc(writer, l);
                }
            }
        }
    }

    /// <summary>
    /// Mirrors ReadList but appends with AddLast, so the order of items is the same as when they
    /// were written.
    /// </summary>
    public static System.Collections.Generic.LinkedList<T> ReadLinkedList<T>(this FBinReader reader, System.Func<FBinReader, T> createAndLoadFunc) where T : class
    {
        if (reader.ReadBool() == false)
        {
            return null;
        }

        int num = reader.ReadInt();

        System.Collections.Generic.LinkedList<T> list = new System.Collections.Generic.LinkedList<T>();

        for (int i = 0; i < num; ++i)
        {
            if (reader.ReadBool())
            {
                T obj = createAndLoadFunc(reader);
                if (obj == null) { return null; }
                list.AddLast(obj);
            }
            else
            {
                list.AddLast((T)null);
            }
        }
        return list;
    }

    /// <summary>
    /// Values are structs and cannot be null, so no presence flag is written per value. Keys are
    /// never flagged in either dictionary writer. Read the result back only with ReadDictValType.
    /// </summary>
    public static void WriteDictValType<K, V>(this FBinWriter writer, System.Collections.Generic.Dictionary<K, V> dict, System.Action<FBinWriter, K> saveKeyFunc, System.Action<FBinWriter, V> saveValueFunc) where V : struct
    {
        if (dict == null)
        {
            writer.Write(false);
        }
        else
        {
            writer.Write(true);
            int num = dict.Count;
            writer.Write(num);
            foreach (var kvp in dict)
            {
                saveKeyFunc(writer, kvp.Key);
                var val = kvp.Value;
                saveValueFunc(writer, val);

            }
        }

    }


    /// <summary>
    /// Each key is followed by a presence flag and then, if the flag is true, the value's data.
    /// Null values therefore round-trip as null.
    /// </summary>
    public static void WriteDict<K, V>(this FBinWriter writer, System.Collections.Generic.Dictionary<K, V> dict, System.Action<FBinWriter, K> saveKeyFunc, System.Action<FBinWriter, V> saveValueFunc) where V : class
    {
        if (dict == null)
        {
            writer.Write(false);
        }
        else
        {
            writer.Write(true);
            int num = dict.Count;
            writer.Write(num);
            foreach (var kvp in dict)
            {
                saveKeyFunc(writer, kvp.Key);
                var val = kvp.Value;
                if (val == null)
                {
                    writer.Write(false);
                }
                else
                {
                    writer.Write(true);
                    saveValueFunc(writer, val);
                }
            }
        }

    }

    /// <summary>
    /// Entries are stored through the indexer, so a repeated key keeps the last value read, and the
    /// dictionary can end up smaller than num. A null from the value loader for a flagged value
    /// makes the whole result null.
    /// </summary>
    public static System.Collections.Generic.Dictionary<K, V> ReadDict<K, V>(this FBinReader reader, System.Func<FBinReader, K> createAndLoadKeyFunc, System.Func<FBinReader, V> createAndLoadValueFunc) where V : class
    {
        if (reader.ReadBool() == false)
        {
            return null;
        }

        int num = reader.ReadInt();

        System.Collections.Generic.Dictionary<K, V> dict = new System.Collections.Generic.Dictionary<K, V>();

        for (int i = 0; i < num; ++i)
        {
            K key = createAndLoadKeyFunc(reader);
            if (reader.ReadBool())
            {
                V value = createAndLoadValueFunc(reader);
                if (value == null) { return null; }
                dict[key] = value;
            }
            else
            {
                dict[key] = null;
            }
        }
        return dict;
    }

    /// <summary>
    /// Reads a key and then a value with no flag between them, matching WriteDictValType.
    /// </summary>
    public static System.Collections.Generic.Dictionary<K, V> ReadDictValType<K, V>(this FBinReader reader, System.Func<FBinReader, K> createAndLoadKeyFunc, System.Func<FBinReader, V> createAndLoadValueFunc) where V : struct
    {
        if (reader.ReadBool() == false)
        {
            return null;
        }

        int num = reader.ReadInt();

        System.Collections.Generic.Dictionary<K, V> dict = new System.Collections.Generic.Dictionary<K, V>();

        for (int i = 0; i < num; ++i)
        {
            K key = createAndLoadKeyFunc(reader);
            var value = createAndLoadValueFunc(reader);
            dict[key] = value;
        }
        return dict;
    }
}
