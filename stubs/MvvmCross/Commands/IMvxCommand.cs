// Replacement of MvvmCross written for this build from the program's calls.
using System.Windows.Input;

namespace MvvmCross.Commands
{
    /// <summary>
    /// A command that can be run and queried without a parameter and told to re-query.
    /// </summary>
    public interface IMvxCommand : ICommand
    {
        void RaiseCanExecuteChanged();

        void Execute();

        bool CanExecute();
    }
}
