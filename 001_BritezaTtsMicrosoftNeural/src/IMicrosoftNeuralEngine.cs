namespace Briteza.Tts.MicrosoftNeural;

/// <summary>
/// The Microsoft embedded neural speech engine, registered under its own type so it can be
/// resolved apart from the other engines.
/// </summary>
public interface IMicrosoftNeuralEngine : ITtsEngine
{
}
