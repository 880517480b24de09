using System;
using System.Collections.Generic;
using Briteza.Tts;

namespace Snap.Core.Tts
{
    /// <summary>
    /// Two voice infos are equal when they are equivalent: same engine, same language and same key
    /// (or display name when neither has a key).
    /// </summary>
    public class TtsVoiceInfoEquivalentComparator : IEqualityComparer<TtsVoiceInfo>
    {
        public bool Equals(TtsVoiceInfo x, TtsVoiceInfo y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            return x != null && x.IsEquivalent(y);
        }

        public int GetHashCode(TtsVoiceInfo obj)
        {
            // Equivalent infos share engine and language, compared case-insensitively.
            return StringComparer.OrdinalIgnoreCase.GetHashCode(obj?.EngineUid ?? string.Empty) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(obj?.Language ?? string.Empty);
        }
    }
}
