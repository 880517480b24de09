// Replacement of MvvmCross written for this build from the program's calls.
using System;
using MvvmCross.Logging;

namespace MvvmCross.Base
{
    /// <summary>
    /// Base for objects that hand work to the main thread.
    /// </summary>
    public abstract class MvxMainThreadDispatchingObject
    {
        /// <summary>
        /// Hands the action to the main-thread dispatcher. Without one (no setup has run) the
        /// action runs on the calling thread; with maskExceptions its exception is logged instead
        /// of thrown.
        /// </summary>
        protected void InvokeOnMainThread(Action action, bool maskExceptions = true)
        {
            var dispatcher = MvxMainThreadDispatcher.Instance;
            if (dispatcher != null)
            {
                dispatcher.RequestMainThreadAction(action, maskExceptions);
                return;
            }

            try
            {
                action();
            }
            catch (Exception e) when (maskExceptions)
            {
                MvxLogHost.LogError(e, "Error executing main thread action");
            }
        }

        /// <summary>
        /// True when the caller may touch the user interface now: on the main thread, or when no
        /// dispatcher exists.
        /// </summary>
        internal static bool CanRunHere()
        {
            var dispatcher = MvxMainThreadDispatcher.Instance;
            return dispatcher == null || dispatcher.IsOnMainThread;
        }
    }
}
