/*
 * Bit flags for cue requests, which can be combined; the touch methods request Descriptive.
 */
using System;

namespace Briteza.Access
{
    [Flags]
    public enum AccessibilityCueOptions
    {
        None = 0,
        Descriptive = 1 << 0,
        EntranceBoundary = 1 << 1,
        ExitBoundary = 1 << 2,
    }
}
