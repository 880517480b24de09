/*
 * Runs a library folder page whose buttons are fetched on demand. The page waits until its page
 * set reports the Loading UI state, then fetches the folder once while a status view model shows
 * progress. If the fetch fails, navigation goes back and a localized notification is queued. If
 * the folder is empty, the status view stays and shows a message. Otherwise the status view is
 * removed. FetchComplete turns true after every outcome, and a private grid view model builds the
 * page's buttons as AtlasLibraryButtonViewModel.
 */
using Microsoft.Extensions.Logging;
using MvvmCross.ViewModels;
using Snap.Core.Atlas;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.EntityModel.Atlas;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Content;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Snap.Core.ViewModels.Atlas;

public class AtlasLibraryFolderPageViewModel : PageViewModel
{
    /// <summary>
    /// This is static and resolved lazily on first use, so all folder pages share one notification
    /// service.
    /// </summary>
    private static IUINotificationPublishingService _notificationService;
    private readonly AtlasFetchStatus _fetchStatus;
    private CancellationTokenSource _fetchCts;
    private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<AtlasLibraryFolderPageViewModel>>();

    public AtlasLibraryFolderPageViewModel(PageSetViewModel pageSetViewModel, Page page)
        : base(pageSetViewModel, page)
    {
        _fetchStatus = new();
        FetchStatusViewModel = new(_fetchStatus, AtlasLibraryFolderPage.LanguageModel.CultureInfo);
        // Copies the grid's background color onto the status view.
        FetchStatusViewModel.BackgroundColor = GridViewModel.BackgroundColor;

        pageSetViewModel.PageUiStateChanged += OnPageUiStateChanged;
    }

    private static IUINotificationPublishingService NotificationService =>
        _notificationService ??= CoreIoc.Provider.Resolve<IUINotificationPublishingService>();

    public AtlasLibraryFolderPage AtlasLibraryFolderPage => Page as AtlasLibraryFolderPage;

    protected override GridViewModel FactoryGridViewModel(PageSetViewModel pageSetViewModel, PageLayout pageLayout) =>
        new AtlasLibraryGridViewModel(PageSetViewModel, pageLayout);

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            PageSetViewModel.PageUiStateChanged -= OnPageUiStateChanged;

            // Cancels a fetch still running when the page is disposed, using the same source whose
            // token was passed to FetchFolderContents.
            _fetchCts?.Cancel();
            _fetchCts?.Dispose();
            _fetchCts = null;
        }

        base.Dispose(disposing);
    }

    private void OnPageUiStateChanged(PageUiState state, PageType pageType)
    {
        if (state != PageUiState.Loading)
            return;

        // Unsubscribing on the first Loading event means the fetch starts at most once per page,
        // even if Loading is reported again.
        PageSetViewModel.PageUiStateChanged -= OnPageUiStateChanged;

        DoFetchFolderContents().FireAndForget(_logger);
    }

    private async Task DoFetchFolderContents()
    {
        _fetchStatus.SetIndeterminateStatus("LoadingBoardmakerFolder");

        // Allow the UI to latch onto the status update
        await Task.Yield();

        var closeStatusAfterFetch = true;

        _fetchCts = new();
        var result = await AtlasLibraryFolderPage.FetchFolderContents(OnFolderFetchStateUpdated, _fetchCts.Token);
        // A non-null result carries an error message key, and null means the fetch succeeded.
        if (result is not null)
        {
            // Remove the current page from history for this nav set so we don't end up in the same spot
            Page.PageSet.Navigator.GoBack();

            var message = Localizer.Instance.Localize(result.ErrorMessageKey, Page.LanguageModel.CultureInfo);

            NotificationService.QueueNotification(UINotification.Create(message));
        }
        else if (!Page.Buttons.Any())
        {
            _fetchStatus.SetTextualStatus("EmptyFolderMessage");
            // Keeps the status view model alive so the empty-folder text stays visible.
            closeStatusAfterFetch = false;
        }

        FetchComplete = true;

        if (closeStatusAfterFetch)
            FetchStatusViewModel = null;
    }

    private void OnFolderFetchStateUpdated(AtlasLibraryFetchState activityFetchStatus)
    {
        switch (activityFetchStatus)
        {
            // The one-time initialization state gets its own message. Every other state reuses the
            // normal folder-loading text.
            case AtlasLibraryFetchState.PerformingOneTimeInit:
                _fetchStatus.SetIndeterminateStatus("LoadingBoardmakerContentFirstTime");
                break;

            default:
                _fetchStatus.SetIndeterminateStatus("LoadingBoardmakerFolder");
                break;
        }
    }

    public AtlasFetchStatusViewModel FetchStatusViewModel { get => fetchStatusViewModel; private set => SetProperty(ref fetchStatusViewModel, value); }

    private AtlasFetchStatusViewModel fetchStatusViewModel;

    public bool FetchComplete { get => fetchComplete; private set => SetProperty(ref fetchComplete, value); }

    private bool fetchComplete;

    private class AtlasLibraryGridViewModel : GridViewModel
    {
        public AtlasLibraryGridViewModel(PageSetViewModel pageSetViewModel, PageLayout pageLayout)
            : base(pageSetViewModel, pageLayout) { }

        protected override IElementViewModel FactoryElementViewModel(GridElementViewModel parent, IElement model)
        {
            // Each element that converts to a Button becomes an Atlas library button, and other
            // elements fall back to the base factory.
            if (model.TryGetAs(out Button button))
                return new AtlasLibraryButtonViewModel(parent, button);

            return base.FactoryElementViewModel(parent, model);
        }
    }
}
