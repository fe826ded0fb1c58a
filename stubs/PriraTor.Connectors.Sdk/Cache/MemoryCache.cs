// Stand-in for the PriraTor host SDK: a list of items kept in memory and refreshed when it gets too old.

using System;
using System.Collections.Generic;

namespace PriraTor.Connectors.Sdk.Cache
{
    public class MemoryCache<T>
    {
        private List<T> _items;
        private DateTime _loadedAt;

        public TimeSpan CacheLifetime { get; set; }

        public Func<List<T>> RefreshMethod { get; set; }

        /// <summary>
        /// A copy of the items, refreshed first through RefreshMethod when never loaded or older than the lifetime.
        /// </summary>
        public List<T> GetItems()
        {
            if (_items == null || DateTime.UtcNow - _loadedAt > CacheLifetime)
            {
                _items = RefreshMethod() ?? new List<T>();
                _loadedAt = DateTime.UtcNow;
            }

            return new List<T>(_items);
        }

        public void Clear()
        {
            _items = null;
        }
    }
}
