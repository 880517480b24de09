namespace Briteza.Tts
{
    /// <summary>
    /// Where engines write their diagnostic messages.
    /// </summary>
    public interface ITtsLogger
    {
        void Log(string message);
    }
}
