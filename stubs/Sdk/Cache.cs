// Stand-in for the host's connector SDK: the session cache.
using System;
using System.Collections.Generic;
using System.Linq;

namespace PriraTor.Connectors.Sdk.Cache
{
    public interface ICacheEntry
    {
        bool Expired { get; }
    }

    /// <summary>A cached list; a zero lifetime keeps it as long as the cache.</summary>
    public class MemoryCache<T> : ICacheEntry
    {
        private readonly DateTime _created = DateTime.UtcNow;

        public TimeSpan CacheLifetime { get; set; }

        public IEnumerable<T> Items { get; set; }

        public bool Expired => CacheLifetime > TimeSpan.Zero && DateTime.UtcNow - _created > CacheLifetime;
    }

    public class CacheManager
    {
        private readonly Dictionary<string, ICacheEntry> _entries = new Dictionary<string, ICacheEntry>();

        public bool Contains(string key)
        {
            lock (_entries)
            {
                if (_entries.TryGetValue(key, out var entry) && entry.Expired) _entries.Remove(key);
                return _entries.ContainsKey(key);
            }
        }

        public IEnumerable<T> GetItems<T>(string key)
        {
            lock (_entries) return ((MemoryCache<T>)_entries[key]).Items.ToList();
        }

        public void Add<T>(string key, MemoryCache<T> entry)
        {
            lock (_entries) _entries[key] = entry;
        }

        public void Clear()
        {
            lock (_entries) _entries.Clear();
        }
    }
}
