// Win2D stand-in (renderer not rebuilt): an image that can be drawn.
using System;
using Windows.Foundation;
using Windows.Graphics.Effects;

namespace Microsoft.Graphics.Canvas
{
    public interface ICanvasImage : IDisposable, IGraphicsEffectSource
    {
        Rect GetBounds(ICanvasResourceCreator resourceCreator);
    }
}
