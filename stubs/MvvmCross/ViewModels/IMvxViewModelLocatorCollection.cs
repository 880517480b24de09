// Replacement of MvvmCross written for this build from the program's calls.
namespace MvvmCross.ViewModels
{
    /// <summary>
    /// Finds the locator that serves a request; null when none does.
    /// </summary>
    public interface IMvxViewModelLocatorCollection
    {
        IMvxViewModelLocator FindViewModelLocator(MvxViewModelRequest request);
    }
}
