/*
 * Wraps an MvvmCross MvxCommand so observers can hook into each execution. Both Execute overloads
 * raise CommandWillExecute, run the wrapped command, then raise CommandDidExecute, while the
 * CanExecute calls pass straight through to the wrapped command.
 */
using System;
using MvvmCross.Commands;

namespace Snap.Core.ViewModels.Common;

public class BritezaCommand : MvxCommandBase, IMvxCommand
{
    private readonly MvxCommand _command;
    public BritezaCommand(Action execute)
    {
        _command = new MvxCommand(execute);
    }

    public BritezaCommand(Action execute, Func<bool> canExecute)
    {
        _command = new MvxCommand(execute, canExecute);
    }

    public bool CanExecute(object parameter)
    {
        return _command.CanExecute(parameter);
    }

    public bool CanExecute()
    {
        return _command.CanExecute();
    }

    public void Execute(object parameter)
    {
        // Both events are raised here without checking CanExecute first. If the wrapped command
        // throws, CommandDidExecute is not raised.
        CommandWillExecute?.Invoke(this, parameter);
        _command.Execute(parameter);
        CommandDidExecute?.Invoke(this, parameter);
    }

    public void Execute()
    {
        CommandWillExecute?.Invoke(this, null);
        _command.Execute();
        CommandDidExecute?.Invoke(this, null);
    }

    public event OnCommandWillExecuteHandler CommandWillExecute;
    public event OnCommandWillExecuteHandler CommandDidExecute;
}
