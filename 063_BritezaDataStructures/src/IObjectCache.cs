using System;
using System.Collections.Generic;

namespace Briteza.DataStructures
{
    /// <summary>
    /// What every object cache offers: a lookup that yields null for a missing key, a get that
    /// builds the value when it is missing, and the listing and clearing of the entries.
    /// </summary>
    public interface IObjectCache<TKey, TValue>
        where TValue : class
    {
        TValue this[TKey key] { get; }

        TValue Get(TKey key, Func<TValue> createObjectExpression);

        void Clear();

        IEnumerable<TKey> Keys();

        IEnumerable<TValue> Values();
    }
}
