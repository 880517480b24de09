// Replacement of MvvmCross written for this build from the program's calls.
namespace MvvmCross.ViewModels
{
    /// <summary>
    /// Builds the view models of a request.
    /// </summary>
    public interface IMvxViewModelLocator
    {
    }
}
