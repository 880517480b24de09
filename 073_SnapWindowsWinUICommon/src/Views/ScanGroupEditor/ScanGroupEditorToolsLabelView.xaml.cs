/*
 * Sets up a side-panel label view over a tools label view model, handing its XAML grids and the
 * dismiss callback to the base class.
 */
#nullable enable
using System;
using Snap.Core.ViewModels.ScanGroupEditor;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.ScanGroupEditor;

#pragma warning disable CA1001 // Types that own disposable fields should be disposable
public sealed partial class ScanGroupEditorToolsLabelView : SidePanelLabelsViewBase
{
	public ScanGroupEditorToolsLabelView(
		ScanGroupEditorToolsLabelViewModel viewModel,
		Action onDismissFinished)
		: base(onDismissFinished)
	{
		// Must run first, because RootGrid and VisualGrid exist only once the XAML is loaded.
		InitializeComponent();
		DataContextHandler = new DataContextHandler(this, viewModel);

		BaseRootGrid = RootGrid;
		BaseVisualGrid = VisualGrid;
	}

	/// <summary>
	/// The cast throws if DataContext holds any other type.
	/// </summary>
	public ScanGroupEditorToolsLabelViewModel ViewModel => (ScanGroupEditorToolsLabelViewModel)DataContext;
}
#pragma warning restore CA1001 // Types that own disposable fields should be disposable
