/*
 * Wraps a TtsVoiceInfo as an ISasVoiceInfo. Equivalence holds only between two such wrappers whose
 * wrapped infos report IsEquivalent, so any other ISasVoiceInfo compares unequal.
 */
using Briteza.Sas;
using Briteza.Tts;

namespace Snap.Core.Tts
{
    public class SasVoiceInfoWrapper : ISasVoiceInfo
    {
        public SasVoiceInfoWrapper(TtsVoiceInfo wrappedInfo)
        {
            WrappedInfo = wrappedInfo;
        }

        public TtsVoiceInfo WrappedInfo { get; }

        public bool IsEquivalent(ISasVoiceInfo other)
        {
            return other is SasVoiceInfoWrapper w && WrappedInfo.IsEquivalent(w.WrappedInfo);
        }
    }
}
