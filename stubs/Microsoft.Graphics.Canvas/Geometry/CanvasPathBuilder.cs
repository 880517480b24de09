// Win2D stand-in (renderer not rebuilt): builds a path; it keeps the points it is given so the
// path's bounds can be computed.
using System;
using System.Collections.Generic;
using System.Numerics;

namespace Microsoft.Graphics.Canvas.Geometry
{
    public sealed class CanvasPathBuilder : IDisposable
    {
        private readonly List<Vector2> _points = new List<Vector2>();

        public CanvasPathBuilder(ICanvasResourceCreator resourceCreator)
        {
        }

        internal IReadOnlyList<Vector2> Points => _points;

        public void BeginFigure(Vector2 startPoint)
        {
            _points.Add(startPoint);
        }

        public void BeginFigure(float x, float y)
        {
            _points.Add(new Vector2(x, y));
        }

        public void AddLine(Vector2 endPoint)
        {
            _points.Add(endPoint);
        }

        public void AddLine(float x, float y)
        {
            _points.Add(new Vector2(x, y));
        }

        /// <summary>
        /// Adds the points of the arc's circle that bound it.
        /// </summary>
        public void AddArc(Vector2 centerPoint, float radiusX, float radiusY, float startAngle, float sweepAngle)
        {
            // Only the arc's two end points are kept, so a bulge between them is missing from the
            // bounds, unlike Win2D, whose path follows the arc.
            _points.Add(centerPoint + new Vector2(radiusX * MathF.Cos(startAngle), radiusY * MathF.Sin(startAngle)));
            _points.Add(centerPoint + new Vector2(radiusX * MathF.Cos(startAngle + sweepAngle), radiusY * MathF.Sin(startAngle + sweepAngle)));
        }

        public void AddCubicBezier(Vector2 controlPoint1, Vector2 controlPoint2, Vector2 endPoint)
        {
            _points.Add(controlPoint1);
            _points.Add(controlPoint2);
            _points.Add(endPoint);
        }

        public void AddQuadraticBezier(Vector2 controlPoint, Vector2 endPoint)
        {
            _points.Add(controlPoint);
            _points.Add(endPoint);
        }

        /// <summary>
        /// Figures are not kept apart in this stub: the points of every figure go into one list,
        /// and the loop argument is ignored.
        /// </summary>
        public void EndFigure(CanvasFigureLoop figureLoop)
        {
        }

        public void Dispose()
        {
        }
    }
}
