/*
 * Shows the data tracking view model in a dialog whose frame hosts a main view. The constructor
 * sets the data context that the ViewModel property reads back. InitializeBindings navigates the
 * frame and keeps the created page, and Dispose disposes that page and steps the frame back.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media.Animation;
using MvvmCross.Commands;
using Snap.Core.ViewModels.DataTracking;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.DataTracking
{
    public sealed partial class DataTrackingFlyoutView : SnapDialog
    {
        #region Private Fields

        private DataTrackingFlyoutMainView _mainView;

        #endregion Private Fields

        #region Public Constructors

        public DataTrackingFlyoutView(DataTrackingFlyoutViewModel viewModel) : base(null)
        {
            InitializeComponent();
            DataContextHandler.DataContext = viewModel;
            
        }
        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// The cast throws if the data context holds any other type.
        /// </summary>
        public DataTrackingFlyoutViewModel ViewModel => (DataTrackingFlyoutViewModel)DataContextHandler.DataContext;

        #endregion Public Properties

        #region Protected Methods

        protected override void InitializeBindings()
        {
            // The main view model travels as the navigation parameter, and the page appears with
            // no transition animation.
            ContentFrame.Navigate(typeof(DataTrackingFlyoutMainView), ViewModel.MainViewModel, new SuppressNavigationTransitionInfo());
            // If the frame content is not this page type, the field stays null and Dispose skips
            // its cleanup.
            _mainView = ContentFrame.Content as DataTrackingFlyoutMainView;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _mainView != null)
            {
                _mainView.Dispose();
                // Clearing the field means a later Dispose call skips this block.
                _mainView = null;
                if (ContentFrame.CanGoBack)
                {
                    ContentFrame.GoBack();
                }
            }
        }

        #endregion Protected Methods
    }
}
