/*
 * Wraps each object in a chunk tagged with its class name. Loading checks that tag before and
 * after the object reads its own fields. The list helpers apply these per-item calls through the
 * writer's and reader's non-reference list routines.
 */
using System.Collections.Generic;

    public static class FSaveNonRef
    {
        public static void Write<T>(this FSavegameWriter writer, T obj)
            where T : ISaveNonRef
        {
            writer.BeginChunk(obj.GetType().Name);
            obj.Save(writer);
            writer.EndChunk(obj.GetType().Name);
        }

        public static T Read<T>(this FSavegameReader reader)
            where T : ISaveNonRef, new()
        {
            // On load the tag is typeof(T).Name, but on save it is the saved object's runtime
            // class name. T must therefore have the same name as the class that was written.
            T obj = new T();
            if (!reader.BeginChunk(obj.GetType().Name, true))
            {
                throw new FSavegameLoadException();
            }
            obj.Load(reader);
            if (!reader.EndChunk(obj.GetType().Name, true))
            {
                throw new FSavegameLoadException();
            }
            return obj;
        }

        public static void WriteList<T>(this FSavegameWriter writer, List<T> list)
            where T : ISaveNonRef, new()
        {
            writer.WriteNonRefList(list, (w, obj) => Write(writer, obj));
        }

        public static List<T> ReadList<T>(this FSavegameReader reader)
            where T : ISaveNonRef, new()
        {
            return reader.ReadNonRefList(r => Read<T>(r));
        }
    }
