namespace Briteza.Tts.MicrosoftNeural;

/// <summary>
/// The folders the Microsoft neural engine reads its voices from and installs into.
/// </summary>
public interface IMicrosoftNeuralVoicePathProvider : ITtsVoicePathProvider
{
}
