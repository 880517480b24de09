// Plain stand-in for the Microsoft.CognitiveServices.Speech client (not served here): no network, produces no audio.
using System;

namespace Microsoft.CognitiveServices.Speech
{
    public class SpeechSynthesisEventArgs : EventArgs, IDisposable
    {
        public SpeechSynthesisEventArgs(SpeechSynthesisResult result)
        {
            Result = result;
        }

        public SpeechSynthesisResult Result { get; }

        public void Dispose()
        {
        }
    }
}
