// Replacement of MvvmCross written for this build from the program's calls.
namespace MvvmCross.Commands
{
    /// <summary>
    /// A command whose work is asynchronous.
    /// </summary>
    public interface IMvxAsyncCommand : IMvxCommand
    {
    }
}
