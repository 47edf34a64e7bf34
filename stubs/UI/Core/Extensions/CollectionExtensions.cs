// Stand-in for the maker's framework: collection helpers.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace NorveVia.UI.Core.Extensions
{
    public static class CollectionExtensions
    {
        public static void RemoveAll<T>(this ICollection<T> collection, Func<T, bool> predicate)
        {
            foreach (var item in collection.Where(predicate).ToList())
            {
                collection.Remove(item);
            }
        }

        public static bool TryRemove<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> dictionary, TKey key)
        {
            return dictionary.TryRemove(key, out _);
        }
    }
}
