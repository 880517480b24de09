using SkiaSharp;

namespace Briteza.Atlas.Skia
{
    /// <summary>
    /// Starting state for drawing atoms: a DPI transform plus a clip already mapped into device
    /// pixels.
    /// </summary>
    internal class BritezaAtlasSkiaCanvasState
    {
        public BritezaAtlasSkiaCanvasState(SKMatrix matrix, SKRegion clipRegion, bool visible = true)
        {
            Matrix = matrix;
            ClipRegion = clipRegion;
            Visible = visible;
        }

        /// <summary>
        /// The transform to apply to atoms to lay them out, relative to parent(s).
        /// </summary>
        public SKMatrix Matrix { get; }

        /// <summary>
        /// In device pixels, already mapped through Matrix.
        /// </summary>
        public SKRegion ClipRegion { get; }

        public bool Visible { get; }
    }
}
