/*
 * Runs a dialog that plays the YouTube videos attached to page buttons. It lets the user step to
 * the previous or next video, play or pause, skip 30 seconds either way, and pause or start the
 * access method. The constructor finds the tapped button's video command, then searches that
 * button's command list and the neighbouring buttons in the page layout for the previous and next
 * videos, and builds an embed URI. The player's web view reports readiness, state, play time and
 * navigation back through the delegate methods. Play positions are kept in a process-wide
 * dictionary of resume times keyed by video ID, and bursts of player state changes are debounced
 * into one refresh of button images and command availability. Dispose must run to drop the user,
 * connection-service and debounce hooks.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Content;
using Snap.Core.ViewModels.Utilities;
using Briteza.Access;
using Briteza.DataStructures;
using Snap.Core.Services.Impl;
using Snap.Core.MixPanel;
using Snap.Core.Commands;
using System.Collections.ObjectModel;

namespace Snap.Core.ViewModels.Common
{
    public class YouTubeVideoPlayerDialogViewModel : AccessibleDialogViewModelBase, IYouTubePlayerDelegate, ILocalizable, IDisposable
    {
        #region ButtonInfo

        /// <summary>
        /// Pairs a button with one of its video commands, so the dialog knows where each video sits
        /// in the page layout when it steps to a neighbour.
        /// </summary>
        private class VideoInfo
        {
            /// <summary>
            /// Parameterless construction is blocked, so every instance comes from the two-argument
            /// constructor with both values given.
            /// </summary>
            private VideoInfo()
            {
            }

            public VideoInfo(Button button, PlayYouTubeVideo playYouTubeVideoCommand)
            {
                Button = button;
                PlayYouTubeVideoCommand = playYouTubeVideoCommand;
            }

            public Button Button { get; }
            public PlayYouTubeVideo PlayYouTubeVideoCommand { get; }
        }

        /// <summary>
        /// Used only for the access-method toggle button; it reports PauseAccessible as true, while
        /// the other five buttons keep the base class value.
        /// </summary>
        private class PauseButtonViewModel : AccessibilitySelectableViewModel
        {
            public override bool PauseAccessible => true;
        }

        #endregion

        #region Constants

        private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<YouTubeVideoPlayerDialogViewModel>>();
        private readonly IPlatformAppLauncher _appLauncher = CoreIoc.Provider.Resolve<IPlatformAppLauncher>();
        /// <summary>
        /// Image keys like this one are resolved through _resourceService, either in the
        /// constructor or when button states refresh.
        /// </summary>
        private readonly string _closeImageKey = "close_youtube.emf";
        private readonly string _jumpForwardImageKey = "fast_forward.emf";
        private readonly IMixPanelService _mixPanelService = CoreIoc.Provider.Resolve<IMixPanelService>();
        private readonly string _nextImageKey = "next_youtube.emf";
        private readonly string _noInternetImageKey = "no_internet.emf";
        /// <summary>
        /// Loaded in place of the video whenever the connection is down, so the web view drops the
        /// video page.
        /// </summary>
        private readonly string _noInternetUri = "about:blank";
        private readonly string _pauseAccessImageKey = "pause_access.emf";
        private readonly string _pauseGazeImageKey = "pause_gaze.emf";
        private readonly string _pauseImageKey = "pause_youtube.emf";
        private readonly string _playAccessImageKey = "play_access.emf";
        private readonly string _playGazeImageKey = "play_gaze.emf";
        private readonly string _playImageKey = "play_youtube.emf";
        private readonly string _previousButtonImageKey = "previous_youtube.emf";
        private readonly string _rewindImageKey = "rewind_back.emf";
        private readonly IWebConnectionStatusService _webConnectionStatusService = CoreIoc.Provider.Resolve<IWebConnectionStatusService>();
        /// <summary>
        /// Seconds moved by each jump; the jump buttons turn off once this many seconds or fewer
        /// remain on that side of the play window.
        /// </summary>
        private const int _skipSecondsAmount = 30;
        /// <summary>
        /// Twelve hours in seconds (43,200); a reported duration at or above this marks the video
        /// as live in UpdateTimeline.
        /// </summary>
        private const int _maxVideoLength = 12 * 60 * 60;
        /// <summary>
        /// Static, so resume positions outlive the dialog and are shared by every instance in the
        /// process; keys are video IDs, values are play times.
        /// </summary>
        private static readonly Dictionary<string, int> _videoTimes = new Dictionary<string, int>();

        #endregion
        #region Private Fields

        private readonly IDisposable _accessMethodChangedSubscription;
        private readonly IDisposable _accessMethodStateChangedSubscription;
        /// <summary>
        /// Holds the pending debounce wait; Debounce replaces it on each call and Dispose cancels
        /// it.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private VideoInfo _currentVideoInfo;
        private int _currentVideoPosition;
        private bool _hasInternetConnection;
        private VideoInfo _nextVideoInfo;
        private YouTubePlayerState _playerState;
        private VideoInfo _previousVideoInfo;
        /// <summary>
        /// Set when ModeChangeStarted has been sent for a burst of player states; only the
        /// debounced refresh clears it.
        /// </summary>
        private bool _screenChangeInProgress;
        /// <summary>
        /// URI for the current video, kept while offline so the video can be put back when the
        /// connection returns.
        /// </summary>
        private string _tempUri;
        /// <summary>
        /// Set once the play position leaves the command's start/end window; after that, the jump
        /// limits use the whole timeline instead of the window.
        /// </summary>
        private bool _userChangedTimelineBeyondBounds;
        private string _videoId;
        /// <summary>
        /// Blocks previous/next while a video switch and its one-second hold are in progress.
        /// </summary>
        private bool _waitingForVideoChange;
        /// <summary>
        /// Analytics state filled in through the out parameter when the player opens and reported
        /// again in Dispose.
        /// </summary>
        private MixPanelYoutubeState _mixPanelState;
        private string _videoUri;
        private string _timelineText;
        private string _noConnectionLabel;
        private string _liveVideoLabel;
        private IBritezaImage _noInternetImage;
        private bool _isLiveVideo;
        private JavaScriptEvaluator _javaScriptEvaluator;
        private bool _accessMethodPauseButtonEnabled;
        private bool _accessMethodPauseButtonVisible;
        private int _timelineMin;
        private int _timelineMax;

        #endregion

        #region Public Properties
        /// <summary>
        /// Set only by SetCurrentVideo and IsWebConnectionAvailable; the view loads whatever page
        /// this names.
        /// </summary>
        public string VideoUri
        {
            get => _videoUri;
            private set
            {
                if (string.Equals(_videoUri, value, StringComparison.Ordinal))
                {
                    return;
                }

                _videoUri = value;
                RaisePropertyChanged(nameof(VideoUri));
            }
        }

        public string TimelineText
        {
            get => _timelineText;
            private set
            {
                if (string.Equals(_timelineText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _timelineText = value;
                RaisePropertyChanged(nameof(TimelineText));
            }
        }

        public string NoConnectionLabel
        {
            get => _noConnectionLabel;
            private set
            {
                if (string.Equals(_noConnectionLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _noConnectionLabel = value;
                RaisePropertyChanged(nameof(NoConnectionLabel));
            }
        }

        public string LiveVideoLabel
        {
            get => _liveVideoLabel;
            private set
            {
                if (string.Equals(_liveVideoLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _liveVideoLabel = value;
                RaisePropertyChanged(nameof(LiveVideoLabel));
            }
        }

        public IBritezaImage NoInternetImage
        {
            get => _noInternetImage;
            private set
            {
                if (Equals(_noInternetImage, value))
                {
                    return;
                }

                _noInternetImage = value;
                RaisePropertyChanged(nameof(NoInternetImage));
            }
        }

        /// <summary>
        /// Also raises ShowTimeline and ShowLiveVideoLabel, because both are computed from this
        /// value.
        /// </summary>
        public bool IsLiveVideo
        {
            get => _isLiveVideo;
            private set
            {
                if (_isLiveVideo == value)
                {
                    return;
                }

                _isLiveVideo = value;
                RaisePropertyChanged(nameof(ShowTimeline));
                RaisePropertyChanged(nameof(ShowLiveVideoLabel));
                RaisePropertyChanged(nameof(IsLiveVideo));
            }
        }

        public PageSetViewModel PageSetViewModel { get; }

        /// <summary>
        /// Set by the view; every play, pause, jump, seek and duration call to YouTubeHelper passes
        /// this evaluator along to run script in the player.
        /// </summary>
        public JavaScriptEvaluator JavaScriptEvaluator
        {
            get => _javaScriptEvaluator;
            set
            {
                if (Equals(_javaScriptEvaluator, value))
                {
                    return;
                }

                _javaScriptEvaluator = value;
                RaisePropertyChanged(nameof(JavaScriptEvaluator));
            }
        }
        public BritezaColor ButtonBackgroundColor { get; } = BritezaColors.Frost;

        public AccessibilitySelectableViewModel PreviousVideoButtonViewModel { get; }
        public AccessibilitySelectableViewModel AccessMethodButtonViewModel { get; }
        public AccessibilitySelectableViewModel JumpBackButtonViewModel { get; }
        public AccessibilitySelectableViewModel PlayPauseButtonViewModel { get; }
        public AccessibilitySelectableViewModel JumpForwardButtonViewModel { get; }
        public AccessibilitySelectableViewModel NextVideoButtonViewModel { get; }

        public bool AccessMethodPauseButtonEnabled
        {
            get => _accessMethodPauseButtonEnabled;
            private set
            {
                if (_accessMethodPauseButtonEnabled == value)
                {
                    return;
                }

                _accessMethodPauseButtonEnabled = value;
                RaisePropertyChanged(nameof(AccessMethodPauseButtonEnabled));
            }
        }

        public bool AccessMethodPauseButtonVisible
        {
            get => _accessMethodPauseButtonVisible;
            private set
            {
                if (_accessMethodPauseButtonVisible == value)
                {
                    return;
                }

                _accessMethodPauseButtonVisible = value;
                RaisePropertyChanged(nameof(AccessMethodPauseButtonVisible));
            }
        }

        /// <summary>
        /// Together with ShowLiveVideoLabel: online recorded videos show the timeline, online live
        /// videos show the label, and offline shows neither.
        /// </summary>
        public bool ShowTimeline => IsWebConnectionAvailable && !IsLiveVideo;

        public bool ShowLiveVideoLabel => IsWebConnectionAvailable && IsLiveVideo;

        /// <summary>
        /// VideoStartTime is raised too, because it falls back to TimelineMin once the user has
        /// moved outside the command's window.
        /// </summary>
        public int TimelineMin
        {
            get => _timelineMin;
            private set
            {
                if (_timelineMin == value)
                {
                    return;
                }

                _timelineMin = value;
                RaisePropertyChanged(nameof(VideoStartTime));
                RaisePropertyChanged(nameof(TimelineMin));
            }
        }

        /// <summary>
        /// VideoEndTime is raised too, because it can fall back to TimelineMax.
        /// </summary>
        public int TimelineMax
        {
            get => _timelineMax;
            private set
            {
                if (_timelineMax == value)
                {
                    return;
                }

                _timelineMax = value;
                RaisePropertyChanged(nameof(VideoEndTime));
                RaisePropertyChanged(nameof(TimelineMax));
            }
        }

        /// <summary>
        /// Backed by _currentVideoPosition and fed from UpdateTimeline on every play-time report;
        /// each accepted change re-evaluates both jump buttons, because their limits depend on the
        /// position.
        /// </summary>
        public int TimelineCurrent
        {
            get => _currentVideoPosition;
            private set
            {
                if (_currentVideoPosition == value)
                {
                    return;
                }

                if (Math.Abs(value - _currentVideoPosition) <= 0.1)
                {
                    return;
                }

                _currentVideoPosition = value;
                RaisePropertyChanged(nameof(TimelineCurrent));

                // Example with command StartTime 60 and EndTime 120: position 30 or 150 sets the
                // flag. With EndTime 0 there is no end limit, so only positions before StartTime
                // count. The flag stays set until Ended-state replay clears it.
                if (_userChangedTimelineBeyondBounds == false &&
                    (value < _currentVideoInfo?.PlayYouTubeVideoCommand?.StartTime ||
                     _currentVideoInfo?.PlayYouTubeVideoCommand?.EndTime != 0 &&
                     value > _currentVideoInfo?.PlayYouTubeVideoCommand?.EndTime))
                {
                    _userChangedTimelineBeyondBounds = true;
                }

                JumpBackButtonViewModel.SingleTappedCommand.RaiseCanExecuteChanged();
                JumpForwardButtonViewModel.SingleTappedCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Written by the constructor and the connection-status event; a change reloads the page
        /// and re-checks the buttons that need the network.
        /// </summary>
        public bool IsWebConnectionAvailable
        {
            get => _hasInternetConnection;
            set
            {
                if (_hasInternetConnection == value)
                {
                    return;
                }

                _hasInternetConnection = value;
                RaisePropertyChanged(nameof(ShowTimeline));
                RaisePropertyChanged(nameof(ShowLiveVideoLabel));
                RaisePropertyChanged(nameof(IsWebConnectionAvailable));

                // On reconnect this reloads _tempUri, which holds the start time worked out in
                // SetCurrentVideo, not the position reached before the drop.
                VideoUri = _hasInternetConnection ? _tempUri : _noInternetUri;

                PlayPauseButtonViewModel.SingleTappedCommand?.RaiseCanExecuteChanged();
                JumpForwardButtonViewModel.SingleTappedCommand?.RaiseCanExecuteChanged();
                JumpBackButtonViewModel.SingleTappedCommand?.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Private, but it raises change notification and re-checks previous/next, whose CanExecute
        /// read this flag.
        /// </summary>
        private bool WaitingForVideoChange
        {
            get => _waitingForVideoChange;
            set
            {
                if (_waitingForVideoChange == value)
                {
                    return;
                }

                _waitingForVideoChange = value;
                RaisePropertyChanged(nameof(WaitingForVideoChange));
                
                PreviousVideoButtonViewModel.SingleTappedCommand.RaiseCanExecuteChanged();
                NextVideoButtonViewModel.SingleTappedCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// End of the play window used by the jump-forward check. EndTime 120 gives 120, EndTime 0
        /// gives TimelineMax, and with no current video the null comparison also falls through to
        /// TimelineMax. Once the flag is set, the whole timeline applies.
        /// </summary>
        private int VideoEndTime
        {
            get
            {
                if (_userChangedTimelineBeyondBounds)
                {
                    return TimelineMax;
                }
                else
                {
                    return _currentVideoInfo?.PlayYouTubeVideoCommand.EndTime != 0 ? _currentVideoInfo?.PlayYouTubeVideoCommand.EndTime ?? TimelineMax : TimelineMax;
                }
            }
        }

        /// <summary>
        /// Start of the play window used by the jump-back check and by replay: the command's
        /// StartTime, 0 with no current video, or TimelineMin once the user has gone outside the
        /// window.
        /// </summary>
        private int VideoStartTime
        {
            get
            {
                if (_userChangedTimelineBeyondBounds)
                {
                    return TimelineMin;
                }
                else
                {
                    return _currentVideoInfo?.PlayYouTubeVideoCommand.StartTime ?? 0;
                }
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Buttons are built and wired before the access-method subscriptions and
        /// UpdateAccessMethodState, which touch AccessMethodButtonViewModel's command. Neighbour
        /// videos are found before SetCurrentVideo builds the URI.
        /// </summary>
        public YouTubeVideoPlayerDialogViewModel(
            PageSetViewModel pageSetViewModel,
            Button button,
            Action<ModalResult> resultAction) : base(pageSetViewModel.PageSet, resultAction)
        {
            PageSetViewModel = pageSetViewModel;

            PreviousVideoButtonViewModel = new AccessibilitySelectableViewModel();
            JumpBackButtonViewModel = new AccessibilitySelectableViewModel();
            PlayPauseButtonViewModel = new AccessibilitySelectableViewModel();
            JumpForwardButtonViewModel = new AccessibilitySelectableViewModel();
            NextVideoButtonViewModel = new AccessibilitySelectableViewModel();
            AccessMethodButtonViewModel = new PauseButtonViewModel();

            SetupAccessibleButton(PreviousVideoButtonViewModel, _previousButtonImageKey,
                "PreviousVideoCue",
                new BritezaCommand(OnPreviousVideoButtonSelected, PreviousVideoButtonCanExecute));
            SetupAccessibleButton(JumpBackButtonViewModel, _rewindImageKey,
                "SkipBackCue", new BritezaCommand(OnJumpBackButtonSelected, JumpBackButtonCanExecute));
            SetupAccessibleButton(PlayPauseButtonViewModel, _playImageKey,
                "PlayVideoCue", new BritezaCommand(OnPlayPauseButtonSelected, PlayPauseButtonCanExecute));
            SetupAccessibleButton(NextVideoButtonViewModel, _nextImageKey,
                "NextVideoCue", new BritezaCommand(OnNextVideoButtonSelected, NextVideoButtonCanExecute));
            SetupAccessibleButton(JumpForwardButtonViewModel, _jumpForwardImageKey,
                "SkipForwardCue",
                new BritezaCommand(OnJumpForwardButtonSelected, JumpForwardButtonCanExecute));
            SetupAccessibleButton(AccessMethodButtonViewModel, _playAccessImageKey,
                "StartAccess", new BritezaCommand(OnAccessMethodButtonSelected, AccessMethodButtonCanExecute));
            ExitButtonData.Image = _resourceService.GetImage(_closeImageKey);
            NoInternetImage = _resourceService.GetImage(_noInternetImageKey);

            _accessMethodChangedSubscription =
                PageSetViewModel.PageSet.User.SafeWeakSubscribe<AccessMethodType>(nameof(IUser.AccessMethodType),
                    OnAccessMethodChanged);
            _accessMethodStateChangedSubscription =
                PageSetViewModel.PageSet.User.SafeWeakSubscribe<AccessMethodState>(nameof(IUser.AccessMethodState),
                    OnAccessMethodStateChanged);
            // False skips the ButtonAccessibilityChanged notification while the dialog is still
            // being built.
            UpdateAccessMethodState(false);

            // A null command means the first video command on the tapped button, or on the nearest
            // later button in the layout if this one has none.
            _currentVideoInfo = FindVideoInfo(button, null);
            // Passing false searches backward from the current command for the previous video.
            _previousVideoInfo = FindVideoInfo(_currentVideoInfo?.Button, _currentVideoInfo?.PlayYouTubeVideoCommand, false);
            _nextVideoInfo = FindVideoInfo(_currentVideoInfo?.Button, _currentVideoInfo?.PlayYouTubeVideoCommand);
            // The connection flag is still false here, so VideoUri is set to the blank page until
            // the assignment below switches it to the real URI when online.
            SetCurrentVideo(_currentVideoInfo?.PlayYouTubeVideoCommand?.VideoId);

            // Removed again in Dispose.
            _webConnectionStatusService.StatusChanged += OnInternetConnectionStatusChanged;

            IsWebConnectionAvailable = _webConnectionStatusService.IsWebConnectionAvailable();
            Localize();
        }

        /// <summary>
        /// Reports the time-spent analytics event with the state recorded when the player opened,
        /// then releases the hooks.
        /// </summary>
        public void Dispose()
        {
            _mixPanelService.TrackYoutubeTimeSpent(_logger, _mixPanelState);
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Localize()
        {
            NoConnectionLabel = Strings.YouTubeErrorNoConnection;
            LiveVideoLabel = Strings.LiveVideoTitle;
        }

        /// <summary>
        /// Called by the player once it is ready; the duration can only be read from a live player,
        /// so the timeline is set up here rather than in the constructor.
        /// </summary>
        public void OnYtPlayerReady()
        {
            _mixPanelService.TrackYoutubeOpened(_logger, _mixPanelState, out _mixPanelState);
            InitializeTimeline().FireAndForget(_logger);
        }

        /// <summary>
        /// Coalesces state changes: only the last call within 150 ms refreshes the images and
        /// commands, then ModeChangeEnded is sent.
        /// </summary>
        private void DelayUpdatingButtonStates()
        {
            // Player states can arrive close together, so only the last call within 150 ms does
            // this refresh.
            Debounce(() =>
            {
                // Update button states
                PlayPauseButtonViewModel.Image = _resourceService.GetImage(_playerState == YouTubePlayerState.Playing ? _pauseImageKey : _playImageKey);
                PlayPauseButtonViewModel.AudioCueKey = _playerState == YouTubePlayerState.Playing ? "PauseVideoCue" : "PlayVideoCue";

                PreviousVideoButtonViewModel.SingleTappedCommand.RaiseCanExecuteChanged();
                AccessMethodButtonViewModel.SingleTappedCommand.RaiseCanExecuteChanged();
                JumpBackButtonViewModel.SingleTappedCommand.RaiseCanExecuteChanged();
                PlayPauseButtonViewModel.SingleTappedCommand.RaiseCanExecuteChanged();
                JumpForwardButtonViewModel.SingleTappedCommand.RaiseCanExecuteChanged();
                NextVideoButtonViewModel.SingleTappedCommand.RaiseCanExecuteChanged();

                // Notify user that the buttons were updated
                PageSet?.User?.AccessMethod?.OnScreenModelNotification(ScreenModelNotification.ModeChangeEnded, null);
                // Clearing the flag here lets the next state change announce ModeChangeStarted again.
                _screenChangeInProgress = false;
            }, 150).FireAndForget(_logger);
        }

        /// <summary>
        /// If the duration can't be read it becomes 0, and the next positive play time then exceeds
        /// TimelineMax, which UpdateTimeline treats as a live video.
        /// </summary>
        private async Task InitializeTimeline()
        {
            TimelineMin = 0;
            TimelineMax = await YouTubeHelper.GetDuration(JavaScriptEvaluator) ?? 0;
        }

        /// <summary>
        /// Stores the state that the CanExecute checks read, handles the end-of-video action, then
        /// starts one debounced button refresh per burst.
        /// </summary>
        public void OnYtPlayerStateChanged(YouTubePlayerState state)
        {
            _playerState = state;

            int videoEndTime;
            VideoCompleteAction videoCompleteAction = _currentVideoInfo?.PlayYouTubeVideoCommand?.VideoCompleteAction ?? VideoCompleteAction.None;
            if (_playerState == YouTubePlayerState.Ended)
            {
                // Saves the command's start as the resume point. Example: StartTime 0 with
                // duration 300 stores 0; StartTime 295 is within 10 of the end, so 0 is stored
                // instead.
                UpdateSavedVideoTime(_videoId, _currentVideoInfo?.PlayYouTubeVideoCommand?.StartTime ?? 0, TimelineMax);
                videoEndTime = _currentVideoInfo?.PlayYouTubeVideoCommand?.EndTime ?? 0;
                switch (videoCompleteAction)
                {
                    case VideoCompleteAction.PlayNext:
                        // When there is no next video, PlayNext changes nothing here but still
                        // falls through to the button refresh.
                        if (NextVideoButtonCanExecute())
                        {
                            OnNextVideoButtonSelectedAsync().FireAndForget(_logger);
                        }

                        break;
                    case VideoCompleteAction.Close:
                        // Returns before the mode-change notification because the dialog is
                        // closing.
                        Close(ModalResult.Ok);
                        return;
                    case VideoCompleteAction.None:
                    default:
                        // Snaps the timeline to the end. Example: EndTime 120 with current 118
                        // gives 120; current 130 or EndTime 0 gives TimelineMax.
                        if (videoEndTime == 0 || TimelineCurrent > videoEndTime)
                        {
                            UpdateTimeline(TimelineMax);
                        }
                        else
                        {
                            UpdateTimeline(videoEndTime);
                        }

                        break;
                }
            }

            // Player states can arrive in bursts. ModeChangeStarted is sent once per burst, and the
            // flag is cleared only by the delayed refresh.
            if (_screenChangeInProgress)
            {
                return;
            }

            _screenChangeInProgress = true;
            PageSet?.User?.AccessMethod?.OnScreenModelNotification(ScreenModelNotification.ModeChangeStarted, null);
            DelayUpdatingButtonStates();
        }
        
        /// <summary>
        /// Each reported play time moves the timeline, may mark the video as live, and updates the
        /// saved resume time.
        /// </summary>
        public void OnYtPlayerPlayTimeChanged(int time)
        {
            UpdateTimeline(time);
        }

        public void OnYtPlayerError(string error)
        {
        }

        /// <summary>
        /// Links the player asks to open are passed to the platform launcher, outside the dialog.
        /// </summary>
        public void OnYtPlayerLaunchUri(Uri uri)
        {
            _appLauncher.LaunchAsync(uri, false).FireAndForget(_logger);
        }

        /// <summary>
        /// Returns the helper's decision for this navigation. Constructing the Uri throws
        /// UriFormatException for relative or malformed strings.
        /// </summary>
        public bool HandleNavigation(string uri)
        {
            return YouTubeHelper.HandleNavigation(new Uri(uri), this);
        }

        public void NewUriRequested(string uri)
        {
            HandleUriRequest(uri).FireAndForget(_logger);
        }

        /// <summary>
        /// Example: aspect 16x9, bounds 1000x700, margins 40 and 100 gives 960x600 to fit into,
        /// which AspectFit narrows to 960x540.
        /// </summary>
        public static BritezaSize GetBestVideoSize(BritezaSize aspectRatio, float boundingW, float boundingH,
            float horizontalMargin, float verticalMargin)
        {
            float width = boundingW - horizontalMargin;
            float height = boundingH - verticalMargin;
            return AspectFit(aspectRatio, new BritezaSize(width, height));
        }

        /// <summary>
        /// After the base items, the six buttons are added in their on-screen order;
        /// AddToModelIfActive decides which of them go in.
        /// </summary>
        public override void BuildAccessibilityModel(List<IAccessibilityItem> model, bool grouped)
        {
            base.BuildAccessibilityModel(model, grouped);

            AddToModelIfActive(PreviousVideoButtonViewModel, model);
            AddToModelIfActive(AccessMethodButtonViewModel, model);
            AddToModelIfActive(JumpBackButtonViewModel, model);
            AddToModelIfActive(PlayPauseButtonViewModel, model);
            AddToModelIfActive(JumpForwardButtonViewModel, model);
            AddToModelIfActive(NextVideoButtonViewModel, model);
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Each call cancels the previous wait and starts a new one, so only the last action within
        /// the delay runs.
        /// </summary>
        private async Task Debounce(Action action, int delay)
        {
            // Cancel any existing delay task
            _cancellationTokenSource?.Cancel();

            // Initialise a new cancellation token source
            _cancellationTokenSource = new CancellationTokenSource();
            var token = _cancellationTokenSource.Token;

            try
            {
                // Wait for the delay, checking if the operation has been cancelled
                await Task.Delay(delay, token);

                // Covers cancellation that lands after the delay has finished but before this
                // continuation runs.
                if (!token.IsCancellationRequested)
                {
                    // Execute the action if the delay wasn't cancelled
                    action();
                }
            }
            catch (TaskCanceledException)
            {
                // The delay was superseded by a newer request
            }
        }

        /// <summary>
        /// Once a video is marked live it stays live until SetCurrentVideo resets the flag.
        /// Example: a duration of 43,200 or more, or a time of 310 against a duration of 300, marks
        /// it live.
        /// </summary>
        private void UpdateTimeline(int currentTime)
        {
            if (!IsLiveVideo && (TimelineMax >= _maxVideoLength || currentTime > TimelineMax))
            {
                IsLiveVideo = true;
            }

            TimelineCurrent = currentTime;
            // Live videos pass 0 as the duration, so the text is built without a total length.
            TimelineText = YouTubeHelper.CurrentVideoTimeToString(IsLiveVideo ? 0 : TimelineMax, TimelineCurrent);

            UpdateSavedVideoTime(_videoId, currentTime, TimelineMax);
        }
        /// <summary>
        /// Ignores blank IDs and negative times. Example with duration 600: time 595 stores 0 so a
        /// rewatch starts at the beginning, and time 500 stores 500. A duration of 0 keeps the time
        /// as given.
        /// </summary>
        private static void UpdateSavedVideoTime(string videoId, int time, int duration)
        {
            if (string.IsNullOrWhiteSpace(videoId) || time < 0)
            {
                return;
            }

            if (duration != 0 && duration - time < 10)
            {
                // User got close to the end of the video so start at the beginning if they watch the video again
                time = 0;
            }

            _videoTimes[videoId] = time;
        }

        /// <summary>
        /// Returns 0 for blank IDs and for videos never played in this process.
        /// </summary>
        private static int GetSavedVideoTime(string videoId)
        {
            return !string.IsNullOrWhiteSpace(videoId) && _videoTimes.TryGetValue(videoId, out int time) ? time : 0;
        }

        /// <summary>
        /// Raised by the connection service; the property setter does the reload and the button
        /// re-checks.
        /// </summary>
        private void OnInternetConnectionStatusChanged(IWebConnectionStatusService service,
            bool webConnectionAvailable)
        {
            IsWebConnectionAvailable = webConnectionAvailable;
        }

        /// <summary>
        /// Enabled when a previous video exists and no switch is in progress.
        /// </summary>
        private bool PreviousVideoButtonCanExecute()
        {
            return _previousVideoInfo != null && !WaitingForVideoChange;
        }

        private bool AccessMethodButtonCanExecute()
        {
            return AccessMethodPauseButtonEnabled;
        }

        /// <summary>
        /// Example with start 60: at position 100 the gap is 40, above 30, so the button is on; at
        /// 85 the gap is 25, so it is off.
        /// </summary>
        private bool JumpBackButtonCanExecute()
        {
            return IsWebConnectionAvailable && _currentVideoInfo?.PlayYouTubeVideoCommand.VideoId != null &&
                   (_playerState == YouTubePlayerState.Paused || _playerState == YouTubePlayerState.Playing) &&
                   TimelineCurrent - VideoStartTime > _skipSecondsAmount &&
                   !IsLiveVideo;
        }

        /// <summary>
        /// Needs a connection, a video ID, and a state the play/pause switch can act on.
        /// </summary>
        private bool PlayPauseButtonCanExecute()
        {
            return IsWebConnectionAvailable && _currentVideoInfo?.PlayYouTubeVideoCommand.VideoId != null &&
                   (_playerState == YouTubePlayerState.Ended || _playerState == YouTubePlayerState.Playing ||
                    _playerState == YouTubePlayerState.Paused || _playerState == YouTubePlayerState.Cued);
        }

        /// <summary>
        /// Example with end 300: at 250 the gap is 50, so the button is on; at 280 the gap is 20,
        /// so it is off.
        /// </summary>
        private bool JumpForwardButtonCanExecute()
        {
            return IsWebConnectionAvailable && _currentVideoInfo?.PlayYouTubeVideoCommand.VideoId != null &&
                   (_playerState == YouTubePlayerState.Paused || _playerState == YouTubePlayerState.Playing) &&
                   VideoEndTime - TimelineCurrent > _skipSecondsAmount &&
                   !IsLiveVideo;
        }

        private bool NextVideoButtonCanExecute()
        {
            return _nextVideoInfo != null && !WaitingForVideoChange;
        }

        private void OnJumpBackButtonSelected()
        {
            YouTubeHelper.JumpVideo(false, _skipSecondsAmount, _javaScriptEvaluator).FireAndForget(_logger);
        }

        private void OnJumpForwardButtonSelected()
        {
            YouTubeHelper.JumpVideo(true, _skipSecondsAmount, _javaScriptEvaluator).FireAndForget(_logger);
        }

        /// <summary>
        /// Unstarted, Paused and Cued play; Playing pauses; Ended seeks back to the start of the
        /// play window.
        /// </summary>
        private void OnPlayPauseButtonSelected()
        {
            switch (_playerState)
            {
                case YouTubePlayerState.Unstarted:
                case YouTubePlayerState.Paused:
                case YouTubePlayerState.Cued:
                    YouTubeHelper.PlayVideo(_javaScriptEvaluator).FireAndForget(_logger);
                    break;
                case YouTubePlayerState.Playing:
                    YouTubeHelper.PauseVideo(_javaScriptEvaluator).FireAndForget(_logger);
                    break;
                case YouTubePlayerState.Ended:
                    // Don't use "Replay" functionality built into the YouTube API
                    // because it does not respect the video start time set by user.
                    // Instead resume the video where it say at the start and return
                    // it to the set start time.
                    _userChangedTimelineBeyondBounds = false;
                    
                    YouTubeHelper.SetVideoTime(VideoStartTime, _javaScriptEvaluator).FireAndForget(_logger);
                    break;
            }
        }

        private void OnPreviousVideoButtonSelected()
        {
            OnPreviousVideoButtonSelectedAsync().FireAndForget(_logger);
        }

        /// <summary>
        /// Shifts the neighbour window one step back: the old current becomes next, the old
        /// previous becomes current, and a new previous is found by searching backward from the new
        /// current.
        /// </summary>
        private async Task OnPreviousVideoButtonSelectedAsync()
        {
            if (WaitingForVideoChange)
            {
                return;
            }

            WaitingForVideoChange = true;

            // pretty lame but wasting memory to save exhausting cpu iterating through commands again
            _nextVideoInfo = _currentVideoInfo;
            _currentVideoInfo = _previousVideoInfo;
            _previousVideoInfo = FindVideoInfo(_currentVideoInfo?.Button, _currentVideoInfo?.PlayYouTubeVideoCommand, false);
            // The chosen video starts at the command's start time or at its saved resume time.
            SetCurrentVideo(_currentVideoInfo?.PlayYouTubeVideoCommand?.VideoId);

            // Add 1s to prevent circumventing the buffer with repeated rapid selections
            await Task.Delay(1000);
            WaitingForVideoChange = false;
        }

        private void OnNextVideoButtonSelected()
        {
            OnNextVideoButtonSelectedAsync().FireAndForget(_logger);
        }

        /// <summary>
        /// Mirror of the previous-video step: the old current becomes previous, and a new next is
        /// found by searching forward from the new current.
        /// </summary>
        private async Task OnNextVideoButtonSelectedAsync()
        {
            if (WaitingForVideoChange)
            {
                return;
            }

            WaitingForVideoChange = true;

            // pretty lame but wasting memory to save exhausting cpu iterating through commands again
            _previousVideoInfo = _currentVideoInfo;
            _currentVideoInfo = _nextVideoInfo;
            _nextVideoInfo = FindVideoInfo(_currentVideoInfo?.Button, _currentVideoInfo?.PlayYouTubeVideoCommand);
            SetCurrentVideo(_currentVideoInfo?.PlayYouTubeVideoCommand?.VideoId);

            // Add 1s to prevent circumventing the buffer with repeated rapid selections
            await Task.Delay(1000);

            WaitingForVideoChange = false;
        }

        /// <summary>
        /// Pauses a started access method only when its type can be paused; in any other state it
        /// starts the method. Nothing happens when the user has no access method.
        /// </summary>
        private void OnAccessMethodButtonSelected()
        {
            IAccessMethod am = PageSet.User.AccessMethod;

            if (am?.State == AccessMethodState.Started)
            {
                if (CanAccessMethodBePaused(am.Type))
                {
                    am.Pause();
                }
            }
            else
            {
                am?.Start();
            }
        }

        private void OnAccessMethodChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            UpdateAccessMethodState(true);
        }

        private void OnAccessMethodStateChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            UpdateAccessMethodState(true);
        }

        /// <summary>
        /// Visibility and enabled state both follow whether the method can be paused, read from the
        /// page set's type; the gaze or standard image is chosen from the user's type. Non-pausable
        /// types get no image but still get an audio cue.
        /// </summary>
        private void UpdateAccessMethodState(bool updateScreenModel)
        {
            bool canPause = CanAccessMethodBePaused(PageSet.AccessMethodType);
            AccessMethodPauseButtonVisible = canPause;
            AccessMethodPauseButtonEnabled = canPause;

            string imageKey = null;
            string audioCueKey = null;

            // States other than Started, Paused and Stopped leave both the image and the cue null.
            switch (PageSet.User.AccessMethodState)
            {
                case AccessMethodState.Started:
                    audioCueKey = "PauseAccess";
                    if (canPause)
                    {
                        imageKey = PageSet.User.AccessMethodType == AccessMethodType.GazeSelection
                            ? _pauseGazeImageKey
                            : _pauseAccessImageKey;
                    }

                    break;
                case AccessMethodState.Paused:
                case AccessMethodState.Stopped:
                    audioCueKey = "StartAccess";
                    if (canPause)
                    {
                        imageKey = PageSet.User.AccessMethodType == AccessMethodType.GazeSelection
                            ? _playGazeImageKey
                            : _playAccessImageKey;
                    }

                    break;
            }

            AccessMethodButtonViewModel.Image = imageKey == null ? null : _resourceService.GetImage(imageKey);
            AccessMethodButtonViewModel.AudioCueKey = audioCueKey;

            AccessMethodButtonViewModel.SingleTappedCommand.RaiseCanExecuteChanged();
            if (updateScreenModel)
            {
                // Tells the access method the button set changed, so it can rebuild its model; the
                // constructor passes false to skip this.
                PageSet?.User?.AccessMethod?.OnScreenModelNotification(ScreenModelNotification.ButtonAccessibilityChanged, null);
            }
        }

        /// <summary>
        /// Resets live detection and rebuilds the URI. Example: command StartTime 40 always starts
        /// at 40; StartTime 0 with a saved time of 95 starts at 95.
        /// </summary>
        private void SetCurrentVideo(string videoId)
        {
            _videoId = videoId;
            IsLiveVideo = false;

            int startTime = (_currentVideoInfo?.PlayYouTubeVideoCommand?.StartTime ?? 0) != 0
                ? _currentVideoInfo?.PlayYouTubeVideoCommand?.StartTime ?? 0
                : GetSavedVideoTime(videoId);

            int endTime = _currentVideoInfo?.PlayYouTubeVideoCommand?.EndTime ?? 0;
            _tempUri = YouTubeHelper.CreateUri(_videoId, startTime, endTime).AbsoluteUri;
            VideoUri = _hasInternetConnection ? _tempUri : _noInternetUri;
        }

        /// <summary>
        /// Video links stay in the dialog and replace the video ID while _currentVideoInfo is left
        /// as it is, so that command's start and end times still shape the new URI.
        /// </summary>
        private async Task HandleUriRequest(string uri)
        {
            // Try to get the video ID from the request
            var videoId = YouTubeHelper.ParseVideoIdFromUrl(uri);

            if (videoId == null)
            {
                // Can't extract a video ID from the URI so just open it as a standard webpage
                await _appLauncher.LaunchAsync(new Uri(uri), false);
            }
            else
            {
                SetCurrentVideo(videoId);
            }
        }

        /// <summary>
        /// Only mouse dwell, scanning and gaze selection count as pausable.
        /// </summary>
        private static bool CanAccessMethodBePaused(AccessMethodType type)
        {
            return type == AccessMethodType.MouseDwell || type == AccessMethodType.Scanning ||
                   type == AccessMethodType.GazeSelection;
        }

        #region Dispose Pattern

        private void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            _accessMethodChangedSubscription?.Dispose();
            _accessMethodStateChangedSubscription?.Dispose();
            // Cancelling first stops a pending debounced refresh from running after disposal.
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
            _webConnectionStatusService.StatusChanged -= OnInternetConnectionStatusChanged;
        }
        #endregion

        #region Helper Methods

        /// <summary>
        /// With no reference command, returns the first video command on the button, or the last
        /// when searching backward. With one, returns the next or previous command on the same
        /// button. Otherwise it recurses into the next or previous button in the layout, skipping
        /// buttons without commands, and returns null when the layout runs out.
        /// </summary>
        private static VideoInfo FindVideoInfo(Button button,
            PlayYouTubeVideo playYouTubeVideoCommand,
            bool next = true)
        {
            if (button == null)
            {
                return null;
            }

            ObservableCollection<CommandHandler> commands = button?.CommandSequence?.Commands;
            if (commands == null || commands.Count == 0)
            {
                return FindVideoInfo(FindButtonOnPage(button, next), null, next);
            }

            // With no reference command, the first video command met in the search direction
            // qualifies at once.
            bool nextVideoButtonFound = playYouTubeVideoCommand == null;

            // If the next button is already known then this returned result
            // will only contain one item, otherwise every item will be enumerated.
            IEnumerable<CommandHandler> items = next ? commands : commands.Reverse();
            foreach (CommandHandler item in items)
            {
                switch (item)
                {
                    case PlayYouTubeVideo playYouTubeVideo:
                        if (nextVideoButtonFound)
                        {
                            return new VideoInfo(button, playYouTubeVideo);
                        }
                        
                        // Matches the exact command instance, so two identical video commands on
                        // one button are still told apart.
                        if (ReferenceEquals(playYouTubeVideoCommand, playYouTubeVideo))
                        {
                            nextVideoButtonFound = true;
                        }

                        break;
                }
            }

            return FindVideoInfo(FindButtonOnPage(button, next), null, next);
        }

        
        /// <summary>
        /// Finds the placement whose element is this button's reference, then walks the layout
        /// placements, reversed when searching backward, and returns the first later element that
        /// resolves to a Button. Returns null when the button isn't in the current layout or no
        /// button follows.
        /// </summary>
        private static Button FindButtonOnPage(Button button, bool next = true)
        {
            Page page = button?.Page;

            if (page == null)
            {
                return null;
            }

            // Find the button in the layout
            var element = page.CurrentLayout.ElementPlacements.Where(ep => ep.Element is ElementReference er &&
                                                                           er.ElementType == ElementType.Button &&
                                                                           ReferenceEquals(er,
                                                                               button.ElementReference))?.FirstOrDefault();
            if (element == null)
            {
                return null;
            }

            // Find the next element in the layout after the button
            bool nextCellFound = false;
            IEnumerable<ElementPlacement> iterator = page.CurrentLayout.ElementPlacements.GetIterator();
            if (!next)
            {
                iterator = iterator.Reverse();
            }

            foreach (ElementPlacement elementPlacement in iterator)
            {
                if (ReferenceEquals(elementPlacement, element))
                {
                    nextCellFound = true;
                    continue;
                }

                if (!nextCellFound)
                {
                    continue;
                }

                Button foundButton = elementPlacement.Element.GetAs<Button>();
                if (foundButton != null)
                {
                    return foundButton;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the largest size with the given aspect ratio that fits the bounds, scaled by the
        /// smaller of the two ratios; when the ratios are equal, the bounds are returned unchanged.
        /// </summary>
        private static BritezaSize AspectFit(BritezaSize aspectRatio, BritezaSize boundingSize)
        {
            // Calculate the aspect ratio between the width and height
            float widthRatio = boundingSize.Width / aspectRatio.Width;
            float heightRatio = boundingSize.Height / aspectRatio.Height;

            // use whichever multiplier is smaller
            float width = boundingSize.Width;
            float height = boundingSize.Height;
            if (heightRatio < widthRatio)
            {
                // The height limits, so the width shrinks. Example: aspect 16x9 in 960x500 gives
                // 888.9x500.
                width = boundingSize.Height / aspectRatio.Height * aspectRatio.Width;
            }
            else if (widthRatio < heightRatio)
            {
                // The width limits, so the height shrinks. Example: aspect 16x9 in 960x600 gives
                // 960x540.
                height = boundingSize.Width / aspectRatio.Width * aspectRatio.Height;
            }

            return new BritezaSize(width, height);
        }

        /// <summary>
        /// Gives each control button the dialog's page set, its image and audio cue, selection
        /// feedback sound, and the command whose CanExecute the refresh code re-checks.
        /// </summary>
        private void SetupAccessibleButton(AccessibilitySelectableViewModel viewModel, string imageKey,
            string audioCueKey, BritezaCommand command)
        {
            viewModel.PageSet = PageSet;
            viewModel.AudioCueKey = audioCueKey;
            viewModel.Image = _resourceService.GetImage(imageKey);
            viewModel.PlaySelectionFeedbackSound = true;
            viewModel.SingleTappedCommand = command;
        }
        #endregion
        #endregion
    }
}
