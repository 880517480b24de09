// Replacement of MvvmCross written for this build from the program's calls.
namespace MvvmCross.ViewModels
{
    /// <summary>
    /// A request to show a view model; the program's dispatcher and application answer none.
    /// </summary>
    public class MvxViewModelRequest
    {
    }
}
