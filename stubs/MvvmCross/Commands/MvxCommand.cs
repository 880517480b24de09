// Replacement of MvvmCross written for this build from the program's calls.
using System;

namespace MvvmCross.Commands
{
    /// <summary>
    /// Runs an action when executed, if the optional canExecute allows it.
    /// </summary>
    public class MvxCommand : MvxCommandBase, IMvxCommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        /// <summary>
        /// A null canExecute means the command can always run.
        /// </summary>
        public MvxCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute();
        }

        public bool CanExecute()
        {
            return CanExecute(null);
        }

        /// <summary>
        /// Does nothing while CanExecute is false.
        /// </summary>
        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                _execute();
            }
        }

        public void Execute()
        {
            Execute(null);
        }
    }
}
