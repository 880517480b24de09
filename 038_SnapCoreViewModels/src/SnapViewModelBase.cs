using MvvmCross.ViewModels;

namespace Snap.Core.ViewModels
{
    /// <summary>
    /// Represents the base class of all Snap view models.
    /// </summary>
    public abstract class SnapViewModelBase : MvxViewModel
    {

    }
}
