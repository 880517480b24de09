using System;

namespace Briteza.Shared.Common.Utilities
{
    /// <summary>
    ///     Base class for the dispose pattern. Derived classes override <see cref="Dispose(bool)" />:
    ///     disposeManaged is true on an explicit Dispose and false when the finalizer runs.
    /// </summary>
    public abstract class DisposableBase : IDisposable
    {
        private bool _disposed;

        ~DisposableBase()
        {
            Dispose(false);
        }

        /// <summary>
        ///     Releases the object. Only the first call does anything.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        ///     Releases resources; managed ones only when <paramref name="disposeManaged" /> is true.
        /// </summary>
        /// <param name="disposeManaged">True from <see cref="Dispose()" />, false from the finalizer.</param>
        protected virtual void Dispose(bool disposeManaged)
        {
        }
    }
}
