using System;
using System.Collections.Generic;

namespace Briteza.Sas
{
    public enum PlaybackMode
    {
        Auto,
        Queue,
        Mix
    }

    [Flags]
    public enum HaltMode
    {
        None = 0,
        Queue = 1 << 0,     // Clear queued items, keep mixing items
        Mix = 1 << 1,       // Keep queued items, clear mixing items
        /// <summary>
        /// All sets every bit of the low byte, so it covers Queue, Mix and any flag added up to bit
        /// 7. Queue | Mix equals 3, not All, so test bits with a mask rather than comparing to All.
        /// </summary>
        All = 0xFF,         // Clear both queued items and mixing items (complete reset)
    }

    /// <summary>
    /// A new context defaults to Auto mode, HaltMode None and no repeat, so by default it halts
    /// nothing.
    /// </summary>
    public class PlaybackContext
    {
        // |PlaybackMode| determines how new queries are processed.
        //  - If |Auto| PlaybackMode, new queries will be enqueued if there are currently
        //    other playing tokens, or the query's token is of SpeechToken type. Otherwise
        //    the query will be mixed with playing tokens.
        //  - If |Queue| PlaybackMode, the query will always be enqueued.
        //  - If |Mix| PlaybackMode, the query will always be mixed.
        public PlaybackMode PlaybackMode { get; set; }

        // |HaltMode| instructions what items should be halted when this context applies.
        // Applies whether |PlaybackMode| is Queue or Mix.
        public HaltMode HaltMode { get; set; }

        // The |Token| that will be played (and perhaps halted).
        public ISasToken Token { get; set; }

        // |Repeat| dictates whether the item is played once or repeated indefinitely.
        public bool Repeat { get; set; }

        // |PlaybackDelegate| receives playback events for the queued token played back
        // by this context. It is optional. If not specified, the query will never be
        // halted unless by a call to 'Sas.Stop'.
        public PlaybackDelegate PlaybackDelegate { get; set; }

        // |Tag| is a user defined reference that will be passed to the PlaybackDelegate.
        // It is optional.
        public object Tag { get; set; }
    }
}
