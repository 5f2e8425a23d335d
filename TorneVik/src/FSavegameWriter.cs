/*
 * Buffers a savegame in memory and writes it, compressed, to an output writer on Dispose. The
 * constructors write an uncompressed header (file tag and compression mode) straight to the
 * output. They then put version and enum-map data at the start of the buffer, and every later
 * Write call appends to that buffer. One object-to-id table gives each object or Type written by
 * reference a sequential id. The collection writers lay out presence flags, counts and null flags,
 * which the matching reader calls must consume in the same order.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;

public class FSavegameWriter : IDisposable
    {
        /// <summary>
        /// Destination that receives the header directly and the compressed buffer in Dispose.
        /// </summary>
        protected FBinWriter mOutputWriter;
        /// <summary>
        /// Holds everything after the header until Dispose compresses it. BinWriter and the
        /// explicit conversion expose this buffer, not the output.
        /// </summary>
        protected FBinWriter mUncompressedWriter = new FBinWriter();

        /// <summary>
        /// Shared by objects and Types, so both draw from one id sequence. Keys use the objects'
        /// own Equals and GetHashCode, so distinct objects that compare equal get one id.
        /// </summary>
        protected Dictionary<object, int> mSavegameRefToID = new Dictionary<object, int>(); // Reference to ID mapping

        /// <summary>
        /// True when this instance must also dispose the output writer; the filename constructor
        /// always sets it.
        /// </summary>
        protected bool mDisposeWriter;
        protected FSavegameCompressionMode mCompressionMode;

        public FBinWriter BinWriter { get { return mUncompressedWriter; } }

        public static explicit operator FBinWriter(FSavegameWriter writer) { return writer.BinWriter; }

        public FSavegameWriter(FBinWriter writer, bool disposeWriter, string fileTag, FSavegameCompressionMode compressionMode)
        {
            mOutputWriter = writer;
            mDisposeWriter = disposeWriter;
            mCompressionMode = compressionMode;

            // StartSave runs before any other write, so the header precedes the buffered body.
            StartSave(fileTag);
        }

        public FSavegameWriter(string filename, string fileTag, FSavegameCompressionMode compressionMode)
        {
            mOutputWriter = FBinWriter.CreateForFile(filename);

            mDisposeWriter = true;
            mCompressionMode = compressionMode;

            StartSave(fileTag);
        }

        protected void StartSave(string fileTag)
        {
            // Uncompressed header
            mOutputWriter.WriteTag(fileTag, 20);
            mOutputWriter.Write((int)mCompressionMode);

            // Start compressed header
            FSavegameStaticData.SaveVersions(mUncompressedWriter);
            // These are the first bytes of the buffer, so they lead the compressed body.
            FSavegameStaticData.SaveEnumMap(mUncompressedWriter);
        }

        /// <summary>
        /// The body reaches the output only here. The buffer is compressed and written before the
        /// output is disposed, which is why the two blocks run in this order.
        /// </summary>
        public void Dispose()
        {
            if (mOutputWriter != null)
            {
                mOutputWriter.CompressAndWrite(mUncompressedWriter.Stream, mCompressionMode);
                mUncompressedWriter.Dispose();
                mUncompressedWriter = null;
            }

            if (mDisposeWriter && mOutputWriter != null)
            {
                mOutputWriter.Dispose();
                mOutputWriter = null;
            }
        }

        /// <summary>
        /// Ids are the table size at first sight, so they run 0, 1, 2 in first-write order across
        /// objects and Types alike. For example, a new object A gets id 0, and the SaveTypeRef call
        /// for its class then gets 1. Null returns -1 and is never stored.
        /// </summary>
        public int GetSaveRef(object obj, out bool isNew)
        {
            if (obj == null)
            {
                isNew = false;
                return -1;
            }
            else
            {
                // A result of -1 from the lookup is treated as not yet registered.
                int id = mSavegameRefToID.Get(obj, -1);
                if (id >= 0)
                {
                    isNew = false;
                    return id;
                }
                else
                {
                    isNew = true;
                    id = mSavegameRefToID.Count;
                    mSavegameRefToID[obj] = id;
                    return id;
                }
            }
        }

        /// <summary>
        /// The first time a Type appears, its id is followed by its assembly-qualified name; later
        /// appearances write the id alone.
        /// </summary>
        public void SaveTypeRef(Type type)
        {
            bool isNew;
            int typeId = GetSaveRef(type, out isNew);
            mUncompressedWriter.Write(typeId);
            if (!isNew)
            {
                return;
            }
            mUncompressedWriter.Write(type.AssemblyQualifiedName);
        }

        /// <summary>
        /// Every enum goes through the long overload whatever its underlying type. A ulong-based
        /// value above long.MaxValue makes Convert.ToInt64 throw OverflowException.
        /// </summary>
        public void WriteEnum<T>(T enumVal) where T : struct, IConvertible
        {
            Write(Convert.ToInt64(enumVal));
        }

        public void WriteEnumList<T>(List<T> enumList) where T : struct, IConvertible
        {
            WriteNonRefList(enumList, (w, enumVal) => WriteEnum(enumVal));
        }

        /// <summary>
        /// Layout is presence flag, count, then for each element a flag followed, if true, by
        /// saveFunc's output. For example, [a, null] writes true, 2, true, a's data, false, and a
        /// null list writes only false.
        /// </summary>
        public void WriteList<T>(List<T> list, Action<FSavegameWriter, T> saveFunc) where T : class
        {
            if (list == null)
            {
                Write(false);
                return;
            }

            Write(true);
            int count = list.Count;
            Write(count);
            for (int i = 0; i < count; i++)
            {
                if (list[i] == null)
                {
                    Write(false);
                }
                else
                {
                    Write(true);
                    saveFunc(this, list[i]);
                }
            }
        }

        /// <summary>
        /// Same layout as WriteList, walking the linked list from first to last.
        /// </summary>
        public void WriteLinkedList<T>(LinkedList<T> list, Action<FSavegameWriter, T> saveFunc) where T : class
        {
            if (list == null)
            {
                Write(false);
                return;
            }

            Write(true);
            int count = list.Count;
            Write(count);
            foreach (T item in list)
            {
                if (item == null)
                {
                    Write(false);
                }
                else
                {
                    Write(true);
                    saveFunc(this, item);
                }
            }
        }

        /// <summary>
        /// Same layout as WriteList, with items in dequeue order; the queue itself is left
        /// unchanged.
        /// </summary>
        public void WriteQueue<T>(Queue<T> queue, Action<FSavegameWriter, T> saveFunc) where T : class
        {
            if (queue == null)
            {
                Write(false);
                return;
            }

            Write(true);
            int count = queue.Count;
            Write(count);
            foreach (T item in queue)
            {
                if (item == null)
                {
                    Write(false);
                }
                else
                {
                    Write(true);
                    saveFunc(this, item);
                }
            }
        }

        /// <summary>
        /// Unlike the list writers there is no per-item null flag, so saveFunc must encode nulls
        /// itself. Items go out in the set's enumeration order.
        /// </summary>
        public void WriteHashSet<T>(HashSet<T> hashSet, Action<FSavegameWriter, T> saveFunc) where T : class
        {
            if (hashSet == null)
            {
                Write(false);
                return;
            }

            Write(true);
            int count = hashSet.Count;
            Write(count);
            foreach (T item in hashSet)
            {
                saveFunc(this, item);
            }
        }

        /// <summary>
        /// Same layout as WriteHashSet but without the class constraint, so items can be value
        /// types.
        /// </summary>
        public void WriteNonRefHashSet<T>(HashSet<T> hashSet, Action<FSavegameWriter, T> saveFunc)
        {
            if (hashSet == null)
            {
                Write(false);
                return;
            }

            Write(true);
            int count = hashSet.Count;
            Write(count);
            foreach (T item in hashSet)
            {
                saveFunc(this, item);
            }
        }

        /// <summary>
        /// Struct values cannot be null, so each entry is just key then value, with no flag.
        /// </summary>
        public void WriteDictValType<K, V>(Dictionary<K, V> dict, Action<FSavegameWriter, K> saveKeyFunc, Action<FSavegameWriter, V> saveValueFunc) where V : struct
        {
            if (dict == null)
            {
                Write(false);
                return;
            }

            Write(true);
            int count = dict.Count;
            Write(count);
            foreach (var kvp in dict)
            {
                saveKeyFunc(this, kvp.Key);
                V value = kvp.Value;
                saveValueFunc(this, value);
            }
        }

        /// <summary>
        /// Each entry writes its key, then a flag, then the value only when it is non-null. Keys
        /// are never flagged.
        /// </summary>
        public void WriteDict<K, V>(Dictionary<K, V> dict, Action<FSavegameWriter, K> saveKeyFunc, Action<FSavegameWriter, V> saveValueFunc) where V : class
        {
            if (dict == null)
            {
                Write(false);
                return;
            }

            Write(true);
            int count = dict.Count;
            Write(count);
            foreach (var kvp in dict)
            {
                saveKeyFunc(this, kvp.Key);
                V value = kvp.Value;
                if (value == null)
                {
                    Write(false);
                }
                else
                {
                    Write(true);
                    saveValueFunc(this, value);
                }
            }
        }

        /// <summary>
        /// Writes presence flag and count, then saveFunc per element with no null flag. It suits
        /// value types or a saveFunc that handles null itself.
        /// </summary>
        public void WriteNonRefList<T>(List<T> list, Action<FSavegameWriter, T> saveFunc)
        {
            if (list == null)
            {
                Write(false);
                return;
            }

            Write(true);
            int count = list.Count;
            Write(count);
            for (int i = 0; i < count; i++)
            {
                T value = list[i];
                saveFunc(this, list[i]);
            }
        }

        /// <summary>
        /// A flag precedes the value, so null costs only the flag and the reader must read the bool
        /// first.
        /// </summary>
        public void Write(int? x)
        {
            mUncompressedWriter.Write(x.HasValue);
            if (x.HasValue)
            {
                mUncompressedWriter.Write(x.Value);
            }
        }

        public void Write(int x)
        {
            mUncompressedWriter.Write(x);
        }

        public void Write(long x)
        {
            mUncompressedWriter.Write(x);
        }

        public void Write(uint x)
        {
            mUncompressedWriter.Write(x);
        }

        public void Write(string x)
        {
            mUncompressedWriter.Write(x);
        }

        public void WriteNullableString(string x)
        {
            mUncompressedWriter.WriteNullableString(x);
        }

        public void Write(float x)
        {
            mUncompressedWriter.Write(x);
        }

        public void Write(FPoint2 x)
        {
            mUncompressedWriter.Write(x);
        }

        public void Write(bool x)
        {
            mUncompressedWriter.Write(x);
        }

        public void Write(byte x)
        {
            mUncompressedWriter.Write(x);
        }

        public void Write(ulong x)
        {
            mUncompressedWriter.Write(x);
        }

        public void Write(short x)
        {
            mUncompressedWriter.Write(x);
        }

        public void Write(int[] x)
        {
            mUncompressedWriter.Write(x);
        }

        public void Write(uint[] x)
        {
            mUncompressedWriter.Write(x);
        }

        public void Write(List<int> x)
        {
            mUncompressedWriter.Write(x);
        }

        public void Write(List<FPoint2> x)
        {
            mUncompressedWriter.Write(x);
        }

        public void Write(byte[] x, bool writeSize = true)
        {
            mUncompressedWriter.Write(x, writeSize);
        }

        public void WriteRawBytes(byte[] x, int offset, int count)
        {
            mUncompressedWriter.WriteRawBytes(x, offset, count);
        }

        public void Write(BitArray bits)
        {
            mUncompressedWriter.Write(bits);
        }

        public void Write(Guid x)
        {
            mUncompressedWriter.Write(x);
        }

        public void Write(List<string> x)
        {
            mUncompressedWriter.Write(x);
        }

        public void Write(string[] x)
        {
            mUncompressedWriter.Write(x);
        }

        public void Write(HashSet<int> x)
        {
            mUncompressedWriter.Write(x);
        }

        public void Write(HashSet<string> x)
        {
            mUncompressedWriter.Write(x);
        }

        /// <summary>
        /// Tags and chunks also go into the buffer, so they are compressed with the body.
        /// </summary>
        public uint WriteTag(string tag)
        {
            return mUncompressedWriter.WriteTag(tag);
        }

        public uint WriteTag(string tag, int version)
        {
            return mUncompressedWriter.WriteTag(tag, version);
        }

        /// <summary>
        /// Each BeginChunk needs an EndChunk with the same tag, as in the pairs that FSaveRef and
        /// FSaveNonRef write around an object's data.
        /// </summary>
        public void BeginChunk(string tag) { mUncompressedWriter.BeginChunk(tag); }

        public bool EndChunk(string tag) { return mUncompressedWriter.EndChunk(tag); }
    }
