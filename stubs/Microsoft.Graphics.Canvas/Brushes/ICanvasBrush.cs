// Win2D stand-in (renderer not rebuilt): a brush to fill with.
using System;

namespace Microsoft.Graphics.Canvas.Brushes
{
    public interface ICanvasBrush : IDisposable
    {
        float Opacity { get; set; }
    }
}
