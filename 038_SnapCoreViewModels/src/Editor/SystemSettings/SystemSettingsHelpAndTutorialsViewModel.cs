/*
 * Backs the help and tutorials settings page. On construction it starts a background load of help
 * video URIs and the pathways intro thumbnail, creates commands that open static help links, write
 * a review or restart the guided walkthrough, and fills its localized labels. Static links flagged
 * as internal open in a full-screen web dialog through the dialog presenter; the others are handed
 * to the application model to launch. One cancellation token source is created in the constructor,
 * shared by the background load and the outside launches, and cancelled on Dispose. ShowSpinner
 * tracks the load and drives the derived EnableUI and NoConnection flags.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;
using Snap.Core.ViewModels.GuidedWalkthrough;
using Snap.Core.ViewModels.HelpSystem;

namespace Snap.Core.ViewModels.Editor.SystemSettings
{
    public class SystemSettingsHelpAndTutorialsViewModel : SnapViewModelBase, IEditorViewModel, IDisposable
    {
        /// <summary>
        /// The logger is handed to every FireAndForget call in this class, so the tasks that are
        /// not awaited all report through it.
        /// </summary>
        private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<SystemSettingsHelpAndTutorialsViewModel>>();

        private readonly AppLauncherService _appLauncher = CoreIoc.Provider.Resolve<AppLauncherService>();
        private readonly IDialogPresenter _dialogPresenter = CoreIoc.Provider.Resolve<IDialogPresenter>();
        private readonly SnapApplication _snapModel = CoreIoc.Provider.Resolve<SnapApplication>();
        /// <summary>
        /// Must exist before PopulateUris starts, because the load reads its token before its first
        /// await; Dispose(bool) cancels and then disposes it.
        /// </summary>
        private readonly CancellationTokenSource _cts;
        /// <summary>
        /// Backing field for the private _webBrowserViewModel property, which holds the web dialog
        /// now on screen.
        /// </summary>
        private WebDialogViewModel _webBrowserDialog;
        private string _pathwaysIntroThumbnailUriString;
        private bool _showSpinner;
        private string _videosTitle;
        private string _quickTourAndReviewTitle;
        private string _quickTourTitle;
        private string _externalHelpTitle;
        private string _introToPathwaysLabel;
        private string _restartQuickTourLabel;
        private string _writeReviewLabel;
        private string _userManualLabel;
        private string _knowledgeLabel;
        private string _eulaLabel;
        private string _noConnectionLabel;
        private string _pageSetDocsLabel;
        private IPageSetEditor _pageSetEditor;

        public ObservableCollection<HelpVideoItem> HelpVideoList { get; } = new ObservableCollection<HelpVideoItem>();

        /// <summary>
        /// PopulateUris is not awaited, so the constructor returns while the video list may still
        /// be loading and ShowSpinner is still true.
        /// </summary>
        public SystemSettingsHelpAndTutorialsViewModel(IPageSetEditor editor)
        {
            Editor = editor;
            _cts = new CancellationTokenSource();

            var resourceService = CoreIoc.Provider.Resolve<IResourceService>();
            PlayImage = resourceService.GetImage(@"PlayTutorial.emf");
            PathwaysViewModel = new PathwaysInfoViewModel();
            PopulateUris().FireAndForget(_logger);
            // Eula and UserManual pass true and open inside the app's web dialog; the other static
            // links pass false and are launched through the application model.
            EulaCommand = new MvxCommand(() => LaunchStaticUri(SnapStaticUri.Eula, true));
            PathwaysIntroCommand = new MvxCommand(() => LaunchStaticUri(SnapStaticUri.PathwaysIntro, false));
            KbCommand = new MvxCommand(() => LaunchStaticUri(SnapStaticUri.Knowledge, false));
            VideosCommand = new MvxCommand(() => LaunchStaticUri(SnapStaticUri.Videos, false));
            PageSetDocsCommand = new MvxCommand(() => LaunchStaticUri(SnapStaticUri.PageSet, false));
            UserManualCommand = new MvxCommand(() => LaunchStaticUri(SnapStaticUri.UserManual, true));
            // The URI arrives as the command parameter, so each bound help item supplies its own
            // link.
            HelpCommand = new MvxCommand<Uri>(uri => _appLauncher.LaunchApp(uri).FireAndForget(_logger));
            // The review URI is read from the launcher each time the command runs, not captured
            // when the command is built.
            WriteReviewCommand = new MvxCommand(
                () => _appLauncher.LaunchApp(new Uri(_appLauncher.ReviewAppUri)).FireAndForget(_logger));
            QuickTourCommand = new MvxCommand(RestartQuickTour);
            Localize();
        }

        /// <summary>
        /// Keeps the dialog that is open now, so the dialog's close callback can close that same
        /// instance and then clear the field.
        /// </summary>
        private WebDialogViewModel _webBrowserViewModel
        {
            get => _webBrowserDialog;
            set
            {
                if (Equals(_webBrowserDialog, value))
                {
                    return;
                }

                _webBrowserDialog = value;
                RaisePropertyChanged();
            }
        }

        public ICommand EulaCommand { get; }
        public ICommand PathwaysIntroCommand { get; }
        public ICommand KbCommand { get; }
        public ICommand VideosCommand { get; }
        public ICommand PageSetDocsCommand { get; }
        public ICommand UserManualCommand { get; }
        public ICommand WriteReviewCommand { get; }
        public ICommand QuickTourCommand { get; }
        public ICommand HelpCommand { get; }
        public IBritezaImage PlayImage { get; }

        /// <summary>
        /// Set only by PopulateUris from the pathways intro static URI. It stays null if that
        /// lookup returns null, if the load throws first, or if cancellation is seen before the
        /// lookup.
        /// </summary>
        public string PathwaysIntroThumbnailUriString
        {
            get => _pathwaysIntroThumbnailUriString;
            private set
            {
                if (string.Equals(_pathwaysIntroThumbnailUriString, value, StringComparison.Ordinal))
                {
                    return;
                }

                _pathwaysIntroThumbnailUriString = value;
                RaisePropertyChanged(nameof(PathwaysIntroThumbnailUriString));
            }
        }

        /// <summary>
        /// Also raises EnableUI and NoConnection, because both are computed from this flag; all
        /// three notifications fire only when the value actually flips.
        /// </summary>
        public bool ShowSpinner
        {
            get => _showSpinner;
            private set
            {
                if (_showSpinner == value)
                {
                    return;
                }

                _showSpinner = value;
                RaisePropertyChanged(nameof(EnableUI));
                RaisePropertyChanged(nameof(NoConnection));
                RaisePropertyChanged(nameof(ShowSpinner));
            }
        }

        public bool EnableUI => !ShowSpinner;

        /// <summary>
        /// True once loading has ended with an empty list, for example when GetHelpVideoUris
        /// returned null or threw. Adding items to the list does not notify this property, so the
        /// view refreshes it from the notification raised when ShowSpinner is cleared.
        /// </summary>
        public bool NoConnection => !HelpVideoList.Any() && !ShowSpinner;

        /// <summary>
        /// This and the other title and label properties below are set only by Localize. They
        /// compare ordinally, so localizing again to identical text raises no notification.
        /// </summary>
        public string VideosTitle
        {
            get => _videosTitle;
            private set
            {
                if (string.Equals(_videosTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _videosTitle = value;
                RaisePropertyChanged(nameof(VideosTitle));
            }
        }

        public string QuickTourAndReviewTitle
        {
            get => _quickTourAndReviewTitle;
            private set
            {
                if (string.Equals(_quickTourAndReviewTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _quickTourAndReviewTitle = value;
                RaisePropertyChanged(nameof(QuickTourAndReviewTitle));
            }
        }

        public string QuickTourTitle
        {
            get => _quickTourTitle;
            private set
            {
                if (string.Equals(_quickTourTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _quickTourTitle = value;
                RaisePropertyChanged(nameof(QuickTourTitle));
            }
        }

        public string ExternalHelpTitle
        {
            get => _externalHelpTitle;
            private set
            {
                if (string.Equals(_externalHelpTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _externalHelpTitle = value;
                RaisePropertyChanged(nameof(ExternalHelpTitle));
            }
        }

        public string IntroToPathwaysLabel
        {
            get => _introToPathwaysLabel;
            private set
            {
                if (string.Equals(_introToPathwaysLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _introToPathwaysLabel = value;
                RaisePropertyChanged(nameof(IntroToPathwaysLabel));
            }
        }

        public string RestartQuickTourLabel
        {
            get => _restartQuickTourLabel;
            private set
            {
                if (string.Equals(_restartQuickTourLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _restartQuickTourLabel = value;
                RaisePropertyChanged(nameof(RestartQuickTourLabel));
            }
        }

        public string WriteReviewLabel
        {
            get => _writeReviewLabel;
            private set
            {
                if (string.Equals(_writeReviewLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _writeReviewLabel = value;
                RaisePropertyChanged(nameof(WriteReviewLabel));
            }
        }

        public string UserManualLabel
        {
            get => _userManualLabel;
            private set
            {
                if (string.Equals(_userManualLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _userManualLabel = value;
                RaisePropertyChanged(nameof(UserManualLabel));
            }
        }

        public string KnowledgeLabel
        {
            get => _knowledgeLabel;
            private set
            {
                if (string.Equals(_knowledgeLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _knowledgeLabel = value;
                RaisePropertyChanged(nameof(KnowledgeLabel));
            }
        }

        public string EulaLabel
        {
            get => _eulaLabel;
            private set
            {
                if (string.Equals(_eulaLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _eulaLabel = value;
                RaisePropertyChanged(nameof(EulaLabel));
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

        public string PageSetDocsLabel
        {
            get => _pageSetDocsLabel;
            private set
            {
                if (string.Equals(_pageSetDocsLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _pageSetDocsLabel = value;
                RaisePropertyChanged(nameof(PageSetDocsLabel));
            }
        }

        public PathwaysInfoViewModel PathwaysViewModel { get; }

        /// <summary>
        /// The settings panel calls this when another category replaces this page, so switching
        /// away cancels work this page has started.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Assigned in the constructor; a later assignment of the same editor raises nothing.
        /// </summary>
        public IPageSetEditor Editor
        {
            get => _pageSetEditor;
            set
            {
                if (Equals(_pageSetEditor, value))
                {
                    return;
                }

                _pageSetEditor = value;
                RaisePropertyChanged();
            }
        }
        
        /// <summary>
        /// Copies the current locale strings into each label property. Each setter notifies only if
        /// its text changed.
        /// </summary>
        public void Localize()
        {
            VideosTitle = Locale.Strings.Videos;
            QuickTourAndReviewTitle = Locale.Strings.QuickTourAndReview;
            QuickTourTitle = Locale.Strings.QuickTour;
            ExternalHelpTitle = Locale.Strings.ExternalHelp;
            RestartQuickTourLabel = Locale.Strings.RestartQuickTourLabel;
            WriteReviewLabel = Locale.Strings.WriteAReview;
            UserManualLabel = Locale.Strings.SnapUriType_UserManual;
            KnowledgeLabel = Locale.Strings.SnapUriType_Knowledge;
            EulaLabel = Locale.Strings.SnapUriType_Eula;
            IntroToPathwaysLabel = Locale.Strings.SnapUriType_PathwaysIntro;
            NoConnectionLabel = Locale.Strings.QuadaDorErrorCode_CheckConnection;
            PageSetDocsLabel = Locale.Strings.PageSetManualsTitle;
        }

        /// <summary>
        /// Cancel must come before Dispose, because a disposed token source cannot be cancelled.
        /// Cancelling first lets a pending video fetch or outside launch see the request.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _cts.Cancel();
                _cts.Dispose();
            }
        }

        /// <summary>
        /// A synchronous entry point for the MvxCommand actions; the task is not awaited and any
        /// fault goes to FireAndForget with the logger.
        /// </summary>
        private void LaunchStaticUri(SnapStaticUri type, bool launchInternal)
        {
            LaunchStaticUriAsync(type, launchInternal).FireAndForget(_logger);
        }

        /// <summary>
        /// Gets the URI for the link type from the application model, then either shows it in a
        /// full-screen web dialog or passes it to the model with the shared token.
        /// </summary>
        private async Task LaunchStaticUriAsync(SnapStaticUri type, bool launchInternal)
        {
            var uri = await _snapModel.GetStaticUri(type);
            if (launchInternal)
            {
                // The title key comes from TitleKeyFromSnapUri, which maps just UserManual and
                // Eula, the two types the commands open internally. The close callback closes
                // whatever dialog the field holds at that moment and then clears it.
                _webBrowserViewModel = new WebDialogViewModel(
                    TitleKeyFromSnapUri(type),
                    uri.Uri,
                    result =>
                    {
                        _dialogPresenter.CloseDialog(_webBrowserViewModel);
                        _webBrowserViewModel = null;
                    });
                _dialogPresenter.ShowDialog(new FullScreenDialogInfo(_webBrowserViewModel));
            }
            else
            {
                // Outside launches use the shared token, so disposing the page cancels a launch
                // that is still in progress.
                await _snapModel.LaunchStaticUri(uri, _cts.Token);
            }
        }

        /// <summary>
        /// Resolves the root view model and does nothing if the container returns null. Otherwise
        /// it installs a new guided walkthrough. When the walkthrough ends, its callback clears it,
        /// sets the page set to Use mode and reopens the editor panel, expanded, on System
        /// Settings.
        /// </summary>
        private void RestartQuickTour()
        {
            var snapViewModel = CoreIoc.Provider.Resolve<SnapViewModel>();
            if (snapViewModel == null)
            {
                return;
            }

            snapViewModel.GuidedWalkthroughViewModel = new GuidedWalkthroughViewModel(
                snapViewModel,
                false,
                () =>
                {
                    snapViewModel.GuidedWalkthroughViewModel = null;
                    snapViewModel.PageSetViewModel.PageSet.Mode = PageSetMode.Use;
                    snapViewModel.EditorPanelViewModel.EditorPanelMode = EditorPanelMode.SystemSettings;
                    snapViewModel.EditorVisibilityState = EditorVisibilityState.Expanded;
                });
        }

        /// <summary>
        /// Runs once, from the constructor. It raises the spinner, adds one HelpVideoItem per
        /// returned URI, then fetches the pathways intro thumbnail unless cancellation was
        /// requested in the meantime. The spinner is cleared on normal completion and on failure;
        /// the early return after cancellation skips the final reset.
        /// </summary>
        private async Task PopulateUris()
        {
            ShowSpinner = true;

            try
            {
                var helpUris = await _snapModel.GetHelpVideoUris(_cts.Token);
                // A null result adds nothing. The list stays empty, so NoConnection becomes true
                // once the spinner clears.
                if (helpUris != null)
                {
                    foreach (var uri in helpUris)
                    {
                        HelpVideoList.Add(new HelpVideoItem(uri));
                    }
                }

                // Checked after the video fetch, so a page disposed during that await does not
                // start the thumbnail lookup.
                if (_cts.IsCancellationRequested)
                {
                    return;
                }

                var pathwaysIntroUri = await _snapModel.GetStaticUri(SnapStaticUri.PathwaysIntro, _cts.Token);
                PathwaysIntroThumbnailUriString = pathwaysIntroUri?.ThumbnailUriString;
            }
            catch (Exception)
            {
                // Clears the spinner before rethrowing, so EnableUI turns true again after a
                // failed fetch; the exception goes on to the FireAndForget call in the
                // constructor.
                ShowSpinner = false;
                throw;
            }

            ShowSpinner = false;
        }

        /// <summary>
        /// Gives the name of the string resource used as the web dialog title. For example, Eula
        /// yields "SnapUriType_Eula"; any type other than UserManual or Eula yields null.
        /// </summary>
        private static string TitleKeyFromSnapUri(SnapStaticUri type)
        {
            return type switch
            {
                SnapStaticUri.UserManual => nameof(Strings.SnapUriType_UserManual),
                SnapStaticUri.Eula => nameof(Strings.SnapUriType_Eula),
                _ => null
            };
        }
    }
}
