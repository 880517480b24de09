// Replacement of MvvmCross written for this build from the program's calls.
namespace MvvmCross.Views
{
    /// <summary>
    /// A view that shows a view model.
    /// </summary>
    public interface IMvxView
    {
    }
}
