// Replacement of MvvmCross written for this build from the program's calls.
using System;

namespace MvvmCross.Base
{
    /// <summary>
    /// Base of the platform's main-thread dispatcher. The dispatcher built last is the one the
    /// framework's objects (view models, commands) use to reach the main thread.
    /// </summary>
    public abstract class MvxMainThreadDispatcher : IMvxMainThreadDispatcher
    {
        protected MvxMainThreadDispatcher()
        {
            Instance = this;
        }

        /// <summary>
        /// Null while no dispatcher has been built; work then runs on the calling thread.
        /// </summary>
        internal static IMvxMainThreadDispatcher Instance { get; private set; }

        public abstract bool IsOnMainThread { get; }

        public abstract bool RequestMainThreadAction(Action action, bool maskExceptions = true);
    }
}
