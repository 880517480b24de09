using System;
using System.Collections.Generic;

namespace Briteza.DataStructures
{
    /// <summary>
    /// A one-to-one map that can be read both ways. Forward maps each T1 to its T2 and Reverse each
    /// T2 back to its T1; both list their entries in the order they were added.
    /// </summary>
    public class Map<T1, T2>
    {
        private readonly Dictionary<T1, T2> _forward = new Dictionary<T1, T2>();
        private readonly Dictionary<T2, T1> _reverse = new Dictionary<T2, T1>();

        public IReadOnlyDictionary<T1, T2> Forward => _forward;

        public IReadOnlyDictionary<T2, T1> Reverse => _reverse;

        /// <summary>
        /// Throws when either value is already mapped, and then changes neither direction.
        /// </summary>
        public void Add(T1 t1, T2 t2)
        {
            if (_forward.ContainsKey(t1) || _reverse.ContainsKey(t2))
                throw new ArgumentException("An item with the same key has already been added.");

            _forward.Add(t1, t2);
            _reverse.Add(t2, t1);
        }

        public bool TryGetValue(T1 t1, out T2 t2)
        {
            return _forward.TryGetValue(t1, out t2);
        }

        public bool TryGetValue(T2 t2, out T1 t1)
        {
            return _reverse.TryGetValue(t2, out t1);
        }
    }
}
