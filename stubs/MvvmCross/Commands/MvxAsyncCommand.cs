// Replacement of MvvmCross written for this build from the program's calls.
using System;
using System.Threading.Tasks;

namespace MvvmCross.Commands
{
    /// <summary>
    /// Runs an asynchronous action when executed, if the optional canExecute allows it and no
    /// earlier run is still going (unless concurrent runs are allowed).
    /// </summary>
    public class MvxAsyncCommand : MvxAsyncCommandBase, IMvxAsyncCommand
    {
        private readonly Func<Task> _execute;
        private readonly Func<bool> _canExecute;

        public MvxAsyncCommand(Func<Task> execute, Func<bool> canExecute = null, bool allowConcurrentExecutions = false)
            : base(allowConcurrentExecutions)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return CanStartRun && (_canExecute == null || _canExecute());
        }

        public bool CanExecute()
        {
            return CanExecute(null);
        }

        /// <summary>
        /// Returns once the action has been started; does nothing while CanExecute is false.
        /// </summary>
        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                StartRun(_execute);
            }
        }

        public void Execute()
        {
            Execute(null);
        }
    }
}
