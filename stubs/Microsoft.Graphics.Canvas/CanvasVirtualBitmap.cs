// Win2D stand-in (renderer not rebuilt): a bitmap loaded on demand; it knows its size only.
using System.IO;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage.Streams;
using SkiaSharp;

namespace Microsoft.Graphics.Canvas
{
    public sealed class CanvasVirtualBitmap : ICanvasImage
    {
        private CanvasVirtualBitmap(Size size)
        {
            Size = size;
        }

        public Size Size { get; }

        public Rect Bounds => new Rect(0, 0, Size.Width, Size.Height);

        /// <summary>
        /// Reads the image's pixel size from the stream (96 DPI).
        /// </summary>
        public static Task<CanvasVirtualBitmap> LoadAsync(ICanvasResourceCreator resourceCreator, IRandomAccessStream stream,
            CanvasVirtualBitmapOptions options)
        {
            using var data = SKData.Create(stream.AsStreamForRead());
            using var codec = data == null ? null : SKCodec.Create(data);
            if (codec == null)
            {
                throw new InvalidDataException("The stream does not hold an image.");
            }

            return Task.FromResult(new CanvasVirtualBitmap(new Size(codec.Info.Width, codec.Info.Height)));
        }

        public Rect GetBounds(ICanvasResourceCreator resourceCreator) => Bounds;

        public void Dispose()
        {
        }
    }
}
