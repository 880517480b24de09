// Plain stand-in for the Microsoft.CognitiveServices.Speech client (not served here): no network, produces no audio.
namespace Microsoft.CognitiveServices.Speech.Audio
{
    public sealed class AudioConfig
    {
        private AudioConfig(AudioOutputStream stream)
        {
            Stream = stream;
        }

        public AudioOutputStream Stream { get; }

        public static AudioConfig FromStreamOutput(AudioOutputStream stream)
        {
            return new AudioConfig(stream);
        }
    }
}
