// Replacement for SkiaSharp.Views.Windows (not served): the surface a canvas hands out to be painted.
using System;

namespace SkiaSharp.Views.Windows
{
    /// <summary>
    /// The SkiaSharp surface to paint and its pixel format and size.
    /// </summary>
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }

        public SKImageInfo Info { get; }
    }
}
