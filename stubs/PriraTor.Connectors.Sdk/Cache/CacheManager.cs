// Stand-in for the PriraTor host SDK: the named caches of a connector session.

using System.Collections.Generic;

namespace PriraTor.Connectors.Sdk.Cache
{
    public class CacheManager
    {
        private readonly Dictionary<string, object> _caches = new Dictionary<string, object>();

        public void Add<T>(string name, MemoryCache<T> cache)
        {
            _caches[name] = cache;
        }

        public bool Contains(string name)
        {
            return _caches.ContainsKey(name);
        }

        public List<T> GetItems<T>(string name)
        {
            object cache;
            if (!_caches.TryGetValue(name, out cache))
            {
                throw new KeyNotFoundException("Cache '" + name + "' does not exist");
            }

            return ((MemoryCache<T>)cache).GetItems();
        }

        public void Clear()
        {
            _caches.Clear();
        }
    }
}
