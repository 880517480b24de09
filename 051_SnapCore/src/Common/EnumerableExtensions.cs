using System;
using System.Collections.Generic;
using System.Linq;
using Briteza.DataStructures;

namespace Snap.Core.Common
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// The items that lie in <paramref name="range"/>: Length items from index Location on.
        /// </summary>
        public static IEnumerable<T> Range<T>(this IEnumerable<T> source, BritezaRange<int> range)
        {
            return source.Skip(range.Location).Take(range.Length);
        }

        /// <summary>
        /// Calls <paramref name="action"/> for each item with the item's index.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T, int> action)
        {
            var index = 0;
            foreach (var item in source)
            {
                action(item, index++);
            }
        }
    }
}
