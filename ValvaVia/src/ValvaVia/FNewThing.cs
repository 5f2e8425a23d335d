using Newtonsoft.Json;
using System;

namespace ValvaVia
{
    /// <summary>
    /// Identifies one "new" item by category plus a 64-bit value. SourceString takes no part in
    /// equality or serialization.
    /// </summary>
    public class FNewThing : IBinReadWrite, IEquatable<FNewThing>
    {
        private const ushort cCurrentBinaryVersion = 0;

        [JsonProperty]
        public NewThingCategory Category
        {
            get;
            protected set;
        }

        [JsonProperty]
        public ulong Value
        {
            get;
            protected set;
        }

        /// <summary>
        /// FOR DEBUGGING ONLY .. this isn't used for serialization, and is not guaranteed to be current after serialization.
        /// </summary>
        public string SourceString
        {
            get;
            protected set;
        }

        public FNewThing()
        {
            // default constructor
        }

        public FNewThing(NewThingCategory category, ulong value, string sourceString = null)
        {
            Category = category;
            Value = value;
            SourceString = sourceString;
        }

        public FNewThing(NewThingCategory category, int shortValue, string sourceString = null)
        {
            Category = category;
            Value = Convert.ToUInt64(shortValue);
            SourceString = sourceString;
        }

        /// <summary>
        /// If no GDBID can be derived, Value stays 0 and the category is still Inventory.
        /// </summary>
        public FNewThing(MetaChangeEntity entity, int dbid,  string sourceString = null)
        {
            Category = NewThingCategory.Inventory;
            SourceString = sourceString;
            ulong gdbid;
            if(FItemGDBIDHelper.GetGDBID(entity, dbid, out gdbid))
            {
                Value = gdbid;
            }
        }

        /// <summary>
        /// The version ushort is read and discarded, so every stored version is parsed with the
        /// current layout.
        /// </summary>
        public bool BinRead(FBinReader reader)
        {
            reader.ReadUshort();
            // The category is stored as a single byte, so enum values above 255 would not
            // round-trip.
            byte catAsByte = reader.ReadByte();
            Category = (NewThingCategory)catAsByte;
            Value = reader.ReadUlong();
            return true;
        }

        /// <summary>
        /// Field order must match BinRead: a ushort version, then a byte category, then a ulong
        /// value.
        /// </summary>
        public void BinWrite(FBinWriter writer)
        {
            writer.Write(cCurrentBinaryVersion);
            writer.Write((byte)Category);
            writer.Write(Value);
        }

        public bool Equals(FNewThing other)
        {
            return (other != null && Category == other.Category && Value == other.Value);
        }

        public override bool Equals(object other)
        {
            return other != null && other is FNewThing && Equals(other as FNewThing);
        }

        /// <summary>
        /// Folds Value plus the category into an int, so values above int.MaxValue, as most
        /// GDBIDs or string hashes are, still hash.
        /// </summary>
        public override int GetHashCode()
        {
            // should be close, but there is a possibility of collision.
            // if that actually turns out to be a problem, then move to string
            // based collection tracking, and not value based.
            return unchecked(Value + (byte)Category).GetHashCode();
        }

        public override string ToString()
        {
            string catToStr;
            switch (Category)
            {
                case NewThingCategory.Inventory:
                    {
                        MetaChangeEntity entity;
                        int dbid;
                        FItemGDBIDHelper.ExtractEntityAndDBID(Value, out entity, out dbid);
                        string desc = "Don't know how to identify this inventory MetaChangeEntity";

                        catToStr = string.Format("{0}.{1} ({2})", entity.ToString(), dbid, desc);
                    }
                    break;
                default:
                    catToStr = string.Format("Don't know how to parse category ({0})", Value);
                    break;
            }

            return string.Format("{0} ({1})", catToStr, Value);
        }
    }
}
