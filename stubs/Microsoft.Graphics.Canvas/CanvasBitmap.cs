// Win2D stand-in (renderer not rebuilt): a bitmap that knows its size and resolution; its pixels
// are not kept.
using System.IO;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Graphics.DirectX;
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;
using SkiaSharp;

namespace Microsoft.Graphics.Canvas
{
    public class CanvasBitmap : ICanvasImage, ICanvasResourceCreator
    {
        internal CanvasBitmap(ICanvasResourceCreator resourceCreator, float widthInDips, float heightInDips, float dpi)
        {
            Device = resourceCreator?.Device;
            Size = new Size(widthInDips, heightInDips);
            SizeInPixels = new BitmapSize
            {
                Width = (uint)System.Math.Round(widthInDips * dpi / 96f),
                Height = (uint)System.Math.Round(heightInDips * dpi / 96f)
            };
        }

        public CanvasDevice Device { get; }

        /// <summary>
        /// Size in device-independent pixels.
        /// </summary>
        public Size Size { get; }

        public BitmapSize SizeInPixels { get; }

        public Rect Bounds => new Rect(0, 0, Size.Width, Size.Height);

        public static CanvasBitmap CreateFromBytes(ICanvasResourceCreator resourceCreator, byte[] bytes, int widthInPixels,
            int heightInPixels, DirectXPixelFormat format, float dpi, CanvasAlphaMode alpha)
        {
            return new CanvasBitmap(resourceCreator, widthInPixels * 96f / dpi, heightInPixels * 96f / dpi, dpi);
        }

        /// <summary>
        /// Reads the image's pixel size from the stream (96 DPI).
        /// </summary>
        public static Task<CanvasBitmap> LoadAsync(ICanvasResourceCreator resourceCreator, IRandomAccessStream stream)
        {
            using var data = SKData.Create(stream.AsStreamForRead());
            using var codec = data == null ? null : SKCodec.Create(data);
            if (codec == null)
            {
                throw new InvalidDataException("The stream does not hold an image.");
            }

            return Task.FromResult(new CanvasBitmap(resourceCreator, codec.Info.Width, codec.Info.Height, 96f));
        }

        public Rect GetBounds(ICanvasResourceCreator resourceCreator) => Bounds;

        /// <summary>
        /// The pixels are not kept, so every one of the four bytes per pixel is transparent (zero).
        /// </summary>
        public byte[] GetPixelBytes() => new byte[SizeInPixels.Width * SizeInPixels.Height * 4];

        public void Dispose()
        {
        }
    }
}
