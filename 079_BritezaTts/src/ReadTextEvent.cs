using System;

namespace Briteza.Tts
{
    /// <summary>
    /// One progress event of an utterance. Start and End carry no text range; a Word event carries
    /// the offset and length of the word in ISpeakable.Text; an Interrupted event carries the
    /// offset of the last word reached. Two events are equal when all three values are.
    /// </summary>
    public sealed class ReadTextEvent : IEquatable<ReadTextEvent>
    {
        private ReadTextEvent(ReadTextTrigger trigger, int textOffset, int textLength)
        {
            Trigger = trigger;
            TextOffset = textOffset;
            TextLength = textLength;
        }

        public static ReadTextEvent Start { get; } = new ReadTextEvent(ReadTextTrigger.Start, 0, 0);

        public static ReadTextEvent End { get; } = new ReadTextEvent(ReadTextTrigger.End, 0, 0);

        public ReadTextTrigger Trigger { get; }

        public int TextOffset { get; }

        public int TextLength { get; }

        public static ReadTextEvent WordEvent(int textOffset, int textLength)
        {
            return new ReadTextEvent(ReadTextTrigger.Word, textOffset, textLength);
        }

        public static ReadTextEvent InterruptedEvent(int textOffset)
        {
            return new ReadTextEvent(ReadTextTrigger.Interrupted, textOffset, 0);
        }

        public bool Equals(ReadTextEvent other)
        {
            return other is not null && Trigger == other.Trigger && TextOffset == other.TextOffset && TextLength == other.TextLength;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ReadTextEvent);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Trigger, TextOffset, TextLength);
        }
    }
}
