using System;
using System.Threading.Tasks;

namespace Snap.Core
{
    /// <summary>
    /// Runs work on the main (UI) thread; the task completes when it has run there.
    /// </summary>
    public interface IMainThreadAsyncDispatcher
    {
        /// <param name="action">The work to run.</param>
        /// <param name="maskExceptions">Log exceptions of the work instead of passing them on.</param>
        Task ExecuteOnMainThreadAsync(Action action, bool maskExceptions = true);

        Task ExecuteOnMainThreadAsync(Func<Task> action, bool maskExceptions = true);
    }
}
