// Replacement for SkiaSharp.Views.Windows (not served): a WinUI canvas that paints through a
// SkiaSharp surface into a bitmap shown as its background.
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;

namespace SkiaSharp.Views.Windows
{
    /// <summary>
    /// A canvas whose content is painted by <see cref="PaintSurface"/> (or an override of
    /// <see cref="OnPaintSurface"/>) on a SkiaSharp surface of its size in physical pixels.
    /// </summary>
    public class SKXamlCanvas : Canvas
    {
        private WriteableBitmap _bitmap;
        private bool _isPaintPending;

        public SKXamlCanvas()
        {
            SizeChanged += OnSizeChanged;
        }

        /// <summary>
        /// Physical pixels per view pixel.
        /// </summary>
        public double Dpi => XamlRoot?.RasterizationScale ?? 1.0;

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        /// <summary>
        /// Asks for a repaint; several requests before it runs give one paint.
        /// </summary>
        public void Invalidate()
        {
            if (_isPaintPending)
            {
                return;
            }

            _isPaintPending = true;
            if (DispatcherQueue == null || !DispatcherQueue.TryEnqueue(Paint))
            {
                _isPaintPending = false;
            }
        }

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            PaintSurface?.Invoke(this, e);
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            Invalidate();
        }

        private void Paint()
        {
            _isPaintPending = false;

            var width = (int)Math.Ceiling(ActualWidth * Dpi);
            var height = (int)Math.Ceiling(ActualHeight * Dpi);
            if (width <= 0 || height <= 0)
            {
                return;
            }

            if (_bitmap == null || _bitmap.PixelWidth != width || _bitmap.PixelHeight != height)
            {
                _bitmap = new WriteableBitmap(width, height);
                Background = new ImageBrush { ImageSource = _bitmap, Stretch = Stretch.Fill };
            }

            var info = new SKImageInfo(width, height, SKColorType.Bgra8888, SKAlphaType.Premul);
            using (var pixels = new SKBitmap(info))
            {
                using (var surface = SKSurface.Create(info, pixels.GetPixels(), info.RowBytes))
                {
                    surface.Canvas.Clear(SKColors.Transparent);
                    OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
                    surface.Canvas.Flush();
                }

                using (var stream = _bitmap.PixelBuffer.AsStream())
                {
                    stream.Write(pixels.GetPixelSpan());
                }
            }

            _bitmap.Invalidate();
        }
    }
}
