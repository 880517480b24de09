// Replacement of MvvmCross written for this build from the program's calls.
using System;

namespace MvvmCross.Base
{
    public static class MvxObjectExtensions
    {
        /// <summary>
        /// Disposes the object when it is IDisposable; does nothing for null or other objects.
        /// </summary>
        public static void DisposeIfDisposable(this object thing)
        {
            if (thing is IDisposable disposable)
            {
                disposable.Dispose();
            }
        }
    }
}
