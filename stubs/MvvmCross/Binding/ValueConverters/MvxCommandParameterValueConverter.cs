// Replacement of MvvmCross written for this build from the program's calls.
using System;
using System.Globalization;
using System.Windows.Input;
using MvvmCross.Converters;

namespace MvvmCross.Binding.ValueConverters
{
    /// <summary>
    /// Binds a command together with its parameter: the result is a command that runs and queries
    /// the bound one with the converter parameter.
    /// </summary>
    public class MvxCommandParameterValueConverter : MvxValueConverter<ICommand, ICommand>
    {
        protected override ICommand Convert(ICommand value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? null : new ParameterCommand(value, parameter);
        }

        private sealed class ParameterCommand : ICommand
        {
            private readonly ICommand _command;
            private readonly object _parameter;

            public ParameterCommand(ICommand command, object parameter)
            {
                _command = command;
                _parameter = parameter;
            }

            public event EventHandler CanExecuteChanged
            {
                add => _command.CanExecuteChanged += value;
                remove => _command.CanExecuteChanged -= value;
            }

            public bool CanExecute(object parameter)
            {
                return _command.CanExecute(_parameter);
            }

            public void Execute(object parameter)
            {
                _command.Execute(_parameter);
            }
        }
    }
}
