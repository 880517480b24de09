using MvvmCross.Commands;

namespace Snap.Core.ViewModels.Common;

public static class MvxCommandExtensions
{
    /// <summary>
    /// Only MvxCommand and BritezaCommand are refreshed; any other IMvxCommand is ignored without
    /// error.
    /// </summary>
    public static void TryRaiseCanExecuteChanged(this IMvxCommand command)
    {
        if (command is MvxCommand mvxCommand)
        {
            mvxCommand.RaiseCanExecuteChanged();
            return;
        }
        
        if(command is BritezaCommand britezaCommand)
            britezaCommand.RaiseCanExecuteChanged();
    }
}
