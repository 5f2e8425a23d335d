/*
 * Serializes objects by reference, so each object is written once per save and every later
 * occurrence is just its integer id. This lets shared and cyclic object graphs load back as the
 * same instances. WriteRef writes the id, and on first sight also a type record and a tagged chunk
 * of the object's own data. The ReadRef family mirrors this and registers a new instance under its
 * id before loading its body. The collection, dictionary and delegate helpers build on these
 * calls, so the read side must request values in exactly the order they were written.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

    public static class FSaveRef
    {
        /// <summary>
        /// Chunk tags come from the runtime class name. WriteRef and Load therefore agree only when
        /// the loaded instance has the same class name as the saved one.
        /// </summary>
        public static string GetSaveTag<T>(this T obj) where T : ISaveRef
        {
            if (obj == null)
            {
                return "";
            }

            return obj.GetType().Name;
        }

        public static void WriteRef<T>(this FSavegameWriter writer, T obj)
            where T : ISaveRef
        {
            bool isNew;
            // GetSaveRef returns -1 with isNew false for null, so a null reference writes only -1.
            // An object already seen in this save writes only its existing id.
            int objId = writer.GetSaveRef(obj, out isNew);
            writer.Write(objId);
            if (!isNew)
            {
                return;
            }
            // Layout on first sight is id, then type record, then tagged chunk; later sightings
            // stop after the id.
            writer.SaveTypeRef(obj.GetType());
            writer.BeginChunk(obj.GetSaveTag());
            // The id was registered before SaveInternal runs. If the object's data refers back to
            // itself or to an object still being written, the inner WriteRef emits just the id and
            // the recursion ends.
            obj.SaveInternal(writer);
            writer.EndChunk(obj.GetSaveTag());
        }
        
        /// <summary>
        /// Brackets LoadInternal between the same tag checks that WriteRef wrote, and throws
        /// FSavegameLoadException if either check fails.
        /// </summary>
        private static void Load<T>(this T obj, FSavegameReader reader)
            where T : ISaveRef
        {
            if (!reader.BeginChunk(obj.GetSaveTag(), true))
            {
                throw new FSavegameLoadException();
            }

            obj.LoadInternal(reader);

            if (!reader.EndChunk(obj.GetSaveTag(), true))
            {
                throw new FSavegameLoadException();
            }
        }

        public static T ReadRef<T>(this FSavegameReader reader, Func<T> allocator = null)
            where T : class, ISaveRef, new()
        {
            // A negative id is the null marker (-1) that WriteRef emits.
            int objId = reader.ReadInt();
            if (objId < 0)
            {
                return null;
            }

            // An id already seen in this load returns the instance created earlier, so two
            // references to one saved object stay one object.
            T obj = reader.GetLoadRef<T>(objId);
            if (obj != null)
            {
                return obj;
            }

            // At this point the stream holds the type record written by SaveTypeRef. This is the
            // same spot where ReadRefIntoInstance calls LoadTypeRef.
            obj = reader.CreateTypeFromReader(allocator);
            // Registering before Load means a cyclic reference met while loading the body resolves
            // to this instance, even though its fields are not filled yet.
            reader.AddLoadRef(objId, obj);
            obj.Load(reader);
            return obj;
        }

        /// <summary>
        /// Binds ReadRef to a type known only at run time. The type must be a class implementing
        /// ISaveRef with a public parameterless constructor, or MakeGenericMethod throws
        /// ArgumentException. Exceptions thrown inside ReadRef, such as FSavegameLoadException,
        /// arrive wrapped in TargetInvocationException.
        /// </summary>
        public static ISaveRef ReadRefOfType(this FSavegameReader reader, Type type, Func<ISaveRef> allocator = null)
        {
            MethodInfo method = typeof(FSaveRef).GetMethod("ReadRef", BindingFlags.Public | BindingFlags.Static);
            MethodInfo genericMethod = method.MakeGenericMethod(type);
            return genericMethod.Invoke(null, new object[] { reader, allocator }) as ISaveRef;
        }

        /// <summary>
        /// Loads a saved object into an existing instance instead of creating one. It throws if the
        /// id is the null marker, if that id was already loaded, or if the saved type is not
        /// exactly the instance's runtime type. The instance is registered before the type check,
        /// so a type mismatch throws after registration.
        /// </summary>
        public static void ReadRefIntoInstance<T>(this FSavegameReader reader, T instance)
            where T : class, ISaveRef, new()
        {
            int objId = reader.ReadInt();
            if (objId < 0)
            {
                throw new FSavegameLoadException();
            }

            T obj = reader.GetLoadRef<T>(objId);
            if (obj != null)
            {
                throw new FSavegameLoadException();
            }

            reader.AddLoadRef(objId, instance);
            Type objType = reader.LoadTypeRef();
            if (objType != instance.GetType())
            {
                throw new FSavegameLoadException();
            }
            instance.Load(reader);
        }

        /// <summary>
        /// Works like ReadRef but without the new() constraint, so T may be abstract or an
        /// interface type. Creation goes through CreateTypeFromReaderUnchecked.
        /// </summary>
        public static T ReadRefUnchecked<T>(this FSavegameReader reader, Func<T> allocator = null)
            where T : class, ISaveRef
        {
            int objId = reader.ReadInt();
            if (objId < 0)
            {
                return null;
            }

            T obj = reader.GetLoadRef<T>(objId);
            if (obj != null)
            {
                return obj;
            }

            obj = reader.CreateTypeFromReaderUnchecked(allocator);
            reader.AddLoadRef(objId, obj);
            obj.Load(reader);
            return obj;
        }

        public static void WriteRefList<T>(this FSavegameWriter writer, List<T> list)
            where T : class, ISaveRef, new()
        {
            // WriteList writes a presence flag, a count and a per-element null flag, so WriteRef
            // only receives non-null elements here.
            writer.WriteList(list, (w, obj) => w.WriteRef(obj));
        }

        public static void WriteRefListUnchecked<T>(this FSavegameWriter writer, List<T> list)
            where T : class, ISaveRef
        {
            // Same body as WriteRefList; the looser constraint lets T lack a parameterless
            // constructor.
            writer.WriteList(list, (w, obj) => w.WriteRef(obj));
        }

        public static List<T> ReadRefList<T>(this FSavegameReader reader, Func<T> allocator = null)
            where T : class, ISaveRef, new()
        {
            return reader.ReadList(r => r.ReadRef(allocator));
        }

        public static List<T> ReadRefListUnchecked<T>(this FSavegameReader reader)
            where T : class, ISaveRef
        {
            return reader.ReadList(r => r.ReadRefUnchecked<T>(null));
        }

        public static void WriteRefArray<T>(this FSavegameWriter writer, T[] arr)
            where T : class, ISaveRef, new()
        {
            // A null array is written as length 0 and reads back as an empty array, not null. Null
            // elements still go through WriteRef and are stored as -1. For example, {a, null, a}
            // writes 3, then a's id, type and chunk, then -1, then a's id alone.
            int length = arr != null ? arr.Length : 0;
            writer.Write(length);
            for (int i = 0; i < length; i++)
            {
                writer.WriteRef(arr[i]);
            }
        }

        public static T[] ReadRefArray<T>(this FSavegameReader reader, Func<T> allocator = null)
            where T : class, ISaveRef, new()
        {
            // No presence flag precedes the length, matching WriteRefArray. Each slot goes through
            // ReadRef, so -1 slots become null and repeated ids share one instance.
            int length = reader.ReadInt();
            T[] arr = new T[length];

            for (int i = 0; i < length; i++)
            {
                var item = reader.ReadRef(allocator);
                arr[i] = item;
            }

            return arr;
        }

        public static void WriteRefQueue<T>(this FSavegameWriter writer, Queue<T> list)
            where T : class, ISaveRef, new()
        {
            writer.WriteQueue(list, (w, obj) => w.WriteRef(obj));
        }

        public static Queue<T> ReadRefQueue<T>(this FSavegameReader reader)
           where T : class, ISaveRef, new()
        {
            // Items come back in the order WriteQueue enumerated them, which is dequeue order.
            return reader.ReadQueue(r => r.ReadRef<T>());
        }

        public static void WriteRefHashSet<T>(this FSavegameWriter writer, HashSet<T> hashSet)
            where T : class, ISaveRef, new()
        {
            // WriteHashSet writes no per-item null flag, but WriteRef itself encodes null as -1.
            writer.WriteHashSet(hashSet, (w, obj) => w.WriteRef(obj));
        }

        public static HashSet<T> ReadRefHashSet<T>(this FSavegameReader reader)
            where T : class, ISaveRef, new()
        {
            return reader.ReadHashSet(r => r.ReadRef<T>());
        }

        public static void WriteStringRefDict<V>(this FSavegameWriter writer, Dictionary<string, V> dict)
            where V : class, ISaveRef, new()
        {
            // Each key is written as a plain value. WriteDict puts a null flag before each value,
            // so only non-null values reach WriteRef.
            writer.WriteDict(dict, (w, k) => writer.Write(k), (w, v) => writer.WriteRef(v));
        }

        public static Dictionary<string, V> ReadStringRefDict<V>(this FSavegameReader reader)
            where V : class, ISaveRef, new()
        {
            return reader.ReadDict(r => reader.ReadString(), r => reader.ReadRef<V>());
        }

        public static void WriteIntRefDict<V>(this FSavegameWriter writer, Dictionary<int, V> dict)
            where V : class, ISaveRef, new()
        {
            writer.WriteDict(dict, (w, k) => writer.Write(k), (w, v) => writer.WriteRef(v));
        }

        public static Dictionary<int, V> ReadIntRefDict<V>(this FSavegameReader reader)
            where V : class, ISaveRef, new()
        {
            return reader.ReadDict(r => reader.ReadInt(), r => reader.ReadRef<V>());
        }

        /// <summary>
        /// Stores an instance delegate as owner type name, owner reference and method name, so it
        /// can be rebuilt by name on load. A null delegate writes two false flags, which keeps
        /// ReadDelegate's extra ReadBool aligned.
        /// </summary>
        public static void WriteDelegate(this FSavegameWriter w, Delegate callback)
        {
            bool isValid = callback != null;
            w.Write(isValid);
            if (!isValid)
            {
                w.Write(false);
                return;
            }

            // A static method stores only this flag and loads back as null.
            bool isStatic = callback.Method.IsStatic;
            w.Write(isStatic);
            if (isStatic)
            {
                return;
            }

            // A target that does not implement ISaveRef gets a false owner flag and a warning, and
            // loads back as null.
            ISaveRef callbackOwner = callback.Target as ISaveRef;
            bool ownerValid = callbackOwner != null;
            w.Write(ownerValid);
            if (!ownerValid)
            {
                FCoreUtil.Warning("Can't serialize delegate because it targets an object that does not implement ISaveRef ({0}.{1})", callback.Target.GetType().Name, callback.Method.Name);
                return;
            }

            // The owner's type name goes ahead of its reference because ReadDelegate has no
            // generic type for the owner. It must resolve the type with Type.GetType before it can
            // call ReadRefOfType.
            w.WriteNullableString(callbackOwner.GetType().AssemblyQualifiedName);
            w.WriteRef(callbackOwner);
            w.WriteNullableString(callback.Method.Name);
        }

        /// <summary>
        /// T is the delegate type to rebuild. The reads follow WriteDelegate flag by flag: valid,
        /// static, then owner.
        /// </summary>
        public static Delegate ReadDelegate<T>(this FSavegameReader r)
        {
            bool valid = r.ReadBool();
            if (!valid)
            {
                // Consumes the second false flag written for a null delegate.
                r.ReadBool();
                return null;
            }
            bool eitherInvalidOrStaticCallback = r.ReadBool();
            if (eitherInvalidOrStaticCallback)
            {
                return null;
            }
            bool validOwner = r.ReadBool();
            Delegate callback;
            if (validOwner)
            {
                Type ownerType = Type.GetType(r.ReadNullableString());
                ISaveRef owner = r.ReadRefOfType(ownerType);
                string methodName = r.ReadNullableString();
                // CreateDelegate looks the method up by name on the loaded owner. A renamed
                // method, or a T whose signature does not match it, makes this throw
                // ArgumentException.
                callback = Delegate.CreateDelegate(typeof(T), owner, methodName);
            }
            else
            {
                callback = null;
            }
            return callback;
        }

        public static void WriteDelegateArray(this FSavegameWriter w, Delegate[] delegates)
        {
            // Null and empty arrays both write a count of 0, so ReadDelegateArray returns an empty
            // array for either.
            if (delegates == null || delegates.Length == 0)
            {
                w.Write(0);
                return;
            }
            w.Write(delegates.Length);
            for (int i = 0; i < delegates.Length; i++)
            {
                WriteDelegate(w, delegates[i]);
            }
        }

        public static Delegate[] ReadDelegateArray<T>(this FSavegameReader r)
        {
            int delegateCount = r.ReadInt();
            Delegate[] delegates = new Delegate[delegateCount];
            for (int i = 0; i < delegateCount; i++)
            {
                Delegate d = ReadDelegate<T>(r);
                delegates[i] = d;
            }
            return delegates;
        }
    }
