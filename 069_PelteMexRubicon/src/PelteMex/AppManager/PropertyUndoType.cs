namespace PelteMex.AppManager
{
    /// <summary>
    /// How a property change is recorded for undo: as a new undo point (Insert), replacing the
    /// current one (Replace), or not at all (None: the pages are only marked dirty).
    /// </summary>
    public enum PropertyUndoType
    {
        None,
        Insert,
        Replace
    }
}
