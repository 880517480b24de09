// Plain stand-in for the native Nuance engine (its SDK is not here): it lists no voices and speaks nothing.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Briteza.Tts.Nuance.Net
{
    /// <summary>
    /// Carries the Nuance engine's identity so its voices and licence are matched to it; installs
    /// nothing and makes no voices.
    /// </summary>
    public class NetNuanceEngine : INuanceEngine
    {
        private readonly ITtsLogger _logger;

        public NetNuanceEngine(ITtsLogger logger, ITtsVoicePathProvider voicePathProvider, ITtsAudioStreamerFactory audioStreamerFactory)
        {
            _logger = logger;
            Info = new TtsEngineInfo
            {
                DisplayName = "Nuance",
                Manufacturer = "Nuance",
                Name = "Nuance",
                Version = "3.5.0",
                Uid = "C4BB4E8D-2065-4AA5-9D6C-0215F186663E"
            };
        }

        public TtsEngineInfo Info { get; }

        public Task<IReadOnlyList<TtsVoiceInfo>> GetVoicesAsync(CancellationToken cancellationToken)
        {
            return Task.FromResult<IReadOnlyList<TtsVoiceInfo>>(new List<TtsVoiceInfo>());
        }

        public ITtsVoice FactoryVoice(TtsVoiceInfo info)
        {
            return null;
        }

        public Task<TtsVoiceInfo> InstallVoiceAsync(string voiceDataLocation, ITtsZipFileService zipFileService, ITtsOperationProgressCallback<bool> progressCallback, CancellationToken cancellationToken)
        {
            _logger?.Log("The Nuance engine is not available; no voice was installed.");
            progressCallback?.OnOperationCompleted(false, new NuanceTtsException("The Nuance engine is not available."), false);
            return Task.FromResult<TtsVoiceInfo>(null);
        }

        public bool CanUninstallVoice(TtsVoiceInfo voiceInfo)
        {
            return false;
        }

        public Task<bool> UninstallVoiceAsync(TtsVoiceInfo voiceInfo)
        {
            return Task.FromResult(false);
        }

        public string GetPreferredPreviewText(TtsVoiceInfo voiceInfo)
        {
            return string.Empty;
        }
    }
}
