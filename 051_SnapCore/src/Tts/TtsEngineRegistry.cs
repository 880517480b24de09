/*
 * Registers TTS engines with the TTS manager and records each engine's kind under its Info.Uid, so
 * other code can look up a kind from an engine id. A second registration with the same Uid is
 * logged as an error and ignored, so the first kind and manager registration stay in place.
 */
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using Snap.Core.Logging;
using Briteza.Tts;

namespace Snap.Core.Tts
{
    public sealed class TtsEngineRegistry : ITtsEngineRegistry
    {
        private readonly ILogger<TtsEngineRegistry> _logger;
        private readonly ITtsMngr _ttsMngr;
        /// <summary>
        /// Keys use the dictionary's default ordinal comparer, so uids differing only in case are
        /// distinct.
        /// </summary>
        private readonly Dictionary<string, TtsEngineKind> _registeredEngines = new Dictionary<string, TtsEngineKind>();

        public TtsEngineRegistry(ILogger<TtsEngineRegistry> logger, ITtsMngr ttsMngr)
        {
            _logger = logger;
            _ttsMngr = ttsMngr;
        }

        public void Register(ITtsEngine engine, TtsEngineKind engineKind)
        {
            var uid = engine.Info.Uid;
            if (_registeredEngines.TryGetValue(uid, out var registeredEngineKind))
            {
                _logger.LogError($"Attempt to register TTS engine {engineKind} with Id: {uid}, but it was is already registered with as: {registeredEngineKind}.");
                return;
            }

            // The manager registration runs before the kind is recorded; if it throws, the uid
            // stays unrecorded and a later retry can proceed.
            _ttsMngr.RegisterEngine(engine);
            _registeredEngines[uid] = engineKind;
        }

        public TtsEngineKind GetEngineKind(string engineId)
        {
            // Null or empty ids return Unknown silently; only unregistered non-empty ids log an
            // error.
            if (string.IsNullOrEmpty(engineId))
            {
                return TtsEngineKind.Unknown;
            }

            if (_registeredEngines.TryGetValue(engineId, out var engineKind))
            {
                return engineKind;
            }

            _logger.LogError($"Attempt to get TTS engine Id for {engineId}, but it was not registered.");
            return TtsEngineKind.Unknown;
        }
    }
}
