namespace Snap.Windows.WinUI.Common.Views.VocabPlanner;

using Core.ViewModels.VocabPlanner;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;

/// <summary>
/// The view of VocabPlannerPredictionView
/// </summary>
public sealed partial class VocabPlannerPredictionView : Grid, IDataContextHandlerOwner
{
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="viewModel">The viewModel</param>
    public VocabPlannerPredictionView(VocabPlannerPredictionViewModel viewModel)
    {
        this.InitializeComponent();
        this.DataContextHandler = new DataContextHandler(this, viewModel);
    }

    /// <summary>
    /// Gets the ViewModel
    /// </summary>
    public VocabPlannerPredictionViewModel ViewModel => (VocabPlannerPredictionViewModel)this.DataContext;

    /// <inheritdoc />
    public DataContextHandler DataContextHandler { get; }

    /// <inheritdoc />
    public void HandleNewDataContext()
    {
        /* Do nothing */
    }

    /// <summary>
    /// Checks whether the touch point is inside the prediction buttons context
    /// </summary>
    /// <param name="e">The event args, which contains information about the touch</param>
    /// <returns>True, if the touch position hits the control</returns>
    public bool HitTest(PointerRoutedEventArgs e)
    {
        // Position is taken relative to this grid, then mapped into each child's own space below.
        var point = e.GetCurrentPoint(this).Position;
        for (var i = VisualTreeHelper.GetChildrenCount(this) - 1; i >= 0; i--)
        {
            var child = VisualTreeHelper.GetChild(this, i) as FrameworkElement;
            // Collapsed children are skipped, so a column whose prediction is empty never counts
            // as a hit.
            if (child == null || child.IsHitTestVisible == false ||
                child.Visibility is Visibility.Collapsed)
            {
                continue;
            }

            // In child-local coordinates the child spans 0..ActualWidth by 0..ActualHeight; edge
            // points count as inside.
            var p = this.TransformToVisual(child).TransformPoint(point);
            if (p.X < 0 || p.Y < 0 || p.X > child.ActualWidth || p.Y > child.ActualHeight)
            {
                continue;
            }

            // Any one visible, hit-testable child containing the point is enough.
            return true;
        }

        return false;
    }
}
