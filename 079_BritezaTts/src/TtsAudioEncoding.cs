namespace Briteza.Tts
{
    /// <summary>
    /// Sample encoding of a voice's audio: integer PCM or IEEE floating-point PCM.
    /// </summary>
    public enum TtsAudioEncoding
    {
        Unsupported,
        Pcm,
        FloatPcm,
        UnsignedInteger,
        SignedIntegerLittleEndian
    }
}
