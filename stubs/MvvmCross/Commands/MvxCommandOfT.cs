// Replacement of MvvmCross written for this build from the program's calls.
using System;
using System.Windows.Input;

namespace MvvmCross.Commands
{
    /// <summary>
    /// Runs an action with the command parameter, if the optional canExecute allows it.
    /// </summary>
    public class MvxCommand<T> : MvxCommandBase, IMvxCommand<T>
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        /// <summary>
        /// A null canExecute means the command can always run.
        /// </summary>
        public MvxCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public bool CanExecute(T parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        /// <summary>
        /// Asks with the parameter type's default value.
        /// </summary>
        public bool CanExecute()
        {
            return CanExecute(default(T));
        }

        /// <summary>
        /// Does nothing while CanExecute is false.
        /// </summary>
        public void Execute(T parameter)
        {
            if (CanExecute(parameter))
            {
                _execute(parameter);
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
