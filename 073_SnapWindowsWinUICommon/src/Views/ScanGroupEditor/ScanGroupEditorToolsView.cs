/*
 * Hosts the scan group editor tools as a WinUI Grid. The constructor loads the XAML layout and
 * then creates a DataContextHandler that is given the view model. ViewModel casts the current
 * DataContext. HitTest reports whether a pointer lies over ShowLabelButton. Dispose releases the
 * handler.
 */
using Snap.Core.ViewModels.ScanGroupEditor;
using Snap.Windows.WinUI.Common.Views.Common;
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;
using Microsoft.UI.Xaml.Controls;

namespace Snap.Windows.WinUI.Common.Views.ScanGroupEditor
{
    public sealed partial class ScanGroupEditorToolsView : 
        global::Microsoft.UI.Xaml.Controls.Grid, 
        IDisposable,
        IDataContextHandlerOwner
    {
        public ScanGroupEditorToolsView(ScanGroupEditorToolsViewModel viewModel)
        {
            this.InitializeComponent();
            this.DataContextHandler = new DataContextHandler(this, viewModel);
        }

        /// <summary>
        /// The explicit cast throws if DataContext holds another type, and yields null when it is
        /// null.
        /// </summary>
        public ScanGroupEditorToolsViewModel ViewModel => (ScanGroupEditorToolsViewModel)this.DataContext;

        public DataContextHandler DataContextHandler { get; }

        public void HandleNewDataContext()
        {
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        public bool HitTest(PointerRoutedEventArgs e)
        {
            Point pt = e.GetCurrentPoint(this).Position;
            // Walks the direct children from last to first, but only ShowLabelButton can match,
            // and only when it is hit-test visible and not collapsed.
            for (int i = VisualTreeHelper.GetChildrenCount(this) - 1; i >= 0; i--)
            {
                if (VisualTreeHelper.GetChild(this, i) is FrameworkElement child)
                {
                    if (child.IsHitTestVisible && child.Visibility != Visibility.Collapsed && child == this.ShowLabelButton)
                    {
                        // Moves the pointer into the button's own coordinates; the bounds are
                        // inclusive, so a 40×40 button accepts the point (40, 40).
                        Point childPoint = this.TransformToVisual(child).TransformPoint(pt);
                        if (childPoint.X >= 0 && childPoint.Y >= 0 && childPoint.X <= child.ActualWidth && childPoint.Y <= child.ActualHeight)
                            return true;
                    }
                }
            }

            return false;
        }

        private void Dispose(bool disposing)
        {
            if (!disposing)
                return;

            this.DataContextHandler?.Dispose();
        }
    }
}
