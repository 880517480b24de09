// Win2D stand-in (renderer not rebuilt): a geometry that keeps the outline points it was made from,
// so its bounds and a plain hit test can be computed; combining keeps the first geometry's outline
// (Union and Xor add the second's points, Intersect and Exclude keep the first's).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Microsoft.Graphics.Canvas.Text;
using Windows.Foundation;
using Windows.Graphics;

namespace Microsoft.Graphics.Canvas.Geometry
{
    public sealed class CanvasGeometry : IDisposable, IGeometrySource2D
    {
        private readonly Vector2[] _outline;
        private readonly Vector2? _circleCenter;
        private readonly float _circleRadius;

        private CanvasGeometry(IEnumerable<Vector2> outline, Vector2? circleCenter = null, float circleRadius = 0)
        {
            _outline = outline.ToArray();
            _circleCenter = circleCenter;
            _circleRadius = circleRadius;
        }

        public static CanvasGeometry CreateRectangle(ICanvasResourceCreator resourceCreator, float x, float y, float w, float h)
        {
            return new CanvasGeometry(Corners(new Rect(x, y, w, h)));
        }

        public static CanvasGeometry CreateRoundedRectangle(ICanvasResourceCreator resourceCreator, Rect rect, float radiusX, float radiusY)
        {
            // The radii are ignored here, so the corners stay square and the hit test counts the
            // corner areas, unlike Win2D, which rounds the corners.
            return new CanvasGeometry(Corners(rect));
        }

        public static CanvasGeometry CreateCircle(ICanvasResourceCreator resourceCreator, float x, float y, float radius)
        {
            var center = new Vector2(x, y);
            return new CanvasGeometry(Corners(new Rect(x - radius, y - radius, radius * 2, radius * 2)), center, radius);
        }

        public static CanvasGeometry CreatePolygon(ICanvasResourceCreator resourceCreator, Vector2[] points)
        {
            return new CanvasGeometry(points);
        }

        public static CanvasGeometry CreatePath(CanvasPathBuilder pathBuilder)
        {
            return new CanvasGeometry(pathBuilder.Points);
        }

        /// <summary>
        /// The outline of the text layout's bounds.
        /// </summary>
        public static CanvasGeometry CreateText(CanvasTextLayout textLayout)
        {
            return new CanvasGeometry(Corners(textLayout.LayoutBounds));
        }

        public static CanvasGeometry CreateGroup(ICanvasResourceCreator resourceCreator, CanvasGeometry[] geometries,
            CanvasFilledRegionDetermination filledRegionDetermination)
        {
            // The fill rule is ignored and every outline is joined into one polygon, so the hit
            // test crosses edges between figures, unlike Win2D, which keeps the figures apart and
            // applies the rule.
            return new CanvasGeometry(geometries.SelectMany(g => g._outline));
        }

        public CanvasGeometry CombineWith(CanvasGeometry otherGeometry, Matrix3x2 otherGeometryTransform, CanvasGeometryCombine combine)
        {
            if (combine == CanvasGeometryCombine.Union || combine == CanvasGeometryCombine.Xor)
            {
                return new CanvasGeometry(_outline.Concat(otherGeometry._outline.Select(p => Vector2.Transform(p, otherGeometryTransform))));
            }

            return new CanvasGeometry(_outline, _circleCenter, _circleRadius);
        }

        /// <summary>
        /// The outline grown by half the stroke width on every side.
        /// </summary>
        public CanvasGeometry Stroke(float strokeWidth)
        {
            var bounds = ComputeBounds();
            var half = strokeWidth / 2;
            // The result is a solid box, so FillContainsPoint is true across the whole inside,
            // unlike Win2D, whose stroked geometry covers only the band along the outline.
            return new CanvasGeometry(Corners(new Rect(bounds.X - half, bounds.Y - half, bounds.Width + strokeWidth, bounds.Height + strokeWidth)));
        }

        public CanvasGeometry Transform(Matrix3x2 transformMatrix)
        {
            return new CanvasGeometry(_outline.Select(p => Vector2.Transform(p, transformMatrix)),
                _circleCenter.HasValue ? Vector2.Transform(_circleCenter.Value, transformMatrix) : null, _circleRadius);
        }

        /// <summary>
        /// Circles test the distance to their centre; other outlines are tested as polygons.
        /// </summary>
        public bool FillContainsPoint(Vector2 point)
        {
            if (_circleCenter.HasValue)
            {
                return Vector2.Distance(point, _circleCenter.Value) <= _circleRadius;
            }

            var inside = false;
            for (int i = 0, j = _outline.Length - 1; i < _outline.Length; j = i++)
            {
                var a = _outline[i];
                var b = _outline[j];
                if ((a.Y > point.Y) != (b.Y > point.Y) && point.X < (b.X - a.X) * (point.Y - a.Y) / (b.Y - a.Y) + a.X)
                {
                    inside = !inside;
                }
            }

            return inside;
        }

        public Rect ComputeBounds()
        {
            if (_outline.Length == 0)
            {
                return Rect.Empty;
            }

            var min = _outline.Aggregate(Vector2.Min);
            var max = _outline.Aggregate(Vector2.Max);
            return new Rect(min.X, min.Y, max.X - min.X, max.Y - min.Y);
        }

        public void Dispose()
        {
        }

        private static Vector2[] Corners(Rect rect)
        {
            return new[]
            {
                new Vector2((float)rect.Left, (float)rect.Top),
                new Vector2((float)rect.Right, (float)rect.Top),
                new Vector2((float)rect.Right, (float)rect.Bottom),
                new Vector2((float)rect.Left, (float)rect.Bottom)
            };
        }
    }
}
