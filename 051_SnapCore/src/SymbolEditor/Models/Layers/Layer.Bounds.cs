using SkiaSharp;

namespace Snap.Core.SymbolEditor.Models.Layers
{
    public sealed partial class Layer
    {
        /// <summary>
        /// True when the point lies on one of the layer's pixels.
        /// </summary>
        public bool ContainsPoint(SKPoint point)
        {
            return point.X >= 0 && point.Y >= 0 && point.X < _layerSize.Width && point.Y < _layerSize.Height;
        }
    }
}
