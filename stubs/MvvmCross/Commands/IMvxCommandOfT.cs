// Replacement of MvvmCross written for this build from the program's calls.
namespace MvvmCross.Commands
{
    /// <summary>
    /// A command whose parameter has a known type.
    /// </summary>
    public interface IMvxCommand<T> : IMvxCommand
    {
        void Execute(T parameter);

        bool CanExecute(T parameter);
    }
}
