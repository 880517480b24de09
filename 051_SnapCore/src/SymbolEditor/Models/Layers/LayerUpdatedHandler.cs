using SkiaSharp;

namespace Snap.Core.SymbolEditor.Models.Layers
{
    /// <summary>
    /// Delegate raised when a layer has been updated.
    /// </summary>
    /// <param name="sender">the layer that has been updated</param>
    /// <param name="dirtyRect">the portion of the layer that has been updated</param>
    public delegate void LayerUpdatedHandler(Layer sender, SKRect dirtyRect);
}
