/*
 * Rasterizes the element's source image into a bitmap sized to its on-canvas footprint, then draws
 * and samples that bitmap in local space. On each Transform notification from the base class, the
 * transformed bounds are measured, and a new bitmap is made only on first use or when a dimension
 * drifts past the threshold. Rasterize tries a seed or cached bitmap, then a Windows metafile
 * render, then a raster decode, then SVG.
 */
using System;
using System.ComponentModel;
using System.IO;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Briteza.SymbolColoring.Emf;
using SkiaSharp;
using Svg.Skia;

namespace Snap.Core.SymbolEditor.Models.Elements
{
    /// <summary>
    ///     Represents an image element that is stored in a layer.
    /// </summary>
    public class ImageElement : Element
    {
        /// <summary>
        /// Pixel difference in width or height between the live bitmap and the transformed bounds
        /// that triggers a new rasterization.
        /// </summary>
        private static readonly int _resampleThreshold = 100;
        private readonly IBritezaImage _originalImage;
        private readonly IVgRender _renderer = CoreIoc.Provider.Resolve<IVgRender>();
        private SKBitmap _liveImage;
        private SKBitmap _originalBitmap;

        /// <summary>
        ///     Initializes a new instance of the <see cref="ImageElement" /> class.
        /// </summary>
        /// <param name="image">Image containing the bitmap or svg.</param>
        /// <param name="bitmap">A seed bitmap.</param>
        public ImageElement(IBritezaImage image, SKBitmap bitmap = null)
        {
            _originalImage = image;
            _originalBitmap = bitmap;
            ImageId = image?.Identifier;
        }

        /// <summary>
        /// The image id of the image.
        /// </summary>
        public string ImageId { get; }

        protected override void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            if (_originalImage == null)
                return;


            // Position, Size, Scale and Rotation changes all raise Transform, so reacting only to
            // it rasterizes once per change.
            if (args.PropertyName != nameof(Transform))
                return;

            if (DoubleExtensions.IsZero(Size.Width) || DoubleExtensions.IsZero(Size.Height))
                return;

            var transform = Transform;
            var bounds = transform.MapRect(LocalBounds);


            // Size of the local rect after scale and rotation, truncated to whole pixels.
            SKSizeI targetSize = new SKSizeI((int) bounds.Size.Width, (int) bounds.Size.Height);
            SKSizeI currentSize = new SKSizeI(0, 0);

            if (_liveImage is not null)
                currentSize = new SKSizeI(_liveImage.Width, _liveImage.Height);

            var needNewImage = false;

            if (currentSize.Width == 0 && currentSize.Height == 0)
                needNewImage = true;

            if (!needNewImage)
            {
                // Example: a 200x200 live bitmap with a 250x180 target differs by 50 and 20, so it
                // is kept and stretched; a 320x200 target differs by 120 and forces a new one.
                if (Math.Abs(targetSize.Width - currentSize.Width) > _resampleThreshold ||
                    Math.Abs(targetSize.Height - currentSize.Height) > _resampleThreshold)
                {
                    needNewImage = true;
                }
            }

            if (needNewImage)
                CreateLiveImage(targetSize);
        }

        /// <summary>
        /// Perform the drawing of our image.
        /// </summary>
        /// <param name="canvas"></param>
        protected override void OnDraw(SKCanvas canvas)
        {
            if (_liveImage is null)
                return;

            // Stretches the bitmap into the local rect; the base Draw has already applied
            // Transform to the canvas.
            canvas.DrawBitmap(_liveImage, new SKRect(0, 0, _liveImage.Width, _liveImage.Height), new SKRect(0, 0, Size.Width, Size.Height)
            );
        }

        /// <summary>
        /// Check the color at the specified point.
        /// </summary>
        /// <param name="point">Point to test color at.</param>
        /// <returns></returns>
        protected override SKColor GetPixelAt(SKPoint point)
        {
            if (_liveImage == null)
                return SKColors.Transparent;

            // Scales local coordinates to bitmap pixels: with Size.Width 50 and a 200-pixel-wide
            // bitmap, X 10 maps to column 40.
            var x = (int) (point.X * _liveImage.Width / Size.Width);
            var y = (int) (point.Y * _liveImage.Height / Size.Height);

            if (x < 0 || x >= _liveImage.Width || y < 0 || y >= _liveImage.Height)
                return SKColors.Transparent;

            return _liveImage.GetPixel(x, y);
        }

        /// <summary>
        /// Create a new retina image.
        /// </summary>
        /// <param name="destSize"></param>
        private void CreateLiveImage(SKSizeI destSize)
        {
            // When _originalBitmap is set, Rasterize returns that same object, so disposing the
            // live image would free the bitmap about to be reused.
            if (_originalBitmap is null)
                _liveImage?.Dispose();

            _liveImage = Rasterize(destSize);
        }

        private SKBitmap Rasterize(SKSizeI destSize)
        {
            if (_originalImage == null)
                return null;

            // A seed or previously decoded bitmap is returned unchanged, whatever destSize is.
            if (_originalBitmap != null)
            {
                return _originalBitmap;
            }

            var imageInfo = new SKImageInfo(destSize.Width, destSize.Height, SKImageInfo.PlatformColorType,
                SKAlphaType.Premul);


            if (EmfWmfColorScanner.IsWindowsMetafile(_originalImage.Data))
            {
                // The renderer fills a byte array with a row stride of four bytes per pixel. The
                // array is pinned so the bitmap can use it directly, and the release callback
                // unpins it when the bitmap lets go of its pixels.
                var data = _renderer.RenderPixels(_originalImage.Data, destSize.Width, destSize.Height,
                    destSize.Width * 4, false);
                var bitmap = new SKBitmap();
                var handle = System.Runtime.InteropServices.GCHandle.Alloc(data, System.Runtime.InteropServices.GCHandleType.Pinned);
                bitmap.InstallPixels(imageInfo, handle.AddrOfPinnedObject(), imageInfo.RowBytes,
                    (addr, context) => { handle.Free(); });
                return bitmap;
            }

            try
            {
                // Caching the decoded bitmap lets later resizes return it without decoding again;
                // a decode exception falls through to the SVG attempt.
                _originalBitmap = SKBitmap.Decode(_originalImage.Data);
                if (_originalBitmap != null)
                    return _originalBitmap;
            }
            catch (Exception)
            {
            }

            var stream = new MemoryStream(_originalImage.Data, 0, _originalImage.Data.Length, false, true);

            try
            {
                if (stream.TryLoadSkSvg(out var svg))
                {
                    // SVG is rendered at the target size, so each resample stays sharp; its pixels
                    // are pinned as in the metafile path.
                    var data = SkiaSharpExtensions.GetSkSvgPixelData(destSize.Width, destSize.Height, svg);
                    var bitmap = new SKBitmap();
                    var handle = System.Runtime.InteropServices.GCHandle.Alloc(data, System.Runtime.InteropServices.GCHandleType.Pinned);
                    bitmap.InstallPixels(imageInfo, handle.AddrOfPinnedObject(), imageInfo.RowBytes,
                        (addr, context) => { handle.Free(); });
                    svg.Dispose();
                    return bitmap;
                }

                // Data that is neither metafile, raster nor SVG gives no live image, so OnDraw
                // draws nothing.
                return null;
            }
            finally
            {
                stream?.Dispose();
            }
        }
    }
}
