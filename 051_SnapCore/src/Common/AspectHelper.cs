/*
 * Fits an image into an available area while keeping its width-to-height ratio, then places the
 * fitted rectangle by the requested alignment. CalcAspectRect does the work; CalcAspectSize and
 * MeasureAspect call it with top-left alignment and keep only the width and height, and
 * MeasureAspect first gets the image size from a delegate.
 */
using Briteza.DataStructures;

namespace Snap.Core.Common
{
    public static class AspectHelper
    {
        public static BritezaSize CalcAspectSize(this BritezaSize availableSize, BritezaSize imageSize)
        {
            var rect = CalcAspectRect(availableSize, imageSize, BritezaHorizontalAlignment.Left, BritezaVerticalAlignment.Top);
            return new BritezaSize(rect.Width, rect.Height);
        }

        public static BritezaRect CalcAspectRect(BritezaSize availableSize, BritezaSize imageSize, BritezaHorizontalAlignment hAlign, BritezaVerticalAlignment vAlign)
        {
            // A zero or negative image size gives back the whole available area.
            if (imageSize.Width <= 0 || imageSize.Height <= 0)
                return new BritezaRect(0, 0, availableSize.Width, availableSize.Height); // avoiding divy by zero

            var aW = availableSize.Width;
            var aH = availableSize.Height;

            var iW = imageSize.Width;
            var iH = imageSize.Height;

            // If only one available side is non-positive, it is derived from the other side and
            // the image ratio.
            if (aW <= 0 && aH > 0)
                aW = aH * (iW / iH);
            else if (aH <= 0 && aW > 0)
                aH = aW / (iW / iH);
            else if (aW <= 0 && aH <= 0)
                return new BritezaRect(0, 0, 0, 0);

            float xPos = 0;
            float yPos = 0;
            var rW = 0f;
            var rH = 0f;

            // A ratio below 1 means height limits the fit. For example, available 200x100 with a
            // 100x100 image gives (100*100)/(100*200) = 0.5, so rW = 100 and rH = 100.
            var ratio = (aH * iW) / (iH * aW);
            if (ratio < 1)
            {
                rW = ratio * aW;
                rH = aH;
            }
            else
            {
                rW = aW;
                rH = ((1 / ratio) * aH);
            }

            // Alignment values not matched here leave the offset at 0.
            if (hAlign == BritezaHorizontalAlignment.Left)
                xPos = 0;
            else if (hAlign == BritezaHorizontalAlignment.Center)
                xPos = (aW - rW) / 2;
            else if (hAlign == BritezaHorizontalAlignment.Right)
                xPos = aW - rW;

            if (vAlign == BritezaVerticalAlignment.Top)
                yPos = 0;
            else if (vAlign == BritezaVerticalAlignment.Center)
                yPos = (aH - rH) / 2;
            else if (vAlign == BritezaVerticalAlignment.Bottom)
                yPos = aH - rH;

            var rect = new BritezaRect(xPos, yPos, rW, rH);
            return rect;
        }

        public static void MeasureAspect(BritezaSize availableSize, byte[] imageData, NativeImageSize nativeSizeDelegate, out float aspectW, out float aspectH)
        {
            // A null delegate yields a 0x0 size, which the guard turns into the full available
            // area.
            var iSize = nativeSizeDelegate?.Invoke(imageData) ?? new BritezaSize(0, 0);
            var rect = CalcAspectRect(availableSize, iSize, BritezaHorizontalAlignment.Left, BritezaVerticalAlignment.Top);
            aspectW = rect.Width;
            aspectH = rect.Height;
        }
    }
}
