using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Briteza.Tts
{
    /// <summary>
    /// A speech engine: lists, installs and removes its voices and makes voices to speak with.
    /// </summary>
    public interface ITtsEngine
    {
        TtsEngineInfo Info { get; }

        Task<IReadOnlyList<TtsVoiceInfo>> GetVoicesAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Null when the info is not one of this engine's voices or the voice cannot be loaded.
        /// </summary>
        ITtsVoice FactoryVoice(TtsVoiceInfo info);

        /// <summary>
        /// Installs the voice package at voiceDataLocation and returns the voice it added, or null.
        /// </summary>
        Task<TtsVoiceInfo> InstallVoiceAsync(string voiceDataLocation, ITtsZipFileService zipFileService, ITtsOperationProgressCallback<bool> progressCallback, CancellationToken cancellationToken);

        bool CanUninstallVoice(TtsVoiceInfo voiceInfo);

        Task<bool> UninstallVoiceAsync(TtsVoiceInfo voiceInfo);

        string GetPreferredPreviewText(TtsVoiceInfo voiceInfo);
    }
}
