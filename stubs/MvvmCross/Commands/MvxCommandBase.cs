// Replacement of MvvmCross written for this build from the program's calls.
using System;
using MvvmCross.Base;

namespace MvvmCross.Commands
{
    /// <summary>
    /// Owns CanExecuteChanged. The event is raised on the main thread, as the views that listen to
    /// it require.
    /// </summary>
    public abstract class MvxCommandBase : MvxMainThreadDispatchingObject
    {
        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged()
        {
            if (CanRunHere())
            {
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                InvokeOnMainThread(() => CanExecuteChanged?.Invoke(this, EventArgs.Empty));
            }
        }
    }
}
