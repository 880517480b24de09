namespace Briteza.Sas
{
    /// <summary>
    /// Marks an event passed to a SpeechToken's callback; the voice implementation decides what it
    /// carries.
    /// </summary>
    public interface ISasSpeechEvent
    {
    }
}
