using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;

namespace Snap.Windows.WinUI.Common.Views.Common
{
    /// <summary>
    /// Snap ListViewItem Presenter.
    /// </summary>
    public class SnapListViewItemPresenter : ListViewItemPresenter, IDisposable
    {
        #region Constructor, Destructor

        ///<summary>
        /// Snap ListViewItem Presenter constructor.
        ///</summary>
        public SnapListViewItemPresenter()
        {
            // Loaded can fire again when the presenter re-enters the tree, and each time the
            // margin is reset.
            base.Loaded += OnLoaded;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Disposing only unsubscribes, so a later Loaded no longer resets the margin.
            base.Loaded -= OnLoaded;
        }

        #endregion


        #region Event Handlers

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Set the Margin on the child Border to 0
            var borderControl = this.FindChild<Border>();
            // When no Border child is found, the margin is left as it is.
            if (borderControl != null)
            {
                borderControl.Margin = new Thickness(0);
            }
        }
        #endregion
    }
}
