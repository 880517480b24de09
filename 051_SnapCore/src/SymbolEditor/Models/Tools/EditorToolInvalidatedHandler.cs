using System;
using SkiaSharp;

namespace Snap.Core.SymbolEditor.Models.Tools
{
    /// <summary>
    /// Delegate raised when an editor tool has been invalidated with a dirty rectangle.
    /// </summary>
    /// <param name="sender">the tool that has been invalidated</param>
    /// <param name="dirtyRect">the portion of the tool that has been invalidated</param>
    public delegate void EditorToolInvalidatedHandler(EditorTool sender, SKRect dirtyRect);
}
