using System;

namespace DranoRix.Windows
{
    /// <summary>
    /// Correpsponds to different kinds of events recognized by
    /// the speech synthesis engine.
    /// </summary>
    [Flags]
    public enum TtsEventFlags
    {
        /// <summary>
        /// These are powers of two so they can combine. For example, Word | Bookmark = 6, and 0
        /// asks for no events.
        /// </summary>
        Viseme = 1,
        Word = 2,
        Bookmark = 4,
        TextStart = 8,
        TextEnd = 16,
        Voice = 32
    }
}
