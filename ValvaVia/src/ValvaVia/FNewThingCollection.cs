/*
 * Tracks which things are marked new, grouped by category, with each thing stored as a ulong in a
 * per-category hash set. A name becomes a ulong by taking the first eight bytes of the SHA-1 of
 * its ASCII bytes. SetNewThing adds or removes values, and the queries treat a missing category
 * like an empty one. The state can round-trip through a binary stream (version, category count,
 * then per category a byte key, an item count and the values) or through Category and Item XML
 * elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Security.Cryptography;

namespace ValvaVia {
    public class FNewThingCollection : IBinReadWrite
    {
        public const uint cCurrentBinaryVersion = 0;

        /// <summary>
        /// Created once in the static constructor and shared by every instance and every HashString
        /// call.
        /// </summary>
        protected static HashAlgorithm sHashAlgorithm;

        /// <summary>
        /// ulong that is a hash of all bits that distinguish this 'new thing'.  If this were all inventory ItemGDBIDs, then the ulong are gdbids.
        /// </summary>
        protected Dictionary<NewThingCategory, HashSet<ulong>> mNewThings;

        /// <summary>
        /// Set true only by a LoadXml call that reaches its end; set false by Clear or when the
        /// requested parent element is absent.
        /// </summary>
        public bool LoadedFromStorage
        {
            get;
            protected set;
        }

        static FNewThingCollection()
        {
            sHashAlgorithm = SHA1.Create();
        }

        public static ulong HashString(string str)
        {
            // Encoding.ASCII turns each non-ASCII character into '?', so names that differ only in
            // such characters get the same hash. A null string throws.
            var hashedData = sHashAlgorithm.ComputeHash(Encoding.ASCII.GetBytes(str));
            // Only the first 8 of the 20 SHA-1 bytes are kept, read in the platform's byte order.
            return BitConverter.ToUInt64(hashedData, 0);
        }

        public FNewThingCollection()
        {
            mNewThings = new Dictionary<NewThingCategory, HashSet<ulong>>();
        }

        public bool HaveOfCategory(NewThingCategory cat)
        {
            HashSet<ulong> catHash;
            return mNewThings.TryGetValue(cat, out catHash) && catHash.Count > 0;
        }

        public int CountOfCategory(NewThingCategory cat)
        {
            HashSet<ulong> catHash;
            return mNewThings.TryGetValue(cat, out catHash) ? catHash.Count : 0;
        }

        /// <summary>
        /// Every value in the category is decoded with FItemGDBIDHelper.ExtractEntity, so the cost
        /// grows with the size of the category.
        /// </summary>
        public int CountOfCategoryAndEntity(NewThingCategory cat, MetaChangeEntity entity)
        {
            int count = 0;
            HashSet<ulong> catHash;
            if(mNewThings.TryGetValue(cat, out catHash))
            {
                foreach (ulong gdbid in catHash)
                {
                    if(FItemGDBIDHelper.ExtractEntity(gdbid) == entity)
                    {
                        ++count;
                    }
                }
            }
            return count;
        }

        public IEnumerable<ulong> IterateCategory(NewThingCategory cat)
        {
            // Passing false means asking about an unknown category never adds an empty entry.
            HashSet<ulong> catHash = GetHashSet(cat, false);
            if(null == catHash)
            {
                return Enumerable.Empty<ulong>();
            }
            // This enumerates the live set, so a SetNewThing call on the same category during
            // enumeration makes the HashSet enumerator throw.
            return catHash.AsEnumerable();
        }

        public bool IsNewThing(NewThingCategory cat, ulong value)
        {
            HashSet<ulong> catHash;
            return mNewThings.TryGetValue(cat, out catHash) && catHash.Contains(value);
        }

        public bool IsNewThing(NewThingCategory cat, string thingName)
        {
            HashSet<ulong> catHash;
            if (mNewThings.TryGetValue(cat, out catHash))
            {
                // The name is hashed only when the category exists.
                ulong thingHash = HashString(thingName);
                return catHash.Contains(thingHash);
            }
            return false;
        }

        /// <summary>
        /// If unique, string will be hashed, and handled like any other new thing.  Otherwise, it is key'd by name, no
        /// hashing.
        /// </summary>
        public bool SetNewThing(NewThingCategory cat, string name, bool isNew)
        {
            // The name is always hashed with HashString and then handled like any other value.
            return SetNewThing(cat, HashString(name), isNew);
        }

        public bool SetNewThing(NewThingCategory cat, ulong value, bool isNew)
        {

            // isNew doubles as createIfNew: an add request registers the category's set in the
            // dictionary before the checks below, while a clear request never creates one.
            HashSet<ulong> catHash = GetHashSet(cat, isNew);
            bool isCurrentlyNew = null == catHash || !catHash.Contains(value);
            // status is true only when the call changes something, that is, adding an absent value
            // or clearing a present one. Adding a value already there, or clearing one that isn't,
            // returns false and changes nothing.
            bool status = (isNew == isCurrentlyNew);
            if (isNew == isCurrentlyNew)
            {
                if (isNew)
                {
                    if(null == catHash)
                    { 
                        catHash = new HashSet<ulong>();
                    }
                    catHash.Add(value);
                }
                else
                {
                    if (null != catHash)
                    { 
                        // do optimization of remove empty hashset ...
                        if(1 == catHash.Count)
                        {
                            // In this branch the value is known to be present, so a count of 1
                            // means it is the only value. Dropping the whole category keeps empty
                            // sets out of the dictionary.
                            mNewThings.Remove(cat);
                        }
                        else
                        {
                            catHash.Remove(value);
                        }
                    }
                }
            }
            return status;
        }

        public bool SetNewThing(FNewThing newThing, bool isNew)
        {
            // A null FNewThing returns false and changes nothing.
            return null == newThing ? false : SetNewThing(newThing.Category, newThing.Value, isNew);
        }

        public void Clear()
        {
            // Clear also resets the load flag, so a later LoadedFromStorage check reads false
            // until the next successful LoadXml.
            LoadedFromStorage = false;
            mNewThings.Clear();
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (var kvp in mNewThings)
            {
                NewThingCategory cat = kvp.Key;
                HashSet<ulong> values = kvp.Value;

                // Empty or null sets print nothing, not even their category header.
                if (null != values && values.Count > 0)
                {

                    sb.AppendLine("Category: " + cat.ToString());
                    foreach (ulong value in values)
                    {
                        // Each value is wrapped in a temporary FNewThing only to reuse its
                        // ToString.
                        FNewThing newThing = new FNewThing(cat, value);
                        sb.AppendLine("  " + newThing.ToString());
                    }
                }
            }
            return sb.ToString();
        }

        public bool BinRead(FBinReader reader)
        {
            // The read replaces the current contents rather than merging with them.
            // LoadedFromStorage is left unchanged.
            mNewThings.Clear();
            // The version is read and discarded. The read order must match BinWrite: uint version,
            // int category count, then per category a byte, an int count and the ulong values.
            reader.ReadUInt();
            int catCount = reader.ReadInt();
            for(int iCat = 0; iCat < catCount; ++iCat)
            {
                NewThingCategory cat = (NewThingCategory)reader.ReadByte();
                // GetHashSet with true means a category that repeats in the stream merges into the
                // same set.
                HashSet<ulong> catHash = GetHashSet(cat, true);
                int thingsInCat = reader.ReadInt();
                for(int iThing = 0; iThing < thingsInCat; ++iThing)
                {
                    catHash.Add(reader.ReadUlong());
                }
            }
            return true;
        }

        public void BinWrite(FBinWriter writer)
        {
            // empty categories would be an error (eg: Remove might not remove the category correctly?)
            PruneEmptyCategories();

            // The version is written as a uint, which matches the ReadUInt in BinRead.
            writer.Write(cCurrentBinaryVersion);
            // The count is taken after pruning, so it equals the number of category blocks written
            // below.
            writer.Write(mNewThings.Count);
            
            foreach (var kvp in mNewThings)
            {
                HashSet<ulong> catHash = kvp.Value;
                
                // Categories are written as one byte, so only categories whose numeric value fits
                // in a byte round-trip.
                writer.Write((byte)kvp.Key);
                writer.Write(catHash.Count);
                foreach (ulong value in catHash)
                {
                    writer.Write(value);
                }
            }
        }

        /// <summary>
        /// root garuanteed not to be null after being passed in.
        /// </summary>
        public void SaveXml(XmlElement root, string createParentName)
        {
            if (!string.IsNullOrEmpty(createParentName))
            {
                // With a parent name, the categories go under the child that AddChild returns;
                // otherwise they go directly under root.
                root = root.AddChild(createParentName);
            }

            foreach (var kvp in mNewThings)
            {
                // The category is written by its enum name, which LoadXml reads back with
                // Enum.Parse. Empty sets are not pruned here, but LoadXml skips categories that
                // have no items.
                XmlElement catElem = root.AddChild("Category", null, "Name", kvp.Key.ToString());

                foreach(var value in kvp.Value)
                {
                    // Each value becomes an Item element, which LoadXml parses back from its inner
                    // text as a ulong.
                    catElem.AddChild("Item", value);
                }
            }
        }

        /// <summary>
        /// if findParentName is set, then a subelement of root will be located via findParentName.
        /// </summary>
        public bool LoadXml(XmlElement root, string findParentName)
        {

            if(!string.IsNullOrEmpty(findParentName))
            {
                // A missing parent returns false without touching the current contents.
                root = root.GetChild(findParentName);
                if (null == root)
                {
                    // hasn't loaded, but not an error.
                    LoadedFromStorage = false;
                    return false;
                }
            }

            // find children with tag of <Category Name= ...>
            foreach (XmlNode childNode in root.ChildNodes)
            {
                if(System.Xml.XmlNodeType.Element != childNode.NodeType)
                {
                    continue;
                }

                XmlElement element = childNode as XmlElement;
                if(null == element)
                {
                    continue;
                }

                if(element.Name != "Category")
                {
                    continue;
                }

                string catStr = element.GetAttrib("Name");
                if(string.IsNullOrEmpty(catStr))
                {
                    continue;
                }

                // Enum.Parse throws ArgumentException for a name that is not a NewThingCategory
                // member, and it matches case-sensitively.
                NewThingCategory cat = (NewThingCategory)Enum.Parse(typeof(NewThingCategory), catStr);

                HashSet<ulong> catHash = new HashSet<ulong>();
                foreach(XmlNode catValueNode in element.ChildNodes)
                {
                    if (System.Xml.XmlNodeType.Element != catValueNode.NodeType)
                    {
                        continue;
                    }

                    XmlElement catValueElem = catValueNode as XmlElement;
                    if (null == catValueElem)
                    {
                        continue;
                    }

                    ulong catValue;
                    // Children other than Item, and Item text that is not a valid ulong, are
                    // skipped.
                    if (catValueElem.Name != "Item" || !ulong.TryParse(catValueElem.InnerText, out catValue))
                    {
                        continue;
                    }

                    catHash.Add(catValue);
                }

                if(catHash.Count > 0)
                {
                    // The dictionary is not cleared first, so a category that repeats in the XML,
                    // or that is already held, makes Dictionary.Add throw ArgumentException.
                    mNewThings.Add(cat, catHash);
                }
            }

            // This is set even when no Category elements were found.
            LoadedFromStorage = true;
            return true;
        }

        protected HashSet<ulong> GetHashSet(NewThingCategory cat, bool createIfNew)
        {
            HashSet<ulong> catHash = null;
            // A missing category gives null unless createIfNew is true, in which case the new
            // empty set is registered at once and shared with the caller.
            if(!mNewThings.TryGetValue(cat, out catHash) && createIfNew)
            {
                catHash = new HashSet<ulong>();
                mNewThings.Add(cat, catHash);
            }
            return catHash;
        }

        protected void PruneEmptyCategories()
        {
            // The keys are copied with ToList so entries can be removed during the loop; removing
            // from a Dictionary while enumerating it would throw.
            foreach(var cat in mNewThings.Keys.ToList())
            {
                HashSet<ulong> catHash = mNewThings[cat];
                if(null == catHash || catHash.Count == 0)
                {
                    mNewThings.Remove(cat);
                }
            }
        }
    }
}
