/*
 * Declares the app's speech service contract, exposing a TTS manager and a SpeechAudioService
 * alongside voice lookup, install and removal, licensing checks and per-language voice assignment.
 * Play starts playback for a sequencer id with a query callback and returns an
 * ISasCancellationToken for it. Licensing can be checked either by engine id string or by
 * SnapProduct, and GetSnapProductForEngine maps an engine id to its product.
 */
using Snap.Core.ProductManagement.Snap;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Briteza.Sas;
using Briteza.Tts;

namespace Snap.Core.Tts
{
    public interface ISnapSas
    {
        ITtsMngr TtsMngr { get; }

        SpeechAudioService Sas { get; }

        PlaybackState DefaultSequencerState { get; }

        void OnUserChanged(IUser user);

        ISasCancellationToken Play(string sequencerId, SnapSas.SasHelperPlaybackQuery queryCallback);

        Task<bool> UninstallVoice(TtsVoiceInfo voiceInfo);

        string GetVoicePreviewText(TtsVoiceInfo voiceInfo);

        TtsVoiceInfo FindClosestMatchAndDownloadIfNecessary(
            TtsVoiceInfo voiceMatchInfo,
            IEnumerable<DownloadableTtsVoiceInfo> downloadableVoices,
            bool showNotifications = false
        );

        /// <summary>
        /// Returns pairs of a string and a voice; languageFilter defaults to null when callers omit
        /// it.
        /// </summary>
        List<System.Tuple<string, TtsVoiceInfo>> GetLanguageSpecificVoices(
            IEnumerable<string> languages,
            TtsVoiceInfo seedVoice,
            IEnumerable<DownloadableTtsVoiceInfo> downloadableVoices,
            System.Func<string, bool> languageFilter = null
        );

        Task AssignLanguageSpecificVoicesAsync(IPageSetDescriptor pageSetDescriptor, IUser currentUser);

        bool IsVoiceEngineLicensed(string engineId);

        bool IsVoiceEngineLicensed(SnapProduct voiceEngineProduct);

        bool IsNativeEngine(string engineId);

        SnapProduct GetSnapProductForEngine(string engineId);

        /// <summary>
        /// The token defaults to CancellationToken.None when the caller passes none.
        /// </summary>
        Task<IReadOnlyList<TtsVoiceInfo>> GetInstalledVoicesAsync(bool removeNonLicensed, CancellationToken cancellationToken = default);

        Task VoicesLoaded();

        Task ValidateWelderiaMovVoicesAsync();
    }
}
