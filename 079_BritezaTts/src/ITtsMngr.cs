using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Briteza.Tts
{
    /// <summary>
    /// Holds the registered engines and routes every voice operation to the engine whose Uid is the
    /// voice's EngineUid.
    /// </summary>
    public interface ITtsMngr
    {
        /// <summary>
        /// Raised after an engine installed a voice.
        /// </summary>
        event EventHandler<TtsVoiceInfo> VoiceInstalled;

        /// <summary>
        /// Raised after an engine removed a voice.
        /// </summary>
        event EventHandler<TtsVoiceInfo> VoiceUninstalled;

        void RegisterEngine(ITtsEngine engine);

        /// <summary>
        /// Null when no engine with this Uid is registered.
        /// </summary>
        ITtsEngine GetEngine(string engineUid);

        /// <summary>
        /// The voices of all engines, in the order the engines were registered.
        /// </summary>
        Task<IReadOnlyList<TtsVoiceInfo>> GetVoicesAsync(CancellationToken cancellationToken);

        Task<TtsVoiceInfo> InstallVoiceAsync(string engineUid, string voiceDataLocation, ITtsZipFileService zipFileService, ITtsOperationProgressCallback<bool> progressCallback, CancellationToken cancellationToken);

        bool CanUninstallVoice(TtsVoiceInfo voiceInfo);

        Task<bool> UninstallVoiceAsync(TtsVoiceInfo voiceInfo);

        string GetPreferredPreviewText(TtsVoiceInfo voiceInfo);

        /// <summary>
        /// The candidate closest to the requested voice, or null when none speaks its language.
        /// </summary>
        TtsVoiceInfo FindBestMatchingVoice(TtsVoiceInfo requestedVoice, IEnumerable<TtsVoiceInfo> candidates);
    }
}
