// Win2D stand-in (renderer not rebuilt): image file formats.
namespace Microsoft.Graphics.Canvas
{
    public enum CanvasBitmapFileFormat
    {
        Auto,
        Bmp,
        Png,
        Jpeg,
        Tiff,
        Gif,
        JpegXR
    }
}
