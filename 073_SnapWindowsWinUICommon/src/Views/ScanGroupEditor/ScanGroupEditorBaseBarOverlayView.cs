using System;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Snap.Core.ViewModels.ScanGroupEditor;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.ScanGroupEditor;

/// <summary>
/// Covers the message bar or the toolbar while scan groups are edited: the bar is dimmed, says why
/// it cannot be chosen, and shows a lock on each of its cells.
/// </summary>
public sealed class ScanGroupEditorBaseBarOverlayView : Grid, IDisposable, IDataContextHandlerOwner
{
	/// <summary>
	/// The Lock glyph of the system icon font.
	/// </summary>
	private const string LockGlyph = "\uE72E";

	private readonly Canvas _lockCanvas = new();

	/// <summary>
	/// The overlay is made of plain elements, so the composition factory the page overlay uses is
	/// not needed here.
	/// </summary>
	public ScanGroupEditorBaseBarOverlayView(ScanGroupEditorBaseBarOverlayViewModel viewModel,
		ICompositionFactory composition)
	{
		Background = new SolidColorBrush(ScanGroupEditorColors.BarOverlayColor.ToWColor());
		Children.Add(_lockCanvas);
		Children.Add(new TextBlock
		{
			Text = viewModel.NonSelectableDescriptionText,
			Foreground = new SolidColorBrush(Colors.White),
			HorizontalAlignment = HorizontalAlignment.Center,
			VerticalAlignment = VerticalAlignment.Center,
			TextWrapping = TextWrapping.Wrap,
			TextAlignment = TextAlignment.Center,
		});
		SizeChanged += OnSizeChanged;
		DataContextHandler = new DataContextHandler(this, viewModel);
	}

	public ScanGroupEditorBaseBarOverlayViewModel ViewModel => (ScanGroupEditorBaseBarOverlayViewModel)DataContext;

	public DataContextHandler DataContextHandler { get; }

	public void HandleNewDataContext()
	{
		PlaceLocks();
	}

	public void Dispose()
	{
		SizeChanged -= OnSizeChanged;
		_lockCanvas.Children.Clear();
		DataContextHandler.Dispose();
	}

	private void OnSizeChanged(object sender, SizeChangedEventArgs e)
	{
		PlaceLocks();
	}

	/// <summary>
	/// The lock bounds follow the bar's layout, so they are placed again whenever the size changes.
	/// </summary>
	private void PlaceLocks()
	{
		_lockCanvas.Children.Clear();
		if (ViewModel == null)
			return;

		foreach (var gridPosition in ViewModel.GetLockGridPositions())
		{
			var bounds = ViewModel.LockBoundsForGridPosition(gridPosition);
			var lockIcon = new FontIcon
			{
				Glyph = LockGlyph,
				FontSize = Math.Max(1, Math.Min(bounds.Width, bounds.Height)),
				Foreground = new SolidColorBrush(Colors.White),
				Width = bounds.Width,
				Height = bounds.Height,
			};
			Canvas.SetLeft(lockIcon, bounds.Left);
			Canvas.SetTop(lockIcon, bounds.Top);
			_lockCanvas.Children.Add(lockIcon);
		}
	}
}
