/*
 * Backs a power-user settings screen, and its settable bool and enum properties read and write
 * straight through to the global settings, so the view model keeps no copy of those values. The
 * title strings are plain fields that Localize fills. The constructor wires each command to a
 * private handler, reads the hardware id, starts an asynchronous licence lookup and then calls
 * Localize. The commands download missing voices, copy pronunciation exceptions to another
 * operating system, clear purchase receipts, commit an editor culture, reset breadcrumbs and throw
 * a test exception. Two further commands render the newest log file or a product-manager dump as
 * colourised HTML in a full-screen web dialog, and ShowSubEditor swaps in an enum picker bound by
 * name to the server or scan-group visualization property.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Http;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.ProductManagement.Snap;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Snap.Core.Tts;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Converters;
using Briteza.Device;
using Briteza.Tts;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Microsoft.Extensions.Logging;
using SQLite.Net;
using OperatingSystem = Briteza.Device.OperatingSystem;

namespace Snap.Core.ViewModels.Editor.SystemSettings
{
    // Do not put this into release version!
    public class SystemSettingsPowerUserViewModel : SnapViewModelBase, IParentEditorViewModel
    {
        /// <summary>
        /// Refresh interval used when the short interval is off, in milliseconds: 8 × 60 × 60 ×
        /// 1000 = 28,800,000.
        /// </summary>
        private const int EightHourInterval = 28800000;
        /// <summary>
        /// Short refresh interval in milliseconds: 2 × 60 × 1000 = 120,000.
        /// </summary>
        private const int TwoMinuteInterval = 120000;
        
        /// <summary>
        /// These services are resolved in field initializers, which run before the constructor
        /// body, so everything the constructor calls can already use them.
        /// </summary>
        private readonly IHttpClientProvider _httpClientProvider = CoreIoc.Provider.Resolve<IHttpClientProvider>();
        private readonly IGlobalSettings _globalSettings = CoreIoc.Provider.Resolve<IGlobalSettings>();
        private readonly IDialogPresenter _dialogPresenter = CoreIoc.Provider.Resolve<IDialogPresenter>();
        private readonly IAppPaths _appPaths = CoreIoc.Provider.Resolve<IAppPaths>();
        /// <summary>
        /// Assigned once in the constructor. It is null when there is no editor or page set, or
        /// when the user's product source is some other type, and the refresh-interval setter
        /// checks for that.
        /// </summary>
        private readonly SnapProductTokenSource _snapProductTokenSource;
        private readonly ISnapProductManager _snapProductManager = CoreIoc.Provider.Resolve<ISnapProductManager>();
        /// <summary>
        /// Backing fields for the display titles, which Localize fills through the private setters.
        /// </summary>
        private string settingsTitle;
        private string serverTitle;
        private string scanGroupVisualizationTitle;
        private string useShortOfflineTokenTimeoutTitle;
        private string useShortTokenRefreshIntervalTitle;
        private string showAllVoicesTitle;
        private string overrideAllowPreReleaseContentTitle;
        private string showSymbolIdsTitle;
        private string enableContentDeveloperPresetsTitle;
        private string enableMixpanelTrackingTitle;
        private string downloadAllVoicesTitle;
        private string copyPronunciationExceptionsTitle;
        private string clearInAppPurchaseReceiptsTitle;
        private string displayLogsTitle;
        private string displayProductManagerTitle;
        private string testCrashTitle;
        private string applyCultureText;
        /// <summary>
        /// A single converter instance, reused each time ScanGroupVisualizationText turns the
        /// current enum value into display text.
        /// </summary>
        private ScanGroupVisualizationTypeValueConverter converter = new ScanGroupVisualizationTypeValueConverter();
        private string resetBreadcrumbsTitle;
        private string useShortReviewTimeTitle;
        private string licensedOptionsTitleLabel;
        private string licensedOptionsLabel;

        /// <summary>
        /// Is mixpanel enabled on this environment.  This is configured by an environment variable
        /// and cannot be changed by the users.
        /// </summary>
        public bool IsMixpanelTrackingToggleEnabled { get; }  = String.IsNullOrEmpty(Environment.GetEnvironmentVariable("SNAP_DISABLE_MIXPANEL"));
        /// <summary>
        /// Backing field for Editor. The constructor assigns it through the property before
        /// anything reads the page set from it.
        /// </summary>
        private IPageSetEditor editor;

        #region Localized Strings

        /// <summary>
        /// "Settings"
        /// </summary>
        public string SettingsTitle
        {
            get { return settingsTitle; }
            // The ordinal comparison raises PropertyChanged only for an exact
            // character-by-character change, so assigning the same text again, as a repeated
            // Localize call does, notifies nobody. Every title setter below follows this same
            // pattern.
            private set
            {
                if (string.Equals(settingsTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                settingsTitle = value;
                RaisePropertyChanged(() => SettingsTitle);
            }
        }

        /// <summary>
        /// "Server"
        /// </summary>
        public string ServerTitle
        {
            get { return serverTitle; }
            private set
            {
                if (string.Equals(serverTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                serverTitle = value;
                RaisePropertyChanged(() => ServerTitle);
            }
        }

        /// <summary>
        /// "Scan Group Visualization"
        /// </summary>
        public string ScanGroupVisualizationTitle
        {
            get { return scanGroupVisualizationTitle; }
            private set
            {
                if (string.Equals(scanGroupVisualizationTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                scanGroupVisualizationTitle = value;
                RaisePropertyChanged(() => ScanGroupVisualizationTitle);
            }
        }

        /// <summary>
        /// "Use Short Offline Token Timeout (5 Min). Default (30 Days)"
        /// </summary>
        public string UseShortOfflineTokenTimeoutTitle
        {
            get { return useShortOfflineTokenTimeoutTitle; }
            private set
            {
                if (string.Equals(useShortOfflineTokenTimeoutTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                useShortOfflineTokenTimeoutTitle = value;
                RaisePropertyChanged(() => UseShortOfflineTokenTimeoutTitle);
            }
        }

        /// <summary>
        /// "Use Short Token Refresh Interval (2 Min). Default (8 Hrs)"
        /// </summary>
        public string UseShortTokenRefreshIntervalTitle
        {
            get { return useShortTokenRefreshIntervalTitle; }
            private set
            {
                if (string.Equals(useShortTokenRefreshIntervalTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                useShortTokenRefreshIntervalTitle = value;
                RaisePropertyChanged(() => UseShortTokenRefreshIntervalTitle);
            }
        }

        /// <summary>
        /// "Show All Voices"
        /// </summary>
        public string ShowAllVoicesTitle
        {
            get { return showAllVoicesTitle; }
            private set
            {
                if (string.Equals(showAllVoicesTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                showAllVoicesTitle = value;
                RaisePropertyChanged(() => ShowAllVoicesTitle);
            }
        }

        /// <summary>
        /// "Override Allow PreRelease Content"
        /// </summary>
        public string OverrideAllowPreReleaseContentTitle
        {
            get { return overrideAllowPreReleaseContentTitle; }
            private set
            {
                if (string.Equals(overrideAllowPreReleaseContentTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                overrideAllowPreReleaseContentTitle = value;
                RaisePropertyChanged(() => OverrideAllowPreReleaseContentTitle);
            }
        }

        /// <summary>
        /// "Show Symbol Ids"
        /// </summary>
        public string ShowSymbolIdsTitle
        {
            get { return showSymbolIdsTitle; }
            private set
            {
                if (string.Equals(showSymbolIdsTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                showSymbolIdsTitle = value;
                RaisePropertyChanged(() => ShowSymbolIdsTitle);
            }
        }

        /// <summary>
        /// Gets the hardware ID
        /// </summary>
        public string HardwareId { get; }

        /// <summary>
        /// "Enable Content Developer Presets"
        /// </summary>
        public string EnableContentDeveloperPresetsTitle
        {
            get { return enableContentDeveloperPresetsTitle; }
            private set
            {
                if (string.Equals(enableContentDeveloperPresetsTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                enableContentDeveloperPresetsTitle = value;
                RaisePropertyChanged(() => EnableContentDeveloperPresetsTitle);
            }
        }

        /// <summary>
        /// "Enable Mixpanel tracking"
        /// </summary>
        public string EnableMixpanelTrackingTitle
        {
            get { return enableMixpanelTrackingTitle; }
            private set
            {
                if (string.Equals(enableMixpanelTrackingTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                enableMixpanelTrackingTitle = value;
                RaisePropertyChanged(() => EnableMixpanelTrackingTitle);
            }
        }

        #endregion Localized Strings
        #region Setters/Getters for Commands

        /// <summary>
        /// Selected Server {Test, QA, Prod}
        /// </summary>
        public string ServerText => $"{CurrentServer}: {_httpClientProvider.ActiveServer}";

        /// <summary>
        /// The converter gets a null parameter and culture. If its result is not a string, the as
        /// cast yields null.
        /// </summary>
        public string ScanGroupVisualizationText => converter.Convert(CurrentScanGroupVisualizationType, typeof(string), null, null) as string;

        /// <summary>
        /// The selected snap sever to use.  This bit of data is a GLOBAL and is not
        /// associated with a specific page set, but is truly a GLOBAL application setting
        /// </summary>
        public SnapServer CurrentServer
        {
            // The getter asks the global settings for the current server, while the setter writes
            // PowerUser.CurrentServer, so reads go through GetCurrentSnapServer rather than the
            // raw stored field.
            get { return _globalSettings.GetCurrentSnapServer(); }
            set
            {
                if (CurrentServer == value)
                {
                    return;
                }
                // After the choice is stored, cached URIs are dropped through the application
                // object; the null-conditional call skips this when none is returned. ServerText
                // is notified as well, because it is computed from CurrentServer and the active
                // server and has no setter of its own.
                _globalSettings.PowerUser.CurrentServer = value;

                // Clear cached URIs
                CoreIoc.Provider.Resolve<SnapApplication>()?.ClearCachedUris();

                RaisePropertyChanged(() => ServerText);
                RaisePropertyChanged(() => CurrentServer);
            }
        }

        public ScanGroupVisualizationType CurrentScanGroupVisualizationType
        {
            get { return _globalSettings.PowerUser.ScanningScanGroupVisualizationType; }
            set
            {
                if (CurrentScanGroupVisualizationType == value)
                {
                    return;
                }
                // ScanGroupVisualizationText is derived through the converter, so it is notified
                // alongside the enum.
                _globalSettings.PowerUser.ScanningScanGroupVisualizationType = value;

                RaisePropertyChanged(() => ScanGroupVisualizationText);
                RaisePropertyChanged(() => CurrentScanGroupVisualizationType);
            }
        }

        /// <summary>
        /// Instead of 30 days, use a short offline token timeout.
        /// </summary>
        public bool UseShortOfflineTokenTimeout
        {
            get { return _globalSettings.PowerUser.UseShortOfflineTokenTimeout; }
            set
            {
                // Each power-user toggle below compares against the stored value first, so writing
                // the same value neither touches the settings nor raises a notification.
                if (UseShortOfflineTokenTimeout == value)
                {
                    return;
                }
                _globalSettings.PowerUser.UseShortOfflineTokenTimeout = value;
                RaisePropertyChanged(() => UseShortOfflineTokenTimeout);
            }
        }

        /// <summary>
        /// Instead of 8 hours, refresh the product claims every 2 minutes.
        /// </summary>
        public bool UseShortTokenRefreshInterval
        {
            get { return _globalSettings.PowerUser.UseShortTokenRefreshInterval; }
            set
            {
                if (UseShortTokenRefreshInterval == value)
                {
                    return;
                }
                // Besides storing the flag, a live token source has its refresh interval swapped
                // at once: true gives 120,000 ms and false gives 28,800,000 ms. With no token
                // source, only the stored flag changes.
                _globalSettings.PowerUser.UseShortTokenRefreshInterval = value;

                if (_snapProductTokenSource != null)
                {
                    _snapProductTokenSource.__InternalRefreshProductClaimsInterval = value
                        ? TwoMinuteInterval
                        : EightHourInterval;
                }

                RaisePropertyChanged(() => UseShortTokenRefreshInterval);
            }
        }

        /// <summary>
        /// Show all voices in all locales
        /// </summary>
        public bool ShowAllVoices
        {
            get { return _globalSettings.PowerUser.ShowAllVoices; }
            set
            {
                if (ShowAllVoices == value)
                {
                    return;
                }
                _globalSettings.PowerUser.ShowAllVoices = value;
                RaisePropertyChanged(() => ShowAllVoices);
            }
        }

        /// <summary>
        /// Show prerelease content in release build
        /// </summary>
        public bool OverrideAllowPreReleaseContent
        {
            get { return _globalSettings.PowerUser.OverrideAllowPreReleaseContent; }
            set
            {
                if (OverrideAllowPreReleaseContent == value)
                {
                    return;
                }
                _globalSettings.PowerUser.OverrideAllowPreReleaseContent = value;
                RaisePropertyChanged(() => OverrideAllowPreReleaseContent);
            }
        }

        /// <summary>
        /// Show symbol IDs instead of meanings in symbols
        /// </summary>
        public bool ShowSymbolIds
        {
            get { return _globalSettings.PowerUser.ShowSymbolIds; }
            set
            {
                if (ShowSymbolIds == value)
                {
                    return;
                }
                _globalSettings.PowerUser.ShowSymbolIds = value;
                RaisePropertyChanged(() => ShowSymbolIds);
            }
        }

        /// <summary>
        /// Enable the content developer presets
        /// </summary>
        public bool EnableContentDeveloperPresets
        {
            get { return _globalSettings.PowerUser.EnableContentDeveloperPresets; }
            set
            {
                if (EnableContentDeveloperPresets == value)
                {
                    return;
                }
                _globalSettings.PowerUser.EnableContentDeveloperPresets = value;
                RaisePropertyChanged(() => EnableContentDeveloperPresets);
            }
        }

        /// <summary>
        /// Enable Mixpanel tracking
        /// </summary>
        public bool EnableMixpanelTracking
        {
            get { return _globalSettings.PowerUser.EnableMixpanelTracking; }
            set
            {
                if (EnableMixpanelTracking == value)
                {
                    return;
                }
                _globalSettings.PowerUser.EnableMixpanelTracking = value;
                RaisePropertyChanged(() => EnableMixpanelTracking);
            }
        }

        /// <summary>
        /// Gets the download all voices title.
        /// </summary>
        public string DownloadAllVoicesTitle
        {
            get { return downloadAllVoicesTitle; }
            private set
            {
                if (string.Equals(downloadAllVoicesTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                downloadAllVoicesTitle = value;
                RaisePropertyChanged(() => DownloadAllVoicesTitle);
            }
        }

        /// <summary>
        /// Gets the download all voices command.
        /// </summary>
        public IMvxCommand DownloadAllVoicesCommand { get; }

        /// <summary>
        /// Gets the copy pronunciation exceptions title.
        /// </summary>
        public string CopyPronunciationExceptionsTitle
        {
            get { return copyPronunciationExceptionsTitle; }
            private set
            {
                if (string.Equals(copyPronunciationExceptionsTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                copyPronunciationExceptionsTitle = value;
                RaisePropertyChanged(() => CopyPronunciationExceptionsTitle);
            }
        }

        /// <summary>
        /// Gets the copy pronunciation exceptions command.
        /// </summary>
        public IMvxCommand CopyPronunciationExceptionsCommand { get; }
        
        /// <summary>
        /// Gets the Clear In-App Purchase title
        /// </summary>
        public string ClearInAppPurchaseReceiptsTitle {
            get { return clearInAppPurchaseReceiptsTitle; }
            private set
            {
                if (string.Equals(clearInAppPurchaseReceiptsTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                clearInAppPurchaseReceiptsTitle = value;
                RaisePropertyChanged(() => ClearInAppPurchaseReceiptsTitle);
            }
        }

        /// <summary>
        /// Gets the Clear In-App Purchase command.
        /// </summary>
        public IMvxCommand ClearInAppPurchaseReceiptsCommand { get; }

        /// <summary>
        /// Gets the display logs title.
        /// </summary>
        public string DisplayLogsTitle
        {
            get { return displayLogsTitle; }
            private set
            {
                if (string.Equals(displayLogsTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                displayLogsTitle = value;
                RaisePropertyChanged(() => DisplayLogsTitle);
            }
        }

        /// <summary>
        /// Gets the display logs command.
        /// </summary>
        public IMvxCommand DisplayLogsCommand { get; }

        /// <summary>
        /// Gets the Product Manager dump title.
        /// </summary>
        public string DisplayProductManagerTitle
        {
            get { return displayProductManagerTitle; }
            private set
            {
                if (string.Equals(displayProductManagerTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                displayProductManagerTitle = value;
                RaisePropertyChanged(() => DisplayProductManagerTitle);
            }
        }

        /// <summary>
        /// Gets the display Product Manager dump command.
        /// </summary>
        public IMvxCommand DisplayProductManagerCommand { get; }

        /// <summary>
        /// Gets the test crash title.
        /// </summary>
        public string TestCrashTitle
        {
            get { return testCrashTitle; }
            private set
            {
                if (string.Equals(testCrashTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                testCrashTitle = value;
                RaisePropertyChanged(() => TestCrashTitle);
            }
        }

        /// <summary>
        /// Gets the test crash command.
        /// </summary>
        public IMvxCommand TestCrashCommand { get; }

        /// <summary>
        /// Gets apply culture command.
        /// </summary>
        public IMvxCommand ApplyCultureCommand { get; }

        /// <summary>
        /// Gets or sets voice culture application text.
        /// </summary>
        public string ApplyCultureText
        {
            get { return applyCultureText; }
            // Editable draft of the editor culture name. Nothing is persisted until
            // ApplyCultureCommand runs TryApplyCulture.
            set
            {
                if (string.Equals(applyCultureText, value, StringComparison.Ordinal))
                {
                    return;
                }
                applyCultureText = value;
                RaisePropertyChanged(() => ApplyCultureText);
            }
        }

        /// <summary>
        /// Gets persisted voice culture application text.
        /// </summary>
        private string CommittedCultureText
        {
            // Persisted counterpart of ApplyCultureText, stored as the global editor language.
            get { return _globalSettings.EditorLanguage; }
            set
            {
                if (string.Equals(CommittedCultureText, value, StringComparison.Ordinal))
                {
                    return;
                }
                // A real change is written to the settings, saved immediately and followed by
                // clearing cached URIs. An equal value skips all three steps.
                _globalSettings.EditorLanguage = value;
                _globalSettings.Save(true);

                // Clear cached URIs
                CoreIoc.Provider.Resolve<SnapApplication>()?.ClearCachedUris();

                RaisePropertyChanged(() => CommittedCultureText);
            }
        }

        /// <summary>
        /// Gets reset breadcrumbs command.
        /// </summary>
        public IMvxCommand ResetBreadcrumbsCommand { get; }

        /// <summary>
        /// Gets the reset breadcrumbs title.
        /// </summary>
        public string ResetBreadcrumbsTitle
        {
            get { return resetBreadcrumbsTitle; }
            private set
            {
                if (string.Equals(resetBreadcrumbsTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                resetBreadcrumbsTitle = value;
                RaisePropertyChanged(() => ResetBreadcrumbsTitle);
            }
        }

        /// <summary>
        /// Gets the use short review time title.
        /// </summary>
        public string UseShortReviewTimeTitle
        {
            get { return useShortReviewTimeTitle; }
            private set
            {
                if (string.Equals(useShortReviewTimeTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                useShortReviewTimeTitle = value;
                RaisePropertyChanged(() => UseShortReviewTimeTitle);
            }
        }

        /// <summary>
        /// When true, we're using shorter review prompt interval.
        /// </summary>
        public bool UseShortReviewTime
        {
            // Maps onto the stored setting named UseShortReviewPromptTime.
            get { return _globalSettings.PowerUser.UseShortReviewPromptTime; }
            set
            {
                if (UseShortReviewTime == value)
                {
                    return;
                }
                _globalSettings.PowerUser.UseShortReviewPromptTime = value;
                RaisePropertyChanged(() => UseShortReviewTime);
            }
        }

        /// <summary>
        /// Heading shown beside the licence summary. Unlike the other titles, Localize takes it
        /// from the Strings resource.
        /// </summary>
        public string LicensedOptionsTitleLabel
        {
            get { return licensedOptionsTitleLabel; }
            private set
            {
                if (string.Equals(licensedOptionsTitleLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                licensedOptionsTitleLabel = value;
                RaisePropertyChanged(() => LicensedOptionsTitleLabel);
            }
        }

        /// <summary>
        /// Comma-separated licence options, set asynchronously by InitializeLicense after
        /// construction. It stays null until that lookup finishes, and remains null when no
        /// licensing client is registered.
        /// </summary>
        public string LicensedOptionsLabel
        {
            get { return licensedOptionsLabel; }
            private set
            {
                if (string.Equals(licensedOptionsLabel, value, StringComparison.Ordinal))
                {
                    return;
                }
                licensedOptionsLabel = value;
                RaisePropertyChanged(() => LicensedOptionsLabel);
            }
        }

        #endregion Setters/Getters for Commands



        public SystemSettingsPowerUserViewModel(IPageSetEditor editor)
        {
            this.Editor = editor;
            // Editor must be assigned first, because the token source is read from its page set. A
            // null editor or page set gives a null token source, but a page set whose User is null
            // throws here, since User is accessed without a null check.
            _snapProductTokenSource = this.Editor?.PageSet?.User.ProductSource as SnapProductTokenSource;

            // Handlers that return a Task are wrapped in MvxAsyncCommand, which awaits them; the
            // synchronous handlers use MvxCommand.
            DownloadAllVoicesCommand = new MvxAsyncCommand(DownloadAllVoicesAsync);
            CopyPronunciationExceptionsCommand = new MvxCommand(CopyPronunciationExceptions);
            ClearInAppPurchaseReceiptsCommand = new MvxCommand(ClearInAppPurchaseReceipts);
            DisplayLogsCommand = new MvxAsyncCommand(DisplayLogs);
            DisplayProductManagerCommand = new MvxAsyncCommand(DisplayProductManager);
            ApplyCultureCommand = new MvxCommand(TryApplyCulture);
            TestCrashCommand = new MvxCommand(TestCrash);
            ResetBreadcrumbsCommand = new MvxCommand(ResetBreadcrumbs);

            // Set properties
            HardwareId = CoreIoc.Provider.Resolve<Briteza.HardwareInfo.IHardwareInfoProvider>().GetHardwareInfo().HardwareIdentifier.Identifier;

            if (_globalSettings.PowerUser.UseShortTokenRefreshInterval)
            {
                UseShortTokenRefreshInterval = true;
            }

            // Purchased licensed options
            InitializeLicense().FireAndForget();
            
            // Localize runs last, once the commands and hardware id are set. The licence label may
            // still be pending at this point, because its lookup was started without awaiting.
            Localize();
        }

        /// <summary>
        /// Standard dispose pattern: the virtual Dispose(bool) does the work, then finalization is
        /// suppressed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #region Commands

        /// <summary>
        /// Download all voices command. Gets all the voices from the server and make sure they are installed.
        /// </summary>
        /// <returns>A <see cref="Task"/> that can be awaited.</returns>
        private async Task DownloadAllVoicesAsync()
        {
            	// Installed voices are fetched first, so the loop below can skip voices already on
            	// the device.
            	IReadOnlyList<TtsVoiceInfo> installedVoices = await CoreIoc.Provider.Resolve<ISnapSas>().GetInstalledVoicesAsync(false);

            	// The server voice list comes back wrapped in an OperationResult. When Success is
            	// false, the method ends without installing anything or reporting the failure.
            	OperationResult<IReadOnlyList<DownloadableTtsVoiceInfo>> result = await QuadaDor.TryOperation(
					() => CoreIoc.Provider.Resolve<QuadaDorApi>().GetVoicesAsync(CancellationToken.None));

            	if (result.Success)
            	{
					// One downloader is created and shared by every install started in the loop.
					IDownloaderService<IDownloadableTtsVoiceInfo> downloader = CoreIoc.Provider.Resolve<IDownloaderFactoryService>().Create<IDownloadableTtsVoiceInfo>();

            		foreach (DownloadableTtsVoiceInfo downloadableVoice in result.Value)
					{
						// A downloadable voice counts as installed only when both its engine id
						// and its display name match one installed voice. For example, a voice
						// with the same display name under a different engine id is still
						// installed.
						if (!installedVoices.Any(voice => voice.EngineUid == downloadableVoice.EngineId && voice.DisplayName == downloadableVoice.DisplayName))
						{
							downloader.InstallItemAsync(downloadableVoice);
						}
					}
            	}
        }

		/// <summary>
		/// Copy pronunciation exceptions.
		/// </summary>
		private void CopyPronunciationExceptions()
		{
			// Every link of the chain is null-conditional, so a missing editor, page set, user,
			// settings object or connection owner makes the command a no-op.
			var connectionOwner = Editor?.PageSet?.User?.Settings?.ConnectionOwner;

			if (connectionOwner == null)
			{
				return;
			}
			
			// GetTableInfo returns the table's columns, or an empty list when the table does not
			// exist, so Any reports whether the table is present before it is queried.
			bool tableExists = connectionOwner
				.Execute(db => db.GetTableInfo("PronunciationException"))
				.Any();

			if (!tableExists)
			{
				return;
			}

			// Copies are gathered here during the loop and inserted together afterwards.
			var copiedExceptions = new List<PronunciationException>();

			// the apple exceptions are only on mac, copying them on windows/mono side is proving difficult. 
			// we'll just take the mono ones and apply to mac.
			var exceptions = connectionOwner
				.Execute(db => db.Table<PronunciationException>()
					.Where(pe =>pe.EngineUid.Equals("2B5DF768-0BE9-4A08-8928-9AC4DF710C08")));

			// The loop walks the rows returned for the single engine UID in the query above. Each
			// row is compared against that same set of rows.
			foreach (var exception in exceptions)
			{
				// A counterpart is a row with the same target word, replacement and voice but a
				// different OsName. For example, a Windows row mapping 'read' to 'reed' for voice
				// V with no such counterpart is queued as an iOS copy. If any other-OS row with
				// those three values exists, nothing is copied for it.
				bool indentialExceptionExists = exceptions.Any(pe => pe.TargetWord.Equals(exception.TargetWord) && pe.ReplacementWord.Equals(exception.ReplacementWord) && pe.VoiceName.Equals(exception.VoiceName) && !pe.OsName.Equals(exception.OsName));
				if (!indentialExceptionExists)
				{
					// OsName must be the exact name of an OperatingSystem member, or Enum.Parse
					// throws and nothing at all is inserted. Windows maps to iOS, and every other
					// member maps to Windows.
					string copyToOsName = ((OperatingSystem) Enum.Parse(typeof(OperatingSystem), exception.OsName)) == OperatingSystem.Windows
						? OperatingSystem.iOS.ToString()
						: OperatingSystem.Windows.ToString();

					// copy the exception as a new entry with the other system.
					copiedExceptions.Add(PronunciationException.Factory(exception.TargetWord, exception.VoiceName, exception.EngineUid, copyToOsName, exception.Language, exception.ReplacementWord));
				}
			}

			// InsertAll runs in one transaction, so the copies are stored together or not at all.
			// When nothing was collected, the database is not touched.
			if (copiedExceptions.Any()) 
			{
				connectionOwner.Execute(db => db.InsertAll(copiedExceptions, runInTransaction: true));
			}
		}

        /// <summary>
        /// Clear In App Purchase receipts, current and historical
        /// </summary>
        private static void ClearInAppPurchaseReceipts()
        {
            // The product manager is resolved here rather than taken from the _snapProductManager
            // field, because this method is static.
            CoreIoc.Provider.Resolve<ISnapProductManager>().PowerUserForceDeleteReceipt();
        }

        /// <summary>
        /// Try to apply current voice localization text as the app's current culture.
        /// </summary>
        private void TryApplyCulture()
        {
            try
            {
                // A null draft falls back to en-US. The CommittedCultureText setter saves the name
                // before the CultureInfo is built. If that constructor then throws for an
                // unrecognised name, the catch returns with the name already stored and the locale
                // unchanged.
                CommittedCultureText = applyCultureText ?? "en-US";
                Localizer.Instance.CurrentLocale = new CultureInfo(CommittedCultureText);

                // Clear cached URIs
                CoreIoc.Provider.Resolve<SnapApplication>()?.ClearCachedUris();
            }
            catch (Exception)
            {
                // Any exception ends the command silently, with no message shown.
                return;
            }
        }

        /// <summary>
        /// Started fire-and-forget from the constructor. Assigning LicensedOptionsLabel raises
        /// PropertyChanged when the lookup completes.
        /// </summary>
        private async Task InitializeLicense()
        {
            LicensedOptionsLabel = await GetLicensedOptionsString();
        }

        private async Task<string> GetLicensedOptionsString()
        {
            // TryResolve leaves hlClient null when no licensing client is registered, which yields
            // a null label rather than an error.
            CoreIoc.Provider.TryResolve(out IHardwareLicensingServiceClient hlClient);
            if (hlClient == null)
            {
                return null;
            }

            var options = await hlClient.GetLicensedOptionsAsync();
            // A zero flag value is reported as the literal text None rather than as an empty
            // string.
            if (options == SnapHardwareLicensedOptions.None)
            {
                return "None";
            }

            // Each flag maps to its name or to null, in this fixed order. For example, flags
            // EyeTracker and IR give "EyeTracker, IR" whatever order they were combined in.
            var optionsList = new[]
            {
                options.HasFlag(SnapHardwareLicensedOptions.EyeTracker) ? "EyeTracker" : null,
                options.HasFlag(SnapHardwareLicensedOptions.Bluetooth) ? "Bluetooth" : null,
                options.HasFlag(SnapHardwareLicensedOptions.Wlan) ? "Wlan" : null,
                options.HasFlag(SnapHardwareLicensedOptions.IR) ? "IR" : null,
                options.HasFlag(SnapHardwareLicensedOptions.Locked) ? "Locked" : null,
                options.HasFlag(SnapHardwareLicensedOptions.Communicator4) ? "Communicator4" : null,
                options.HasFlag(SnapHardwareLicensedOptions.Compass) ? "Compass" : null,
                options.HasFlag(SnapHardwareLicensedOptions.Metacom) ? "Metacom" : null,
                options.HasFlag(SnapHardwareLicensedOptions.Communicator5) ? "Communicator5" : null,
                options.HasFlag(SnapHardwareLicensedOptions.Snap) ? "Snap" : null,
                options.HasFlag(SnapHardwareLicensedOptions.Grid3) ? "Grid3" : null,
                options.HasFlag(SnapHardwareLicensedOptions.Gateway) ? "Gateway" : null,
                options.HasFlag(SnapHardwareLicensedOptions.WordPower) ? "WordPower" : null,
                options.HasFlag(SnapHardwareLicensedOptions.PODD) ? "PODD" : null,
                options.HasFlag(SnapHardwareLicensedOptions.Widgit) ? "Widgit" : null,
                options.HasFlag(SnapHardwareLicensedOptions.Welderia) ? "Welderia" : null,
                options.HasFlag(SnapHardwareLicensedOptions.Nuance) ? "Nuance" : null,
                options.HasFlag(SnapHardwareLicensedOptions.Talk) ? "Talk" : null

            };
            // Nulls are dropped before joining. A non-zero value whose bits match none of the
            // listed flags would therefore produce an empty string.
            return string.Join(", ", optionsList.Where(opt => opt != null));
        }

        /// <summary>
        /// Reset the breadcrumbs
        /// </summary>
        private void ResetBreadcrumbs()
        {
            // The last review prompt time becomes the earliest representable instant and all
            // breadcrumb flags are cleared. The settings are then saved, so the reset is stored
            // immediately.
            _globalSettings.Breadcrumbs.LastReviewPromptUtc = DateTime.MinValue.ToUniversalTime();
            _globalSettings.Breadcrumbs.Flags = BreadcrumbFlags.None;

            _globalSettings.Save(true);
        }

        /// <summary>
        /// Test crash the application.
        /// </summary>
        private static void TestCrash()
        {
            // Thrown straight from the command handler; nothing in this class catches it.
            throw new Exception("Test crash!");
        }

        /// <summary>
        /// Displays the application log contents.
        /// </summary>
        private Task DisplayLogs()
        {
            // logDump always ends up holding something to show: the file text, a placeholder or an
            // error message. The dialog below is presented in every case.
            string logDump = "";
            try
            {
                // Get the latest log file
                var directoryInfo = new DirectoryInfo(Path.Combine(_appPaths.UserDataDir, "logs"));
                // Files are ordered newest first by last write time, so list[0] is the most recent
                // log. If the logs folder is missing, GetFiles throws, and the catch turns that
                // into an error message.
                var logFiles = directoryInfo.GetFiles("*.log")
                    .OrderByDescending(f => f.LastWriteTime);

                if (!logFiles.Any())
                {
                    logDump = "No logs are available.";
                }
                else
                {
                    // Materialised once, so the newest file can be indexed.
                    var list = logFiles.ToList();

                    // The newest log is copied to a randomly named temp file, overwriting if
                    // needed, and read from there rather than opened in place. The copy is deleted
                    // straight after reading.
                    var tempFile = Path.Combine(_appPaths.TempDir, Path.GetRandomFileName());
                    list[0].CopyTo(tempFile, true);
                    logDump = File.ReadAllText(tempFile);
                    File.Delete(tempFile);

                    // Content that is only whitespace is treated as empty.
                    if (string.IsNullOrWhiteSpace(logDump))
                    {
                        logDump = "Logs are empty.";
                    }
                }
            }
            catch (Exception e)
            {
                // Only the exception message is shown, not its stack trace.
                logDump = "Error retrieving log dump : " + e.Message;
            }

            return PresentTextInDialog("LogFileTitle", logDump);
        }

        /// <summary>
        /// Displays the Product Manager logging contents.
        /// </summary>
        private async Task DisplayProductManager()
        {
            string productManagerDump = "";
            try
            {
                // ConfigureAwait(true) resumes on the captured context, so the dialog below is
                // requested from the same context the command ran on.
                productManagerDump = await _snapProductManager.DumpProductSources().ConfigureAwait(true);
                if (string.IsNullOrWhiteSpace(productManagerDump))
                {
                    productManagerDump = "Product Manager dump is empty.";
                }
            }
            catch (Exception e)
            {
                productManagerDump = "Error retrieving Product Manager dump : " + e.Message;
            }

            // Awaiting this covers only writing the HTML file and requesting the dialog, not the
            // user closing it.
            await PresentTextInDialog("ProductManagerLogTitle", productManagerDump).ConfigureAwait(true);
        }

        private async Task PresentTextInDialog(string titleKey, string text)
        {
            // The text is colourised, then wrapped in a full HTML page. ColorizeLogEntries
            // HTML-encodes the text first, so log content is shown as text rather than read as
            // markup.
            string htmlContent = TextFormatter.CreateHtmlDocument(TextFormatter.ColorizeLogEntries(text));

            // Each call gets a fresh random file name with an .html extension in the app's temp
            // folder.
            string temporaryHtmlFile = Path.Combine(_appPaths.TempDir, Path.GetRandomFileName() + ".html");

            // The using blocks close the file before the dialog is created, so the page loaded
            // from the file URI sees the complete content.
            using (var stream = new FileStream(temporaryHtmlFile, FileMode.Create, FileAccess.ReadWrite))
            using (var writer = new StreamWriter(stream, Encoding.UTF8))
            {
                await writer.WriteAsync(htmlContent);
                await writer.FlushAsync();
            }
            
            // Declared before it is assigned, so the close callback can refer to the dialog it
            // belongs to.
            WebDialogViewModel webBrowserViewModel = null;

            // When the dialog reports a result, it is closed and its temporary file deleted. The
            // file stays on disk until then.
            webBrowserViewModel = new WebDialogViewModel(titleKey, new Uri(temporaryHtmlFile), (result) =>
            {
                // By the time the callback runs, the captured local holds the created dialog.
                _dialogPresenter.CloseDialog(webBrowserViewModel);
                // Clean up temporary HTML file.
                File.Delete(temporaryHtmlFile);
            });
            // The method returns once the presenter has been asked to show the dialog. Cleanup
            // happens only in the callback above.
            _dialogPresenter.ShowDialog(new FullScreenDialogInfo(webBrowserViewModel));
        }

        /// <summary>
        /// Turns plain log text into a styled HTML page. The CSS class names it emits match the
        /// rules defined in CreateHtmlDocument.
        /// </summary>
        private static class TextFormatter
        {
            /// <summary>
            /// Splitting on both CRLF and LF gives the same lines for either line ending. Listing
            /// CRLF first keeps a CRLF pair from being split into an extra empty line.
            /// </summary>
            private static readonly string[] _lineSeparator = new[] { "\r\n", "\n" };

            public static string ColorizeLogEntries(string text)
            {
                // Encoding happens before splitting and wrapping, so characters such as < and & in
                // messages cannot break the span markup.
                text = HttpUtility.HtmlEncode(text);
                // StringSplitOptions.None keeps empty entries, so blank lines in the log stay
                // blank in the page.
                var lines = text.Split(_lineSeparator, StringSplitOptions.None);
                var colorizedLines = new List<string>();
                // This class is carried over from line to line. Any lines before the first
                // timestamped entry get info.
                string currentLogLevelClass = "info";

                foreach (var line in lines)
                {
                    // Check if this line starts a new log entry by looking for timestamp and log level
                    // Format: "2025-02-17 14:39:34.071 TRACE    Message"
                    if (Regex.IsMatch(line, @"^\d{4}-\d{2}-\d{2}\s+\d{2}:\d{2}:\d{2}"))
                    {
                        // Only a line that starts with a date and time picks a new class. The
                        // lines that follow, such as stack trace lines, keep the class of their
                        // entry, so an ERROR entry and the indented trace beneath it are both
                        // wrapped in class error.
                        currentLogLevelClass = ExtractLogLevelClass(line);
                    }
                    else if (string.IsNullOrWhiteSpace(line))
                    {
                        // Blank lines are kept unwrapped so the spacing survives, and they do not
                        // change the current class.
                        colorizedLines.Add(line);
                        continue;
                    }

                    // The class attribute selects one of the colour rules in the page's style
                    // block; the line itself is already encoded.
                    string formattedLine = $"<span class=\"{currentLogLevelClass}\">{line}</span>";
                    colorizedLines.Add(formattedLine);
                }

                // Lines are rejoined with LF only, whatever the original line ending was.
                return string.Join("\n", colorizedLines);
            }

            public static string CreateHtmlDocument(string colorizedText)
            {
                // This is a verbatim interpolated string, so doubled braces emit literal CSS
                // braces and only colorizedText is substituted. The light-scheme media query
                // overrides the dark default colours. The pre element keeps the log's line breaks
                // and wraps long lines.
                return $@"<!DOCTYPE html>
<html>
<head>
    <meta charset='utf-8'>
    <style>
        :root {{
            --bg-color: #1e1e1e;
            --text-color: #f0f0f0;
            --link-color: #65abfc;
            --trace-color: #858585;
            --debug-color: #4aa3d7;
            --info-color: #f0f0f0;
            --warn-color: #c98601;
            --error-color: #d13516;
            --fatal-color: #e40000;
        }}

        @media (prefers-color-scheme: light) {{
            :root {{
                --bg-color: #ffffff;
                --text-color: #333333;
                --link-color: #0066cc;
                --trace-color: #999999;
                --debug-color: #0066cc;
                --info-color: #000000;
                --warn-color: #ff9900;
                --error-color: #cc0000;
                --fatal-color: #990000;
            }}
        }}

        body {{
            font-family: 'Consolas', 'Monaco', 'Courier New', monospace;
            font-size: 12px;
            line-height: 1.5;
            background-color: var(--bg-color);
            color: var(--text-color);
            padding: 15px;
            margin: 0;
            overflow-x: auto;
        }}
        a {{
            color: var(--link-color);
        }}
        pre {{
            white-space: pre-wrap;
            word-wrap: break-word;
            margin: 0;
        }}
        .trace {{ color: var(--trace-color); }}
        .debug {{ color: var(--debug-color); }}
        .info {{ color: var(--info-color); }}
        .warn {{ color: var(--warn-color); }}
        .error {{ color: var(--error-color); }}
        .fatal {{ color: var(--fatal-color); }}
    </style>
</head>
<body>
    <pre>{colorizedText}</pre>
</body>
</html>";
            }

            /// <summary>
            /// Levels are checked from most to least severe, so a line holding both " ERROR " and "
            /// FATAL " gets fatal. A line containing " WARN    Disk low" matches " WARN " and
            /// yields warn. A line with no level token falls back to info.
            /// </summary>
            private static string ExtractLogLevelClass(string line)
            {
                // Match exactly what appears with ablity to miss a trailing space since we are working with combined/joined lines
                return line.Contains(" FATAL ") ? "fatal" :
                       line.Contains(" ERROR ") ? "error" :
                       line.Contains(" WARN ") ? "warn" :
                       line.Contains(" INFO ") ? "info" :
                       line.Contains(" DEBUG ") ? "debug" :
                       line.Contains(" TRACE ") ? "trace" :
                       "info"; // Default class
            }
        }

        /// <summary>
        /// Empty hook for subclasses; this class releases nothing here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Note: an editor for this entity should never appear in a release build.  These are only here for
        /// temporary test purposes to verify that the UI layer is working correctly.  Easiest way to accomplish
        /// this is to ensure it's always null in a release build.
        /// </summary>
        public IPageSetEditor Editor
        {
            get { return editor; }
            // Compared with object.Equals, so assigning the same editor again, or null twice,
            // raises no notification.
            set
            {
                if (object.Equals(editor, value))
                {
                    return;
                }
                editor = value;
                RaisePropertyChanged(() => Editor);
            }
        }

        /// <summary>
        /// Backing field for the picker currently shown for a sub-setting; ShowSubEditor replaces
        /// it.
        /// </summary>
        private IMvxViewModel subEditorViewModel;

        /// <summary>
        /// Note: an editor for this entity should never appear in a release build.  These are only here for
        /// temporary test purposes to verify that the UI layer is working correctly.  Easiest way to accomplish
        /// this is to ensure it's always null in a release build.
        /// </summary>
        public IMvxViewModel SubEditorViewModel
        {
            get { return subEditorViewModel; }
            set
            {
                if (object.Equals(subEditorViewModel, value))
                {
                    return;
                }
                subEditorViewModel = value;
                RaisePropertyChanged(() => SubEditorViewModel);
            }
        }

        /// <summary>
        /// Required for ILocalizable
        /// </summary>
        public void Localize()
        {
            // Every title is fixed English text except LicensedOptionsTitleLabel. Calling Localize
            // again notifies only for values that actually changed.
            SettingsTitle = "Settings";
            ServerTitle = "Server";
            ScanGroupVisualizationTitle = "Scan Group Visualization";
            UseShortOfflineTokenTimeoutTitle = "Use Short Offline Token Timeout (5 Min). Default (30 Days)";
            UseShortTokenRefreshIntervalTitle = "Use Short Token Refresh Interval (2 Min). Default (8 Hrs)";
            ShowAllVoicesTitle = "Show All Voices";
            ShowSymbolIdsTitle = "Show Symbol IDs";
            DownloadAllVoicesTitle = "Download All Listed Voices";
            CopyPronunciationExceptionsTitle = "Copy Pronunciation Exceptions";
            ClearInAppPurchaseReceiptsTitle = "Clear IAP Receipt";
            DisplayLogsTitle = "Show Logs";
            DisplayProductManagerTitle = "Show Product Manager";
            TestCrashTitle = "Test Crash";
            // Resets the editable culture draft to the persisted editor language, discarding any
            // uncommitted edit.
            ApplyCultureText = this.CommittedCultureText;
            UseShortReviewTimeTitle = "Use short time between app review prompts (2 min). Default (30 days)";
            OverrideAllowPreReleaseContentTitle = "Allow pre-release content use in release version";
            ResetBreadcrumbsTitle = "Reset Breadcrumbs";
            EnableContentDeveloperPresetsTitle = "Enable Content Developer Presets";
            EnableMixpanelTrackingTitle = "Enable Mixpanel tracking";

            LicensedOptionsTitleLabel = Strings.LicensedOptionsTitle;
        }

        public void ShowSubEditor(SystemSettingsPowerUserSubEditorType subEditor)
        {
            // The property names are passed with nameof, so each picker binds by name to
            // CurrentServer or CurrentScanGroupVisualizationType. Any other sub-editor value
            // leaves SubEditorViewModel as it was.
            switch (subEditor)
            {
                case SystemSettingsPowerUserSubEditorType.Server:
                    SubEditorViewModel = new EnumPickerViewModel(this, nameof(CurrentServer), "Servers", "Power User");
                    break;
                case SystemSettingsPowerUserSubEditorType.ScanGroupVisualization:
                    SubEditorViewModel = new EnumPickerViewModel(this, nameof(CurrentScanGroupVisualizationType), "Scan Group Visualization", "Power User");
                    break;
            }
        }

        #endregion Commands
    }
}
