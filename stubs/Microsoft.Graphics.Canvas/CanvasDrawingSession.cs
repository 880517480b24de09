// Win2D stand-in (renderer not rebuilt): a drawing session whose drawing calls draw nothing; it
// only keeps its transform and tells its owner which area was drawn to.
using System;
using System.Numerics;
using Microsoft.Graphics.Canvas.Brushes;
using Microsoft.Graphics.Canvas.Geometry;
using Microsoft.Graphics.Canvas.Svg;
using Microsoft.Graphics.Canvas.Text;
using Windows.Foundation;
using Windows.UI;

namespace Microsoft.Graphics.Canvas
{
    public sealed class CanvasDrawingSession : ICanvasResourceCreator, IDisposable
    {
        private readonly Action<Rect> _drawn;

        internal CanvasDrawingSession(CanvasDevice device, Action<Rect> drawn = null)
        {
            Device = device;
            _drawn = drawn;
        }

        public CanvasDevice Device { get; }

        public Matrix3x2 Transform { get; set; } = Matrix3x2.Identity;

        public void Clear(Color color)
        {
        }

        public void DrawImage(ICanvasImage image, Rect destinationRectangle, Rect sourceRectangle)
        {
            // The destination rectangle is reported without applying Transform, whereas Win2D
            // places the drawing through the session's transform.
            _drawn?.Invoke(destinationRectangle);
        }

        public void DrawImage(ICanvasImage image, Rect destinationRectangle, Rect sourceRectangle, float opacity,
            CanvasImageInterpolation interpolation)
        {
            _drawn?.Invoke(destinationRectangle);
        }

        public void DrawSvg(CanvasSvgDocument svgDocument, Size viewportSize)
        {
            _drawn?.Invoke(new Rect(0, 0, viewportSize.Width, viewportSize.Height));
        }

        /// <summary>
        /// Text, lines, geometry and fills report no area here, so a command list's bounds leave
        /// them out, unlike Win2D, whose bounds cover all drawn content.
        /// </summary>
        public void DrawTextLayout(CanvasTextLayout textLayout, float x, float y, Color color)
        {
        }

        public void DrawLine(float x0, float y0, float x1, float y1, Color color, float strokeWidth, CanvasStrokeStyle strokeStyle)
        {
        }

        public void DrawGeometry(CanvasGeometry geometry, Color color, float strokeWidth, CanvasStrokeStyle strokeStyle)
        {
        }

        public void FillGeometry(CanvasGeometry geometry, Color color)
        {
        }

        public void FillRectangle(Rect rect, Color color)
        {
        }

        public void FillRoundedRectangle(Rect rect, float radiusX, float radiusY, Color color)
        {
        }

        public void FillRoundedRectangle(float x, float y, float w, float h, float radiusX, float radiusY, Color color)
        {
        }

        public void FillCircle(float centerX, float centerY, float radius, ICanvasBrush brush)
        {
        }

        public void Dispose()
        {
        }
    }
}
