/*
 * Kinds of utterance progress event that a ReadTextEvent carries.
 */
namespace Briteza.Tts
{
    public enum ReadTextTrigger
    {
        Start,
        Word,
        End,
        Interrupted
    }
}
