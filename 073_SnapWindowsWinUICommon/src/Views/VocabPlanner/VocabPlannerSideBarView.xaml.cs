/*
 * A sidebar grid hands its VocabPlannerSideBarViewModel, with itself, to a DataContextHandler, and
 * disposing releases that handler. HitTest tells a caller whether a pointer event lands on a
 * visible, hit-test-visible direct child rather than on empty grid area.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using Snap.Core.ViewModels.VocabPlanner;
using System;
using Windows.Foundation;

#nullable enable

namespace Snap.Windows.WinUI.Common.Views.VocabPlanner;

public sealed partial class VocabPlannerSideBarView : global::Microsoft.UI.Xaml.Controls.Grid, IDataContextHandlerOwner, IDisposable
{
    public static readonly string VocabPlannerSideBarEditButtonName = nameof(VocabPlannerSideBarEditButton);

    public VocabPlannerSideBarView(VocabPlannerSideBarViewModel viewModel)
    {
        this.InitializeComponent();
        DataContextHandler = new DataContextHandler(this, viewModel);
    }

    /// <summary>
    /// The cast throws if DataContext holds another type.
    /// </summary>
    public VocabPlannerSideBarViewModel ViewModel => (VocabPlannerSideBarViewModel)DataContext;

    public DataContextHandler DataContextHandler { get; }

    public void HandleNewDataContext()
    {
    }

    public void Dispose()
    {
        DataContextHandler?.Dispose();
    }

    public bool HitTest(PointerRoutedEventArgs e)
    {
        Point position = e.GetCurrentPoint(this).Position;
        // Only direct children are checked, from last to first, returning at the first match.
        for (int childIndex = global::Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChildrenCount(this) - 1; childIndex >= 0; childIndex--)
        {
            if (global::Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChild(this, childIndex) is FrameworkElement { IsHitTestVisible: true } frameworkElement && frameworkElement.Visibility != global::Microsoft.UI.Xaml.Visibility.Collapsed)
            {
                Point point = TransformToVisual(frameworkElement).TransformPoint(position);
                // Edges count as inside: for a 200 by 50 child, a point at (200, 50) hits, while
                // (200.5, 50) misses.
                if (!(point.X < 0.0) && !(point.Y < 0.0) && !(point.X > frameworkElement.ActualWidth) && !(point.Y > frameworkElement.ActualHeight))
                {
                    return true;
                }
            }
        }

        return false;
    }
}
