using System;

namespace Briteza.Tts
{
    /// <summary>
    /// Holds an object together with what ends its lifetime (e.g. disposing the service provider
    /// that made it). Dispose runs that action once.
    /// </summary>
    public sealed class LifetimeContext<T> : IDisposable
    {
        private Action<T> _onDispose;

        public LifetimeContext(T value, Action<T> onDispose)
        {
            Value = value;
            _onDispose = onDispose;
        }

        public T Value { get; }

        public void Dispose()
        {
            var onDispose = _onDispose;
            _onDispose = null;
            onDispose?.Invoke(Value);
        }
    }
}
