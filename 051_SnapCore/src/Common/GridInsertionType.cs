namespace Snap.Core.Common
{
    /// <summary>
    /// How an item dropped at a grid cursor position goes in: swapping with what is there, or
    /// inserting a column or row before the position.
    /// </summary>
    public enum GridInsertionType
    {
        Invalid,
        Swap,
        BeforeColumn,
        BeforeRow,
        Insertion
    }
}
