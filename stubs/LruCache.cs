// Stand-in for ManicTime's Finkit.ManicTime.Shared assembly: only what the plug-in calls.
using System;
using System.Collections.Generic;

namespace Finkit.ManicTime.Shared
{
	public class LruCache<TKey, TValue>
	{
		readonly Dictionary<TKey, (TValue Value, DateTime LastUsed)> _entries;
		readonly TimeSpan _maxAge;

		public LruCache(IEqualityComparer<TKey> comparer, TimeSpan maxAge)
		{
			_entries = new Dictionary<TKey, (TValue, DateTime)>(comparer);
			_maxAge = maxAge;
		}

		public TValue this[TKey key]
		{
			set
			{
				lock (_entries)
					_entries[key] = (value, DateTime.UtcNow);
			}
		}

		public TValue GetValueOrDefault(TKey key)
		{
			lock (_entries)
			{
				if (!_entries.TryGetValue(key, out var entry))
					return default;
				if (DateTime.UtcNow - entry.LastUsed > _maxAge)
				{
					_entries.Remove(key);
					return default;
				}
				_entries[key] = (entry.Value, DateTime.UtcNow);
				return entry.Value;
			}
		}
	}
}
