/*
 * Event holding a block of 16-bit samples and its attached events.
 */
using System.Collections.Generic;

namespace DranoRix.Windows
{
    public interface ITtsAudioBufferEventArgs : ITtsEventArgs
    {
        short[] Buffer { get; }

        IReadOnlyList<ITtsEventArgs> Events { get; }
    }
}
