/*
 * Wraps a speech audio service so that playback for the current user is checked against installed,
 * licensed and usable voices before anything speaks. It also keeps the user's chosen voices backed
 * by voices that are actually installed. The constructor registers engines and subscribes to
 * install, uninstall and connection events. It then builds the speech audio service and starts an
 * asynchronous enumeration of installed voices; until that finishes, validation requests are
 * deferred through a pending flag. The user's voice collections arrive through a one-way binding,
 * and each assignment validates them, swaps in installed substitutes and queues catalog downloads.
 * When a download installs, OnVoiceInstalled puts the originally wanted voice info back on the
 * main thread.
 */
using System;
using System.Collections.Generic;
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
using Briteza.Access;
using Briteza.LanguageModel.Core;
using Briteza.MediaFramework;
using Briteza.Sas;
using Briteza.Tts;
using PropertyChanged;
using Snap.Core.ProductManagement.Snap;
using Snap.Core.Services.RoyaltyRegistry;
using Snap.Core.Services.Impl;
using CallState = Snap.Core.Services.CallState;

namespace Snap.Core.Tts
{
    /// <summary>
    /// The PropertyChanged weaver adds change notification to the public properties, so assigning
    /// DefaultSequencerState or IsOnlineVoiceWarningShown notifies bound listeners.
    /// </summary>
    [AddINotifyPropertyChangedInterfaceAttribute]
    public class SnapSas : ISnapSas, IDisposable
    {
        private readonly ILogger<ISnapSas> _logger;
        /// <summary>
        /// Each record holds the user's Voice, the info it originally asked for (Item2) and the
        /// installed substitute written in its place (Item3). OnVoiceInstalled consumes these
        /// records once the wanted voice arrives.
        /// </summary>
        private readonly List<Tuple<Voice, TtsVoiceInfo, TtsVoiceInfo>> _temporarilySetVoices;
        /// <summary>
        /// Holds hashes from GetHashCode(TtsVoiceInfo) for downloads started without a
        /// notification; the next install of a matching voice skips its "installed" message and
        /// removes the entry.
        /// </summary>
        private readonly HashSet<int> _voicesToSuppressInstallNotification;

        private readonly ICallObserverService _callObserver;

        /// <summary>
        /// Single-slot semaphore that serializes Welderia Mov validation, so two validations never
        /// uninstall or install the same voices concurrently.
        /// </summary>
        private readonly SemaphoreSlim _asyncLock;
        /// <summary>
        /// Cancelled in Dispose so that a Mov validation waiting on or running under the lock
        /// receives a cancelled token.
        /// </summary>
        private readonly CancellationTokenSource _asyncLockCts;

        private readonly IUINotificationPublishingService _publishingService;

        private readonly ITtsEngineRegistry _ttsEngineRegistry;
        private readonly IMainThreadDispatcher _mainThreadDispatcher;

        private SimpleOneWayBindingContext<SnapSas, IUser> _userBindingContext;
        private IDownloaderService<IDownloadableTtsVoiceInfo> _voiceDownloader;
        /// <summary>
        /// Resolved lazily on first use and then cached; the three properties below use the same
        /// pattern.
        /// </summary>
        private IDownloaderService<IDownloadableTtsVoiceInfo> VoiceDownloader => _voiceDownloader
            ?? (_voiceDownloader = CoreIoc.Provider.Resolve<IDownloaderFactoryService>().Create<IDownloadableTtsVoiceInfo>());
        private QuadaDorApi _quadaDorApi;
        private QuadaDorApi QuadaDorApi => _quadaDorApi
            ?? (_quadaDorApi = CoreIoc.Provider.Resolve<QuadaDorApi>());

        private IWebConnectionStatusService _connectionStatusService;
        private IWebConnectionStatusService ConnectionStatusService => _connectionStatusService
            ?? (_connectionStatusService = CoreIoc.Provider.Resolve<IWebConnectionStatusService>());

        private ProductManagement.Snap.ISnapProductManager _snapProductManager;
        private ProductManagement.Snap.ISnapProductManager SnapProductManager => _snapProductManager
            ?? (_snapProductManager = CoreIoc.Provider.Resolve<ProductManagement.Snap.ISnapProductManager>());

        private VoiceCollection _speechVoices;
        private VoiceCollection _audioFeedbackVoices;
        /// <summary>
        /// Stays null until the first enumeration completes; Play passes tokens through unchanged
        /// while it is null.
        /// </summary>
        private List<TtsVoiceInfo> _installedVoices;
        /// <summary>
        /// True while EnumerateInstalledVoices runs; validation requests made meanwhile only set
        /// _pendingValidation and are replayed after enumeration.
        /// </summary>
        private bool _pendingEnumeration;
        private bool _pendingValidation;
        /// <summary>
        /// Created at the start of enumeration and completed with true afterwards; VoicesLoaded
        /// hands out its task.
        /// </summary>
        private TaskCompletionSource<bool> _voicesLoaded;
        /// <summary>
        /// MinValue makes the first license warning pass the six-hour check immediately; the
        /// royalty timestamp below works the same way.
        /// </summary>
        private DateTime _voiceEngineWarningTime = DateTime.MinValue;
        private DateTime _microsoftNeuralWarningTime = DateTime.MinValue;

        /// <summary>
        /// Only the "default" sequencer gets state tracking and call-time voice replacement in
        /// Play; "feedback" and any other id skip both.
        /// </summary>
        public static string DefaultSequencer = "default";
        public static string FeedbackSequencer = "feedback";

        /// <summary>
        /// Minimum gap between repeated license or royalty warnings; the royalty expiring and
        /// expired warnings share one timestamp, so either one blocks the other for six hours.
        /// </summary>
        private static readonly TimeSpan VoiceEngineWarningTimeInHours = TimeSpan.FromHours(6);

        /// <summary>
        /// Pushes the bound user's SpeechVoices and AudioFeedbackVoices into the private properties
        /// below, so their setters run validation whenever the user's collections are assigned.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<SnapSas, IUser> UserBindingDescription 
            = new SimpleOneWayBindingDescription<SnapSas, IUser>
            {
                { s => s.SpeechVoices, u => u.SpeechVoices },
                { s => s.AudioFeedbackVoices, u => u.AudioFeedbackVoices },
            };

        public ITtsMngr TtsMngr { get; private set; }

        public SpeechAudioService Sas { get; }

        public bool IsOnlineVoiceWarningShown { get; private set; }

        /// <summary>
        /// Snapshot of the default sequencer, refreshed after each Play on that sequencer and on
        /// its begin, end and abort triggers.
        /// </summary>
        public PlaybackState DefaultSequencerState { get; private set; }

        private VoiceCollection SpeechVoices
        {
            get => _speechVoices;
            set
            {
                _speechVoices = value;
                // Validates only the newly assigned collection; if enumeration is still running,
                // the request becomes a deferred validation of both collections.
                ValidateAndMaybeDownloadVoices(_speechVoices);
            }
        }

        private VoiceCollection AudioFeedbackVoices
        {
            get => _audioFeedbackVoices;
            set
            {
                _audioFeedbackVoices = value;
                ValidateAndMaybeDownloadVoices(_audioFeedbackVoices);
            }
        }

        /// <summary>
        /// Engine registrars run before the speech audio service is built, so every registered
        /// engine exists when voices are created. Enumeration is started last and not awaited.
        /// Because EnumerateInstalledVoices creates _voicesLoaded before its first await,
        /// VoicesLoaded can be called as soon as construction returns.
        /// </summary>
        public SnapSas()
        {
            _logger = CoreIoc.Provider.Resolve<ILogger<SnapSas>>();
            _publishingService = CoreIoc.Provider.Resolve<IUINotificationPublishingService>();
            _ttsEngineRegistry = CoreIoc.Provider.Resolve<ITtsEngineRegistry>();

            TtsMngr = CoreIoc.Provider.Resolve<ITtsMngr>();

            _mainThreadDispatcher = CoreIoc.Provider.Resolve<IMainThreadDispatcher>();

            _temporarilySetVoices = new List<Tuple<Voice, TtsVoiceInfo, TtsVoiceInfo>>();
            _voicesToSuppressInstallNotification = new HashSet<int>();

            _asyncLock = new SemaphoreSlim(1, 1);
            _asyncLockCts = new CancellationTokenSource();

            // The call observer is optional; when it is absent, the active-call check in Play is
            // skipped.
            CoreIoc.Provider.TryResolve(out _callObserver);

            foreach (var registrar in CoreIoc.Provider.ResolveAll<ITtsEngineRegistrar>())
            {
                registrar.RegisterEngines(_ttsEngineRegistry);
            }

            TtsMngr.VoiceInstalled += OnVoiceInstalled;
            TtsMngr.VoiceUninstalled += OnVoiceUninstalled;
            ConnectionStatusService.StatusChanged += OnWebConnectionStatusChanged;

            Sas = new SpeechAudioService(
                new SnapSasVoiceFactory(TtsMngr, OnVoiceSpeechError),
                new SnapSasAudioPlayerFactory(
                    CoreIoc.Provider.Resolve<IAudioPlayerFactory>(),
                    CoreIoc.Provider.Resolve<IBritezaMediaFrameworkAudioOutputDeviceCollection>()),
                new SnapSasThreadFactory(),
                new SnapSasMainThreadDispatcher());

            // GetOrCreateSequencer also creates the default sequencer here, so later state reads
            // find it.
            DefaultSequencerState = Sas.GetOrCreateSequencer(DefaultSequencer).GetCurrentState();

            EnumerateInstalledVoices().FireAndForget(_logger);
        }

        /// <summary>
        /// Called with the sequencer's playback state and the currently bound user; it returns the
        /// playback context to play, or null.
        /// </summary>
        public delegate PlaybackContext SasHelperPlaybackQuery(PlaybackState state, IUser user);

        /// <summary>
        /// The old binding context is disposed before the new one is created, so changes to the
        /// previous user's collections stop reaching this object. A null user leaves no context at
        /// all.
        /// </summary>
        public void OnUserChanged(IUser user)
        {
            // Dispose of the binding context if it exists
            _userBindingContext?.Dispose();
            _userBindingContext = null;

            // Create a new one if the new user isn't null
            if (user != null)
            {
                _userBindingContext = new SimpleOneWayBindingContext<SnapSas, IUser>(this, user, UserBindingDescription, true);
            }
        }

        /// <summary>
        /// The query callback runs inside the speech audio service when the sequencer asks for the
        /// next item, not during this call. It reads the bound user's source, so OnUserChanged must
        /// have bound a user before playback is queried.
        /// </summary>
        public virtual ISasCancellationToken Play(
            string sequencerId,
            SnapSas.SasHelperPlaybackQuery queryCallback)
        {
            var isDefaultSequencer = string.Equals(sequencerId, DefaultSequencer);

            var token = Sas.Play(sequencerId, state =>
            {
                var result = queryCallback(state, _userBindingContext.Source);

                if (result == null)
                {
                    // A null context is returned unchanged, with no voice substitution or delegate
                    // wrapping.
                    return result;
                }

                if (result.Token is SpeechToken speechToken)
                {
                    // no available voices to use - wait for enumeration to complete
                    if (_installedVoices == null)
                    {
                        return result;
                    }

                    var requestedVoice = speechToken.Voice.ToTtsVoiceInfo();
                    // Beyond returning the checker's verdict, TryUseVoice may publish a
                    // royalty-expiring warning for allowed voices.
                    var verdict = TryUseVoice(requestedVoice);
                    if (verdict != VoiceUsageVerdict.Allowed)
                    {
                        // Warning choice: the royalty-tracked engine id gets the expired warning;
                        // online voices warn only when the verdict is NotConnected; all other
                        // denied voices get the throttled license warning. In every denied case
                        // the voice is then replaced.
                        if (string.Equals(requestedVoice.EngineUid, "63B1AEF5-4AD2-438B-B649-9D8B4DD0AD55", StringComparison.OrdinalIgnoreCase))
                        {
                            TryShowVoiceRoyaltyExpiredWarning(requestedVoice);
                        }
                        else if (requestedVoice.Traits.HasFlag(VoiceTraits.Online))
                        {
                            if (verdict == VoiceUsageVerdict.NotConnected)
                            {
                                TryShowVoiceNetworkWarning(requestedVoice);
                            }
                        }
                        else
                        {
                            TryShowVoiceLicenseWarning(requestedVoice);
                        }

                        // The fallback pool is built from installed voices whose engine passes
                        // IsVoiceEngineLicensed, with the requested voice's engine id put through
                        // Except before that check.
                        var installedVoiceEngineIds = _installedVoices.Select(
                                info => info.EngineUid).Distinct().Except(requestedVoice.EngineUid.AsEnumerable());
                        var licensedEngineIds = installedVoiceEngineIds.Where(x => IsVoiceEngineLicensed(x));
                        var installedAndLicensedVoices = _installedVoices.Where(info => licensedEngineIds.Contains(info.EngineUid)).ToList();

                        var voice = TtsMngr.FindBestMatchingVoice(requestedVoice, installedAndLicensedVoices);
                        // The token is deep-copied with the substitute, so the speech token
                        // produced by the query callback keeps its original voice.
                        result.Token = speechToken.DeepCopyWithVoice(voice);
                    }
                    else if (isDefaultSequencer)
                    {
                        // During an active call, even an allowed voice on the default sequencer is
                        // replaced by the best match among voices from native engines.
                        if (_callObserver?.State == CallState.CallActive)
                        {
                            var onlineVoices = _installedVoices.Where(info => IsNativeEngine(info.EngineUid)).ToList();
                            var voice = TtsMngr.FindBestMatchingVoice(requestedVoice, onlineVoices);
                            result.Token = speechToken.DeepCopyWithVoice(voice);
                        }
                    }

                    // For the engine that ShouldSuppressWordEvents recognizes, word-trigger events
                    // are dropped when the text is not whitespace-separable. Every other event is
                    // still forwarded to the original callback, if there is one.
                    if (result.Token is SpeechToken updatedToken && ShouldSuppressWordEvents(updatedToken))
                    {
                        var callback = updatedToken.SpeechCallback;
                        updatedToken.SpeechCallback = (sasSpeakable, speechEvent, userData) =>
                        {
                            if (speechEvent.GetTrigger() != ReadTextTrigger.Word)
                            {
                                callback?.Invoke(sasSpeakable, speechEvent, userData);
                            }
                        };
                    }
                }

                if (isDefaultSequencer)
                {
                    var userDelegate = result.PlaybackDelegate;
                    // Refreshes DefaultSequencerState on begin, end and abort, and then forwards
                    // every trigger to the caller's own delegate.
                    result.PlaybackDelegate = (trigger, tag) =>
                    {
                        if (trigger == PlaybackTrigger.PlaybackBegan
                            || trigger == PlaybackTrigger.PlaybackEnded
                            || trigger == PlaybackTrigger.PlaybackAborted)
                        {
                            DefaultSequencerState = Sas.GetOrCreateSequencer(DefaultSequencer).GetCurrentState();
                        }

                        userDelegate?.Invoke(trigger, tag);
                    };
                }

                return result;
            });

            if (isDefaultSequencer)
            {
                // Refreshes the state right after queueing, because queueing alone fires none of
                // the triggers wrapped above.
                DefaultSequencerState = Sas.GetOrCreateSequencer(DefaultSequencer).GetCurrentState();
            }

            return token;
        }

        public Task<bool> UninstallVoice(TtsVoiceInfo voiceInfo)
        {
            // The voice is released from the speech audio service before the engine uninstalls it,
            // so the service no longer holds an instance of a voice that is going away.
            Sas.ReleaseVoice(voiceInfo.ToSasVoiceInfo());
            return TtsMngr.UninstallVoiceAsync(voiceInfo);
        }

        /// <summary>
        /// Prefers the engine's own preview text; an empty or null result falls back to the
        /// localized format filled with the voice's display name.
        /// </summary>
        public string GetVoicePreviewText(TtsVoiceInfo voiceInfo)
        {
            var previewText = TtsMngr.GetPreferredPreviewText(voiceInfo);
            if (!string.IsNullOrEmpty(previewText))
            {
                return previewText;
            }

            return string.Format(Locale.Strings.DefaultVoicePreviewTextFormat, voiceInfo.DisplayName);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Returns the best match among licensed installed voices and catalog voices. A download
        /// starts only when the match is equivalent to a catalog entry, so an installed voice that
        /// is not in the catalog is returned without any download.
        /// </summary>
        public TtsVoiceInfo FindClosestMatchAndDownloadIfNecessary(
            TtsVoiceInfo voiceMatchInfo,
            IEnumerable<DownloadableTtsVoiceInfo> downloadableVoices,
            bool showNotifications = false)
        {
            var matchedVoice = FindClosestMatch(voiceMatchInfo, downloadableVoices);
            if (matchedVoice == null)
            {
                return null;
            }

            DownloadVoice(matchedVoice, downloadableVoices, showNotifications);

            return matchedVoice;
        }

        /// <summary>
        /// Each language is conformed before it is filtered and used as the seed's language, but
        /// the original string is the key in the result. A match is kept only when its two-letter
        /// ISO code equals the requested one. For example, an "es-MX" request matched to an es-ES
        /// voice is kept, while an en-US fallback is dropped. Kept matches begin downloading
        /// without notifications.
        /// </summary>
        public List<Tuple<string, TtsVoiceInfo>> GetLanguageSpecificVoices(
            IEnumerable<string> languages,
            TtsVoiceInfo seedVoice,
            IEnumerable<DownloadableTtsVoiceInfo> downloadableVoices,
            Func<string, bool> languageFilter = null)
        {
            var voices = new List<Tuple<string, TtsVoiceInfo>>();

            foreach (var language in languages)
            {
                var conformedLanguage = language.ConformToDotNet();
                // Languages without a resolvable culture are skipped entirely, even when the
                // filter accepts them.
                var cultureInfo = language.TryGetCultureInfo(false);
                if (languageFilter == null || languageFilter(conformedLanguage))
                {
                    if (cultureInfo != null)
                    {
                        var seedClone = new TtsVoiceInfo(seedVoice) { Language = conformedLanguage };

                        var matchedVoice = FindClosestLanguageSpecificMatch(seedClone, downloadableVoices);

                        if (matchedVoice != null)
                        {
                            var matchedCultureInfo = matchedVoice.Language.TryGetCultureInfo(false);
                            if (matchedCultureInfo != null && string.Equals(matchedCultureInfo.TwoLetterISOLanguageName, cultureInfo.TwoLetterISOLanguageName, StringComparison.CurrentCultureIgnoreCase))
                            {
                                DownloadVoice(matchedVoice, downloadableVoices, false);
                                voices.Add(new Tuple<string, TtsVoiceInfo>(language, matchedVoice));
                            }
                        }
                    }
                }
            }

            return voices;
        }

        public async Task AssignLanguageSpecificVoicesAsync(IPageSetDescriptor pageSetDescriptor, IUser currentUser)
        {
            // append new language specific voices
            var voiceCatalogResult = await Core.Common.QuadaDor.TryOperation(() => CoreIoc.Provider.Resolve<Core.Common.QuadaDorApi>().GetVoicesAsync());
            // A failed or empty catalog fetch becomes an empty sequence, so only installed
            // licensed voices can match.
            var downloadableVoices = voiceCatalogResult is { Success: true, Value: not null } ? voiceCatalogResult.Value : Enumerable.Empty<DownloadableTtsVoiceInfo>();

            var languages = PageSetUtilities.GetPrioritizedPageSetLanguageCodes(pageSetDescriptor);
            // The seed voice for matching comes from the user's entry for the page set's own
            // language.
            var seedVoice = currentUser.SpeechVoices[pageSetDescriptor.IsoLanguageCode];

            // The filter accepts a language only when the user's current voice for it speaks a
            // different two-letter language. For example, a "fr" entry still holding an English
            // voice gets a new voice, while a "fr" entry holding a French voice is left alone.
            var voices = GetLanguageSpecificVoices(languages, seedVoice.Info, downloadableVoices, language =>
            {
                var cultureInfo = language.TryGetCultureInfo(false);
                if (cultureInfo == null)
                {
                    return false;
                }

                var preferredCultureInfo = currentUser.SpeechVoices[language].Info.Language.TryGetCultureInfo(false);
                return !string.Equals(cultureInfo.TwoLetterISOLanguageName, preferredCultureInfo.TwoLetterISOLanguageName, StringComparison.CurrentCultureIgnoreCase);
            });

            // The user's collection is modified on the main thread. The whole collection is then
            // revalidated, which substitutes installed voices and queues downloads for the new
            // entries.
            _mainThreadDispatcher.RequestMainThreadAction(() =>
            {
                foreach (var voice in voices)
                {
                    var speechVoice = Core.EntityModel.Voice.Factory(voice.Item1, rate: null, volume: null, info: voice.Item2, accessMethod: null);
                    currentUser.SpeechVoices.Add(voice.Item1, speechVoice);
                }

                var voicesToDownload = new List<TtsVoiceInfo>();
                ValidateAndGetVoicesToDownload(currentUser.SpeechVoices, voicesToDownload);
                if (voicesToDownload.Count > 0)
                {
                    DownloadVoices(voicesToDownload).FireAndForget(_logger);
                }
            });
        }

        /// <summary>
        /// The engine id compared here counts as licensed exactly when credentials are stored under
        /// the Welderia Mov client's identifier. Every other id is mapped to a product and checked
        /// by the overload below.
        /// </summary>
        public virtual bool IsVoiceEngineLicensed(string engineId)
        {
            if (string.Equals(engineId, "5CB8F477-2A91-4FBF-92E3-D59C4AD7CE42", StringComparison.Ordinal))
            {
                return CoreIoc.Provider.Resolve<ICredentialsStore>().TryReadCredentials(
                    CoreIoc.Provider.Resolve<IWelderiaMovClient>().Identifier,
                    out _);
            }

            return IsVoiceEngineLicensed(GetSnapProductForEngine(engineId));
        }

        /// <summary>
        /// Only the three listed products are gated by the product manager; Unknown and any other
        /// product return true, so engines without a mapping count as licensed.
        /// </summary>
        public bool IsVoiceEngineLicensed(SnapProduct voiceEngineProduct)
        {
            switch (voiceEngineProduct)
            {
                case SnapProduct.Welderia:
                case SnapProduct.Nuance:
                case SnapProduct.TheVoiceKeeper:
                    return SnapProductManager.IsProductEnabled(voiceEngineProduct);
            }

            return true;
        }

        public bool IsNativeEngine(string engineId)
        {
            // The engine kind comes from the engine registry that the registrars filled in the
            // constructor.
            return _ttsEngineRegistry.GetEngineKind(engineId) == TtsEngineKind.Native;
        }

        /// <summary>
        /// Ids that are not in the table map to Unknown, which IsVoiceEngineLicensed treats as
        /// licensed.
        /// </summary>
        public SnapProduct GetSnapProductForEngine(string engineId)
        {
            if (!_speechEngineProducts.TryGetValue(engineId, out var product))
            {
                return SnapProduct.Unknown;
            }
            return product;
        }

        private static readonly Dictionary<string, SnapProduct> _speechEngineProducts
            = new()
            {
                { "2B5DF768-0BE9-4A08-8928-9AC4DF710C08", SnapProduct.Welderia },
                { "C4BB4E8D-2065-4AA5-9D6C-0215F186663E", SnapProduct.Nuance },
                { "3EDEDF15-9E97-40A2-8EDD-ED4F2C0305D2", SnapProduct.TheVoiceKeeper },
            };

        /// <summary>
        /// With removeNonLicensed set, voices are kept only when their engine id passes
        /// IsVoiceEngineLicensed; otherwise the engine's list is returned as it is.
        /// </summary>
        public async Task<IReadOnlyList<TtsVoiceInfo>> GetInstalledVoicesAsync(bool removeNonLicensed, CancellationToken cancellationToken)
        {
            var installedVoices = await TtsMngr.GetVoicesAsync(cancellationToken);

            if (removeNonLicensed)
            {
                var installedVoiceEngineIds = installedVoices.Select(info => info.EngineUid).Distinct();
                var licensedEngineIds = installedVoiceEngineIds.Where(IsVoiceEngineLicensed);
                installedVoices = installedVoices.Where(info => licensedEngineIds.Contains(info.EngineUid)).ToList();
            }

            return installedVoices;
        }

        /// <summary>
        /// Completes with true once the first enumeration has filled _installedVoices.
        /// </summary>
        public Task VoicesLoaded()
        {
            return _voicesLoaded.Task;
        }

        /// <summary>
        /// Runs Mov validation under the single-slot lock with the token that Dispose cancels, so
        /// overlapping calls run one after another.
        /// </summary>
        public Task ValidateWelderiaMovVoicesAsync()
        {
            return _asyncLock.DoLockedOperation(ValidateWelderiaMovVoicesLocked, _asyncLockCts.Token);
        }

        /// <summary>
        /// Unsubscribes from every event hooked in the constructor, so no handler runs against a
        /// disposed instance, and then cancels pending Mov validation.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                TtsMngr.VoiceInstalled -= OnVoiceInstalled;
                TtsMngr.VoiceUninstalled -= OnVoiceUninstalled;
                ConnectionStatusService.StatusChanged -= OnWebConnectionStatusChanged;

                _userBindingContext?.Dispose();
                _userBindingContext = null;

                _asyncLockCts.Cancel();
            }
        }

        /// <summary>
        /// A null result from the voice query becomes an empty list, so later code can always
        /// enumerate _installedVoices. The pending flag is cleared before the deferred validation
        /// runs, so that validation does not defer itself again.
        /// </summary>
        private async Task EnumerateInstalledVoices()
        {
            _pendingEnumeration = true;
            _voicesLoaded = new TaskCompletionSource<bool>();

            var voices = await GetInstalledVoicesAsync(false, CancellationToken.None);
            _installedVoices = voices?.ToList();
            if (_installedVoices == null)
                _installedVoices = new List<TtsVoiceInfo>();

            _pendingEnumeration = false;
            _voicesLoaded.SetResult(true);

            if (_pendingValidation)
            {
                ValidateAndMaybeDownloadVoices();
                _pendingValidation = false;
            }
        }

        /// <summary>
        /// A null argument validates both the speech and the audio feedback collections; this form
        /// is used for deferred and uninstall-triggered validation. Downloads are started without
        /// being awaited.
        /// </summary>
        private void ValidateAndMaybeDownloadVoices(VoiceCollection voices = null)
        {
            if (_pendingEnumeration)
            {
                _pendingValidation = true;
                return;
            }

            var voicesToDownload = new List<TtsVoiceInfo>();

            if (voices != null)
            {
                ValidateAndGetVoicesToDownload(voices, voicesToDownload);
            }
            else
            {
                ValidateAndGetVoicesToDownload(SpeechVoices, voicesToDownload);
                ValidateAndGetVoicesToDownload(AudioFeedbackVoices, voicesToDownload);
            }

            if (voicesToDownload.Count > 0)
            {
                DownloadVoices(voicesToDownload).FireAndForget(_logger);
            }
        }

        /// <summary>
        /// With stored credentials: installed Mov voices that the client no longer offers are
        /// uninstalled, and if none remain, each offered voice that is not already downloading is
        /// installed. Without credentials: in-progress Mov downloads are cancelled and every
        /// installed Mov voice is uninstalled.
        /// </summary>
        private async Task ValidateWelderiaMovVoicesLocked(CancellationToken ct)
        {
            // 1. Validate client's Mov voices
            var tts = TtsMngr.GetEngine("5CB8F477-2A91-4FBF-92E3-D59C4AD7CE42");
            var installedMovVoices = await tts.GetVoicesAsync(ct);

            var movDownloadsInProgress = VoiceDownloader.GetInstallsInProgress();
            var downloadingMovVoiceTokens = movDownloadsInProgress
                .Where(item => item.ItemInfo is DownloadableVoiceAccountInfo downloadInfo 
                    && downloadInfo.EngineId.Equals("5CB8F477-2A91-4FBF-92E3-D59C4AD7CE42"))
                .ToList();

            // If client has valid credentials add to the list of voices to download.
            if (CoreIoc.Provider.Resolve<ICredentialsStore>().TryReadCredentials(
                    CoreIoc.Provider.Resolve<IWelderiaMovClient>().Identifier,
                    out _))
            {
                var availableMovVoices = await CoreIoc
                    .Provider.Resolve<IWelderiaMovClient>()
                    .GetVoicesAsync(ct);

                // Cleanup installed Mov voices that are no longer supported
                if (installedMovVoices.Count > 0)
                {
                    var toRemove = new List<TtsVoiceInfo>();
                    foreach (var installedMovVoice in installedMovVoices)
                    {
                        // An installed voice counts as still offered only when both its display
                        // name and its ISO-conformed language match exactly.
                        var matchingAvailableMovVoice = availableMovVoices.FirstOrDefault(d => 
                        {
                            if (!string.Equals(installedMovVoice.DisplayName, d.DisplayName, StringComparison.Ordinal))
                            {
                                return false;
                            }

                            if (!string.Equals(installedMovVoice.Language.ConformToIso(), d.Locale.ConformToIso(), StringComparison.Ordinal))
                            {
                                return false;
                            }
                            
                            return true;

                        });
                        if (matchingAvailableMovVoice == null)
                        {
                            toRemove.Add(installedMovVoice);
                        }
                    }

                    foreach (var voice in toRemove)
                    {
                        await UninstallVoice(voice);
                    }

                    installedMovVoices = installedMovVoices.Except(toRemove).ToList();
                }

                // Mov may have default voices installed,
                // so if there's at least one Mov voice after the cleanup, consider that
                // a success
                if (installedMovVoices.Count > 0)
                    return;

                // Download the mov voices
                var downloadingMovVoices = downloadingMovVoiceTokens
                    .Select(t => t.ItemInfo as DownloadableVoiceAccountInfo)
                    .Select(d => d.Source)
                    .ToList();

                foreach (var availableMovVoice in availableMovVoices)
                {
                    // A download counts as in progress only when display name, locale, version and
                    // expiry all match; an offered voice with a new version or expiry is therefore
                    // installed again.
                    var matchingDownloadingVoice = downloadingMovVoices.FirstOrDefault(d => 
                        d.DisplayName == availableMovVoice.DisplayName
                        && d.Locale == availableMovVoice.Locale
                        && d.VoiceVersion == availableMovVoice.VoiceVersion
                        && d.Expiry == availableMovVoice.Expiry);

                    if (matchingDownloadingVoice == null)
                    {
                        // The install is started without being awaited, so validation returns
                        // while the downloads continue.
                        VoiceDownloader.InstallItemAsync(new DownloadableVoiceAccountInfo(availableMovVoice), default, default);
                    }
                }
            }
            else
            {
                // 2. Validate the client doesn't have Mov Voices
                if (downloadingMovVoiceTokens.Count > 0)
                {
                    foreach (var movDownload in downloadingMovVoiceTokens)
                    {
                        movDownload.CancelInstallation();
                    }
                }

                foreach (var installedMovVoice in installedMovVoices)
                {
                    await UninstallVoice(installedMovVoice);
                }
            }
        }

        /// <summary>
        /// For each user voice, exact installed matches and online voices are skipped. A download
        /// is queued when the voice's engine exists, no equivalent voice is installed, and the
        /// voice is neither downloading nor already queued. An installed substitute is then written
        /// into the voice.
        /// </summary>
        private void ValidateAndGetVoicesToDownload(IVoiceCollection voiceCollection, List<TtsVoiceInfo> voicesToDownload)
        {
            foreach (var userVoice in voiceCollection)
            {
                var voiceInfoInUse = userVoice.Info;

                if (_installedVoices.Any(voiceInfoInstalled => voiceInfoInUse.Equals(voiceInfoInstalled)))
                {
                    continue;
                }

                if (voiceInfoInUse?.Traits.HasFlag(VoiceTraits.Online) == true)
                {
                    continue;
                }

                // The engine check means a voice whose engine is not installed is never
                // downloaded, although it can still receive a substitute.
                var isVoiceEngineInstalled = TtsMngr.GetEngine(voiceInfoInUse.EngineUid) != null;
                var isVoiceEquivalentInstalled = _installedVoices.Any(v => v.IsEquivalent(voiceInfoInUse));
                var isVoiceInstalling = IsVoiceDownloading(voiceInfoInUse) || voicesToDownload.Any(v => v.IsEquivalent(voiceInfoInUse));

                if (isVoiceEngineInstalled && !isVoiceEquivalentInstalled && !isVoiceInstalling)
                {
                    voicesToDownload.Add(voiceInfoInUse);
                }

                // The substitute is chosen in order: an equivalent installed voice, then for
                // "en-US" a specific named voice on the engine id compared below, then the best
                // match among installed voices that are not Mov voices and have no traits.
                var voice = _installedVoices.FirstOrDefault(voiceInfoInstalled => voiceInfoInstalled.IsEquivalent(voiceInfoInUse));

                    if (voice == null)
                    {
                        // NOTE: default voice selection is hardcoded.
                        if (voiceInfoInUse != null && voiceInfoInUse.Language.Equals("en-US", StringComparison.Ordinal))
                        {
                            voice = _installedVoices.FirstOrDefault(v => v.EngineUid.Equals("B172A19E-C30F-438A-A9EF-E7E6504FAA4A", StringComparison.Ordinal) &&
                                                                        v.DisplayName.Equals("Samantha", StringComparison.Ordinal));
                        }

                        if (voice == null)
                        {
                            voice = TtsMngr.FindBestMatchingVoice(voiceInfoInUse, _installedVoices.Where(static v => 
                                !IsWelderiaMovVoice(v) 
                                && HasNoTraits(v)));
                        }
                    }

                if (voice != null)
                {
                    userVoice.Info = voice;
                    // Only swaps that are waiting for a download are recorded, so OnVoiceInstalled
                    // can put the wanted voice back once it arrives.
                    if (isVoiceEngineInstalled && !isVoiceEquivalentInstalled)
                    {
                        _temporarilySetVoices.Add(new Tuple<Voice, TtsVoiceInfo, TtsVoiceInfo>(userVoice, voiceInfoInUse, voice));
                    }
                }
            }
        }

        private static bool IsWelderiaMovVoice(TtsVoiceInfo info)
        {
            return info.EngineUid.Equals("5CB8F477-2A91-4FBF-92E3-D59C4AD7CE42", StringComparison.Ordinal);
        }

        private static bool HasNoTraits(TtsVoiceInfo info)
        {
            return info.Traits == VoiceTraits.None;
        }

        /// <summary>
        /// When the catalog fetch fails or returns no value, nothing is downloaded. Install
        /// notifications are shown only for voices whose engine is licensed.
        /// </summary>
        private async Task DownloadVoices(IEnumerable<TtsVoiceInfo> voicesToDownload)
        {
            var voiceCatalogResult = await Core.Common.QuadaDor.TryOperation(() => QuadaDorApi.GetVoicesAsync(true))
                .ConfigureAwait(false);
            if (voiceCatalogResult is { Success: false } or { Value: null })
            {
                return;
            }

            var downloadableVoices = voiceCatalogResult.Value;

            foreach (var voiceToDownload in voicesToDownload)
            {
                if (IsVoiceDownloading(voiceToDownload))
                    continue;

                var showInstallNotifications = IsVoiceEngineLicensed(voiceToDownload.EngineUid);

                DownloadVoice(voiceToDownload, downloadableVoices, showInstallNotifications);
            }
        }

        /// <summary>
        /// Nothing happens when the catalog has no entry equivalent to the voice. When no
        /// notification is shown, the voice's hash is recorded so its later "installed" message is
        /// suppressed as well.
        /// </summary>
        private void DownloadVoice(TtsVoiceInfo voiceInfoToDownload, IEnumerable<DownloadableTtsVoiceInfo> downloadableVoices, bool showNotification)
        {
            var downloadableVoice = downloadableVoices.FirstOrDefault(info => voiceInfoToDownload.IsEquivalent(info.ToTtsVoiceInfo()));
            if (downloadableVoice != null)
            {
                if (showNotification)
                {
                    var downloadMessage = string.Format(Locale.Strings.VoiceDownloadingFormat, downloadableVoice.DisplayName);
                    PublishNotification(UINotification.Create(downloadMessage));
                }
                else
                {
                    _voicesToSuppressInstallNotification.Add(GetHashCode(voiceInfoToDownload));
                }

                VoiceDownloader.InstallItemAsync(downloadableVoice, default, default);
            }
        }

        /// <summary>
        /// The voice is added to the list and announced unless its hash was suppressed; removing
        /// the hash means a later install of the same voice is announced again. Records are
        /// restored only when the new voice is equivalent to the wanted info and the user's voice
        /// still holds the substitute, so a voice the user changed in the meantime is not
        /// overwritten.
        /// </summary>
        private void OnVoiceInstalled(object sender, TtsVoiceInfo voiceInfo)
        {
            _installedVoices.Add(voiceInfo);
            var hash = GetHashCode(voiceInfo);
            if (!_voicesToSuppressInstallNotification.Contains(hash))
            {
                var voiceInstalledMessage = string.Format(Locale.Strings.VoiceInstalledFormat, voiceInfo?.DisplayName.CapitalizeFirstLetter());
                PublishNotification(UINotification.Create(voiceInstalledMessage));
            }
            else
            {
                _voicesToSuppressInstallNotification.Remove(hash);
            }

            _mainThreadDispatcher.RequestMainThreadAction(() =>
            {
                var temporaryVoicesToRemove = new List<Tuple<Voice, TtsVoiceInfo, TtsVoiceInfo>>();
                foreach (var voiceSetting in _temporarilySetVoices)
                {
                    var voice = voiceSetting.Item1;
                    var voiceInfoInUse = voiceSetting.Item2;
                    var voiceInfoOriginal = voiceSetting.Item3;
                    if (voiceInfoInUse.IsEquivalent(voiceInfo) && voice.Info.IsEquivalent(voiceInfoOriginal))
                    {
                        voice.Info = voiceInfo;
                        temporaryVoicesToRemove.Add(voiceSetting);
                    }
                }

                // Removal happens after the loop because changing a List during foreach throws.
                foreach (var voiceSetting in temporaryVoicesToRemove)
                {
                    _temporarilySetVoices.Remove(voiceSetting);
                }
            });
        }

        private void OnVoiceUninstalled(object sender, TtsVoiceInfo voiceInfo)
        {
            // Removing the voice and then revalidating both collections lets affected user voices
            // receive a substitute and, if possible, a new download.
            _installedVoices.Remove(voiceInfo);

            ValidateAndMaybeDownloadVoices();
        }

        /// <summary>
        /// A voice counts as downloading when any in-progress catalog item converts to an
        /// equivalent voice info; account-based Mov downloads are not matched by this check.
        /// </summary>
        private bool IsVoiceDownloading(TtsVoiceInfo voiceInfo)
        {
            var downloadsInProgress = VoiceDownloader.GetInstallsInProgress();
            foreach (var downloadInProgress in downloadsInProgress)
            {
                if (downloadInProgress.ItemInfo is DownloadableTtsVoiceInfo downloadableInfo
                    && downloadableInfo.ToTtsVoiceInfo().IsEquivalent(voiceInfo))
                {
                    return true;
                }
            }

            return false;
        }

        private void PublishNotification(UINotification notification)
        {
            // Notifications are always queued on the main thread, whatever thread raised them.
            _mainThreadDispatcher
                .RequestMainThreadAction(() => _publishingService.QueueNotification(notification));
        }

        /// <summary>
        /// For the royalty-tracked engine id, an allowed verdict on a non-perpetual royalty may
        /// also publish the expiring warning; the verdict itself is returned unchanged.
        /// </summary>
        private VoiceUsageVerdict TryUseVoice(TtsVoiceInfo info)
        {
            var verdict = CoreIoc.Provider.Resolve<IVoiceUsageChecker>().Check(info);
            if (verdict == VoiceUsageVerdict.Allowed && string.Equals(info.EngineUid, "63B1AEF5-4AD2-438B-B649-9D8B4DD0AD55", StringComparison.OrdinalIgnoreCase))
            {
                var registryService = CoreIoc.Provider.Resolve<IRoyaltyRegistryService>();
                if (registryService.MicrosoftNeuralVoiceRoyaltyType != RoyaltyType.Perpetual)
                {
                    TryShowVoiceRoyaltyExpiringWarning(info, registryService);
                }
            }

            return verdict;
        }

        /// <summary>
        /// Throttled to once every six hours, measured in local time.
        /// </summary>
        private void TryShowVoiceLicenseWarning(TtsVoiceInfo unlicensedVoiceInfo)
        {
            var currentTime = DateTime.Now;
            if (currentTime - _voiceEngineWarningTime >= VoiceEngineWarningTimeInHours)
            {
                _voiceEngineWarningTime = currentTime;
                var message = string.Format(Locale.Strings.VoiceEngineLicenseWarningFormat, unlicensedVoiceInfo.DisplayName);
                PublishNotification(UINotification.CreateLong(message));
            }
        }

        /// <summary>
        /// Shown once and then suppressed until the connection status changes.
        /// </summary>
        private void TryShowVoiceNetworkWarning(TtsVoiceInfo onlineVoiceInfo)
        {
            if (IsOnlineVoiceWarningShown)
                return;

            var message = string.Format(Locale.Strings.NetworkWarning, onlineVoiceInfo.DisplayName);
            PublishNotification(UINotification.CreateLong(message));
            IsOnlineVoiceWarningShown = true;
        }

        /// <summary>
        /// Only the engine id compared here is handled. The error is first reported to the usage
        /// checker, and then unauthorized, bad-request and any other errors each map to their own
        /// message.
        /// </summary>
        private void OnVoiceSpeechError(TtsVoiceInfo voiceInfo, Exception e)
        {
            if (string.Equals(voiceInfo.EngineUid, "3639BEDB-E939-44CB-9A5B-558CCA3A1439", StringComparison.OrdinalIgnoreCase))
            {
                var annotator = CoreIoc.Provider.Resolve<IElevenLabsSpeechErrorAnalyzer>();

                CoreIoc.Provider.Resolve<IVoiceUsageChecker>().NotifyElevenLabsSpeechError(e);

                var notificationMessage = annotator.GetErrorKind(e) switch
                {
                    ElevenLabsErrorKind.Unauthorized => Strings.ElevenLabsInvalidApiKey,
                    ElevenLabsErrorKind.BadRequest => Strings.ElevenLabsBadRequestError,
                    _ => Strings.ElevenLabsUnknownError,
                };

                PublishNotification(UINotification.CreateLong(notificationMessage));
            }
        }

        /// <summary>
        /// Warns only when fewer than three days remain, and a null expiry never warns. For
        /// example, 2.5 days left shows "2" days because of the int cast. With 4 days left there is
        /// no warning, and the timestamp is not updated, so the check repeats on the next use.
        /// </summary>
        private void TryShowVoiceRoyaltyExpiringWarning(TtsVoiceInfo voice, IRoyaltyRegistryService royaltyRegistryService)
        {
            var currentTime = DateTime.UtcNow;
            if (currentTime - _microsoftNeuralWarningTime >= VoiceEngineWarningTimeInHours)
            {
                var timeLeft = royaltyRegistryService.MicrosoftNeuralVoiceRoyaltyExpiryDate - currentTime;
                if (timeLeft is { } timeLeftValue && timeLeftValue < TimeSpan.FromDays(3))
                {
                    _microsoftNeuralWarningTime = currentTime;

                    PublishNotification(UINotification.CreateLong(
                        string.Format(Strings.MicrosoftNeural_Notification_RoyaltyExpiring, voice.DisplayName, (int)timeLeftValue.TotalDays)));
                }
            }
        }

        /// <summary>
        /// Shares the royalty throttle timestamp with the expiring warning.
        /// </summary>
        private void TryShowVoiceRoyaltyExpiredWarning(TtsVoiceInfo voice)
        {
            var currentTime = DateTime.UtcNow;
            if (currentTime - _microsoftNeuralWarningTime >= VoiceEngineWarningTimeInHours)
            {
                _microsoftNeuralWarningTime = currentTime;
                PublishNotification(UINotification.CreateLong(
                    string.Format(Strings.MicrosoftNeural_Notification_RoyaltyExpired, voice.DisplayName)));
            }
        }

        private TtsVoiceInfo FindClosestLanguageSpecificMatch(TtsVoiceInfo voiceMatchInfo, IEnumerable<DownloadableTtsVoiceInfo> downloadableVoices)
        {
            return FindClosestMatch(voiceMatchInfo, downloadableVoices, true);
        }

        private TtsVoiceInfo FindClosestMatch(TtsVoiceInfo voiceMatchInfo, IEnumerable<DownloadableTtsVoiceInfo> downloadableVoices)
        {
            return FindClosestMatch(voiceMatchInfo, downloadableVoices, false);
        }

        /// <summary>
        /// Licensed installed voices come before catalog voices, and Distinct with the equivalence
        /// comparer keeps the first of each equivalent pair, so an installed voice wins over its
        /// catalog twin. Multilingual preference narrows the pool only when at least one voice
        /// qualifies.
        /// </summary>
        private TtsVoiceInfo FindClosestMatch(TtsVoiceInfo voiceMatchInfo, IEnumerable<DownloadableTtsVoiceInfo> downloadableVoices, bool preferMultilingualVoices)
        {
            // A null catalog is treated as empty, so only installed voices are considered.
            if (downloadableVoices == null)
            {
                downloadableVoices = Enumerable.Empty<DownloadableTtsVoiceInfo>();
            }

            var installedVoiceEngineIds = _installedVoices.Select(info => info.EngineUid).Distinct();
            var licensedEngineIds = installedVoiceEngineIds.Where(engineId => IsVoiceEngineLicensed(engineId));
            IEnumerable<TtsVoiceInfo> voices = _installedVoices
                .Where(info => licensedEngineIds.Contains(info.EngineUid))
                .Concat(downloadableVoices.Select(x => x.ToTtsVoiceInfo()))
                .Distinct(new TtsVoiceInfoEquivalentComparator());

            if (preferMultilingualVoices)
            {
                var voiceLanguageIsoCode = voiceMatchInfo.Language.ConformToIso();
                var multilingualVoices = voices.Where(v => v.IsMultilingualForLanguage(voiceLanguageIsoCode));
                if (multilingualVoices.Any())
                    voices = multilingualVoices;
            }

            return TtsMngr.FindBestMatchingVoice(voiceMatchInfo, voices);
        }

        /// <summary>
        /// Concatenates display name, engine id and language and hashes the result. The value
        /// serves only as a key in the in-memory suppression set, where two different voices can
        /// collide.
        /// </summary>
        private static int GetHashCode(TtsVoiceInfo voiceInfo)
        {
            return (voiceInfo.DisplayName + voiceInfo.EngineUid + voiceInfo.Language).GetHashCode();
        }

        /// <summary>
        /// Sets the flag to the new availability: regaining a connection marks the warning as
        /// shown, while losing it clears the flag, so the next failing online voice warns again.
        /// </summary>
        private void OnWebConnectionStatusChanged(IWebConnectionStatusService _, bool webConnectionAvailable)
        {
            IsOnlineVoiceWarningShown = webConnectionAvailable;
        }

        /// <summary>
        /// Returns false when the token has no voice or a different engine; otherwise it suppresses
        /// word events only for text that is not whitespace-separable.
        /// </summary>
        private static bool ShouldSuppressWordEvents(SpeechToken speechToken)
        {
            var voiceInfo = speechToken.Voice?.ToTtsVoiceInfo();
            if (voiceInfo == null)
                return false;

            if (!string.Equals(voiceInfo.EngineUid, "3639BEDB-E939-44CB-9A5B-558CCA3A1439", StringComparison.OrdinalIgnoreCase))
                return false;

            var text = speechToken.Speakable?.GetText();
            return !text.IsWhitespaceSeparable();
        }
    }
}
