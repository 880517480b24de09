/*
 * Describes a read-text event: which of four triggers fired, plus an int offset and length into
 * the text.
 */
namespace Snap.Windows.Adapter.Contracts.Tts
{
    public enum AdapterReadTextTrigger
    {
        Start,
        Word,
        End,
        Interrupted
    }

    public struct AdapterReadTextEvent
    {
        public AdapterReadTextTrigger Trigger { get; set; }
        public int TextOffset { get; set; }
        public int TextLength { get; set; }
    }
}
