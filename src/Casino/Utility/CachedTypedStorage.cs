/*
 * Write-through cache over another ITypedStorage.
 */
using System.Collections.Generic;

namespace Wellezo.Casino.Utility
{
    public class CachedTypedStorage<K, V> : ITypedStorage<K, V>
    {
        private readonly ITypedStorage<K, V> storage;
        private readonly IDictionary<K, V> cache = new Dictionary<K, V>();

        public CachedTypedStorage(ITypedStorage<K, V> storage)
        {
            this.storage = storage;
        }

        public V Get(K key)
        {
            V val;
            // A cached value, including a stored default or null, is returned without reading the
            // wrapped storage again. The cache is never evicted.
            if (cache.TryGetValue(key, out val))
            {
                return val;
            }

            val = storage.Get(key);
            cache[key] = val;
            return val;
        }

        public void Set(K key, V val)
        {
            // The write goes to storage first. If storage.Set throws, the cache keeps its old
            // value.
            storage.Set(key, val);
            cache[key] = val;
        }
    }
}
