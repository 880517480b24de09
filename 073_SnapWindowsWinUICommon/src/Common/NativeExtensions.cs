/*
 * Converts between the Briteza color, rect, size, point and alignment types and their WinUI and
 * Windows.Foundation counterparts. It also provides rect geometry helpers (containment, inset,
 * tolerant equality, integer extent) and null-tolerant wrappers that let GestureRecognizer calls
 * fail without throwing. Each method is a stateless extension. Alignment values with no
 * counterpart on the other side fall back to Left or Top.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Numerics;
using Snap.Core.Common;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Animation;
using Briteza.DataStructures;
using Windows.Foundation;
using Color = Windows.UI.Color;
using Microsoft.UI.Input;
using Microsoft.UI;

namespace Snap.Windows.WinUI.Common.Common
{
    public static class NativeExtensions
    {
        public static Color ToWColor(this BritezaColor color)
        {
            // A null BritezaColor becomes fully transparent.
            return ToWColor(color, Colors.Transparent);
        }

        public static Color ToWColor(this BritezaColor color, Color nullColor)
        {
            if (color == null)
                return nullColor;

            // Color.FromArgb takes alpha first, while the BritezaColor constructor used below
            // takes alpha last.
            return Color.FromArgb((byte)color.A, (byte)color.R, (byte)color.G, (byte)color.B);
        }

        public static BritezaColor ToBritezaColor(this Color color)
        {
            return new BritezaColor(color.R, color.G, color.B, color.A);
        }

        public static Rect ToWRect(this BritezaRect rect)
        {
            // An empty BritezaRect becomes Rect.Empty, not a rect built from its stored coordinates.
            if (rect.IsEmpty)
                return Rect.Empty;

            return new Rect(rect.Left, rect.Top, rect.Width, rect.Height);
        }

        public static BritezaRect ToBritezaRect(this Rect rectangle)
        {
            // Each double is narrowed to float. Rect.Empty gets no special case here, so its
            // infinite coordinates carry over into the BritezaRect.
            return new BritezaRect((float)rectangle.Left, (float)rectangle.Top, (float)rectangle.Width, (float)rectangle.Height);
        }

        public static Size ToWSize(this BritezaSize size)
        {
            return new Size(size.Width, size.Height);
        }

        public static BritezaSize ToBritezaSize(this Size size)
        {
            return new BritezaSize((float)size.Width, (float)size.Height);
        }

        public static BritezaSize ToBritezaSize(this Vector2 size)
        {
            return new BritezaSize(size.X, size.Y);
        }

        public static Point ToWPoint(this BritezaPoint point)
        {
            return new Point(point.X, point.Y);
        }

        public static BritezaPoint ToBritezaPoint(this Point point)
        {
            return new BritezaPoint((float)point.X, (float)point.Y);
        }

        /// <summary>
        /// Left and top edges count as inside and right and bottom edges do not. For a rect at
        /// (0,0) of size 10x10, (0,0) and (9.9,5) are inside but (10,5) is not.
        /// </summary>
        public static bool Contains(this BritezaRect rect, Point point)
        {
            return point.X >= rect.Location.X && point.X < rect.Location.X + rect.Size.Width &&
                   point.Y >= rect.Location.Y && point.Y < rect.Location.Y + rect.Size.Height;
        }

        /// <summary>
        /// Returns the squared distance and takes no square root, so results compare by order only.
        /// From (0,0) to (3,4) this gives 25, not 5.
        /// </summary>
        public static double DistanceSquared(this Point point, Point otherPoint)
        {
            var dx = point.X - otherPoint.X;
            var dy = point.Y - otherPoint.Y;
            return dx * dx + dy * dy;
        }

        public static Rect Inset(this Rect rect, double inset)
        {
            return Inset(rect, inset, inset);
        }

        /// <summary>
        /// Moves each edge inward by the given amount, so the total width shrinks by twice
        /// horizontal and the height by twice vertical; negative values grow the rect. For
        /// (0,0,10,10) with an inset of 2 the result is (2,2,6,6). With an inset of 8 the size
        /// clamps to 0 but the origin still moves, giving (8,8,0,0).
        /// </summary>
        public static Rect Inset(this Rect rect, double horizontal, double vertical)
        {
            var totalHorizontalInset = horizontal * 2;
            var totalVerticalInset = vertical * 2;

            var adjustedLeft = rect.Left + horizontal;
            var adjustedTop = rect.Top + vertical;
            var adjustedWidth = rect.Width - totalHorizontalInset;
            var adjustedHeight = rect.Height - totalVerticalInset;

            if (adjustedWidth < 0) adjustedWidth = 0;
            if (adjustedHeight < 0) adjustedHeight = 0;
            var adjustedRect = new Rect(adjustedLeft, adjustedTop, adjustedWidth, adjustedHeight);

            return adjustedRect;
        }

        /// <summary>
        /// Each field's difference goes through IsZero instead of ==, so the result depends on that
        /// helper's notion of zero. For two Rect.Empty values the differences are infinity minus
        /// infinity, which is NaN, so their equality rests on how IsZero treats NaN.
        /// </summary>
        public static bool IsEqual(this Rect rect, Rect other)
        {
            return (rect.X - other.X).IsZero() &&
                   (rect.Y - other.Y).IsZero() &&
                   (rect.Width - other.Width).IsZero() &&
                   (rect.Height - other.Height).IsZero();
        }

        public static bool IsEqual(this BritezaRect rect, BritezaRect other)
        {
            // Both rects pass through ToWRect first, so any empty BritezaRect is compared as
            // Rect.Empty.
            return rect.ToWRect().IsEqual(other.ToWRect());
        }

        /// <summary>
        /// Returns the smallest whole-number rect that covers the input: left and top are floored,
        /// right and bottom are ceiled. For (0.5,1.2,2,3) the right edge is 2.5 and the bottom 4.2,
        /// so the result is (0,1,3,5). An empty rect becomes a zero rect at the origin, not
        /// Rect.Empty.
        /// </summary>
        public static Rect FullExtent(this Rect rect)
        {
            if (rect.IsEmpty)
                return new Rect(0, 0, 0, 0);

            return new Rect(
                new Point(Math.Floor(rect.Left), Math.Floor(rect.Top)),
                new Point(Math.Ceiling(rect.Right), Math.Ceiling(rect.Bottom))
            );
        }

        /// <summary>
        /// Left, and any value not listed, maps to TextAlignment.Left.
        /// </summary>
        public static TextAlignment ToTextAlignment(this BritezaHorizontalAlignment alignment)
        {
            switch (alignment)
            {
                case BritezaHorizontalAlignment.Center:
                    return TextAlignment.Center;
                case BritezaHorizontalAlignment.Right:
                    return TextAlignment.Right;
                default:
                    return TextAlignment.Left;
            }
        }

        /// <summary>
        /// Justify and DetectFromContent have no Briteza counterpart here and become Left.
        /// </summary>
        public static BritezaHorizontalAlignment ToBritezaHAlignment(this TextAlignment alignment)
        {
            switch (alignment)
            {
                case TextAlignment.Center:
                    return BritezaHorizontalAlignment.Center;
                case TextAlignment.Right:
                    return BritezaHorizontalAlignment.Right;
                default:
                    return BritezaHorizontalAlignment.Left;
            }
        }

        /// <summary>
        /// Left, and any value not listed, maps to HorizontalAlignment.Left.
        /// </summary>
        public static HorizontalAlignment ToWHAlignment(this BritezaHorizontalAlignment alignment)
        {
            switch (alignment)
            {
                case BritezaHorizontalAlignment.Center:
                    return HorizontalAlignment.Center;
                case BritezaHorizontalAlignment.Right:
                    return HorizontalAlignment.Right;
                default:
                    return HorizontalAlignment.Left;
            }
        }

        /// <summary>
        /// Stretch becomes Left, so a round trip through Briteza loses it.
        /// </summary>
        public static BritezaHorizontalAlignment ToBritezaHAlignment(this HorizontalAlignment alignment)
        {
            switch (alignment)
            {
                case HorizontalAlignment.Center:
                    return BritezaHorizontalAlignment.Center;
                case HorizontalAlignment.Right:
                    return BritezaHorizontalAlignment.Right;
                default:
                    return BritezaHorizontalAlignment.Left;
            }
        }

        /// <summary>
        /// Top, and any value not listed, maps to VerticalAlignment.Top.
        /// </summary>
        public static VerticalAlignment ToWVAlignment(this BritezaVerticalAlignment alignment)
        {
            switch (alignment)
            {
                case BritezaVerticalAlignment.Center:
                    return VerticalAlignment.Center;
                case BritezaVerticalAlignment.Bottom:
                    return VerticalAlignment.Bottom;
                default:
                    return VerticalAlignment.Top;
            }
        }

        /// <summary>
        /// Stretch becomes Top, so a round trip through Briteza loses it.
        /// </summary>
        public static BritezaVerticalAlignment ToBritezaVAlignment(this VerticalAlignment alignment)
        {
            switch (alignment)
            {
                case VerticalAlignment.Center:
                    return BritezaVerticalAlignment.Center;
                case VerticalAlignment.Bottom:
                    return BritezaVerticalAlignment.Bottom;
                default:
                    return BritezaVerticalAlignment.Top;
            }
        }

        /// <summary>
        /// A null recognizer is a no-op. Any exception from the recognizer is written to debug
        /// output and swallowed, so the caller's input handling carries on. The two methods below
        /// follow the same pattern.
        /// </summary>
        public static void SafeProcessMoveEvents(this GestureRecognizer gr, IList<PointerPoint> value)
        {
            if (gr == null)
                return;

            try
            {
                gr.ProcessMoveEvents(value);
            }
            catch (Exception e)
            {
                Debug.WriteLine($"GestureRecognizer.ProcessMoveEvents threw exception: {e.Message}");
            }
        }

        public static void SafeProcessDownEvent(this GestureRecognizer gr, PointerPoint value)
        {
            if (gr == null)
                return;

            try
            {
                gr.ProcessDownEvent(value);
            }
            catch (Exception e)
            {
                Debug.WriteLine($"GestureRecognizer.ProcessDownEvent threw exception: {e.Message}");
            }
        }

        public static void SafeCompleteGesture(this GestureRecognizer gr)
        {
            if (gr == null)
                return;

            try
            {
                gr.CompleteGesture();
            }
            catch (Exception e)
            {
                Debug.WriteLine($"GestureRecognizer.CompleteGesture threw exception: {e.Message}");
            }
        }

        /// <summary>
        /// Builds the same ARGB channels as ToWColor, but without its null fallback to a default
        /// color.
        /// </summary>
        public static global::Windows.UI.Color ToNativeColor(this BritezaColor britezaColor)
        {
            return new global::Windows.UI.Color()
            {
                A = (byte)britezaColor.A,
                R = (byte)britezaColor.R,
                G = (byte)britezaColor.G,
                B = (byte)britezaColor.B,
            };
        }
    }
}
