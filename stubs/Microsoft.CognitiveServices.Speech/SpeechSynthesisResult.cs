// Plain stand-in for the Microsoft.CognitiveServices.Speech client (not served here): no network, produces no audio.
using System;

namespace Microsoft.CognitiveServices.Speech
{
    public sealed class SpeechSynthesisResult : IDisposable
    {
        public SpeechSynthesisResult(ResultReason reason, byte[] audioData)
        {
            Reason = reason;
            AudioData = audioData;
        }

        public ResultReason Reason { get; }

        public byte[] AudioData { get; }

        public void Dispose()
        {
        }
    }
}
