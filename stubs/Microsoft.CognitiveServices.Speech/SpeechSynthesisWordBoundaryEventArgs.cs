// Plain stand-in for the Microsoft.CognitiveServices.Speech client (not served here): no network, produces no audio.
using System;

namespace Microsoft.CognitiveServices.Speech
{
    /// <summary>
    /// TextOffset is the index of the word in the SSML that was spoken; AudioOffset is in 100-ns ticks.
    /// </summary>
    public class SpeechSynthesisWordBoundaryEventArgs : EventArgs, IDisposable
    {
        public SpeechSynthesisWordBoundaryEventArgs(uint textOffset, string text, ulong audioOffset)
        {
            TextOffset = textOffset;
            Text = text;
            AudioOffset = audioOffset;
        }

        public uint TextOffset { get; }

        public string Text { get; }

        public ulong AudioOffset { get; }

        public void Dispose()
        {
        }
    }
}
