namespace Snap.Core.EntityModel
{
    /// <summary>
    /// A command copy/paste operation to copy cannot be set atomically,
    /// so individual button edit operations must take place as a single
    /// CommandEditOperation.
    /// </summary>
    public enum CommandEditOperation
    {
        /// <summary>
        /// Insert is 0, so an unassigned CommandEditOperation reads as Insert.
        /// </summary>
        Insert,
        Edit,
        Remove,
        Move,
        Replace,
        Clear,
        UndoClear,
        RemoveLinks,
        InsertLinks
    }
}
