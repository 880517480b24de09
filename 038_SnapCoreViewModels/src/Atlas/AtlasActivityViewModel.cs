/*
 * Hosts one Atlas activity on a page: it fetches the activity record, downloads the content when
 * needed, and replaces a progress display with a player once the content is local.
 * PageLoadCompleted binds the model's Activity to this view model and starts the fetch. Each new
 * Activity value picks a path by its state: start a download, wait for one already running, or
 * load at once. Download progress flows through a second binding into the shared AtlasFetchStatus,
 * which AtlasFetchStatusViewModel mirrors for display. Completion arrives through the library
 * service's ActivityDownloaded event, and every failure goes to HandleError, which reports it to
 * the caller and queues a localized notification.
 */
using System;
using System.Collections.Generic;
using Briteza.Access;

namespace Snap.Core.ViewModels.Atlas
{
  using System.Linq.Expressions;
  using System.Threading;
  using System.Threading.Tasks;
  using Snap.Core.Atlas;
  using Snap.Core.Atlas.Interfaces;
  using Snap.Core.Common;
  using Snap.Core.EntityModel.Atlas;
  using Snap.Core.Ioc;
  using Snap.Core.Locale;
  using Snap.Core.Services;
  using Snap.Core.Utilities;
  using Snap.Core.ViewModels.Content;
  using Microsoft.Extensions.Logging;

  public class AtlasActivityViewModel : SnapViewModelBase, IAccessibilityGroup, IAccessibilityItem, ILocalizable, IDisposable
  {
    private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<AtlasActivityViewModel>>();

    /// <summary>
    /// Shared by all instances and resolved lazily, on first use, through NotificationService.
    /// </summary>
    private static IUINotificationPublishingService _notificationService;

    #region Private Member Variables And Bindings

    #region Binding Descriptions

    /// <summary>
    /// Pairs Activity with the model's Activity; the context built from this in PageLoadCompleted
    /// is the only route in this class by which the private Activity setter receives values.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<AtlasActivityViewModel, AtlasActivityModel>
      AtlasActivityModelBindingDescription =
        new SimpleOneWayBindingDescription<AtlasActivityViewModel, AtlasActivityModel>
        {
          {vm => vm.Activity, m => m.Activity},
        };

    /// <summary>
    /// A context from this is built per activity in the Activity setter, so progress is read only
    /// from the activity currently shown.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<AtlasActivityViewModel, IAtlasLibraryActivity>
      AtlasLibraryActivityBindingDescription = new SimpleOneWayBindingDescription<AtlasActivityViewModel, IAtlasLibraryActivity>
      {
        // Propagate download progress.
        {vm => vm.ActivityDownloadPercent, m => m.DownloadPercent}
      };

    #endregion

    private readonly AtlasActivityModel _activityModel;

    private readonly BritezaColor _backgroundColorOverride;

    /// <summary>
    /// One status object shared with FetchStatusViewModel: the text key, mode and percent written
    /// here reach the display through that view model's binding.
    /// </summary>
    private readonly AtlasFetchStatus _fetchStatus;

    private readonly AtlasLibrary _atlasLibrary;

    private readonly Action<BritezaError> _onError;

    private readonly Action _onExitRequest;

    private readonly PageSetViewModel _pageSetViewModel;

    private IAtlasLibraryActivity _activity;

    private SimpleOneWayBindingContext<AtlasActivityViewModel, AtlasActivityModel> _atlasActivityModelBindingContext;

    private SimpleOneWayBindingContext<AtlasActivityViewModel, IAtlasLibraryActivity>
      _atlasLibraryActivityBindingContext;

    private BritezaColor _backgroundColor;

    /// <summary>
    /// Cancelled and disposed in Dispose(bool), which stops a pending download.
    /// </summary>
    private CancellationTokenSource _downloadCts;

    /// <summary>
    /// Created by DoFetchActivity before it awaits, so Dispose can cancel a fetch that is still
    /// running.
    /// </summary>
    private CancellationTokenSource _fetchCts;

    private IEnumerable<IAccessibilityItem> _additionalAccessibilityItems;

    #endregion

    #region Constructor

    public AtlasActivityViewModel(
      AtlasActivityModel activityModel,
      PageSetViewModel pageSetViewModel,
      Action onExitRequest,
      Action<BritezaError> onError,
      BritezaColor backgroundColorOverride = null)
    {
      this._activityModel = activityModel;
      this._pageSetViewModel = pageSetViewModel;

      this._onExitRequest = onExitRequest;
      this._onError = onError;

      this._backgroundColorOverride =
        backgroundColorOverride;
      this._fetchStatus = new AtlasFetchStatus();
      this._atlasLibrary = CoreIoc.Provider.Resolve<AtlasLibrary>();

      // Subscribed before any download can start and removed in Dispose(bool); the handler ignores
      // events for any activity other than the current one.
      this._activityModel.User.AtlasLibraryService.ActivityDownloaded += this.OnActivityDownloaded;

      // Created before UpdateBackgroundColor so that the BackgroundColor setter can pass the
      // initial color on to it; in the reverse order the status view would get no color until the
      // next change.
      this.FetchStatusViewModel =
        new AtlasFetchStatusViewModel(_fetchStatus, activityModel.LanguageModel.CultureInfo);
      this.UpdateBackgroundColor();
    }

    #endregion

    #region Properties

    private static IUINotificationPublishingService NotificationService =>
      _notificationService ?? (_notificationService = CoreIoc.Provider.Resolve<IUINotificationPublishingService>());

    public AtlasFetchStatusViewModel FetchStatusViewModel { get; private set; }

    public AtlasPlayerViewModel PlayerViewModel { get; private set; }

    public IAtlasLibraryActivity Activity
    {
      get => this._activity;
      private set
      {
        if (object.Equals(this._activity, value))
          return;

        // The old activity's progress binding is dropped and the player is cleared before the new
        // value is stored, so progress from a previous activity can't reach the shared status.
        this._atlasLibraryActivityBindingContext?.Dispose();
        this._atlasLibraryActivityBindingContext = null;

        this.PlayerViewModel = null;

        this._activity = value;
        this.RaisePropertyChanged(() => this.Activity);

        // A null activity leaves no binding and no player, only the cleared state.
        if (this._activity == null)
        {
          return;
        }

        this._atlasLibraryActivityBindingContext =
          new SimpleOneWayBindingContext<AtlasActivityViewModel, IAtlasLibraryActivity>(this,
            this._activity,
            AtlasLibraryActivityBindingDescription);

        // Example: a New activity shows a 0% determinate bar and starts a download;
        // DownloadInProgress shows the same bar and waits for ActivityDownloaded; Local loads at
        // once. Any other state sets up only the binding.
        switch (this._activity.State)
        {
          case AtlasLibraryActivityState.New:
            this._fetchStatus.SetDeterminateStatus("LoadingBoardmakerActivity", 0);
            this._downloadCts = new CancellationTokenSource();

            // Initiate the download.
            BritezaError downloadError = this._atlasLibrary.TryAtlasOperation(() =>
              this._activityModel.User.AtlasLibraryService.DownloadActivity(this._activity,
                this._downloadCts.Token));
            // Only an error raised while starting the download is handled here; the outcome of the
            // download itself comes back through OnActivityDownloaded.
            if (downloadError != null)
            {
              this.HandleError(downloadError);
            }

            break;
          case AtlasLibraryActivityState.DownloadInProgress:
            this._fetchStatus.SetDeterminateStatus("LoadingBoardmakerActivity", 0);
            break;
          case AtlasLibraryActivityState.Local:
            // Activity was downloaded prior to our arrival on the page.
            this.LoadActivity();
            break;
        }
      }
    }

    /// <summary>
    ///   Gets the download progress percentage.
    /// </summary>
    public int ActivityDownloadPercent
    {
      // There is no separate field: the percent lives in the shared status, so the display bar and
      // this property read the same value.
      get => this._fetchStatus.DeterminatePercent;
      private set
      {
        if (this.ActivityDownloadPercent == value)
          return;

        // Changes only the percent and keeps the status text and mode set by the Activity setter.
        // Example: progress of 40 stores 40, and the display picks it up through its binding.
        this._fetchStatus.SetDeterminatePercentage(value);
        this.RaisePropertyChanged(() => this.ActivityDownloadPercent);
      }
    }

    public BritezaColor BackgroundColor
    {
      get => this._backgroundColor;
      private set
      {
        if (Equals(this._backgroundColor, value))
          return;

        this._backgroundColor = value;
        this.RaisePropertyChanged(() => this.BackgroundColor);

        // FetchStatusViewModel is null once LoadActivity has shown the player, so after that a
        // color change is stored only here.
        if (this.FetchStatusViewModel != null)
        {
          this.FetchStatusViewModel.BackgroundColor = this._backgroundColor;
        }
      }
    }

    #endregion

    #region IAccessibilityGroup Implementation

    public void BuildAccessibilityModel(List<IAccessibilityItem> model, bool grouped)
    {
      // Nothing is added to the model until a player exists and reports Active. The additional
      // items are handed to the player first so that it can include them.
      if (this.PlayerViewModel?.AccessibilityState == AccessibilityState.Active)
      {
        PlayerViewModel.AdditionalAccessibilityItems = this.AdditionalAccessibilityItems;
        this.PlayerViewModel.BuildAccessibilityModel(model, grouped);
      }
    }

    public IEnumerable<IAccessibilityItem> AdditionalAccessibilityItems
    {
      get => this._additionalAccessibilityItems;
      set
      {
        if (object.Equals(this._additionalAccessibilityItems, value))
        {
          return;
        }

        this._additionalAccessibilityItems = value;
        this.RaisePropertyChanged(() => this.AdditionalAccessibilityItems);
      }
    }

    #endregion

    #region IAccessibilityItem Implementation

    /// <summary>
    /// This item has empty bounds, is always Active, finishes any cue at once by calling finished,
    /// and ignores highlights; its accessible content comes through BuildAccessibilityModel
    /// instead.
    /// </summary>
    public BritezaAccessRect AccessibilityBounds => new BritezaAccessRect();

    public AccessibilityState AccessibilityState => AccessibilityState.Active;

    public void PlayAccessibilityCue(AccessibilityCueOptions options, Action finished)
    {
      finished?.Invoke();
    }

    public void AccessibilityHighlight(HighlightInfo highlightInfo)
    {
    }

    #endregion

    #region Public Methods

    public void Dispose()
    {
      this.Dispose(true);
      System.GC.SuppressFinalize(this);
    }

    public virtual void Localize()
    {
      this.PlayerViewModel?.Localize();
      this.FetchStatusViewModel?.Localize();
    }

    public void RestartActivity()
    {
      this.PlayerViewModel?.RestartActivity();
    }

    /// <summary>
    /// The Activity binding is created here, so no download or player starts before this call.
    /// </summary>
    public void PageLoadCompleted()
    {
      this._atlasActivityModelBindingContext =
        new SimpleOneWayBindingContext<AtlasActivityViewModel, AtlasActivityModel>(this,
          this._activityModel, AtlasActivityModelBindingDescription);

      // Not awaited; exceptions are logged, while BritezaError results go through HandleError.
      this.DoFetchActivity().FireAndForget(this._logger);
    }

    #endregion

    #region Protected And Private Methods

    /// <summary>
    /// Unsubscribing first keeps OnActivityDownloaded from loading a player into a disposed object;
    /// cancelling both token sources then stops any fetch or download still running.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
      {
        this._activityModel.User.AtlasLibraryService.ActivityDownloaded -= this.OnActivityDownloaded;

        this._atlasActivityModelBindingContext?.Dispose();
        this._atlasActivityModelBindingContext = null;

        this._atlasLibraryActivityBindingContext?.Dispose();
        this._atlasLibraryActivityBindingContext = null;

        this._fetchCts?.Cancel();
        this._fetchCts?.Dispose();
        this._fetchCts = null;

        this._downloadCts?.Cancel();
        this._downloadCts?.Dispose();
        this._downloadCts = null;
      }
    }

    private async Task DoFetchActivity()
    {
      // Starts in indeterminate mode with the generic loading text, because no progress figure
      // exists before the activity record is known.
      this._fetchStatus.SetIndeterminateStatus("LoadingBoardmakerActivity");
      this._fetchCts = new CancellationTokenSource();
      // OnActivityFetchStateUpdated is passed as the progress callback, so the text can change
      // while the fetch runs.
      BritezaError fetchError = await this._activityModel.FetchActivity(this.OnActivityFetchStateUpdated, this._fetchCts.Token);
      if (fetchError != null)
      {
        this.HandleError(fetchError);
      }
    }

    private void OnActivityFetchStateUpdated(AtlasLibraryFetchState activityFetchStatus)
    {
      switch (activityFetchStatus)
      {
        // The one-time init fetch gets its own first-time message. Every other state shows the generic
        // loading text.
        case AtlasLibraryFetchState.PerformingOneTimeInit:
          this._fetchStatus.SetIndeterminateStatus("LoadingBoardmakerContentFirstTime");
          break;
        default:
          this._fetchStatus.SetIndeterminateStatus("LoadingBoardmakerActivity");
          break;
      }
    }

    private void OnActivityDownloaded(IAtlasLibraryActivity activity, BritezaError error, bool wasCancelled)
    {
      // Cancelled downloads end silently, and events for another activity, or events that arrive
      // when no activity is set, are ignored.
      if (wasCancelled || this._activity == null || this._activity.Id != activity.Id)
      {
        return;
      }

      if (error != null)
      {
        HandleError(error);
        return;
      }

      this.LoadActivity();
    }

    private void LoadActivity()
    {
      // A LocalUri that isn't a file path means the content isn't on disk yet; returning leaves
      // the status as it is until a later ActivityDownloaded call loads it.
      if (this._activity.LocalUri.IsFile == false)
      {
        // It isn't, let the download handle it again.
        return;
      }

      this._fetchStatus.SetIndeterminateStatus("LoadingBoardmakerActivity");

      AtlasPlayerViewModel playerViewModel = null;
      // Construction runs inside TryAtlasOperation so that its failures come back as a BritezaError.
      BritezaError error = this._atlasLibrary.TryAtlasOperation(() =>
      {
        // The player captures the current BackgroundColor and layout when it is created, and later
        // color changes don't reach it from here. A null page set, navigator or page passes null
        // on.
        playerViewModel = new AtlasPlayerViewModel(
          _activity,
          _pageSetViewModel?.PageSet?.User,
          this._activityModel.LanguageModel,
          _pageSetViewModel?.PageSet?.Navigator?.CurrentPage?.CurrentLayout,
          this.BackgroundColor,
          this._activityModel.UsesCachePlayer,
          this.OnExitRequest
        );
      });

      if (error != null)
      {
        HandleError(error);
        return;
      }

      // The swap happens only after construction succeeds, so the progress view stays on screen
      // when it fails.
      this.FetchStatusViewModel = null;
      this.PlayerViewModel = playerViewModel;
    }

    /// <summary>
    /// Adapts the player's exit callback, which passes the player, to the caller's parameterless
    /// action.
    /// </summary>
    private void OnExitRequest(AtlasPlayerViewModel viewModel)
    {
      this._onExitRequest?.Invoke();
    }

    /// <summary>
    /// Every error takes this path. The caller's callback records it, and then the message key is
    /// localized in the activity's language and queued as a notification.
    /// </summary>
    private void HandleError(BritezaError error)
    {
      // Record to landing page error properties.
      this._onError?.Invoke(error);

      // Present to the user.
      string text = Localizer.Instance.Localize(error.ErrorMessageKey, this._activityModel.LanguageModel.CultureInfo);
      NotificationService.QueueNotification(UINotification.Create(text));
    }

    private void UpdateBackgroundColor()
    {
      // The order of precedence is an explicit override, then the page set's background, then Ash.
      // Example: with no override and a page set that has a color, the page set's color is used.
      if (this._backgroundColorOverride != null)
      {
        this.BackgroundColor = this._backgroundColorOverride;
        return;
      }

      if (this._pageSetViewModel?.PageSet?.PageBackgroundColor != null)
      {
        this.BackgroundColor = this._pageSetViewModel.PageSet.PageBackgroundColor;
        return;
      }

      this.BackgroundColor = BritezaColors.Ash;
    }

    #endregion
  }
}
