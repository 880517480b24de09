/*
 * Shows the progress step of page printing. BeginPrinting starts the print service without
 * awaiting it, and the service reports PrintingState changes back through a callback. Each report
 * is handled on the main thread: the state is stored and mapped to an OperationState, and the
 * status and error texts are refreshed; a Canceled report also triggers the cancel callback.
 */
using System;
using System.Threading;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Printing;
using Snap.Core.Utilities;
using Microsoft.Extensions.Logging;

namespace Snap.Core.ViewModels.Editor.Page;

public class PagePrintingProgressViewModel : WizardOperationInProgressViewModel
{
    private readonly Action _onPrintCancelled;
    private readonly PagePrintingContext _pagePrintingContext;
    private PrintingState _printingState;

    private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<PagePrintingProgressViewModel>>();

    public PagePrintingProgressViewModel(PagePrintingContext pagePrintingContext, Action onPrintCancelled)
        : base(null, true)
    {
        _pagePrintingContext = pagePrintingContext;
        
        _onPrintCancelled = onPrintCancelled;
        // Starts out as PreparingPages and InProgress, with a progress text of 0 out of the
        // context's total page count.
        _printingState = PrintingState.PreparingPages;
        
        CurrentState = OperationState.InProgress;
        UpdateProgressText(0, _pagePrintingContext.TotalPrintPageCount);

        Localize();
    }

    public void BeginPrinting()
    {
        CurrentState = OperationState.InProgress;
        _cancellationTokenSource = new CancellationTokenSource();

        // Each call creates a new token source. The view model itself is passed to the service
        // along with the context, the state callback and the token.
        TaskExtensions.FireAndForget(
            CoreIoc.Provider.Resolve<IPagePrintingService>().PrintPagesAsync(
                _pagePrintingContext, 
                OnPrintingStateChanged,
                this,
                _cancellationTokenSource.Token),
            _logger);
    }

    protected override string GetInProgressText()
    {
        // Shows PreparingPrintPages only while pages are being prepared; every other state shows
        // PrintTaskSubmitting.
        return _printingState != PrintingState.PreparingPages
            ? Locale.Strings.PrintTaskSubmitting
            : Locale.Strings.PreparingPrintPages;
    }

    protected override string GetSuccessText()
    {
        return Locale.Strings.PrintTaskSubmitted;
    }

    protected override void UpdateErrorText()
    {
        ErrorText = _printingState == PrintingState.Failed || _printingState == PrintingState.Canceled
            ? Locale.Strings.PrintTaskFailed
            : String.Empty;
    }

    protected override void UpdateProgressText(long unitsReceived, long totalUnits)
    {
        // While Idle the text is empty; otherwise it looks like "3 / 10  (30%)", where the int
        // cast drops any fraction of the percentage.
        ProgressText = CurrentState == OperationState.Idle
            ? String.Empty
            : $"{unitsReceived} / {totalUnits}  ({(int)ProgressPercentage}%)";
    }

    protected override void OnCancelOrError(bool wasCancelled, Exception e)
    {
        // The state is set before the base call, so any text refreshed afterwards reports the
        // print task as failed, whether it was cancelled or it failed.
        _printingState = wasCancelled ? PrintingState.Canceled : PrintingState.Failed; 
         
        base.OnCancelOrError(wasCancelled, e);
    }

    private void OnPrintingStateChanged(PrintingState newPrintingState)
    {
        // Service callbacks can arrive off the UI thread. Marshalling keeps the state and text
        // updates on the main thread, and the cancel callback must be non-null when a Canceled
        // state arrives.
        InvokeOnMainThread(() =>
        {
            _printingState = newPrintingState;
            
            CurrentState = ToOperationState(_printingState);
            
            UpdateStatusText();
            UpdateErrorText();
            
            if (newPrintingState == PrintingState.Canceled)
            {
                _onPrintCancelled();
            }
        });
    }

    private static OperationState ToOperationState(PrintingState printingState)
    {
        switch (printingState)
        {
            case PrintingState.None:
            case PrintingState.Canceled:
            case PrintingState.Failed:
                return OperationState.Idle;
            case PrintingState.PreparingPages:
            case PrintingState.Previewing:
            case PrintingState.Submitting:
                return OperationState.InProgress;
            case PrintingState.Submitted:
            case PrintingState.Completed:
                return OperationState.Done;
        }
        
        // Any PrintingState not listed above maps to Idle as well.
        return OperationState.Idle;
    }
}
