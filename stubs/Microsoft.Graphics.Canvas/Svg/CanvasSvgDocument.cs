// Win2D stand-in (renderer not rebuilt): an SVG document; its content is not kept.
using System;
using System.Threading.Tasks;
using Windows.Storage.Streams;

namespace Microsoft.Graphics.Canvas.Svg
{
    public sealed class CanvasSvgDocument : IDisposable
    {
        private CanvasSvgDocument()
        {
        }

        public static Task<CanvasSvgDocument> LoadAsync(ICanvasResourceCreator resourceCreator, IRandomAccessStream stream)
        {
            return Task.FromResult(new CanvasSvgDocument());
        }

        public void Dispose()
        {
        }
    }
}
