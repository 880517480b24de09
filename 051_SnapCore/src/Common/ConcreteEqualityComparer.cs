using System;
using System.Collections.Generic;

namespace Snap.Core.Common
{
    /// <summary>
    /// An equality comparer built from an equality function and a hash function, which must agree:
    /// items the equality function calls equal must get the same hash.
    /// </summary>
    public class ConcreteEqualityComparer<T> : IEqualityComparer<T>
    {
        private readonly Func<T, T, bool> _equals;
        private readonly Func<T, int> _getHashCode;

        public ConcreteEqualityComparer(Func<T, T, bool> equals, Func<T, int> getHashCode)
        {
            _equals = equals ?? throw new ArgumentNullException(nameof(equals));
            _getHashCode = getHashCode ?? throw new ArgumentNullException(nameof(getHashCode));
        }

        public bool Equals(T x, T y)
        {
            return _equals(x, y);
        }

        public int GetHashCode(T obj)
        {
            return _getHashCode(obj);
        }
    }
}
