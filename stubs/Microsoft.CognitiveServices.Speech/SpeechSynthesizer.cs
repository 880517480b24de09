// Plain stand-in for the Microsoft.CognitiveServices.Speech client (not served here): no network, produces no audio.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.CognitiveServices.Speech.Audio;

namespace Microsoft.CognitiveServices.Speech
{
    /// <summary>
    /// Lists no voices (no voice model can be loaded here) and synthesizes no audio. Speaking SSML
    /// raises one WordBoundary per word of its text content, at audio offset 0, then
    /// SynthesisCompleted, which is what the callers wait for.
    /// </summary>
    public sealed class SpeechSynthesizer : IDisposable
    {
        private static readonly Regex Words = new Regex(@"[^\s<>]+(?=[^>]*(<|$))");

        public SpeechSynthesizer(EmbeddedSpeechConfig config)
            : this(config, null)
        {
        }

        public SpeechSynthesizer(EmbeddedSpeechConfig config, AudioConfig audioConfig)
        {
        }

        public event EventHandler<SpeechSynthesisEventArgs> Synthesizing;

        public event EventHandler<SpeechSynthesisWordBoundaryEventArgs> WordBoundary;

        public event EventHandler<SpeechSynthesisEventArgs> SynthesisCompleted;

        public Task<SynthesisVoicesResult> GetVoicesAsync()
        {
            return Task.FromResult(new SynthesisVoicesResult(new List<VoiceInfo>()));
        }

        public Task<SpeechSynthesisResult> StartSpeakingSsmlAsync(string ssml)
        {
            var text = ssml ?? string.Empty;
            foreach (Match word in Words.Matches(text))
            {
                WordBoundary?.Invoke(this, new SpeechSynthesisWordBoundaryEventArgs((uint)word.Index, word.Value, 0));
            }
            var result = new SpeechSynthesisResult(ResultReason.SynthesizingAudioCompleted, new byte[0]);
            SynthesisCompleted?.Invoke(this, new SpeechSynthesisEventArgs(result));
            return Task.FromResult(new SpeechSynthesisResult(ResultReason.SynthesizingAudioCompleted, new byte[0]));
        }

        public Task StopSpeakingAsync()
        {
            return Task.CompletedTask;
        }

        public void Dispose()
        {
        }
    }
}
