/*
 * Connects a WinUI window to the Windows print system, with page count and page content coming
 * from the callback. RegisterForPrinting wires a PrintDocument's paginate, preview and add-pages
 * events plus the window's PrintTaskRequested, and ShowPrintUIAsync then opens the dialog. When a
 * task is requested, the callback names it, sets its options and is told about submission,
 * progress and the final state. Each page is built by putting the callback's element alone on the
 * shared print canvas and forcing layout, so the canvas holds one page at a time and a reset
 * clears it. RegisterForPrinting must run before InvalidatePrintPages, and UnregisterForPrinting
 * undoes it.
 */
using Microsoft.Extensions.Logging;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Printing;
using Snap.Core.Common;
using Snap.Core.Ioc;
using System;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Graphics.Printing;
using Windows.Graphics.Printing.OptionDetails;
using WinRT.Interop;
using PrintDocument = Microsoft.UI.Xaml.Printing.PrintDocument;
using PrintTaskOptions = Windows.Graphics.Printing.PrintTaskOptions;
using Visibility = Microsoft.UI.Xaml.Visibility;

namespace Snap.Windows.WinUI.Common.Printing;

public class WinUiPrintHelper
{

    /// <summary>
    /// Set by Paginate. Its ImageableRect is the area passed for every preview and printed page,
    /// and a change to it forces a new page count.
    /// </summary>
    protected PrintPageDescription _currentPageDescription;
    /// <summary>
    /// Zero means the count is not known yet, so Paginate asks the callback. If that call throws,
    /// the previous value is kept.
    /// </summary>
    protected uint _pageCount = 0;
    protected PrintDocument? _printDocument;
    protected IPrintDocumentSource? _printDocumentSource;
    /// <summary>
    /// Every use goes through ?., so a null logger only skips logging.
    /// </summary>
    protected readonly Microsoft.Extensions.Logging.ILogger? _logger = CoreIoc.Provider.Resolve<Microsoft.Extensions.Logging.ILogger<WinUiPrintHelper>>();

    public WinUiPrintHelper(DispatcherQueue uiThreadDispatcher,
        Window window, 
        Canvas printCanvas,
        IWinUiPrintCallback printCallback,
        CancellationToken cancellationToken)
    {
        _dispatcher = uiThreadDispatcher;
        _window = window;
        _printCanvas = printCanvas;
        _printCallback = printCallback;
        _cancellationToken = cancellationToken;
    }

    public virtual void RegisterForPrinting()
    {
        // _printDocumentSource is the source handed to each print task in PrintTaskRequested.
        _printDocument = new PrintDocument();
        _printDocumentSource = _printDocument.DocumentSource;
        _printDocument.Paginate += Paginate;
        _printDocument.GetPreviewPage += GetPrintPreviewPage;
        _printDocument.AddPages += AddPrintPages;
        // The print manager is looked up by window handle, and UnregisterForPrinting repeats the
        // lookup to detach the same handler.
        PrintManager printManager = PrintManagerInterop.GetForWindow(
            WindowNative.GetWindowHandle(_window));
        printManager.PrintTaskRequested += PrintTaskRequested;
    }

    public virtual void UnregisterForPrinting()
    {
        // Nothing is wired if RegisterForPrinting never ran.
        if (_printDocument == null) return;

        _printDocument.Paginate -= Paginate;
        _printDocument.GetPreviewPage -= GetPrintPreviewPage;
        _printDocument.AddPages -= AddPrintPages;

        PrintManager printManager = PrintManagerInterop.GetForWindow(
            WindowNative.GetWindowHandle(_window));

        printManager.PrintTaskRequested -= PrintTaskRequested;
        ResetPrintPages();
    }

    public async Task ShowPrintUIAsync()
    {
        try
        {
            // Failures to open the dialog are reported through the callback instead of being
            // thrown. A cancelled token turns a failure into Canceled.
            bool showPrintUI = await PrintManagerInterop.ShowPrintUIForWindowAsync(WindowNative.GetWindowHandle(_window));
        }
        catch (Exception e)
        {
            if (_cancellationToken.IsCancellationRequested)
                _printCallback.OnPrintingStateChanged(PrintingState.Canceled);
            else
                _printCallback.OnPrintingStateChanged(PrintingState.Failed);
        }
    }

    public Task InvalidatePrintPages()
    {
        // The returned task completes only after the queued reset and preview invalidation have
        // run on the UI thread.
        TaskCompletionSource tcs = new TaskCompletionSource(); 
        _dispatcher.TryEnqueue(() =>
        {
            ResetPrintPages();
            _printDocument.InvalidatePreview();
            tcs.TrySetResult();
        });
        
        return tcs.Task;
    }

    protected virtual void PrintTaskRequested(PrintManager sender, PrintTaskRequestedEventArgs e)
    {
        PrintTask? printTask = null;
        // The lambda runs later, when the system requests the document source. By then printTask
        // has been assigned, so the lambda can read its Options.
        printTask = e.Request.CreatePrintTask(
            _printCallback.GetPrintTaskName() ?? "TD Snap",
            sourceRequested =>
            {
                // The callback sets its options before the change listener is attached, so those
                // initial settings do not invalidate the preview.
                _printCallback.InitializePrintOptions(printTask.Options);
                PrintTaskOptionDetails.GetFromPrintTaskOptions(printTask.Options).OptionChanged += OnPrintTaskOptionsChanged;

                printTask.Submitting += (PrintTask s, object args) =>
                {
                    // Task events are posted to the dispatcher so the callback is notified on the
                    // UI thread.
                    _dispatcher.TryEnqueue(()=> {
                        _printCallback.OnPrintingStateChanged(PrintingState.Submitted);
                    });
                };
                printTask.Progressing += OnPrintTaskProgressing;
                printTask.Completed += (PrintTask s, PrintTaskCompletedEventArgs args) =>
                {
                    _dispatcher.TryEnqueue(() => {
                        ResetPrintPages();
                        // Cancellation through the token overrides the system result. For example,
                        // a job that ends Submitted after the token was cancelled is still
                        // reported as Canceled.
                        var state = _cancellationToken.IsCancellationRequested ? PrintingState.Canceled : ToPrintingState(args.Completion);
                        _printCallback.OnPrintingStateChanged(state);
                        if (args.Completion == PrintTaskCompletion.Failed)
                            _logger?.LogWarning("Print task failed");
                     });   
                };
                sourceRequested.SetSource(_printDocumentSource);
            }
        );
    }

    /// <summary>
    /// Pages placed by CreatePrintPageAsync stay on the canvas only until the next page is built or
    /// this reset runs.
    /// </summary>
    protected virtual void ResetPrintPages()
    {
        _printCanvas.Children.Clear();
    }

    protected virtual async Task<UIElement?> CreatePrintPageAsync(uint pageIndex, Rect rect)
    {
        var printPage = await _printCallback.GetPrintPageAsync(pageIndex, rect);
        if (printPage != null)
        {
            // Measure and layout are forced so the element is sized before the print document
            // receives it.
            _printCanvas.Children.Clear();
            _printCanvas.Children.Add(printPage);
            _printCanvas.InvalidateMeasure();
            _printCanvas.UpdateLayout();
        }

        return printPage;
    }

    protected virtual async void Paginate(object sender, PaginateEventArgs e)
    {
        // Only page 0's description is read, and its imageable rect is used for every page.
        PrintPageDescription newPageDescription = e.PrintTaskOptions.GetPageDescription(0);

        // Recounts on the first pagination or when the printable area changes, such as after a
        // paper or orientation change. Unchanged options reuse the cached count.
        if (_pageCount == 0 || !_currentPageDescription.ImageableRect.Equals(newPageDescription.ImageableRect))
        {
            ResetPrintPages();
            try
            {
                _pageCount = await _printCallback.GetPrintPageCountAsync(newPageDescription.PageSize);
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex,"Failed to retrieve print count");
            }
        }

        _currentPageDescription = newPageDescription;
        ((PrintDocument)sender).SetPreviewPageCount((int)_pageCount, PreviewPageCountType.Intermediate);
    }

    protected virtual async void GetPrintPreviewPage(object sender, GetPreviewPageEventArgs args)
    {
        try
        {
            // Preview page numbers start at 1 and the callback's indices start at 0, so preview
            // page 1 requests index 0.
            var printPage = await GetPrintPageAsync((uint)(args.PageNumber - 1), _currentPageDescription.ImageableRect);
            if (printPage != null)
                ((PrintDocument)sender).SetPreviewPage(args.PageNumber, printPage);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex,"Failed to create print preview page");
        }
    }

    protected async void AddPrintPages(object sender, AddPagesEventArgs args)
    {
        var printDoc = (PrintDocument)sender;
        // Pages are built one at a time in order. A null page is skipped, while cancellation or an
        // exception stops the loop and keeps the pages already added.
        for (uint pageNumber = 0; pageNumber < _pageCount; pageNumber++)
        {
            if (_cancellationToken.IsCancellationRequested)
                break;

            UIElement? printPage;
            try
            {
                printPage = await GetPrintPageAsync(pageNumber, _currentPageDescription.ImageableRect);
                if (printPage == null) continue;
                printDoc.AddPage(printPage);
            }
            catch (Exception e)
            {
                _logger?.LogError(e, "Failed to retrieve print page");
                break;
            }
        }

        // Runs however the loop ends, so the document is always told the page set is finished.
        printDoc.AddPagesComplete();
    }

    protected void OnPrintTaskProgressing(PrintTask sender, PrintTaskProgressingEventArgs args)
    {
        // Reports the system's page progress together with the count found by Paginate.
        _printCallback.OnPrintProgress(args.DocumentPageCount, _pageCount);
    }

    protected void OnPrintTaskOptionsChanged(PrintTaskOptionDetails sender, PrintTaskOptionChangedEventArgs args)
    {
        // Option changes come from the print dialog. Invalidating the preview on the UI thread
        // makes the document paginate and request preview pages again with the new options.
        _dispatcher.TryEnqueue(() =>
        {
            _printDocument.InvalidatePreview();
        });
    }

    private Task<UIElement?> GetPrintPageAsync(uint index, Rect printableArea)
    {
        return CreatePrintPageAsync(index, printableArea);
    }

    private static PrintingState ToPrintingState(PrintTaskCompletion printTaskCompletion)
    {
        // Any completion other than Canceled, Abandoned or Failed, such as Submitted, maps to
        // Completed.
        switch (printTaskCompletion)
        {
            default: return PrintingState.Completed;
            case PrintTaskCompletion.Canceled: return PrintingState.Canceled;
            case PrintTaskCompletion.Abandoned:
            case PrintTaskCompletion.Failed: return PrintingState.Failed;
        }
    }

    protected readonly CancellationToken _cancellationToken;
    protected readonly DispatcherQueue _dispatcher;
    protected readonly IWinUiPrintCallback _printCallback;
    protected readonly Canvas _printCanvas;
    protected readonly Window _window;
}
