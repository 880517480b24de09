using System;
using System.Collections.Concurrent;
using System.Text;

namespace Briteza.Tts
{
    /// <summary>
    /// A StringBuilder taken from a shared pool and given back on Dispose, so building text for
    /// every utterance does not allocate a new builder each time.
    /// </summary>
    public sealed class PooledStringBuilder : IDisposable
    {
        private const int MaxPooled = 16;
        private const int MaxPooledCapacity = 16 * 1024;
        private static readonly ConcurrentBag<StringBuilder> Pool = new ConcurrentBag<StringBuilder>();

        private StringBuilder _builder;

        public PooledStringBuilder(int capacity)
        {
            if (!Pool.TryTake(out _builder))
            {
                _builder = new StringBuilder(capacity);
            }
            _builder.EnsureCapacity(capacity);
        }

        public int Length => _builder.Length;

        public PooledStringBuilder Append(char value)
        {
            _builder.Append(value);
            return this;
        }

        public PooledStringBuilder Append(string value)
        {
            _builder.Append(value);
            return this;
        }

        /// <summary>
        /// Empties the builder for reuse.
        /// </summary>
        public void Reset()
        {
            _builder.Clear();
        }

        public override string ToString()
        {
            return _builder.ToString();
        }

        public void Dispose()
        {
            var builder = _builder;
            _builder = null;
            if (builder != null && builder.Capacity <= MaxPooledCapacity && Pool.Count < MaxPooled)
            {
                builder.Clear();
                Pool.Add(builder);
            }
        }
    }
}
