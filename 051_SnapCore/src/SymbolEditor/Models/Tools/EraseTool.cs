/*
 * Erases along the cursor path while the primary button is held. A press inside the canvas saves
 * the editor state and starts erasing. Each move inside the canvas then erases from the previous
 * to the current position in canvas coordinates, and release erases the last segment and stops.
 * The cursor is a gray circle.
 */
using Snap.Core.Common;
using Snap.Core.SymbolEditor.Models.Elements;
using Snap.Core.SymbolEditor.Models.Layers;
using SkiaSharp;

namespace Snap.Core.SymbolEditor.Models.Tools
{
    public class EraseTool : EditorTool
    {
        /// <summary>
        /// Set by a press inside the canvas and cleared by a release whose previous position is
        /// inside the canvas.
        /// </summary>
        private bool _erasing;

        public EraseTool(Editor editor) : base(editor) { }

        /// <summary>
        /// Gets the radius that each eraser tool should have.
        /// </summary>
        public float EraserCursorRadius => 30f;
        public override EditorToolType ToolType => EditorToolType.Erase;
        public override bool HasCursor => true;

        public override bool OnPrimaryMouseDown(SKPoint point)
        {
            base.OnPrimaryMouseDown(point);
            // If we click outside of the dynamic area, we should just cancel the operation.
            if (!_editor.CanvasHitTest(ViewportPointToCanvasPoint(CurrentCursorPosition)))
            {
                CanDrawCursor = false;
                return false;
            }

            // The state is saved once per stroke, before any erasing.
            _editor.SaveState();
            _erasing = true;
            return true;
        }

        public override bool OnPrimaryMouseMove(SKPoint point)
        {
            base.OnPrimaryMouseMove(point);
            // Moves outside the canvas are ignored, but erasing resumes when the cursor comes
            // back.
            if (!_editor.CanvasHitTest(ViewportPointToCanvasPoint(CurrentCursorPosition)))
            {
                return false;
            }

            if (_erasing)
            {
                EraseOperation(point);
            }

            return _erasing;
        }

        public override bool OnPrimaryMouseUp(SKPoint point)
        {
            base.OnPrimaryMouseUp(point);
            // Tests the position before the release, since the base call has already moved current
            // to the release point.
            if (!_editor.CanvasHitTest(ViewportPointToCanvasPoint(PreviousCursorPosition)))
            {
                return false;
            }

            if (_erasing)
            {
                EraseOperation(point);
            }

            _erasing = false;
            return false;
        }
        protected override SKRect GetCursorRectForPoint(SKPoint position)
        {
            // Half-size of the repaint box: radius 30 with Dpi 1 gives 32, a 64x64 box; the extra
            // 2 leaves room for the stroke.
            float halfrad = EraserCursorRadius * _editor.Dpi + 2;
            SKPoint upperLeft = ViewportPointToToolPoint(position) - new SKPoint(halfrad, halfrad);
            SKSize size = new SKSize(halfrad * 2, halfrad * 2);
            return SKRect.Create(upperLeft, size);
        }

        protected override void DrawCursor(SKCanvas canvas)
        {
            var circlePaint = new SKPaint();
            circlePaint.Style = SKPaintStyle.Stroke;
            circlePaint.Color = SKColors.Gray;
            circlePaint.StrokeWidth = 2;

            // The circle is centred on the cursor in tool space, with its radius scaled into
            // viewport units and divided by 2 * Dpi.
            canvas.DrawCircle(ViewportPointToToolPoint(CurrentCursorPosition),
                              ToolRadiusToViewportRadius(EraserCursorRadius) / (2.0f * _editor.Dpi), circlePaint);
        }

        private void EraseOperation(SKPoint p)
        {
            // Erases from the previous cursor position to p, with both points mapped to canvas
            // coordinates.
            _editor.EraseSegment(ViewportPointToCanvasPoint(PreviousCursorPosition), ViewportPointToCanvasPoint(p));
        }
    }
}
