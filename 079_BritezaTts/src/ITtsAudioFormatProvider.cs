namespace Briteza.Tts
{
    public interface ITtsAudioFormatProvider
    {
        /// <summary>
        /// Format of the audio the voice produces; null when it produces none.
        /// </summary>
        ITtsAudioFormat AudioFormat { get; }
    }
}
