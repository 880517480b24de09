/*
 * Treats two voice infos as equal when their Keys match by ordinal comparison. Nulls equal only
 * each other, and a null info or key hashes to 0.
 */
using System;
using System.Collections.Generic;

namespace Briteza.Tts.MicrosoftNeural.Internal;

internal sealed class TtsVoiceInfoKeyComparer : IEqualityComparer<TtsVoiceInfo>
{
    public bool Equals(TtsVoiceInfo? x, TtsVoiceInfo? y)
    {
        if (ReferenceEquals(x, y))
        {
            return true;
        }

        if (x is null || y is null)
        {
            return false;
        }

        return string.Equals(x.Key, y.Key, StringComparison.Ordinal);
    }

    public int GetHashCode(TtsVoiceInfo obj)
    {
        return obj?.Key?.GetHashCode() ?? 0;
    }
}
