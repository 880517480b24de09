/*
 * Printing service contract that reports whether printing is available and the page count at which
 * to warn. It builds a print page owner for a print page view model and prints pages
 * asynchronously, reporting state changes and progress with optional cancellation.
 */
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Services;
using Snap.Core.ViewModels;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Snap.Core.ViewModels.Printing
{
    public interface IPagePrintingService
    {
        uint PageCountWarningThreshold { get; }

        ISnapPrintPageOwner CreateSnapPrintPageOwner(SnapPrintPageViewModel printPageViewModel);

        Task PrintPagesAsync(
            PagePrintingContext printingContext,
            Action<PrintingState> onPrintingStatechanged,
            IOperationProgressCallback progressCallback,
            CancellationToken cancellationToken = default);

        bool PrintingAvailable();
    }
}
