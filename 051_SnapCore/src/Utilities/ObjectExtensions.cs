/*
 * Disposes an object if it implements IDisposable; null is ignored.
 */
using System;

namespace Snap.Core.Utilities
{
    static class ObjectExtensions
    {
        internal static void DisposeIfDisposable(this object thing)
        {
            (thing as IDisposable)?.Dispose();
        }
    }
}
