// Win2D stand-in (renderer not rebuilt): saves an image as a file of the asked format and size;
// as nothing is rendered, its pixels are blank.
using System;
using System.IO;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage.Streams;
using SkiaSharp;

namespace Microsoft.Graphics.Canvas
{
    public static class CanvasImage
    {
        public static async Task SaveAsync(ICanvasImage image, Rect sourceRectangle, float dpi, ICanvasResourceCreator resourceCreator,
            IRandomAccessStream stream, CanvasBitmapFileFormat fileFormat)
        {
            var width = Math.Max(1, (int)Math.Ceiling(sourceRectangle.Width * dpi / 96f));
            var height = Math.Max(1, (int)Math.Ceiling(sourceRectangle.Height * dpi / 96f));
            using var bitmap = new SKBitmap(width, height);
            bitmap.Erase(SKColors.Transparent);
            using var data = bitmap.Encode(ToSkFormat(fileFormat), 95);
            var output = stream.AsStreamForWrite();
            data.SaveTo(output);
            await output.FlushAsync();
        }

        private static SKEncodedImageFormat ToSkFormat(CanvasBitmapFileFormat fileFormat)
        {
            // In this stub any format other than Jpeg, Bmp and Gif, such as Tiff or JpegXR, is
            // written as PNG, unlike Win2D, which encodes the asked format.
            return fileFormat switch
            {
                CanvasBitmapFileFormat.Jpeg => SKEncodedImageFormat.Jpeg,
                CanvasBitmapFileFormat.Bmp => SKEncodedImageFormat.Bmp,
                CanvasBitmapFileFormat.Gif => SKEncodedImageFormat.Gif,
                _ => SKEncodedImageFormat.Png
            };
        }
    }
}
