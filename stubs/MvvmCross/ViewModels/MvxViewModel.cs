// Replacement of MvvmCross written for this build from the program's calls.
namespace MvvmCross.ViewModels
{
    /// <summary>
    /// Base of the view models. The view lifecycle calls do nothing here; view models override the
    /// ones they need and their views call them.
    /// </summary>
    public abstract class MvxViewModel : MvxNotifyPropertyChanged, IMvxViewModel
    {
        public virtual void ViewAppearing()
        {
        }

        public virtual void ViewAppeared()
        {
        }

        public virtual void ViewDisappearing()
        {
        }
    }
}
