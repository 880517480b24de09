namespace Snap.Core.SymbolEditor.Models.Tools
{
    /// <summary>
    /// The kinds of editor tools.
    /// </summary>
    public enum EditorToolType
    {
        /// <summary>
        /// Select is zero, so it is the default tool value.
        /// </summary>
        Select = 0,
        Fill = 1,
        Erase = 2
    }
}
