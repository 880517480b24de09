/*
 * Shows a rendered page preview for the printing options and refreshes it whenever the view model
 * raises PreviewInvalidated. Every refresh goes through PendPreviewUpdateAsync. It cancels the
 * current cycle's token, waits for that cycle to finish, then starts a new cycle with a fresh
 * token; _previewUpdateCts and _updatePreviewTask hold that cycle. UpdatePreviewAsync prepares a
 * snapshot, then moves to the UI dispatcher to render a bitmap into PreviewImage, checking the
 * token between async steps.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Snap.Core.Ioc;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Editor.Page;
using Snap.Windows.WinUI.Common.Printing;
using Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser;

namespace Snap.Windows.WinUI.Common.Views.Editor.Page;

public sealed partial class PagePrintingOptionsView : WizardPageBase
{
    /// <summary>
    /// This is a direct cast, so a DataContext of another type throws InvalidCastException.
    /// </summary>
    public PagePrintingOptionsViewModel ViewModel => (PagePrintingOptionsViewModel)DataContext;

    private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<PagePrintingOptionsView>>();
    private CancellationTokenSource? _previewUpdateCts;
    private Task? _updatePreviewTask;

    public PagePrintingOptionsView()
    {
        this.InitializeComponent();
    }

    protected override void InitializeBindings()
    {
        base.InitializeBindings();

        // Removed again in UnconventionalDispose.
        ViewModel.PreviewInvalidated += OnPreviewInvalidated;

        // Fire off once
        PendPreviewUpdateAsync().FireAndForget(_logger);
    }

    protected override void UnconventionalDispose(bool disposing)
    {
        if (disposing)
        {
            if (ViewModel is not null)
            {
                ViewModel.PreviewInvalidated -= OnPreviewInvalidated;
            }

            // Cancelling lets an in-flight cycle skip its remaining UI work; the task itself is
            // not awaited here.
            _previewUpdateCts?.Cancel();
            _previewUpdateCts = null;
        }

        base.UnconventionalDispose(disposing);
    }

    private void OnPreviewInvalidated(object? sender, EventArgs e)
    {
        // Fire and forget wrapper
        PendPreviewUpdateAsync().FireAndForget(_logger);
    }

    /// <summary>
    /// Cancel pending updates, wait for all current updates to finish,
    /// and start up a new update cycle
    /// </summary>
    private async Task PendPreviewUpdateAsync()
    {
        // Cancel any pending updates
        _previewUpdateCts?.Cancel();

        // Wait for them to finish
        if (_updatePreviewTask is not null)
        {
            try
            {
                // Failures of the old cycle are logged rather than rethrown, so one failed render
                // does not stop later refreshes.
                await _updatePreviewTask;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Previous preview update failed");
            }
        }

        // Setup for new round
        _previewUpdateCts = new CancellationTokenSource();

        // Start it up
        _updatePreviewTask = UpdatePreviewAsync(_previewUpdateCts.Token);
    }

    private async Task UpdatePreviewAsync(CancellationToken cancellationToken)
    {
        await ViewModel.PreparePreviewSnapshotAsync();

        // PreparePreviewSnapshotAsync does not take the token, so cancellation is seen only after
        // it completes.
        if (cancellationToken.IsCancellationRequested)
        {
            return;
        }

        // Enqueue UI update
        var dq = DispatcherQueue;
        // The async lambda is cast to Func<Task> and invoked so its Task can go to FireAndForget
        // with the logger. The bool from TryEnqueue is ignored, so if queueing fails the image
        // stays unchanged.
        dq.TryEnqueue(
            DispatcherQueuePriority.Normal,
            () => ((Func<Task>)(async () =>
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                // Create new bitmap for given size
                if (ViewModel.PrintPageOwner is not WinUiPrintPageOwner owner)
                {
                    return;
                }

                var bitmap = await owner.CreateBitmapImageOfCurrentViewAsync(
                    PagePrintingOptionsViewModel.PreviewRenderWidth,
                    PagePrintingOptionsViewModel.PreviewRenderHeight
                );

                // Checked again after rendering so a superseded cycle never overwrites a newer
                // image.
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                PreviewImage.Source = bitmap;
            }))().FireAndForget(_logger)
        );
    }
}
