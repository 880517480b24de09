/*
 * Draws a tile with a background, a vector image centred near the top, and centred text along the
 * bottom. It raises ImageButtonPressedEvent when both the press and the release fall inside its
 * bounds. The image is rasterised in OnUpdateTransform only when the atom's size changes, at twice
 * the fitted size, and OnDraw draws it at half that raster size. The native image size is read
 * once in the constructor through the IVgRender service.
 */
using System;
using SkiaSharp;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Briteza.DataStructures;
using Topten.RichTextKit;

namespace Snap.Core.WhiteBoard
{
    public class WhiteboardImageButton : WhiteboardAtom
    {
        private readonly IBritezaImage _nativeImage;
        private readonly BritezaSize _nativeImageSize;

        private readonly SKPaint _backgroundPaint;
        private readonly SKPaint _bitmapPaint;
        private readonly TextBlock _textBlock;

        private SKSize _cachedAtomSize;
        private bool _pressed;
        private SKBitmap _rasterBitmap;

        private const float ImageToTextRatio = 0.6f;
        private const float ImageMargin = 20.0f;

        public WhiteboardImageButton(IWhiteboardEditor editor, IBritezaImage nativeImage, SKColor backgroundColor, string text,
            SKColor textColor, string fontFamily)
            : base(editor)
        {
            _nativeImage = nativeImage;
            _bitmapPaint = new SKPaint();
            _bitmapPaint.IsAntialias = true;
            _bitmapPaint.FilterQuality = SKFilterQuality.Medium;
            _backgroundPaint = new SKPaint
            {
                Color = backgroundColor
            };
            var style = new Style
            {
                TextColor = textColor,
                FontSize = 46, // This sets the text size regardless of the atom scale.
                FontFamily = fontFamily
            };

            _textBlock = new TextBlock();
            _textBlock.Alignment = TextAlignment.Center;
            _textBlock.AddText(text, style);

            int width, height;
            // The native size is used later to fit the image to the tile's aspect ratio.
            CoreIoc.Provider.Resolve<IVgRender>().GetNativeSize(nativeImage.Data, out width, out height);
            _nativeImageSize = new BritezaSize(width, height);
        }

        public event EventHandler ImageButtonPressedEvent;

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                _backgroundPaint?.Dispose();
            }
        }

        protected override void OnInputPressed(SKPoint localPt)
        {
            base.OnInputPressed(localPt);
            // A press inside the bounds takes capture so the matching release comes back to this
            // button.
            if (GetLocalBounds().Contains(localPt))
            {
                _pressed = true;
                WhiteboardEditor.SetCapture(this);
            }
            else
            {
                _pressed = false;
            }
        }

        protected override void OnInputReleased(SKPoint localPt)
        {
            base.OnInputReleased(localPt);
            // Fires only when the press began inside and the release also ends inside.
            if (GetLocalBounds().Contains(localPt) && _pressed)
            {
                ImageButtonPressedEvent?.Invoke(this, null);
            }

            _pressed = false;
            // Capture is released after every release, whether or not the event fired.
            WhiteboardEditor.SetCapture(null);
        }

        protected override void OnUpdateTransform(TransformTarget target)
        {
            base.OnUpdateTransform(target);

            if (target == TransformTarget.Child)
            {
                return;
            }

            var size = GetSize();
            // _cachedAtomSize starts at 0x0, so the first positive size always rasterises; later
            // calls with the same size do nothing.
            if (size == _cachedAtomSize)
            {
                return;
            }

            _cachedAtomSize = size;

            _rasterBitmap?.Dispose();
            _rasterBitmap = null;

            if (size.Width <= 0 || size.Height <= 0)
            {
                return;
            }

            if (_nativeImage != null)
            {
                // The image may use 60% of each side: a 200x300 tile gives a 120x180 box, which
                // CalcAspectSize fits to the native aspect. Each side is truncated to an int
                // before doubling.
                var imageMaxWidth = size.Width * ImageToTextRatio;
                var imageMaxHeight = size.Height * ImageToTextRatio;

                var imageSize = AspectHelper.CalcAspectSize(new BritezaSize(imageMaxWidth, imageMaxHeight), _nativeImageSize);
                _rasterBitmap = _nativeImage.ToSkBitmap((int)imageSize.Width * 2, (int)imageSize.Height * 2); // x2 better resolution
            }
        }

        protected override void OnDraw(SKCanvas canvas, bool preview = false)
        {
            base.OnDraw(canvas, preview);
            canvas.DrawRect(GetLocalBounds(), _backgroundPaint);

            var size = GetSize();
            if (_rasterBitmap != null)
            {
                // Halving the raster gives the drawn size; the image is centred horizontally with
                // its top ImageMargin (20) below the tile's top.
                var currentImageSize = new BritezaSize(_rasterBitmap.Width / 2.0f, _rasterBitmap.Height / 2.0f);
                var centeredImageRect = new BritezaRect(size.Width / 2.0f - currentImageSize.Width / 2.0f,
                        ImageMargin, // top margin
                        currentImageSize.Width,
                        currentImageSize.Height)
                    .ToSkRect();

                canvas.DrawBitmap(_rasterBitmap, centeredImageRect, _bitmapPaint);
            }

            _textBlock.MaxWidth = size.Width;
            _textBlock.MaxHeight = size.Height;
            // The text width is limited to the tile width each draw, and its bottom sits 10 units
            // above the tile's bottom.
            _textBlock.Paint(canvas, new SKPoint(0, size.Height - _textBlock.MeasuredHeight - 10.0f));
        }
    }
}
