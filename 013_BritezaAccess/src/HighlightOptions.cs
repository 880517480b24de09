/*
 * Bit flags for highlight styling. None is 0 and the eight others use bits 0 to 7, so any set of
 * them combines into one value.
 */
using System;

namespace Briteza.Access
{
    [Flags]
    public enum HighlightOptions
    {
        None,
        Activatable = 1 << 0,
        Featured = 1 << 1,
        GroupHighlight = 1 << 2,
        ZoomTargetParentBackground = 1 << 3,
        Active = 1 << 4,
        Secondary = 1 << 5,
        Selection = 1 << 6,
        Multilight = 1 << 7,
    }
}
