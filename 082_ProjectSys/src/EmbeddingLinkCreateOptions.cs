using System;

namespace ProjectSys
{
    /// <summary>
    /// How an embedded link is made; None makes a plain link.
    /// </summary>
    [Flags]
    public enum EmbeddingLinkCreateOptions
    {
        None = 0
    }
}
