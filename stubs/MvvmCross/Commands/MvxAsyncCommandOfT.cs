// Replacement of MvvmCross written for this build from the program's calls.
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace MvvmCross.Commands
{
    /// <summary>
    /// Runs an asynchronous action with the command parameter, if the optional canExecute allows
    /// it and no earlier run is still going (unless concurrent runs are allowed).
    /// </summary>
    public class MvxAsyncCommand<T> : MvxAsyncCommandBase, IMvxCommand<T>
    {
        private readonly Func<T, Task> _execute;
        private readonly Func<T, bool> _canExecute;

        public MvxAsyncCommand(Func<T, Task> execute, Func<T, bool> canExecute = null, bool allowConcurrentExecutions = false)
            : base(allowConcurrentExecutions)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public bool CanExecute(T parameter)
        {
            return CanStartRun && (_canExecute == null || _canExecute(parameter));
        }

        public bool CanExecute()
        {
            return CanExecute(default(T));
        }

        /// <summary>
        /// Returns once the action has been started; does nothing while CanExecute is false.
        /// </summary>
        public void Execute(T parameter)
        {
            if (CanExecute(parameter))
            {
                StartRun(() => _execute(parameter));
            }
        }

        public void Execute()
        {
            Execute(default(T));
        }

        bool ICommand.CanExecute(object parameter)
        {
            return CanExecute(MvxCommandParameter.Convert<T>(parameter));
        }

        void ICommand.Execute(object parameter)
        {
            Execute(MvxCommandParameter.Convert<T>(parameter));
        }
    }
}
