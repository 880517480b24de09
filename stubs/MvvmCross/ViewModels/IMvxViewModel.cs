// Replacement of MvvmCross written for this build from the program's calls.
namespace MvvmCross.ViewModels
{
    /// <summary>
    /// A view model, as the views and editors hold it.
    /// </summary>
    public interface IMvxViewModel
    {
    }
}
