namespace Briteza.Tts
{
    /// <summary>
    /// The voices the operating system provides.
    /// </summary>
    public interface INativeEngine : ITtsEngine
    {
    }
}
