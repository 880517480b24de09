using System;

namespace Snap.Core
{
    /// <summary>
    /// The streams of AccessIt events that a stop releases or ends; combined as flags.
    /// </summary>
    [Flags]
    public enum AccessItEventStream
    {
        None = 0,
        Keys = 1 << 0,
        Clicks = 1 << 1,
        Moves = 1 << 2,
        Text = 1 << 3
    }
}
