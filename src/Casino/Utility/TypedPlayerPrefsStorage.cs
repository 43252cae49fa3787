using System;

using UnityEngine;

namespace Wellezo.Casino.Utility
{
    /// <summary>
    /// Typed player prefs storage. This is a slightly strongly typed version of PlayerPrefs that
    /// performs serialization internal to the wrapper. This should be utilized to replace both direct
    /// PlayerPrefs calls, as well as MSOPreferences (which is an existing wrapper that does the same thing).
    /// 
    /// Using this, you can provide the Key for anything, and provide it a value object of virtually any type, without
    /// having to worry about serialization in your own code.
    /// 
    /// Furthermore, when you create a new instance, you can provide it a function for deserialization and serialization
    /// to handle instances that are more complex that strings, ints, etc. It does not provide an interface for this (though
    /// it can) because it's sometimes easier to supply in a lambda expression rather than implement a new interface, plus this
    /// is a storage engine, not model to hold.
    /// 
    /// Lastly, if an expected value is not found, the Get method will provide the default value of the type, which means
    /// that if you ask for a float value, it will always return a default value of 0.0f.
    /// </summary>
    public class TypedPlayerPrefsStorage<K, V> : TypedStorage<K, V>
    {
        /// <summary>
        /// The deserializer only ever gets a non-empty string.
        /// </summary>
        public TypedPlayerPrefsStorage(Func<string, V> deserializer, Func<V, string> serializer, Func<K,string> nameGenerator)
            :
            base(deserializer, serializer, nameGenerator)
        {
        }

        /// <summary>
        /// Writes into PlayerPrefs. Key will be prefixed.
        /// </summary>
        protected override void Write(string name, string val)
        {
            // Unity keeps this in memory until PlayerPrefs are saved, on quit or through
            // PlayerPrefs.Save.
            PlayerPrefs.SetString(Key(name), val);
        }
        
        /// <summary>
        /// Reads from PlayerPrefs. Key will be prefixed.
        /// </summary>
        protected override string Read(string name)
        {
            // With an empty default, a missing key reads as default(V). A stored empty string
            // reads the same way.
            return PlayerPrefs.GetString(Key(name), string.Empty);
        }
        
        /// <summary>
        /// Prefix the key to generate the internal key
        /// </summary>
        private string Key(string name)
        {
            // All instances share this prefix, so the name "coins" becomes
            // "TypedPlayerPrefsStorage_coins". Two storages that produce the same name overwrite
            // each other.
            return string.Format("TypedPlayerPrefsStorage_{0}", name);
        }
        
    }
}
