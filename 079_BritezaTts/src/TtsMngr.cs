/*
 * Keeps a list of speech engines and sends each voice operation to the engine that GetEngine finds
 * for the voice's EngineUid. One lock guards the list, but listing, installing and removing voices
 * run outside it: GetVoicesAsync works on a copy, so an engine registered meanwhile joins only the
 * next listing. VoiceInstalled and VoiceUninstalled are raised only after the engine reports
 * success. FindBestMatchingVoice does not use the registered engines and ranks only the candidates
 * it is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Briteza.Tts
{
    /// <summary>
    /// Engines are kept by Info.Uid (case-insensitive); registering a Uid again replaces the engine
    /// in place. Operations on a voice whose engine is not registered do nothing and give
    /// null/false.
    /// </summary>
    public class TtsMngr : ITtsMngr
    {
        private readonly object _lock = new object();
        private readonly List<ITtsEngine> _engines = new List<ITtsEngine>();

        public event EventHandler<TtsVoiceInfo> VoiceInstalled;

        public event EventHandler<TtsVoiceInfo> VoiceUninstalled;

        public void RegisterEngine(ITtsEngine engine)
        {
            lock (_lock)
            {
                // The new engine and its Info must be non-null here, since its Uid is read inside
                // the lock for the comparison.
                var index = _engines.FindIndex(e => IsEngine(e, engine.Info.Uid));
                if (index >= 0)
                {
                    // Replacing at the same index keeps the engine's place, so re-registering the
                    // first of three engines still lists its voices first.
                    _engines[index] = engine;
                }
                else
                {
                    _engines.Add(engine);
                }
            }
        }

        public ITtsEngine GetEngine(string engineUid)
        {
            // An engine registered with an empty Uid can therefore never be found, and voices
            // without an EngineUid match no engine.
            if (string.IsNullOrEmpty(engineUid))
            {
                return null;
            }
            lock (_lock)
            {
                return _engines.FirstOrDefault(e => IsEngine(e, engineUid));
            }
        }

        /// <summary>
        /// An engine that fails to list its voices adds none; a cancellation is passed on.
        /// </summary>
        public async Task<IReadOnlyList<TtsVoiceInfo>> GetVoicesAsync(CancellationToken cancellationToken)
        {
            List<ITtsEngine> engines;
            lock (_lock)
            {
                // Copying the list lets engine calls await without holding the lock.
                engines = _engines.ToList();
            }
            var voices = new List<TtsVoiceInfo>();
            foreach (var engine in engines)
            {
                // Checked before each engine, so cancellation stops the listing even when an
                // engine ignores the token.
                cancellationToken.ThrowIfCancellationRequested();
                // Other exceptions from one engine are swallowed so the remaining engines are
                // still listed; an OperationCanceledException escapes and drops the voices
                // gathered so far.
                try
                {
                    var engineVoices = await engine.GetVoicesAsync(cancellationToken).ConfigureAwait(false);
                    if (engineVoices != null)
                    {
                        voices.AddRange(engineVoices);
                    }
                }
                catch (Exception e) when (!(e is OperationCanceledException))
                {
                }
            }
            return voices;
        }

        /// <summary>
        /// An unknown engine reports failure to the callback and gives null.
        /// </summary>
        public async Task<TtsVoiceInfo> InstallVoiceAsync(string engineUid, string voiceDataLocation, ITtsZipFileService zipFileService, ITtsOperationProgressCallback<bool> progressCallback, CancellationToken cancellationToken)
        {
            var engine = GetEngine(engineUid);
            if (engine == null)
            {
                // The callback still gets a completion: not cancelled, an
                // InvalidOperationException naming the Uid, and false as its result.
                progressCallback?.OnOperationCompleted(false, new InvalidOperationException($"No TTS engine with id {engineUid} is registered."), false);
                return null;
            }
            var voiceInfo = await engine.InstallVoiceAsync(voiceDataLocation, zipFileService, progressCallback, cancellationToken).ConfigureAwait(false);
            if (voiceInfo != null)
            {
                VoiceInstalled?.Invoke(this, voiceInfo);
            }
            return voiceInfo;
        }

        public bool CanUninstallVoice(TtsVoiceInfo voiceInfo)
        {
            return GetEngine(voiceInfo?.EngineUid)?.CanUninstallVoice(voiceInfo) ?? false;
        }

        public async Task<bool> UninstallVoiceAsync(TtsVoiceInfo voiceInfo)
        {
            var engine = GetEngine(voiceInfo?.EngineUid);
            if (engine == null || !await engine.UninstallVoiceAsync(voiceInfo).ConfigureAwait(false))
            {
                return false;
            }
            VoiceUninstalled?.Invoke(this, voiceInfo);
            return true;
        }

        public string GetPreferredPreviewText(TtsVoiceInfo voiceInfo)
        {
            return GetEngine(voiceInfo?.EngineUid)?.GetPreferredPreviewText(voiceInfo);
        }

        /// <summary>
        /// An equivalent candidate wins. Otherwise only candidates of the same language are taken
        /// ("en-US" and "en_US" are the same, case is ignored), failing those the same base language
        /// ("en"). Among them the best score wins: same display name 8, same engine 4, same gender
        /// 2, same age 1; on a tie the earlier candidate. No candidate of the language gives null.
        /// </summary>
        public TtsVoiceInfo FindBestMatchingVoice(TtsVoiceInfo requestedVoice, IEnumerable<TtsVoiceInfo> candidates)
        {
            // A null sequence becomes empty and null entries are dropped; the list is walked
            // several times below.
            var list = candidates?.Where(c => c != null).ToList() ?? new List<TtsVoiceInfo>();
            if (requestedVoice == null || list.Count == 0)
            {
                return null;
            }
            var equivalent = list.FirstOrDefault(c => c.IsEquivalent(requestedVoice));
            if (equivalent != null)
            {
                return equivalent;
            }
            var language = NormalizeLanguage(requestedVoice.Language);
            // Example: requested "en_US" normalises to "en-us" and matches a candidate "EN-us".
            var sameLanguage = list.Where(c => NormalizeLanguage(c.Language) == language).ToList();
            if (sameLanguage.Count == 0)
            {
                // Only reached when no exact match exists: requested "en-us" with candidates
                // "en-gb" and "fr-fr" keeps just "en-gb".
                var baseLanguage = BaseLanguage(language);
                sameLanguage = list.Where(c => BaseLanguage(NormalizeLanguage(c.Language)) == baseLanguage).ToList();
            }
            TtsVoiceInfo best = null;
            // Starting below the lowest score 0 lets any remaining candidate win; the strict
            // comparison keeps the first of equal scores.
            var bestScore = -1;
            foreach (var candidate in sameLanguage)
            {
                var score = Score(requestedVoice, candidate);
                if (score > bestScore)
                {
                    best = candidate;
                    bestScore = score;
                }
            }
            return best;
        }

        /// <summary>
        /// Each weight exceeds the sum of all smaller ones, so display name alone (8) beats engine,
        /// gender and age together (4+2+1=7).
        /// </summary>
        private static int Score(TtsVoiceInfo requested, TtsVoiceInfo candidate)
        {
            var score = 0;
            if (string.Equals(requested.DisplayName, candidate.DisplayName, StringComparison.OrdinalIgnoreCase))
            {
                score += 8;
            }
            if (string.Equals(requested.EngineUid, candidate.EngineUid, StringComparison.OrdinalIgnoreCase))
            {
                score += 4;
            }
            if (requested.Gender == candidate.Gender)
            {
                score += 2;
            }
            if (requested.Age == candidate.Age)
            {
                score += 1;
            }
            return score;
        }

        private static string NormalizeLanguage(string language)
        {
            // A null language becomes "", which matches only candidates whose language is null or
            // empty.
            return (language ?? string.Empty).Replace('_', '-').ToLowerInvariant();
        }

        private static string BaseLanguage(string normalizedLanguage)
        {
            // Example: "zh-hant-tw" gives "zh"; a tag without a dash is its own base.
            var dash = normalizedLanguage.IndexOf('-');
            return dash < 0 ? normalizedLanguage : normalizedLanguage.Substring(0, dash);
        }

        private static bool IsEngine(ITtsEngine engine, string engineUid)
        {
            // A registered engine with a null Info counts as having a null Uid.
            return string.Equals(engine.Info?.Uid, engineUid, StringComparison.OrdinalIgnoreCase);
        }
    }
}
