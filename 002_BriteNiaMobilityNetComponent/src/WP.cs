namespace BriteNia.MobilityNetComponent
{
    /// <summary>
    /// One engine event (word, viseme, bookmark, text start or end) waiting for the audio it
    /// belongs to. Offset is the sample offset inside the current buffer and BufferStart the
    /// position of that buffer in the whole stream, so Offset + BufferStart is the event's sample
    /// position. Position and Length locate the text in the engine's (prepared) text. Value holds
    /// the viseme number and Param the word or bookmark name.
    /// </summary>
    public class WP
    {
        public WP(long offset, int position, int length, TTSEventKind type, int value, string param = null)
        {
            Offset = offset;
            Position = position;
            Length = length;
            Type = type;
            Value = value;
            Param = param;
        }

        public long Offset { get; set; }

        public int Position { get; set; }

        public int Length { get; set; }

        public TTSEventKind Type { get; set; }

        public int Value { get; set; }

        public string Param { get; set; }

        public int BufferStart { get; set; }
    }
}
