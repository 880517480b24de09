// Plain stand-in for the Microsoft.CognitiveServices.Speech client (not served here): no network, produces no audio.
using System;

namespace Microsoft.CognitiveServices.Speech.Audio
{
    public abstract class AudioOutputStream : IDisposable
    {
        public static PullAudioOutputStream CreatePullStream()
        {
            return new PullAudioOutputStream();
        }

        public void Dispose()
        {
        }
    }
}
