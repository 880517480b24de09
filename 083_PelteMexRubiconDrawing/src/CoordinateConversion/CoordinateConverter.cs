/*
 * Point conversions apply the page's ScreenMatrix, or its inverse, and the rectangle conversions
 * map two opposite corners through them and rebuild the rectangle with FromCorners.
 */
using System;
using System.Drawing;
using PelteMex.Atom;

namespace PelteMex.Rubicon.Drawing.CoordinateConversion
{
    /// <summary>
    /// Converts between a page's own coordinates and window coordinates in floating point, through
    /// the page's ScreenMatrix, so fractions of a pixel survive a zoomed page.
    /// </summary>
    public static class CoordinateConverter
    {
        public static RectangleF ScreenRectF(Atom.Atom atom)
        {
            return atom.ScreenRect;
        }

        public static PointF PageToScreenF(PointF pt, Page page)
        {
            page.ScreenMatrix.TransformPoint(ref pt);
            return pt;
        }

        public static PointF ScreenToPageF(PointF pt, Page page)
        {
            var matrix = page.ScreenMatrix;
            // Inverting the screen matrix turns the page-to-window mapping around, so
            // TransformPoint maps window points back into page space.
            matrix.Invert();
            matrix.TransformPoint(ref pt);
            return pt;
        }

        public static RectangleF PageToScreenF(RectangleF rect, Page page)
        {
            return FromCorners(PageToScreenF(rect.Location, page), PageToScreenF(new PointF(rect.Right, rect.Bottom), page));
        }

        public static RectangleF ScreenToPageF(RectangleF rect, Page page)
        {
            return FromCorners(ScreenToPageF(rect.Location, page), ScreenToPageF(new PointF(rect.Right, rect.Bottom), page));
        }

        private static RectangleF FromCorners(PointF a, PointF b)
        {
            // Taking min and max per axis keeps the rectangle's width and height non-negative when
            // the matrix mirrors an axis; corners (10,5) and (2,8) give left 2, top 5, right 10,
            // bottom 8.
            return RectangleF.FromLTRB(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Max(a.X, b.X), Math.Max(a.Y, b.Y));
        }
    }
}
