/*
 * Shows one stored whiteboard image as a transformable atom; pressing and then releasing on it
 * selects it in the editor. When its rotation is at least MinRotation and no gesture is active, a
 * pre-rotated bitmap is rendered in screen pixels and cached. Draw then copies that bitmap under a
 * plain translation. While a gesture is active the cache is dropped and the normal transformed
 * drawing is used. Ending a gesture rebuilds the cache.
 */
using System;
using System.Runtime.CompilerServices;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using SkiaSharp;

namespace Snap.Core.WhiteBoard
{
    public class WhiteboardImageAtom : WhiteboardAtom
    {
        private SKBitmap _cachedRotatedBitmap;
        private bool _gestureInProgress;
        private bool _pressed;

        public WhiteboardImageAtom(IWhiteboardEditor editor, WhiteboardImage whiteboardImage)
            : base(editor)
        {
            WhiteboardImage = whiteboardImage;
            // The bounds take the decoded bitmap's pixel size; position, scale and rotation come
            // from the stored image.
            Bitmap = whiteboardImage.Image.ToSkBitmap(100, 100);

            SetBounds(whiteboardImage.PositionX, whiteboardImage.PositionY, Bitmap.Width, Bitmap.Height);
            SetScale(new SKPoint(whiteboardImage.ScaleX, whiteboardImage.ScaleY));
            SetRotation(whiteboardImage.Rotation);
        }

        public SKBitmap Bitmap { get; }
        public WhiteboardImage WhiteboardImage { get; }

        /// <summary>
        ///     True when the user has their finger locked on this image and has yet to release it.
        /// </summary>
        public bool GestureInProgress
        {
            get { return _gestureInProgress; }
            set
            {
                if (_gestureInProgress == value)
                {
                    return;
                }

                var oldValue = _gestureInProgress;
                _gestureInProgress = value;
                OnPropertyChanged();

                // When a gesture ends, transform-dependent state is recomputed so the rotated
                // cache can be rebuilt.
                if (!_gestureInProgress && _gestureInProgress != oldValue)
                {
                    OnUpdateTransform(TransformTarget.Self);
                }
            }
        }

        private SKBitmap GetRotatedSnapshot()
        {
            // The screen-space bounding box of the transformed image sets the output bitmap's
            // size.
            var positionInSkewedSpace = MapAtomRectToScreenSpace(this, GetLocalBounds());
            var width = positionInSkewedSpace.Width;
            var height = positionInSkewedSpace.Height;

            var screenTransform = GetScreenTransform();
            // Takes the rotation and axis scales from the screen matrix. For a 30° rotation at
            // scale 2: ScaleX 1.732, SkewX -1, SkewY 1, so atan2(1, 1.732) gives 30° and
            // sqrt(1.732² + 1²) gives 2.
            var rotation = (float) Math.Atan2(-screenTransform.SkewX, screenTransform.ScaleX);
            var scaleX = (float) Math.Sqrt(screenTransform.ScaleX * screenTransform.ScaleX +
                                           screenTransform.SkewY * screenTransform.SkewY);
            var scaleY = (float) Math.Sqrt(screenTransform.ScaleY * screenTransform.ScaleY +
                                           screenTransform.SkewX * screenTransform.SkewX);

            var rotatedWidth = Bitmap.Width * scaleX;
            var rotatedHeight = Bitmap.Height * scaleY;

            // Safety check to prevent OOMs for huge images
            if (width * height > 2.5e7)
            {
                return new SKBitmap(new SKImageInfo(1, 1, SKImageInfo.PlatformColorType, SKAlphaType.Premul));
            }

            var rotatedBitmap =
                new SKBitmap(new SKImageInfo((int) width, (int) height, SKImageInfo.PlatformColorType,
                    SKAlphaType.Premul));

            using (var canvas = new SKCanvas(rotatedBitmap))
            {
                canvas.Clear();
                // The canvas is centred on the box, rotated, then moved back by half the scaled
                // image size, so the scaled bitmap ends up centred in the box.
                canvas.Translate(width / 2.0f, height / 2.0f);
                canvas.RotateRadians(rotation);
                canvas.Translate(-rotatedWidth / 2.0f, -rotatedHeight / 2.0f);
                canvas.DrawBitmap(Bitmap, new SKRect(0, 0, rotatedWidth, rotatedHeight));

                return rotatedBitmap;
            }
        }

        protected override void OnUpdateTransform(TransformTarget target)
        {
            base.OnUpdateTransform(target);

            if (target == TransformTarget.Child)
            {
                return;
            }

            // Every transform change on the atom itself frees the old cache first.
            _cachedRotatedBitmap?.Dispose();
            _cachedRotatedBitmap = null;

            // During a gesture, or below MinRotation, no cache is made and Draw falls back to the
            // base drawing.
            if (GestureInProgress || (Math.Abs(GetRotation()) < MinRotation))
            {
                return;
            }

            _cachedRotatedBitmap = GetRotatedSnapshot();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                Bitmap?.Dispose();
                _cachedRotatedBitmap?.Dispose();
                _cachedRotatedBitmap = null;
            }
        }

        public override void Draw(SKCanvas canvas, bool preview = false)
        {
            if (_cachedRotatedBitmap == null || preview)
            {
                base.Draw(canvas, preview);
                return;
            }

            canvas.Save();
            var position = MapAtomRectToScreenSpace(this, GetLocalBounds());
            var m = SKMatrix.CreateTranslation(position.Left, position.Top);
            // SetMatrix replaces the whole canvas matrix with a translation, so the cache, already
            // in screen pixels, is drawn unscaled; the children draw under this same matrix.
            canvas.SetMatrix(m);

            canvas.DrawBitmap(_cachedRotatedBitmap, 0, 0);

            foreach (var child in Children)
            {
                child.Draw(canvas);
            }

            canvas.Restore();
        }

        protected override void OnDraw(SKCanvas canvas, bool preview = false)
        {
            base.OnDraw(canvas, preview);

            canvas.DrawBitmap(Bitmap, 0, 0);
        }

        protected override void OnInputPressed(SKPoint localPt)
        {
            base.OnInputPressed(localPt);
            _pressed = true;
        }

        protected override void OnInputReleased(SKPoint localPt)
        {
            base.OnInputReleased(localPt);
            // Selection needs the press to have reached this atom first; the flag is reset on each
            // release.
            if (_pressed)
            {
                WhiteboardEditor.Select(this);
            }

            _pressed = false;
        }
    }
}
