/*
 * Carries a ReadTextEvent as an ISasSpeechEvent, and GetReadTextEvent in the extension methods
 * unwraps it again.
 */
using Briteza.Sas;
using Briteza.Tts;

namespace Snap.Core.Tts
{
    public class SnapSasReadTextEventWrapper : ISasSpeechEvent
    {
        public SnapSasReadTextEventWrapper(ReadTextEvent wrappedEvent)
        {
            WrappedEvent = wrappedEvent;
        }

        public ReadTextEvent WrappedEvent { get; }
    }
}
