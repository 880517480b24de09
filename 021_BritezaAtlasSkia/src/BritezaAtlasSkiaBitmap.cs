/*
 * Wraps a SkiaSharp bitmap as an atlas image, built either by decoding encoded image bytes or from
 * an existing bitmap. Size, validity and alpha queries read the held bitmap. Dispose releases it
 * and clears the field, after which Width and Height return 0 and IsValid returns false.
 */
using SkiaSharp;
using Briteza.Atlas.Interfaces;

namespace Briteza.Atlas.Skia
{
    public sealed class BritezaAtlasSkiaBitmap : IBritezaAtlasImage
    {
        private SKBitmap _bitmap;

        public int Opacity { get; set; } = 255;

        public BritezaAtlasSkiaBitmap(byte[] imageData)
        {
            _bitmap = SKBitmap.Decode(imageData);
        }

        public BritezaAtlasSkiaBitmap(SKBitmap bitmap)
        {
            _bitmap = bitmap;
        }

        #region IBritezaAtlasImage Implementation

        public bool IsValid => _bitmap != null && !_bitmap.DrawsNothing;

        public bool IsVector => false;

        public int Height => _bitmap?.Height ?? 0;

        public int Width => _bitmap?.Width ?? 0;

        public void Dispose()
        {
            _bitmap?.Dispose();
            _bitmap = null;
        }

        /// <summary>
        /// Returns null when no bitmap is held, either after Dispose or when decoding produced
        /// none.
        /// </summary>
        public int? GetPixelAlpha(int x, int y)
        {
            var d = _bitmap?.GetPixel(x, y).Alpha;
            return d == null ? (int?)null : (int)d;
        }
        #endregion

        public SKBitmap GetBitmap()
        {
            return _bitmap;
        }
    }
}
