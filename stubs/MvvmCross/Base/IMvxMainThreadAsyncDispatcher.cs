// Replacement of MvvmCross written for this build from the program's calls.
using System;
using System.Threading.Tasks;

namespace MvvmCross.Base
{
    /// <summary>
    /// A main-thread dispatcher whose work can be awaited.
    /// </summary>
    public interface IMvxMainThreadAsyncDispatcher : IMvxMainThreadDispatcher
    {
        Task ExecuteOnMainThreadAsync(Action action, bool maskExceptions = true);

        Task ExecuteOnMainThreadAsync(Func<Task> action, bool maskExceptions = true);
    }
}
