using System;

namespace Snap.Core.SymbolEditor
{
    /// <summary>
    /// The mouse buttons used in the symbol editor.
    /// </summary>
    [Flags]
    public enum EditorMouseButtons
    {
        /// <summary>
        /// Flags, so Left | Right (3) means both buttons are held.
        /// </summary>
        None = 0,
        Left = 1,
        Right = 2
    }
}
