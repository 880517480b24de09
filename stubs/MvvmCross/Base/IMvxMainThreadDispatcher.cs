// Replacement of MvvmCross written for this build from the program's calls.
using System;

namespace MvvmCross.Base
{
    /// <summary>
    /// Runs actions on the user-interface thread.
    /// </summary>
    public interface IMvxMainThreadDispatcher
    {
        /// <summary>
        /// Runs the action on the main thread, at once when already there. With maskExceptions,
        /// an exception from the action is not passed on.
        /// </summary>
        bool RequestMainThreadAction(Action action, bool maskExceptions = true);

        bool IsOnMainThread { get; }
    }
}
