namespace Briteza.Tts.Nuance
{
    /// <summary>
    /// The Nuance engine, registered under its own type so it can be told from the other engines.
    /// </summary>
    public interface INuanceEngine : ITtsEngine
    {
    }
}
