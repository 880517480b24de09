/*
 * Wraps the embedded speech SDK as a text-to-speech engine. The constructor builds one shared
 * EmbeddedSpeechConfig from every path the provider reports, and voice listing opens a synthesizer
 * on a config and maps each SDK voice to a TtsVoiceInfo, reading version and age from a Tokens.xml
 * in the voice folder. Installing extracts a zip into a temporary folder under the writable path
 * and lists that folder on its own config. The voice is accepted only if the folder holds exactly
 * one voice whose key is not already listed; it is then copied into a folder named for its
 * language. Uninstalling deletes the folder found by language and display name, then rebuilds the
 * shared config from the remaining paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.CognitiveServices.Speech;
using Microsoft.Extensions.Logging;
using Briteza.Tts.MicrosoftNeural.Internal;

namespace Briteza.Tts.MicrosoftNeural
{
    public class MicrosoftNeuralEngine : IMicrosoftNeuralEngine, ITtsEngine
    {
        private const string UnknownVersionString = "Unknown";
        private readonly ILoggerFactory _loggerFactory;
        private readonly ILogger<MicrosoftNeuralEngine> _logger;
        private readonly ITtsVoicePathProvider _pathProvider;
        private readonly ITtsAudioStreamerFactory _audioStreamerFactory;
        private readonly IMicrosoftNeuralVoiceInfoFileReader _voiceInfoFileReader;
        /// <summary>
        /// Not readonly because UninstallVoiceAsync replaces it, and the public GetVoicesAsync
        /// reads whichever config is current.
        /// </summary>
        private EmbeddedSpeechConfig _config;

        public MicrosoftNeuralEngine(ILoggerFactory loggerFactory,
            IMicrosoftNeuralVoicePathProvider pathProvider,
            ITtsAudioStreamerFactory audioStreamerFactory,
            IMicrosoftNeuralVoiceInfoFileReader voiceInfoFileReader)
        {
            _loggerFactory = loggerFactory;
            _logger = loggerFactory.CreateLogger<MicrosoftNeuralEngine>();
            _pathProvider = pathProvider;
            _audioStreamerFactory = audioStreamerFactory;
            _voiceInfoFileReader = voiceInfoFileReader;

            // Every provider path goes in regardless of its type, so read-only and user voices are
            // listed together.
            _config = EmbeddedSpeechConfig.FromPaths(_pathProvider
                .GetVoicePaths()
                .Select(vp => vp.Path)
                .ToArray());

            Info = new TtsEngineInfo
            {
                DisplayName = "Microsoft Embedded Speech",
                Version = typeof(SpeechSynthesizer).Assembly.GetName().Version?.ToString() ?? UnknownVersionString,
                Manufacturer = "Microsoft",
                Name = "MicrosoftNeural",
                Uid = "63B1AEF5-4AD2-438B-B649-9D8B4DD0AD55",
            };
        }

        public TtsEngineInfo Info { get; }

        public Task<IReadOnlyList<TtsVoiceInfo>> GetVoicesAsync(CancellationToken cancellationToken)
        {
            return GetVoicesAsync(_config, cancellationToken);
        }

        private async Task<IReadOnlyList<TtsVoiceInfo>> GetVoicesAsync(EmbeddedSpeechConfig config,
            CancellationToken cancellationToken)
        {
            var voices = new List<TtsVoiceInfo>();
            // A fresh synthesizer is made and disposed on each call, so the same code can list the
            // shared config or a temporary one during install.
            using var synth = new SpeechSynthesizer(config);
            var result = await synth.GetVoicesAsync();
            foreach (var voiceInfo in result.Voices)
            {
                // Cancellation is only checked between voices, after the SDK has already returned
                // the whole list.
                cancellationToken.ThrowIfCancellationRequested();
                var (displayName, language) = MicrosoftNeuralVoiceNameParser.Parse(voiceInfo.Name);
                // Any value other than Male or Female falls through to Neutral.
                var gender = voiceInfo.Gender == SynthesisVoiceGender.Male
                    ? VoiceGender.Male
                    : voiceInfo.Gender == SynthesisVoiceGender.Female
                        ? VoiceGender.Female
                        : VoiceGender.Neutral;

                var metadata = await _voiceInfoFileReader.ReadVoiceMetadataAsync(Path.Combine(voiceInfo.VoicePath,
                    "Tokens.xml"));
                var version = metadata.TryGetValue("Version", out var versionString)
                    ? versionString
                    : "Unknown";

                // With no Age key the string "Adult" is parsed. A value that fails the
                // case-insensitive parse also ends as VoiceAge.Adult.
                VoiceAge voiceAge = Enum.TryParse(metadata.TryGetValue("Age", out var ageString) ? ageString : "Adult",
                    true, out VoiceAge voiceAgeEnum)
                    ? voiceAgeEnum
                    : VoiceAge.Adult;

                var voice = new TtsVoiceInfo
                {
                    Key = voiceInfo.Name,
                    Version = version,
                    DisplayName = displayName,
                    EngineUid = Info.Uid,
                    Language = language,
                    Gender = gender,
                    Age = voiceAge,
                };

                voices.Add(voice);
            }

            return voices;
        }

        public ITtsVoice FactoryVoice(TtsVoiceInfo info)
        {
            return new MicrosoftNeuralVoice(_loggerFactory.CreateLogger<MicrosoftNeuralVoice>(),
                _pathProvider, info, _audioStreamerFactory);
        }

        public async Task<TtsVoiceInfo> InstallVoiceAsync(string voiceDataLocation,
            ITtsZipFileService zipFileService,
            ITtsOperationProgressCallback<bool> progressCallback,
            CancellationToken cancellationToken)
        {
            // A null progressCallback is allowed, and every report to it is then skipped.
            if (zipFileService == null)
                throw new ArgumentNullException(nameof(zipFileService));

            var writeablePath = GetWritablePath();
            // With no writable location the method reports failure (not cancelled, no error) and
            // returns null instead of throwing.
            if (string.IsNullOrEmpty(writeablePath))
            {
                progressCallback?.OnOperationCompleted(false, null, false);
                return null;
            }

            // This snapshot, taken before extraction, is what lets a zip holding an already
            // present voice be rejected later.
            var preInstallVoices = await GetVoicesAsync(cancellationToken).ConfigureAwait(false);

            ITtsOperationProgressCallback callbackWrapper = null;
            if (progressCallback != null)
            {
                // Adapts the non-generic callback used by extraction to the caller's generic one.
                // Success is true only when not cancelled and no error, e.g. (false, null) becomes
                // OnOperationCompleted(false, null, true).
                callbackWrapper = new TtsConcreteProgressOperationCallback(progressCallback.ProgressFrequencyRatio,
                    (received, total) => progressCallback.OnProgressChanged(received, total),
                    (wasCancelled, error) =>
                        progressCallback.OnOperationCompleted(wasCancelled, error,
                            !wasCancelled && error == null));
            }

            TtsVoiceInfo newVoice;
            // Disposing the token at the end of the block covers every return path below,
            // including the rejections.
            using (var tempPathToken = new TempPathToken(writeablePath))
            {
                // Extract to temporary path, and get voice info contained within it
                await Task.Run(() =>
                    zipFileService.ExtractZipFile(voiceDataLocation, tempPathToken.FullPath, cancellationToken,
                        callbackWrapper), cancellationToken).ConfigureAwait(false);

                // Check the extraction actually contains a valid voice
                var config = EmbeddedSpeechConfig.FromPaths(tempPathToken.FullPath);
                var newVoices = await GetVoicesAsync(config, cancellationToken).ConfigureAwait(false);
                // Zero voices and more than one are both rejected with a plain failure that
                // carries no error.
                if (newVoices.Count != 1)
                {
                    progressCallback?.OnOperationCompleted(false, null, false);
                    return null;
                }

                // Is this new voice actually not present in the pre-installed voices?
                newVoice = newVoices.Single();
                var ttsVoiceInfoKeyComparer = new TtsVoiceInfoKeyComparer();
                // Keys are compared through TtsVoiceInfoKeyComparer, so an extracted voice with
                // the same SDK name counts as already installed.
                if (preInstallVoices.Contains(newVoice, ttsVoiceInfoKeyComparer))
                {
                    progressCallback?.OnOperationCompleted(false, null, false);
                    return null;
                }

                // Copy extracted temp directory to writable path
                var finalDestinationPath = Path.Combine(writeablePath, newVoice.Language);
                Directory.CreateDirectory(Path.GetDirectoryName(finalDestinationPath));
                FileSystemUtilities.CopyAllFiles(tempPathToken.FullPath, finalDestinationPath);

                return newVoice;
            }
        }

        public bool CanUninstallVoice(TtsVoiceInfo voiceInfo)
        {
            if (!string.Equals(voiceInfo.EngineUid, Info.Uid, StringComparison.Ordinal))
                return false;

            // The key check only runs once the engine uid matches, so a voice from another engine
            // returns false even with an empty key.
            if (string.IsNullOrEmpty(voiceInfo.Key))
                throw new ArgumentException("TtsVoiceInfo.Key cannot be null for Microsoft Embedded Speech.");

            var writeablePath = GetWritablePath();
            if (string.IsNullOrEmpty(writeablePath))
                return false;

            var voiceDataPath = GetVoiceDataPath(voiceInfo);

            // True only when the found folder starts with the writable path, compared
            // case-insensitively. A voice found only under another location returns false.
            return voiceDataPath != null && voiceDataPath.StartsWith(writeablePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Runs synchronously and returns completed tasks. It locates the folder through
        /// GetVoiceDataPath alone.
        /// </summary>
        public Task<bool> UninstallVoiceAsync(TtsVoiceInfo voiceInfo)
        {
            if (!string.Equals(voiceInfo.EngineUid, Info.Uid, StringComparison.Ordinal))
                return Task.FromResult(false);

            var dataPath = GetVoiceDataPath(voiceInfo);
            if (string.IsNullOrEmpty(dataPath))
                return Task.FromResult(false);

            try
            {
                // The delete is recursive. An exception from it or from rebuilding the config is
                // logged and turned into a false result.
                Directory.Delete(dataPath, true);

                // Re-create config with any remaining paths
                _config = EmbeddedSpeechConfig.FromPaths(_pathProvider
                    .GetVoicePaths()
                    .Select(vp => vp.Path)
                    .ToArray());

                return Task.FromResult(true);
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, $"Voice uninstall failed for '{voiceInfo.DisplayName}'");
            }

            return Task.FromResult(false);
        }

        /// <summary>
        /// Gets the preferred Preview text for this Voice.
        /// </summary>
        /// <returns>The preview text. If the engine is not able to provide a preferred/localized value
        /// (or if it doesn't have a preferred value) then this value will be null. Microsoft engine does not
        /// appear to have this information.</returns>
        public string GetPreferredPreviewText(TtsVoiceInfo voiceInfo)
        {
            return null;
        }

        /// <summary>
        /// A User path wins at once; otherwise the first path that is not ReadOnly is used, else
        /// null. For [ReadOnly A, other B, User C] the result is C; for [ReadOnly A, other B] it is
        /// B.
        /// </summary>
        protected virtual string GetWritablePath()
        {
            var paths = _pathProvider.GetVoicePaths().ToList();
            if (paths.Count == 0)
                return null;

            string firstWritablePath = null;
            foreach (var voicePath in paths)
            {
                if (voicePath.Type == VoicePathType.User)
                    return voicePath.Path;

                if (firstWritablePath == null && voicePath.Type != VoicePathType.ReadOnly)
                    firstWritablePath = voicePath.Path;
            }

            return firstWritablePath;
        }

        protected string GetVoiceDataPath(TtsVoiceInfo voiceInfo)
        {
            foreach (var voicePath in _pathProvider.GetVoicePaths())
            {
                // Checks the provider paths in order and returns the first existing
                // path/Language/DisplayName folder.
                var voiceDataPath = Path.Combine(voicePath.Path, voiceInfo.Language, voiceInfo.DisplayName);
                if (Directory.Exists(voiceDataPath))
                    return voiceDataPath;
            }

            return null;
        }
    }
}
