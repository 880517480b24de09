/*
 * The CurrentPage setter turns each page info from the view model into Frame navigation, chosen by
 * NavigationType.
 */
using Microsoft.UI.Xaml.Navigation;
using Snap.Core.Common;
using Snap.Core.ViewModels.GuidedWalkthrough;
using Snap.Core.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Snap.Windows.WinUI.Common.Common;
using System.Runtime.CompilerServices;

namespace Snap.Windows.WinUI.Common.Views.GuidedWalkthrough
{
    public sealed partial class GuidedWalkthroughView
    {
        /// <summary>
        /// A cast, so a DataContext of another type throws, and a null DataContext gives null.
        /// </summary>
        public GuidedWalkthroughViewModel ViewModel => (GuidedWalkthroughViewModel)DataContext;

        private GuidedWalkthroughViewModel.GuidedWalkthroughPageInfo _currentPage;
        public GuidedWalkthroughViewModel.GuidedWalkthroughPageInfo CurrentPage
        {
            get => _currentPage;
            set
            {
                // New, or Forward with no forward history, creates a view for PageViewModel, while
                // Forward with history reuses the cached page. For example, after Back,
                // CanGoForward is true, so a Forward calls GoForward instead of building a new
                // view.
                if (((value.NavigationType is GuidedWalkthroughViewModel.NavigationType.New) ||
                    (value.NavigationType is GuidedWalkthroughViewModel.NavigationType.Forward && !CanGoForward)) &&
                    value.PageViewModel is not null)
                {
                    // The view type comes from the page view model, and GuidedWalkthroughPageView
                    // is used when no type is found.
                    var panelSnapViewType = PanelLoadingViewHelper.GetViewTypeFromViewModel(value.PageViewModel) ?? typeof(GuidedWalkthroughPageView);
                    // SuppressNavigationTransitionInfo turns off the page transition animation.
                    Navigate(panelSnapViewType, value.PageViewModel, new SuppressNavigationTransitionInfo());
                }
                else if (value.NavigationType is GuidedWalkthroughViewModel.NavigationType.Forward)
                {
                    GoForward();
                }
                else if (value.NavigationType is GuidedWalkthroughViewModel.NavigationType.Back)
                {
                    GoBack();
                }

                // New is a jump, so the history is dropped and the target page becomes the
                // first entry. This follows Navigate, which pushes the page it leaves.
                if (value.NavigationType == GuidedWalkthroughViewModel.NavigationType.New)
                {
                    BackStack.Clear();
                }

                // Stored after navigating, so the getter returns the last page that was applied.
                _currentPage = value;
            }
        }
    }
}
