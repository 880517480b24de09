/*
 * Decides whether a TTS voice may be used, choosing the rule by engine uid. The first fixed uid
 * goes through the royalty registry. The second goes through the ElevenLabs policy unless an
 * unauthorized speech error has blocked it. Any other engine is allowed if the SAS reports it
 * licensed, and otherwise only a limited number of times. NotifyElevenLabsSpeechError sets the
 * block and a credential change with a non-empty API key clears it; Dispose unsubscribes from
 * those changes.
 */
using Briteza.Tts;
using Briteza.Tts.Welderia;
using Briteza.Tts.ElevenLabs;
using Briteza.Tts.MicrosoftNeural;
using Briteza.Tts.Nuance;

namespace Snap.Core.Tts
{
    public sealed class VoiceUsageChecker : IVoiceUsageChecker
    {
        private readonly IElevenLabsCredentialsStore _credentialsStore;
        private readonly IElevenLabsVoiceUsagePolicy _elevenLabsPolicy;
        private readonly Services.RoyaltyRegistry.IRoyaltyRegistryService _royaltyRegistryService;
        private readonly ISnapSas _snapSas;
        private readonly IElevenLabsSpeechErrorAnalyzer _speechErrorAnalyzer;

        private bool _elevenLabsBlocked;
        /// <summary>
        /// One count shared by all unlicensed engines; nothing shown here resets it.
        /// </summary>
        private int _restrictedUsageCount;

        private readonly object _lock = new object();
        /// <summary>
        /// With 5, checks one to five of unlicensed engines are Allowed as the count runs 0 to 5;
        /// the sixth and later get NotLicensed.
        /// </summary>
        private static readonly int AllowedUsageBeforeRestriction = 5; 

        public VoiceUsageChecker(IElevenLabsVoiceUsagePolicy elevenLabsPolicy, 
            Services.RoyaltyRegistry.IRoyaltyRegistryService royaltyRegistryService,
            ISnapSas snapSas, 
            IElevenLabsCredentialsStore credentialsStore,
            IElevenLabsSpeechErrorAnalyzer speechErrorAnalyzer)
        {
            _elevenLabsPolicy = elevenLabsPolicy;
            _royaltyRegistryService = royaltyRegistryService;
            _snapSas = snapSas;
            _credentialsStore = credentialsStore;
            _speechErrorAnalyzer = speechErrorAnalyzer;
            // The store keeps a reference to this checker until Dispose detaches the handler.
            _credentialsStore.CredentialsChanged += OnCredentialsChanged;
        }

        public void Dispose()
        {
            _credentialsStore.CredentialsChanged -= OnCredentialsChanged;
        }

        public VoiceUsageVerdict Check(TtsVoiceInfo info)
        {
            // Engine uids are compared case-insensitively.
            if (string.Equals(info.EngineUid, "63B1AEF5-4AD2-438B-B649-9D8B4DD0AD55", System.StringComparison.OrdinalIgnoreCase))
            {
                // Waits synchronously on the async registration; a false result refuses the voice
                // as NotLicensed.
                if (!_royaltyRegistryService.RegisterMicrosoftNeuralVoiceUsageAsync(info.DisplayName).GetAwaiter().GetResult())
                {
                    return VoiceUsageVerdict.NotLicensed;
                }

                return VoiceUsageVerdict.Allowed;
            }
            
            if (string.Equals(info.EngineUid, "3639BEDB-E939-44CB-9A5B-558CCA3A1439", System.StringComparison.OrdinalIgnoreCase))
            {
                lock (_lock)
                {
                    // Only the flag read is under the lock; the policy check below runs outside
                    // it.
                    if (_elevenLabsBlocked)
                    {
                        return VoiceUsageVerdict.NotAuthorized;
                    }
                }

                return _elevenLabsPolicy.Check();
            }

            // Check Licensing Engines
            if (_snapSas.IsVoiceEngineLicensed(info.EngineUid))
            {
                return VoiceUsageVerdict.Allowed;
            }

            if (_restrictedUsageCount >= AllowedUsageBeforeRestriction)
            {
                return VoiceUsageVerdict.NotLicensed;
            }

            _restrictedUsageCount++;
            return VoiceUsageVerdict.Allowed;
        }

        public void NotifyElevenLabsSpeechError(System.Exception e)
        {
            var errorKind = _speechErrorAnalyzer.GetErrorKind(e);
            // Only Unauthorized errors set the block; other error kinds leave it as it is.
            if (errorKind == ElevenLabsErrorKind.Unauthorized)
            {
                lock (_lock)
                {
                    _elevenLabsBlocked = true;
                }
            }
        }

        private void OnCredentialsChanged(object sender, ElevenLabsCredentialsChangedEventArgs e)
        {
            // A null or empty key leaves the block as it was, so clearing credentials does not
            // unblock.
            if (string.IsNullOrEmpty(e.ApiKey))
            {
                return;
            }

            lock (_lock)
            {
                _elevenLabsBlocked = false;
            }
        }
    }
}
