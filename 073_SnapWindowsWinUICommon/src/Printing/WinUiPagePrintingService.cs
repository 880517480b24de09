/*
 * Prints Snap pages through the WinUI print system by rendering each requested page to a bitmap.
 * The service finds the first SnapView in the window's visual tree and uses it both as the host
 * for print-page owners and as the parent of a hidden canvas that the print helper needs.
 * PrintPagesAsync allows one SnapPagePrintTask at a time. The task registers with WinUiPrintHelper
 * when it is constructed. Its PrintAsync opens the print UI and returns a task that finishes only
 * when the helper reports a final state. Disposal removes the canvas and unregisters. In between,
 * the helper calls back into the task for options, the page count and each page.
 */
using Microsoft.Extensions.Logging;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Printing;
using Snap.Windows.WinUI.Common.Common;
using Snap.Windows.WinUI.Common.Views.Common;
using Snap.Windows.WinUI.Common.Views.Content;
using Briteza.DataStructures;
using Windows.Foundation;
using Windows.Graphics.Printing;

namespace Snap.Windows.WinUI.Common.Printing;

using System;
using System.Threading;
using System.Threading.Tasks;

public sealed class WinUiPagePrintingService : IPagePrintingService
{
	private readonly Panel _rootView;
	private SnapPagePrintTask? _currentPrintTask;

	public WinUiPagePrintingService(Window window)
	{
		// Depth-first search from the window content. The null-forgiving operator assumes a
		// SnapView is present when the service is built.
		_rootView = FindVisualChild<SnapView>(window.Content)!;
	}

	public void Dispose()
	{
		_currentPrintTask?.Dispose();
		_currentPrintTask = null;
	}

	/// <summary>
	/// The maximum value means no page count ever reaches the warning threshold.
	/// </summary>
	public uint PageCountWarningThreshold => uint.MaxValue;

	public ISnapPrintPageOwner CreateSnapPrintPageOwner(SnapPrintPageViewModel printPageViewModel)
	{
		return new WinUiPrintPageOwner(_rootView, printPageViewModel);
	}

	public async Task PrintPagesAsync(PagePrintingContext printingContext, Action<PrintingState> onPrintingStateChanged, IOperationProgressCallback progressCallback, CancellationToken cancellationToken)
	{
		// A second call while a task is running reports completion as cancelled, with an
		// InvalidOperationException, and prints nothing.
		if (_currentPrintTask != null)
		{
			progressCallback.OnOperationCompleted(wasCancelled: true, new InvalidOperationException("Cannot print while another print task is in progress"));
			return;
		}

		// Assigning inside the using lets the busy check above see the running task. The using
		// disposes the task once PrintAsync's task finishes.
		using (_currentPrintTask = new SnapPagePrintTask(_rootView, printingContext, onPrintingStateChanged, progressCallback, cancellationToken))
		{
			// Reported before the print UI is shown.
			onPrintingStateChanged(PrintingState.FilePrinting);
			await _currentPrintTask.PrintAsync();
		}

		_currentPrintTask = null;
	}

	public bool PrintingAvailable() => true;

	/// <summary>
	/// Pre-order depth-first: each child is tested before its own descendants, and an earlier
	/// sibling's whole subtree is searched before later siblings. Returns null when nothing
	/// matches.
	/// </summary>
	private static T? FindVisualChild<T>(DependencyObject? parent) where T : DependencyObject
	{
		var childrenCount = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChildrenCount(parent);
		for (var i = 0; i < childrenCount; i++)
		{
			var child = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChild(parent, i);
			if (child is T t)
			{
				return t;
			}
			var childItem = FindVisualChild<T>(child);
			if (childItem is not null)
			{
				return childItem;
			}
		}
		return default;
	}

	private class SnapPagePrintTask : IWinUiPrintCallback, IDisposable
	{
		private readonly Action<PrintingState> _onPrintingStateChanged;
		private readonly WinUiPrintHelper _printHelper;
		private readonly PagePrintingContext _printingContext;
		private readonly IOperationProgressCallback _progressCallback;
		private readonly Panel _rootView;
		private readonly ILogger<SnapPagePrintTask> _logger = CoreIoc.Provider.Resolve<ILogger<SnapPagePrintTask>>();
		private Canvas? _printCanvas;
		private TaskCompletionSource<bool>? _tcs;

		public SnapPagePrintTask(Panel rootView, PagePrintingContext printingContext, Action<PrintingState> onPrintingStateChanged, IOperationProgressCallback progressCallback, CancellationToken cancellationToken)
		{
			_rootView = rootView;
            // Opacity 0 keeps the canvas invisible while it sits in the live tree for the print
            // helper.
            _printCanvas = new Canvas()
			{
				Opacity = 0
			};
			_rootView.Children.Add(_printCanvas);
			_printingContext = printingContext;
			_onPrintingStateChanged = onPrintingStateChanged;
			_progressCallback = progressCallback;
			_printHelper = new WinUiPrintHelper(_rootView.DispatcherQueue, _rootView.GetParentWindow(), _printCanvas, this, cancellationToken);
			// Registration happens here, so the task can print only between construction and
			// cleanup.
			_printHelper.RegisterForPrinting();
		}

		public void Dispose()
		{
			CleanupAfterPrinting();
		}

		public string GetPrintTaskName() => Strings.SnapPagePrintingTaskName;

		public void InitializePrintOptions(PrintTaskOptions printOptions)
		{
			// Every job starts with landscape orientation.
			printOptions.Orientation = PrintOrientation.Landscape;
		}

		public Task<uint> GetPrintPageCountAsync(Size printPageSize)
		{
			// The page size is ignored; the count comes only from the printing context.
			return _printingContext.GetTotalPageCountAsync();
		}

		/// <summary>
		/// Fetches the page's metadata, prepares the shared page view model at the printable size,
		/// snapshots the owner's current view, and wraps the bitmap in a page sized to the
		/// printable area. Returns null if the metadata, owner or image is missing.
		/// </summary>
		public async Task<UIElement?> GetPrintPageAsync(uint pageIndex, Rect printableArea)
		{
			var printPageMetadata = await _printingContext.GetPageMetadataAsync(pageIndex);
			if (printPageMetadata == null)
			{
				return null;
			}
			// One view model serves every page, so this step must come before the snapshot to show
			// the requested page.
			_printingContext.SnapPrintPageViewModel.PreparePrintPageForSnapshot(printPageMetadata, new BritezaSize((float)printableArea.Width, (float)printableArea.Height));
			// The cast expects the owner to be a WinUiPrintPageOwner, as CreateSnapPrintPageOwner
			// returns.
			var printPageOwner = (WinUiPrintPageOwner?)_printingContext.SnapPrintPageOwner;
			if (printPageOwner == null)
			{
				return null;
			}
			var imageSource = await printPageOwner.CreateBitmapImageOfCurrentViewAsync(printableArea.Width, printableArea.Height);
			if (imageSource == null)
			{
				return null;
			}
			var pageWithImage = new PrintablePageWithImage();
			pageWithImage.SetPrintableAreaRect(printableArea);
			pageWithImage.SetImageSource(imageSource);
			return pageWithImage;
		}

		public void OnPrintProgress(uint pagesPrinted, uint totalPagesToPrint)
		{
			_progressCallback.OnProgressChanged(pagesPrinted, totalPagesToPrint);
		}

		public void OnPrintingStateChanged(PrintingState result)
		{
			// The print helper's last states, Completed, Canceled and Failed, end the task. Every
			// state is still forwarded afterwards.
			if (result is PrintingState.Completed or PrintingState.Canceled or PrintingState.Failed)
			{
				CleanupAfterPrinting();

				// Canceled reports cancellation with no exception, Failed reports a generic
				// exception, and Completed reports neither.
				_progressCallback.OnOperationCompleted(result == PrintingState.Canceled, result == PrintingState.Failed ? new Exception("Printing failed for unknown reason") : null);
                // Completing the source finishes PrintAsync's task, which ends the await in
                // PrintPagesAsync.
                _tcs!.SetResult(true);
			}

            _onPrintingStateChanged(result);
		}

		public Task PrintAsync()
		{
			_tcs = new TaskCompletionSource<bool>();
			// The print UI call is not awaited; its errors go to the logger, and completion comes
			// only through OnPrintingStateChanged.
			_printHelper.ShowPrintUIAsync().FireAndForget(_logger);
			return _tcs.Task;
		}

        private void CleanupAfterPrinting()
		{
            // Cleanup can run both on a final state and on Dispose; the null check removes the
            // canvas only once.
            if (_printCanvas != null)
            {
                _rootView.Children.Remove(_printCanvas);
                _printCanvas = null;
            }
			_printHelper.UnregisterForPrinting();
		}
	}
}
