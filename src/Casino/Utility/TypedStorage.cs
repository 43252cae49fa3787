using System;

namespace Wellezo.Casino.Utility
{

	/// <summary>
	/// Implements the ITypedStorage interface, and performs the serialization/deserialization management. 
	/// Extend <see cref="TypedStorage{K, V}"/> and do not directly implement the ITypedStorage interface.
    /// 
    /// This class expects 2 serializer functions, and a nameGenerator function. The nameGenerator function should
    /// resolve a string name from the generic key.
	/// </summary>
	public abstract class TypedStorage<K, V> : ITypedStorage<K, V>
	{
        private readonly Func<string, V> deserializer;
        private readonly Func<V, string> serializer;
        private readonly Func<K, string> nameGenerator;
        protected TypedStorage(Func<string, V> deserializer, Func<V, string> serializer, Func<K,string> nameGenerator)
        {
            this.deserializer = deserializer;
            this.serializer = serializer;
            this.nameGenerator = nameGenerator;
        }

        /// <summary>
        /// Gets the value at the given Key. If an exception occurs, will return default(V).
        /// </summary>
        public V Get(K key)
        {
            try
            {
                // Exceptions from nameGenerator, Read and the deserializer are all caught, so a
                // corrupt value and a missing one both come back as default(V).
                var serialized = Read(nameGenerator(key));
                // Null or empty means nothing is stored.
                if(!string.IsNullOrEmpty(serialized))
                {
                    return deserializer(serialized);
                }
            }
            catch(Exception e)
            {
                Singleton<Log>.instance.LogException(e, "msg=\"Failed to read\"");
            }
            
            return default(V);
        }

        /// <summary>
        /// Sets a value to the given key. Exceptions while writing are logged.
        /// </summary>
        public void Set(K key, V val)
        {
            try
            {
                // Serialization runs before Write, so a serializer failure leaves the stored value
                // untouched.
                Write(nameGenerator(key), serializer(val));
            }
            catch(Exception e)
            {
                // The failure is only logged; callers are not told that nothing was stored.
                Singleton<Log>.instance.LogException(e, "msg=\"Failed to write.\"");
            }
        }

        /// <summary>
        /// Internal method to require derived classes write their serialized
        /// data to the correct location.
        /// </summary>
        protected abstract void Write(string name, string serialized);

        /// <summary>
        /// Internal method to require derived classes read data from the given
        /// location and return it as a string. Should return String.Empty if
        /// nothing is found.
        /// </summary>
        protected abstract string Read(string name);
	}

}
