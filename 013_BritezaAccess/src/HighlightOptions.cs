using System;

namespace Briteza.Access
{
    /// <summary>
    /// None is zero, so a default value has no options set.
    /// </summary>
    [Flags]
    public enum HighlightOptions
    {
        None,
        Activatable = 1 << 0,
        Featured = 1 << 1,
        GroupHighlight = 1 << 2,
    }
}
