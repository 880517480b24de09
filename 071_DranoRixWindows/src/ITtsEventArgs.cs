/*
 * Base event data: the converted kind and the sample position of the event.
 */
namespace DranoRix.Windows
{
    public interface ITtsEventArgs
    {
        TtsEventKind Kind { get; }

        uint SamplePosition { get; }

    }
}
