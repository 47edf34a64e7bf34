// Stand-in for the maker's framework: Contains with a predicate.
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorveVia.UI.Framework.Extensions.Enumerables
{
    public static class EnumerableExtensions
    {
        public static bool Contains<T>(this IEnumerable<T> source, Func<T, bool> predicate) => source.Any(predicate);
    }
}
