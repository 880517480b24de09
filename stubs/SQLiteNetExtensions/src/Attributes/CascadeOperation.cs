// Replacement of SQLiteNetExtensions written for this build.
using System;

namespace SQLiteNetExtensions.Attributes
{
    /// <summary>
    /// Which operations follow a relationship. The callers only ever ask for none.
    /// </summary>
    [Flags]
    public enum CascadeOperation
    {
        None = 0
    }
}
