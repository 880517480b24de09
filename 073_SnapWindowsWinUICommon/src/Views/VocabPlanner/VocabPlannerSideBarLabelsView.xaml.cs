/*
 * Builds the vocab planner labels side panel from XAML, attaches the given view model through a
 * DataContextHandler, and passes the dismissal callback and its named grids to the shared side
 * panel base.
 */
using Microsoft.UI.Xaml.Controls;
using MvvmCross;
using Snap.Core.ViewModels;
using Snap.Core.ViewModels.VocabPlanner;
using Snap.Windows.WinUI.Common.Views.Common;
using System;

namespace Snap.Windows.WinUI.Common.Views.VocabPlanner;

public sealed partial class VocabPlannerSideBarLabelsView : SidePanelLabelsViewBase
{
    public VocabPlannerSideBarLabelsView(VocabPlannerSideBarLabelsViewModel viewModel, Action onDismissFinished)
        : base(onDismissFinished)
    {
        InitializeComponent();
        DataContextHandler = new DataContextHandler((IDataContextHandlerOwner)this, viewModel);

        // Runs after InitializeComponent, because the named XAML grids are null until then.
        BaseRootGrid = RootGrid;
        BaseVisualGrid = VisualGrid;
    }

    /// <summary>
    /// The cast yields null when DataContext is null and throws if it holds another type.
    /// </summary>
    public VocabPlannerSideBarLabelsViewModel ViewModel => (VocabPlannerSideBarLabelsViewModel)DataContext;
}
