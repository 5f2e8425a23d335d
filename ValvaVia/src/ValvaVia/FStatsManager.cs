/*
 * Reads and changes player statistics on an IPlayerStats object by property name, using
 * reflection. The public instance properties of IPlayerStats are mapped once, lazily, into a
 * static name-to-PropertyInfo dictionary that all instances share. Four property shapes are
 * handled: ulong counters, DateTime timestamps, List<string> sets and Dictionary<string,ulong>
 * keyed counters. Each mutating method changes the stats object in place and then reports the
 * change, as an FStatsChange, to the single registered handler. ApplyChanges replays a list of
 * such changes onto the stats object without calling the handler.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;

namespace ValvaVia
{
    public class FStatsManager
    {
        /// <summary>
        /// Holds at most one handler, because SetStateChangeHandler assigns rather than adds.
        /// </summary>
        protected event Action<FStatsChange> StateChangeEvent;
        protected IPlayerStats mPlayerStats;
        /// <summary>
        /// Static, so the reflection scan runs once per process. MapProperties builds it on first
        /// use.
        /// </summary>
        protected static Dictionary<string,PropertyInfo> sPropertyMap;
        public IPlayerStats PlayerStatsReadable { get { return mPlayerStats; } }

        public FStatsManager (IPlayerStats playerStats)
        {
            mPlayerStats = playerStats;
        }

        /// <summary>
        /// Fires no event. Later calls read and write the new object.
        /// </summary>
        public void SetPlayerStats (IPlayerStats playerStats)
        {
            mPlayerStats = playerStats;
        }

        public void SetStateChangeHandler (Action<FStatsChange> changeHandler)
        {
            // Assigning replaces any earlier handler, and passing null stops change reporting.
            StateChangeEvent = null;
            StateChangeEvent = changeHandler;
        }

        /// <summary>
        /// The key is added only if absent, so duplicates are skipped. The Set event still fires
        /// with quantity 1 even when the key was already there.
        /// </summary>
        public void Set (string propertyName, string key)
        {
            List<string> list = GetPropertyValueAsStringList(propertyName,mPlayerStats);
            // An unknown property name gives null, so nothing changes and no event fires.
            if ( list == null ) return;
            SetInList(list,key);
            FireChangeEvent(StatsChangeVerb.Set,propertyName,key,1,new DateTime(0));
        }

        public void SetTimestamp (string propertyName, DateTime timeStamp)
        {
            PropertyInfo propertyInfo = LookupProperty(propertyName);
            if ( propertyInfo == null )
            {
                FCoreUtil.Warning("Unknown FStatsManager property {0}", propertyName);
                return;
            }

            // The property must be a DateTime, or SetValue throws.
            propertyInfo.SetValue(mPlayerStats,timeStamp,null);

            // This overload sends the given timestamp through in the change it reports.
            FireChangeEvent(StatsChangeVerb.Set,propertyName,0,timeStamp);
        }

        public void Increment (string propertyName, ulong quantity)
        {
            // A zero quantity returns early and fires no event.
            if ( quantity == 0 ) return;

            PropertyInfo propertyInfo = LookupProperty(propertyName);
            if ( propertyInfo == null )
            {
                FCoreUtil.Warning("Unknown FStatsManager property {0}", propertyName);
                return;
            }

            // Unboxing needs the property to be exactly ulong. Any other type throws
            // InvalidCastException.
            ulong current = (ulong) propertyInfo.GetValue(mPlayerStats,null);
            propertyInfo.SetValue(mPlayerStats,current + quantity,null);

            FireChangeEvent(StatsChangeVerb.Increment,propertyName,quantity,new DateTime(0));
        }

        public void Increment (string propertyName, string key, ulong quantity)
        {
            if ( quantity == 0 ) return;

            Dictionary<string,ulong> dict = GetPropertyValueAsStringLongDictionary(propertyName,mPlayerStats);
            if ( dict == null ) return;
            IncrementInDictionary(dict,key,quantity);

            FireChangeEvent(StatsChangeVerb.Increment,propertyName,key,quantity,new DateTime(0));
        }

        /// <summary>
        /// Only creates an entry. An existing key, even one holding 0, is left alone and no event
        /// fires. The change is reported as Increment, so ApplyChanges replaying it onto an absent
        /// key adds the same quantity.
        /// </summary>
        public void SetIfNull( string propertyName, string key, ulong quantity)
        {
            if (quantity == 0) return;

            Dictionary<string, ulong> dict = GetPropertyValueAsStringLongDictionary(propertyName, mPlayerStats);
            if (dict == null) return;
            if (dict.ContainsKey(key))
                return;
            IncrementInDictionary(dict, key, quantity);

            FireChangeEvent(StatsChangeVerb.Increment, propertyName, key, quantity, new DateTime(0));
        }

        public List<string> GetOutput()
        {
            // With no stats object, an empty list is returned.
            if (mPlayerStats == null)
                return new List<string>();
            List<string> output = new List<string>();
            // Output follows the order of the mapped properties. Example lines are "Name: 5" for a
            // counter, or "<Name>" followed by indented entries for a list or dictionary.
            // Properties of any other type are skipped.
            IEnumerable<PropertyInfo> allProps = GetAllProperties();
            foreach ( PropertyInfo propertyInfo in allProps )
            {
                if ( propertyInfo == null ) continue;

                if ( propertyInfo.PropertyType == typeof(ulong) )
                {
                    ulong value = (ulong) propertyInfo.GetValue(mPlayerStats,null);
                    output.Add(string.Format("{0}: {1}", propertyInfo.Name,value));
                }
                else if ( propertyInfo.PropertyType == typeof(DateTime) )
                {
                    DateTime value = (DateTime) propertyInfo.GetValue(mPlayerStats,null);
                    output.Add(string.Format("{0}: {1}", propertyInfo.Name,value));
                }
                else if ( propertyInfo.PropertyType == typeof(List<string>) )
                {
                    List<string> values = (List<string>) propertyInfo.GetValue(mPlayerStats,null);
                    output.Add(string.Format("<{0}>", propertyInfo.Name));
                    for ( int i = 0; i < values.Count; i++ )
                    {
                        output.Add(string.Format("   {0}", values[i]));
                    }
                }
                else if ( propertyInfo.PropertyType == typeof(Dictionary<string,ulong>) )
                {
                    Dictionary<string,ulong> values = (Dictionary<string,ulong>) propertyInfo.GetValue(mPlayerStats,null);
                    output.Add(string.Format("<{0}>", propertyInfo.Name));

                    foreach ( KeyValuePair<string,ulong> kvp in values )
                    {
                        output.Add(string.Format("   {0} : {1}", kvp.Key, kvp.Value));
                    }
                }
            }

            return output;
        }

        /// <summary>
        /// The keyed change carries new DateTime(0) as its timestamp, whatever timeStamp was
        /// passed.
        /// </summary>
        protected void FireChangeEvent (StatsChangeVerb verb, string propertyName, string key, ulong quantity, DateTime timeStamp)
        {
            if ( StateChangeEvent != null )
            {
                StateChangeEvent(new FStatsChange(verb,propertyName,key,quantity,new DateTime(0)));
            }
        }

        protected void FireChangeEvent (StatsChangeVerb verb, string propertyName, ulong quantity, DateTime timeStamp)
        {
            if ( StateChangeEvent != null )
            {
                StateChangeEvent(new FStatsChange(verb,propertyName,null,quantity,timeStamp));
            }
        }

        /// <summary>
        /// An unknown name gives null. The cast throws if the property exists but is not a
        /// List&lt;string&gt;.
        /// </summary>
        public static List<string> GetPropertyValueAsStringList(string propertyName, IPlayerStats playerStats)
        {
            PropertyInfo propertyInfo = LookupProperty(propertyName);
            if ( propertyInfo == null )
            {
                return null;
            }

            List<string> stringList = (List<string>) propertyInfo.GetValue(playerStats,null);
            return stringList;
        }

        public static Dictionary<string,ulong> GetPropertyValueAsStringLongDictionary(string propertyName, IPlayerStats playerStats)
        {
            PropertyInfo propertyInfo = LookupProperty(propertyName);
            // A null stats object and an unknown name both return null. An unknown name logs
            // twice, because LookupProperty also warns.
            if ( playerStats == null)
            {
                FCoreUtil.Warning("playerStats object is null when fetching property {0}", propertyName);
                return null;
            }

            if ( propertyInfo == null )
            {
                FCoreUtil.Warning("Unknown IPlayerStats property {0}", propertyName);
                return null;
            }

            Dictionary<string,ulong> stringLongDictionary = (Dictionary<string,ulong>) propertyInfo.GetValue(playerStats,null);
            return stringLongDictionary;
        }

        /// <summary>
        /// Example: {"a":2} with key "a" and quantity 3 becomes {"a":5}, while key "b" adds "b":3
        /// instead.
        /// </summary>
        public static void IncrementInDictionary(Dictionary<string,ulong> dict,string key,ulong quantity)
        {
            if ( dict.ContainsKey(key) )
            {
                dict[key] = dict[key] + quantity;
            }
            else
            {
                dict.Add(key,quantity);
            }
        }

        public static void SetInList (List<string> list, string key)
        {
            if ( !list.Contains(key) )
            {
                list.Add(key);
            }
        }

        /// <summary>
        /// Returns null, with a warning, for an unknown name. Lookups are case-sensitive, because
        /// the dictionary uses the default string comparer.
        /// </summary>
        public static PropertyInfo LookupProperty ( string name ) 
        {
            PropertyInfo propertyInfo = null;
            MapProperties();
            if ( !sPropertyMap.TryGetValue(name,out propertyInfo) )
            {
                FCoreUtil.Warning("Unknown IPlayerStats property '{0}'", name);
            }

            return propertyInfo;
        }

        public static IEnumerable<PropertyInfo> GetAllProperties ()
        {
            MapProperties();
            return sPropertyMap.Values;
        }

        protected static void MapProperties ()
        {
            // Double-checked locking: the outer test avoids taking the lock once the map exists,
            // and the inner test stops two threads that both passed the outer one from building it
            // twice.
            if ( sPropertyMap == null ) // First pass.
            {
                lock(sPropertyMapLock)
                {
                    if ( sPropertyMap == null ) // Second pass.
                    {
                        sPropertyMap = new Dictionary<string,PropertyInfo>();

                        // Calling GetProperties on an interface type returns only the properties
                        // declared on IPlayerStats itself, not those of interfaces it extends.
                        PropertyInfo[] propertyInfoArray = typeof(IPlayerStats).GetProperties(BindingFlags.Instance | BindingFlags.Public);
                        for ( int i = 0; i < propertyInfoArray.Length; i++ )
                        {
                            PropertyInfo propertyInfo = propertyInfoArray[i];
                            sPropertyMap.Add(propertyInfo.Name,propertyInfo);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each change is handled by the target property's type. A list takes only Set, a
        /// dictionary takes only Increment, and a ulong counter adds the quantity for any verb.
        /// Unknown names and other types are logged and skipped, and no events fire.
        /// </summary>
        public void ApplyChanges(List<FStatsChange> changes)
        {
            for ( int i = 0; i < changes.Count; i++ )
            {
                FStatsChange change = changes[i];
                ulong quantity = change.Quantity;

                PropertyInfo propertyInfo = LookupProperty(change.PropertyName);
                if ( propertyInfo == null )
                {
                    FCoreUtil.Warning("No property found for IPlayerStats PropertyName='{0}' (being passed Verb={1}, Key={2}, Quantity={3}",change.PropertyName,change.Verb,change.Key,change.Quantity);
                    continue;
                }

                if ( propertyInfo.PropertyType == typeof(List<string>) )
                {
                    List<string> stringList = (List<string>) propertyInfo.GetValue(mPlayerStats,null);
                    // For example, a change with verb Increment on a list property is ignored.
                    if ( change.Verb == StatsChangeVerb.Set ) // lists only ever get a set - the quantity is not needed
                    {
                        if (!stringList.Contains(change.Key))
                            stringList.Add(change.Key);
                    }
                }
                else if ( propertyInfo.PropertyType == typeof(Dictionary<string,ulong>) )
                {
                    Dictionary<string,ulong> stringLongDictionary = (Dictionary<string,ulong>) propertyInfo.GetValue(mPlayerStats,null);
                    if ( change.Verb == StatsChangeVerb.Increment )
                    {
                        if ( stringLongDictionary.ContainsKey(change.Key) )
                        {
                            stringLongDictionary[change.Key] += quantity;
                        }
                        else
                        {
                            stringLongDictionary.Add(change.Key,quantity);
                        }
                    }
                }
                else if ( propertyInfo.PropertyType == typeof(ulong) )
                {
                    // Example: a counter at 7 receiving a change with quantity 3 becomes 10,
                    // whether the verb is Set or Increment.
                    ulong value = (ulong) propertyInfo.GetValue(mPlayerStats,null);
                    propertyInfo.SetValue(mPlayerStats,value + quantity,null);
                }
                else
                {
                    // DateTime properties also land here, so timestamp changes from SetTimestamp
                    // are not replayed by this method.
                    FCoreUtil.Warning("Don't know how to handle IPlayerStats property '{0}' with type {1} (being passed Verb={2}, Key={3}, Quantity={4}",change.PropertyName,propertyInfo.PropertyType.Name,change.Verb,change.Key,change.Quantity);
                    continue;
                }
            }
        }

		/// <summary>
		/// Lock that guards the first build of sPropertyMap. The static initializer gives it a
		/// value before any static method can use it.
		/// </summary>
		protected static volatile object sPropertyMapLock = new object();
    }
}
