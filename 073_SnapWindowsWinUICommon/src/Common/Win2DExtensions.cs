/*
 * Rasterizes image data into Win2D bitmaps by trying a metafile loader first and a Skia SVG
 * renderer second; CreateBitmap also tries Win2D's own decoders in between. Each path wraps the
 * bytes in one MemoryStream and rewinds it after every load attempt, because an attempt moves the
 * position. Metafile results are drawn into CanvasRenderTargets at a given DPI, while SVG results
 * are built from pixel bytes at 96 DPI, so their size is in pixels. When inputs are null, both
 * sides are non-positive, or no loader accepts the data, the result is null.
 */
using Windows.Graphics.DirectX;
using Windows.Storage.Streams;
using Microsoft.Graphics.Canvas;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Snap.Windows.WinUI.Common.Views.Common;
using Snap.Core.Common;
using Svg.Skia;
using Briteza.DataStructures;
using Win2DMetafile;
using System.IO;
using CanvasMetafile = Win2DMetafile.CanvasMetafile;
using Size = global::Windows.Foundation.Size;
using Rect = global::Windows.Foundation.Rect;
using DispatcherQueuePriority = Microsoft.UI.Dispatching.DispatcherQueuePriority;
using UIElement = Microsoft.UI.Xaml.UIElement;

namespace Snap.Windows.WinUI.Common.Common;

public static class Win2DExtensions
{
    /// <summary>
    /// CreateBitmap returns metafile targets at this many times the fitted size.
    /// </summary>
    public const float MetafileScaleFactor = 2;

    public static CanvasBitmap CreateBitmapFromVectorData(this ICanvasResourceCreator resourceCreator, byte[] data,
        BritezaSize size)
    {
        // Only one side needs to be positive to proceed; the other may be zero.
        if (resourceCreator != null && data != null && (size.Width > 0 || size.Height > 0))
        {
            // The stream reads the caller's array without copying it (read-only, buffer exposed)
            // and is wrapped as a WinRT random-access stream for the metafile loader.
            using var memoryStream = new MemoryStream(data, 0, data.Length, false, true);
            using var stream = memoryStream.AsRandomAccessStream();
            if (CanvasMetafile.TryLoad(resourceCreator, stream, out var metafile))
            {
                // This overload renders at exactly the requested size at 96 DPI, with no aspect
                // fitting.
                var canvasRenderTarget = new CanvasRenderTarget(resourceCreator, size.Width, size.Height, 96f,
                    DirectXPixelFormat.B8G8R8A8UIntNormalized, CanvasAlphaMode.Premultiplied);
                using (var drawingSession = canvasRenderTarget.CreateDrawingSession())
                {
                    drawingSession.Clear(Colors.Transparent);
                    CanvasMetafileDrawingSession.DrawMetafile(drawingSession, metafile,
                        new Rect(0.0f, 0.0f, size.Width, size.Height));
                }
                return canvasRenderTarget;
            }
            // Rewinding is required because the metafile attempt may have advanced the stream.
            memoryStream.Seek(0, SeekOrigin.Begin);
            if (SkiaSharpExtensions.TryLoadSkSvg(memoryStream, out var skSvg))
                using (skSvg)
                {
                    // Fractional sizes are truncated for the SVG raster, so 10.7 becomes 10
                    // pixels.
                    var rgba = SkiaSharpExtensions.GetSkSvgPixelData((int)size.Width, (int)size.Height, skSvg);
                    return CanvasBitmap.CreateFromBytes(resourceCreator, rgba, (int)size.Width, (int)size.Height,
                        DirectXPixelFormat.B8G8R8A8UIntNormalized, 96, CanvasAlphaMode.Premultiplied);
                }
        }

        return null;
    }

    /// <summary>
    /// Unlike the first overload, this one derives the output size from availableSize and the
    /// source's size through CalcAspectSize, and uses the caller's dpi for metafiles and
    /// rasterizationScale for SVG pixels.
    /// </summary>
    public static CanvasBitmap CreateBitmapFromVectorData(this ICanvasResourceCreator resourceCreator, float dpi,
        double rasterizationScale, IBritezaImage image, BritezaSize availableSize)
    {
        if (resourceCreator != null && image != null && (availableSize.Width > 0 || availableSize.Height > 0))
        {
            var width = availableSize.Width;
            var height = availableSize.Height;
            using var memoryStream = new MemoryStream(image.Data, 0, image.Data.Length, false, true);
            var isMetafile = CanvasMetafile.TryLoad(resourceCreator, memoryStream.AsRandomAccessStream(), out var metafile);
            memoryStream.Seek(0, SeekOrigin.Begin);
            if (isMetafile)
            {
                var fittedSize = new BritezaSize(width, height).CalcAspectSize(metafile.SourceBounds.ToBritezaRect().Size);
                // The metafile is drawn at twice fittedSize and then reduced with cubic filtering,
                // e.g. a fittedSize of 100x50 renders at 200x100. Only the second target is
                // returned. The first is disposed.
                var scaledWidth = fittedSize.Width * 2f;
                var scaledHeight = fittedSize.Height * 2f;
                using var canvasRenderTarget1 = new CanvasRenderTarget(resourceCreator, scaledWidth, scaledHeight, dpi,
                    DirectXPixelFormat.B8G8R8A8UIntNormalized, CanvasAlphaMode.Premultiplied);
                using (var drawingSession = canvasRenderTarget1.CreateDrawingSession())
                {
                    drawingSession.Clear(Colors.Transparent);
                    // Drawing into the target's own Bounds fills the doubled size.
                    CanvasMetafileDrawingSession.DrawMetafile(drawingSession, metafile, canvasRenderTarget1.Bounds);
                }

                var canvasRenderTarget2 = new CanvasRenderTarget(resourceCreator, fittedSize.Width, fittedSize.Height, dpi,
                    DirectXPixelFormat.B8G8R8A8UIntNormalized, CanvasAlphaMode.Premultiplied);
                using (var drawingSession = canvasRenderTarget2.CreateDrawingSession())
                {
                    drawingSession.Clear(Colors.Transparent);
                    // The source rectangle is twice the destination, so this draw is the reduction
                    // step.
                    drawingSession.DrawImage(canvasRenderTarget1, canvasRenderTarget2.Bounds, canvasRenderTarget1.Bounds,
                        1.0f, CanvasImageInterpolation.HighQualityCubic);
                }

                return canvasRenderTarget2;
            }

            var svg = SkiaSharpExtensions.TryLoadSkSvg(memoryStream, out var skSvg);
            memoryStream.Seek(0, SeekOrigin.Begin);
            if (svg)
            {
                var size = new BritezaSize(width, height).CalcAspectSize(skSvg.GetSkSvgNativeSize());
                // The fitted size in DIPs becomes a pixel count through rasterizationScale, and
                // the bitmap is stored at 96 DPI so one unit equals one of those pixels.
                var pixelWidth = Utils.DipToPixel(size.Width, rasterizationScale);
                var pixelHeight = Utils.DipToPixel(size.Height, rasterizationScale);
                var rgba = SkiaSharpExtensions.GetSkSvgPixelData(pixelWidth, pixelHeight, skSvg);
                var svgBitmap = CanvasBitmap.CreateFromBytes(resourceCreator, rgba, pixelWidth, pixelHeight,
                    DirectXPixelFormat.B8G8R8A8UIntNormalized, 96, CanvasAlphaMode.Premultiplied);
                skSvg.Dispose();
                return svgBitmap;
            }
        }

        return null;
    }

    /// <summary>
    /// Async variant that reads device, dpi and rasterization scale from the factory and tries, in
    /// order, a metafile (oversampled, not reduced), Win2D's raster decoders, then SVG.
    /// </summary>
    public static async Task<CanvasBitmap> CreateBitmap(ICompositionFactory composition, IBritezaImage image,
        BritezaSize availableSize)
    {
        if (composition == null || image == null || (availableSize.Width <= 0 && availableSize.Height <= 0))
            return null;
        var canvasDevice = composition.CanvasDevice;
        var rasterizationScale = composition.RasterizationScale;
        var dpi = composition.Dpi;
        var width = availableSize.Width;
        var height = availableSize.Height;
        using var memoryStream = new MemoryStream(image.Data, 0, image.Data.Length, false, true);
        var isMetafile = CanvasMetafile.TryLoad(canvasDevice, memoryStream.AsRandomAccessStream(), out var metafile);
        memoryStream.Seek(0, SeekOrigin.Begin);
        if (isMetafile)
        {
            var fittedSize = new BritezaSize(width, height).CalcAspectSize(metafile.SourceBounds.ToBritezaRect().Size);
            // This result is not reduced, so the caller receives MetafileScaleFactor times
            // fittedSize, e.g. a fittedSize of 80x60 gives a 160x120 target.
            var scaledWidth = fittedSize.Width * MetafileScaleFactor;
            var scaledHeight = fittedSize.Height * MetafileScaleFactor;
            var canvasRenderTarget = new CanvasRenderTarget(canvasDevice, scaledWidth, scaledHeight, dpi,
                DirectXPixelFormat.B8G8R8A8UIntNormalized, CanvasAlphaMode.Premultiplied);
            using (var drawingSession = canvasRenderTarget.CreateDrawingSession())
            {
                drawingSession.Clear(Colors.Transparent);
                CanvasMetafileDrawingSession.DrawMetafile(drawingSession, metafile, new Rect(0.0f, 0.0f, scaledWidth, scaledHeight));
            }

            return canvasRenderTarget;
        }

        try
        {
            // A decoded raster bitmap is returned at its own size; availableSize applies only to
            // the metafile and SVG branches.
            var bitmap = await CanvasBitmap.LoadAsync(canvasDevice, memoryStream.AsRandomAccessStream());
            memoryStream.Seek(0, SeekOrigin.Begin);
            if (bitmap != null)
            {
                return bitmap;
            }
        }
        catch (Exception ex) when (IsImageDecoderNotFound(ex.HResult))
        {
            // Only the error code accepted by IsImageDecoderNotFound is swallowed, which lets data
            // no decoder recognizes fall through to SVG; any other exception reaches the caller.
            memoryStream.Seek(0, SeekOrigin.Begin);
        }

        var svg = SkiaSharpExtensions.TryLoadSkSvg(memoryStream, out var skSvg);
        memoryStream.Seek(0, SeekOrigin.Begin);
        if (svg)
        {
            var size = new BritezaSize(width, height).CalcAspectSize(skSvg.GetSkSvgNativeSize());
            var pixelWidth = Utils.DipToPixel(size.Width, rasterizationScale);
            var pixelHeight = Utils.DipToPixel(size.Height, rasterizationScale);
            var rgba = SkiaSharpExtensions.GetSkSvgPixelData(pixelWidth, pixelHeight, skSvg);
            var svgBitmap = CanvasBitmap.CreateFromBytes(canvasDevice, rgba, pixelWidth, pixelHeight,
                DirectXPixelFormat.B8G8R8A8UIntNormalized, 96, CanvasAlphaMode.Premultiplied);
            skSvg.Dispose();
            return svgBitmap;
        }
        return null;
    }

    internal static bool IsImageDecoderNotFound(int hr)
    {
        // unchecked is needed because this hex literal is above int.MaxValue, so the cast wraps it
        // to the negative int an HResult holds.
        return hr == unchecked((int)0x88982F50);
    }
}
