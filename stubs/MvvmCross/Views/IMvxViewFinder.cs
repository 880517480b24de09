// Replacement of MvvmCross written for this build from the program's calls.
using System;

namespace MvvmCross.Views
{
    /// <summary>
    /// Finds the view type that shows a view model type.
    /// </summary>
    public interface IMvxViewFinder
    {
        Type GetViewType(Type viewModelType);
    }
}
