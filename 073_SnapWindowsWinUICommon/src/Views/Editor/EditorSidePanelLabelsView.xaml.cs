/*
 * Code-behind for the editor's side panel labels view: it builds its XAML, wraps the given view
 * model in a DataContextHandler and gives its grids to the shared base class.
 */
using System;
using Snap.Core.ViewModels.Editor;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor
{
    /// <summary>
    /// view that shows the labels of the side panel buttons
    /// </summary>
    public sealed partial class EditorSidePanelLabelsView
        : SidePanelLabelsViewBase
    {
        public EditorSidePanelLabelsView(EditorSidePanelLabelsViewModel viewModel, Action onDismissFinished)
            : base(onDismissFinished)
        {
            InitializeComponent();
            DataContextHandler = new DataContextHandler(this, viewModel);

            // InitializeComponent must run first, because it assigns RootGrid and VisualGrid.
            BaseRootGrid = RootGrid;
            BaseVisualGrid = VisualGrid;
        }

        /// <summary>
        /// The cast throws if DataContext holds another type, and yields null when DataContext is
        /// null.
        /// </summary>
        public EditorSidePanelLabelsViewModel ViewModel => (EditorSidePanelLabelsViewModel) DataContext;
    }
}
