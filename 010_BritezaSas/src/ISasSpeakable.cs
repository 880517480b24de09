namespace Briteza.Sas
{
    /// <summary>
    /// Marks what a SpeechToken speaks; ISasVoice implementations cast it to their own speakable
    /// type.
    /// </summary>
    public interface ISasSpeakable
    {
    }
}
