/*
 * Base for editor tools that tracks the cursor and repaints it as input arrives. Each input
 * callback shifts the current position into PreviousCursorPosition and stores the new one. The
 * position setters and CanDrawCursor then raise EditorToolInvalidated with the union of the old
 * and new cursor rects, so the host repaints both areas. Helper methods convert points between
 * viewport, canvas (LayerTransform), element (element.Transform) and tool (ToolsTransform) space.
 * By default the callbacks return false, meaning no element transform changed.
 */
using System;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using SkiaSharp;

using Snap.Core.Common;
using Snap.Core.Services;
using Snap.Core.SymbolEditor.Models.Elements;

namespace Snap.Core.SymbolEditor.Models.Tools
{
    public abstract class EditorTool : INotifyPropertyChanged
    {
        /// <summary>
        /// Supplies LayerTransform and ToolsTransform, which every coordinate helper reads on each
        /// call.
        /// </summary>
        protected readonly Editor _editor;

        /// <summary>
        /// Being private, this constructor forces derived tools to go through the one that takes an
        /// editor.
        /// </summary>
        private EditorTool() { }

        protected EditorTool(Editor editor)
        {
            _editor = editor;
        }

        public abstract EditorToolType ToolType { get; }

        /// <summary>
        /// Gets whether this tool draws a cursor when the tool is active.
        /// </summary>
        public abstract bool HasCursor { get; }

        protected virtual SKRect ToolBounds { get; set; }

        private SKSize _cursorSize = new SKSize(40, 40);
        /// <summary>
        /// An unchanged size is ignored; any other size repaints the cursor area.
        /// </summary>
        protected virtual SKSize CursorSize
        {
            get
            {
                return _cursorSize;
            }
            set
            {
                if (_cursorSize == value)
                {
                    return;
                }
                _cursorSize = value;
                MaybeInvalidateCursor();
            }
        }

        private bool _canDrawCursor;
        /// <summary>
        /// Every assignment repaints the cursor area, even one of the same value, so setting false
        /// clears the last drawn cursor.
        /// </summary>
        [PropertyChanged.DoNotCheckEquality]
        protected bool CanDrawCursor
        {
            get
            {
                return _canDrawCursor;
            }
            set
            {
                _canDrawCursor = value;
                MaybeInvalidateCursor();
            }
        }

        private SKPoint _currentCursorPosition;
        /// <summary>
        /// The setter repaints only while CanDrawCursor is true; PropertyChanged is raised on every
        /// change.
        /// </summary>
        protected SKPoint CurrentCursorPosition
        {
            get
            {
                return _currentCursorPosition;
            }
            private set
            {
                if (_currentCursorPosition == value)
                {
                    return;
                }
                _currentCursorPosition = value;
                NotifyPropertyChanged();
                if (CanDrawCursor)
                {
                    MaybeInvalidateCursor();
                }
            }
        }

        private SKPoint _previousCursorPosition;
        protected SKPoint PreviousCursorPosition
        {
            get
            {
                return _previousCursorPosition;
            }
            private set
            {
                if (_previousCursorPosition == value)
                {
                    return;
                }
                _previousCursorPosition = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// When null, DrawCursor draws nothing.
        /// </summary>
        private SKBitmap _cursorImage;
        private SKPoint _cursorOffset;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised with a rect in tool space; empty rects are never sent.
        /// </summary>
        public event EditorToolInvalidatedHandler EditorToolInvalidated;

        /// <summary>
        /// Executes any actions when the primary mouse button is down.
        /// </summary>
        /// <param name="point">The current cursor position in viewport coordinates.</param>
        /// <returns>True if the element transform has changed (tool operation).</returns>

        public virtual bool OnPrimaryMouseDown(SKPoint point)
        {
            CurrentCursorPosition = point;
            // Previous is set equal to current so the first move measures from the press point,
            // not from a stale position.
            PreviousCursorPosition = CurrentCursorPosition;
            CanDrawCursor = true;
            return false;
        }

        /// <summary>
        /// Executes any actions when the cursor moves.
        /// </summary>
        /// <param name="position">The current cursor position in viewport coordinates.</param>
        /// <returns>True if the element transform has changed (tool operation).</returns>
        public virtual bool OnPrimaryMouseMove(SKPoint position)
        {
            PreviousCursorPosition = CurrentCursorPosition;
            CurrentCursorPosition = position;
            return false;
        }

        /// <summary>
        /// Executes any actions when the primary mouse button is released.
        /// </summary>
        /// <param name="position">The current cursor position in viewport coordinates.</param>
        /// <returns>True if the element transform has changed (tool operation).</returns>
        public virtual bool OnPrimaryMouseUp(SKPoint position)
        {
            PreviousCursorPosition = CurrentCursorPosition;
            CurrentCursorPosition = position;
            CanDrawCursor = false;
            return false;
        }

        public virtual bool OnMouseWheel(int mouseWheelDelta, SKPoint position)
        {
            PreviousCursorPosition = CurrentCursorPosition;
            CurrentCursorPosition = position;
            return false;
        }

        public virtual bool OnGesturePan(SKPoint position)
        {
            PreviousCursorPosition = CurrentCursorPosition;
            // The pan value is treated as a delta: a previous position of (10,10) and a pan of
            // (3,-2) give (13,8).
            CurrentCursorPosition = PreviousCursorPosition + position;
            return false;
        }

        /// <summary>
        /// Callback for reacting to key down events while the tool is active.
        /// </summary>
        public virtual bool OnKeyDown(IKeyEvent args)
        {
            return false;
        }

        /// <summary>
        /// Callback for reacting to key up events while the tool is active.
        /// </summary>
        public virtual bool OnKeyUp(IKeyEvent args)
        {
            return false;
        }

        public virtual void OnGestureStarted(EditorGestureEventArgs args)
        {
            // The cursor is hidden first, so the repaint covers its old spot before the position
            // jumps to the gesture point.
            CanDrawCursor = false;
            PreviousCursorPosition = CurrentCursorPosition;
            CurrentCursorPosition = new SKPoint(args.X, args.Y);
        }

        public virtual bool OnGestureScale(float scale, SKPoint point)
        {
            PreviousCursorPosition = CurrentCursorPosition;
            CurrentCursorPosition = point;
            return false;
        }

        public virtual bool OnGestureRotate(float rotation, SKPoint point)
        {
            PreviousCursorPosition = CurrentCursorPosition;
            CurrentCursorPosition = point;
            return false;
        }

        public virtual void Draw(SKCanvas canvas)
        {
            // Draws the cursor only while it is allowed and the tool declares one.
            if (CanDrawCursor && HasCursor)
            {
                DrawCursor(canvas);
            }
        }

        public virtual void UpdateToolBounds()
        {
        }

        /// <summary>
        /// Writes the _cursorSize field directly rather than CursorSize, so no repaint is
        /// triggered. A null image clears the cursor image.
        /// </summary>
        protected void SetCursorImage(IBritezaImage cursorImage, SKSize cursorSize, SKPoint cursorOffset)
        {
            _cursorImage = cursorImage != null ? cursorImage.ToSkBitmap(100, 100) : null;
            _cursorSize = cursorSize;
            _cursorOffset = cursorOffset;
        }

        /// <summary>
        /// Draws the cursor at the tool's current position.
        /// </summary>
        /// <param name="canvas">SKCanvas where the drawing takes place.</param>
        protected virtual void DrawCursor(SKCanvas canvas)
        {
            if (_cursorImage == null)
            {
                return;
            }
            // Calculate the top left corner from the centered mouse position.
            SKPoint viewportTopLeft = CurrentCursorPosition - new SKPoint(ToolRadiusToViewportRadius(_cursorOffset.X), ToolRadiusToViewportRadius(_cursorOffset.Y));
            // The offset is scaled into viewport units and subtracted there, then the corner is
            // mapped into tool space.
            SKPoint toolTopLeft = ViewportPointToToolPoint(viewportTopLeft);
            // The drawn size is _cursorSize in tool units and is not scaled by the transform.
            canvas.DrawBitmap(_cursorImage, new SKRect(toolTopLeft.X, toolTopLeft.Y, toolTopLeft.X + _cursorSize.Width, toolTopLeft.Y + _cursorSize.Height));
        }

        protected void NotifyPropertyChanged([CallerMemberName]string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected SKPoint ViewportPointToCanvasPoint(SKPoint point)
        {
            // Inverts LayerTransform on every call to go from viewport space to canvas space.
            SKMatrix viewportToCanvasMatrix = _editor.LayerTransform.Invert();
            return viewportToCanvasMatrix.MapPoint(point);
        }

        /// <summary>
        /// Maps points back from viewport to canvas space, then through the inverse of the
        /// element's transform into the element's own space.
        /// </summary>
        protected SKPoint[] ViewportPointsToElementPoints(SKPoint[] corners, Element element)
        {
            // Transform the corners to absolute coordinates.
            SKMatrix viewportToCanvas = _editor.LayerTransform;
            viewportToCanvas = viewportToCanvas.Invert();
            var absoluteCorners = viewportToCanvas.MapPoints(corners);

            // Transform the corners to element coordinates.
            SKMatrix elementMatrix = element.Transform;
            elementMatrix = elementMatrix.Invert();
            return elementMatrix.MapPoints(absoluteCorners);
        }

        /// <summary>
        /// Returns the axis-aligned box around the first four points; fewer than four points throw.
        /// Corners (0,5), (5,0), (10,5) and (5,10) give left 0, top 0, width 10 and height 10.
        /// </summary>
        protected SKRect PointsToRect(SKPoint[] corners)
        {
            float left = Math.Min(corners[0].X, Math.Min(corners[1].X, Math.Min(corners[2].X, corners[3].X)));
            float top = Math.Min(corners[0].Y, Math.Min(corners[1].Y, Math.Min(corners[2].Y, corners[3].Y)));
            float right = Math.Max(corners[0].X, Math.Max(corners[1].X, Math.Max(corners[2].X, corners[3].X)));
            float bottom = Math.Max(corners[0].Y, Math.Max(corners[1].Y, Math.Max(corners[2].Y, corners[3].Y)));
            return SKRect.Create(left, top, right - left, bottom - top);
        }

        /// <summary>
        /// Corners in the order top-left, top-right, bottom-right, bottom-left, ready for mapping
        /// and for PointsToRect.
        /// </summary>
        protected SKPoint[] RectToPoints(SKRect rect)
        {
            return new[]
            {
                new SKPoint(rect.Left, rect.Top),
                new SKPoint(rect.Right, rect.Top),
                new SKPoint(rect.Right, rect.Bottom),
                new SKPoint(rect.Left, rect.Bottom),
            };
        }

        /// <summary>
        /// Determines the corners of the specified element in the current viewport.
        /// </summary>
        /// <param name="element">The element to get the corners for.</param>
        /// <returns>The corners of the specified element in current viewport space.</returns>
        protected SKPoint[] ElementCornersToViewportPoints(Element element)
        {
            // A null element gives null rather than corners.
            if (element == null)
            {
                return null;
            }

            SKRect localBounds = element.LocalBounds;

            SKPoint[] localCorners = RectToPoints(localBounds);

            // Transform the local corners by the element's local transform.
            localCorners = element.Transform.MapPoints(localCorners);

            // Transform the local corners to the viewport space using the canvas's transform.
            SKMatrix viewportMatrix = _editor.LayerTransform;
            return viewportMatrix.MapPoints(localCorners);
        }

        protected SKPoint[] ElementCornersToToolPoints(Element element)
        {
            SKMatrix viewportToToolMatrix = _editor.ToolsTransform.Invert();
            return viewportToToolMatrix.MapPoints(ElementCornersToViewportPoints(element));
        }

        protected SKPoint ViewportPointToToolPoint(SKPoint point)
        {
            SKMatrix viewportToToolMatrix = _editor.ToolsTransform.Invert();
            return viewportToToolMatrix.MapPoint(point);
        }

        protected SKRect ViewportRectToToolRect(SKRect rect)
        {
            SKMatrix viewportToToolMatrix = _editor.ToolsTransform.Invert();
            return viewportToToolMatrix.MapRect(rect);
        }

        /// <summary>
        /// Turns a length from viewport units into tool units via MapRadius of the inverted
        /// ToolsTransform; ToolRadiusToViewportRadius does the reverse.
        /// </summary>
        protected float ViewportRadiusToToolRadius(float radius)
        {
            SKMatrix viewportToToolMatrix = _editor.ToolsTransform.Invert();
            return viewportToToolMatrix.MapRadius(radius);
        }

        protected float ToolRadiusToViewportRadius(float radius)
        {
            return _editor.ToolsTransform.MapRadius(radius);
        }

        protected void MaybeInvalidateRect(SKRect rect)
        {
            if (rect.IsEmpty)
            {
                return;
            }
            EditorToolInvalidated?.Invoke(this, rect);
        }

        /// <summary>
        /// Rect of CursorSize in tool space whose top-left is the point minus _cursorOffset;
        /// subclasses override it to match the shape they draw.
        /// </summary>
        protected virtual SKRect GetCursorRectForPoint(SKPoint position)
        {

            return SKRect.Create(ViewportPointToToolPoint(position) - _cursorOffset, CursorSize);
        }

        private void MaybeInvalidateCursor()
        {
            if (!HasCursor)
            {
                return;
            }
            // The union covers both the old and the new cursor, so one repaint removes the old
            // image and shows the new one.
            SKRect rect = SKRect.Union(
                GetCursorRectForPoint(PreviousCursorPosition),
                GetCursorRectForPoint(CurrentCursorPosition));
            MaybeInvalidateRect(rect);
        }
    }
}
