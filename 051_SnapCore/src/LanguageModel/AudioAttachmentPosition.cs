using System;

namespace Snap.Core.LanguageModel
{
    /// <summary>
    /// Where an audio attachment plays relative to its token's speech: before it, in its place, or
    /// after it. The values are flags, so Start and End may be combined.
    /// </summary>
    [Flags]
    public enum AudioAttachmentPosition
    {
        Start = 1 << 0,
        Middle = 1 << 1,
        End = 1 << 2
    }
}
