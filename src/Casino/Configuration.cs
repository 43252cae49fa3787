/*
 * String-keyed store for lever values. Each feature lever in AppConfig starts out set to true.
 * SnapshotKeys marks the current keys as persistent, so ClearNonPersistentLevers removes only keys
 * added after it. Get converts a stored value to the requested type and falls back to a default.
 */
using System;
using System.Collections.Generic;
using Wellezo.Casino.Utility;
using Wellezo.Casino.Unity;
using Wellezo.Casino.Config;

namespace Wellezo.Casino
{
    public class Configuration
    {
        public const string Channel = "Configuration";
        private Dictionary<string, object> entries;
        private HashSet<string> persistentKeys;

        public Configuration()
        {
            entries = new Dictionary<string, object>();
            persistentKeys = new HashSet<string>();

            //---Load From Developer-Supplied Config
            foreach(string lever in AppConfig.instance.featureLevers)
            {
                Set(lever, true);
            }
        }

        /// <summary>
        /// The snapshot only adds keys. A persistent key that is later removed and set again stays
        /// persistent.
        /// </summary>
        public void SnapshotKeys()
        {
            foreach(string key in entries.Keys)
            {
                persistentKeys.Add(key);
            }
        }

        /// <summary>
        /// Replaces any existing value, so each lever holds only its latest value.
        /// </summary>
        public void Set(string lever, object value)
        {
            if(entries.ContainsKey(lever))
            {
                entries.Remove(lever);
            }

            entries[lever] = value;
        }

        /// <summary>
        /// A missing key returns defaultValue. A present key goes through ConvertToType, with the
        /// same default passed along.
        /// </summary>
        public T Get<T>(string lever, T defaultValue = default(T))
        {
            if(entries.ContainsKey(lever))
            {
                object entryObject = entries[lever];
                T convertedEntry = entryObject.ConvertToType<T>(defaultValue);
                return convertedEntry;
            }

            return defaultValue;
        }

        public void ClearNonPersistentLevers()
        {
            // Keys are collected first because removing entries while enumerating Keys would throw
            // InvalidOperationException.
            List<string> toDelete = new List<string>();
            foreach(string key in entries.Keys)
            {
                if(!persistentKeys.Contains(key))
                {
                    toDelete.Add(key);
                }
            }

            foreach(string key in toDelete)
            {
                entries.Remove(key);
            }
        }
    }
}
