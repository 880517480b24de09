/*
 * Lets the user select one element on the editor canvas and then move it, resize it by a corner
 * handle, rotate it by a rotation handle, pinch-scale it, flip it, snap-rotate it, nudge it with
 * arrow keys and reorder it. On a press, SelectHitElement picks the mode by testing the corner
 * handles first, then the rotation handle, then the elements; moves apply the active mode, and a
 * release clears all three mode flags. Editor selection and tool transform arrive through a
 * one-way binding, and a second binding follows the selected element's bounds, rotation and scale,
 * each setter calling UpdateToolBounds to invalidate the old and new outline. Geometry is worked
 * out in viewport space from the selection's four corners, then turned back into an element size
 * and a canvas position.
 */
using System;
using System.Linq.Expressions;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.SymbolEditor.Models.Elements;
using Snap.Core.Services;
using SkiaSharp;

namespace Snap.Core.SymbolEditor.Models.Tools
{
    public class SelectionTool : EditorTool
    {
        private readonly IVgRender _renderer = CoreIoc.Provider.Resolve<IVgRender>();

        private const int _translationOffset = 10; // At scale of 1, pixels
        /// <summary>
        /// Handles count as hit within 1.5 × 20 = 30 viewport units of their center.
        /// </summary>
        private const float _touchHitExpandFactor = 1.5f;

        private static readonly float _handleRadius = 20;
        /// <summary>
        /// Minimum side is 20 × 4 = 80 before MinimumSelectionLength scales it by Dpi and
        /// ZoomScale.
        /// </summary>
        private static readonly float _minSelectionLength = _handleRadius * 4;
        /// <summary>
        /// Remainder below which RotateSelectionToNearestMultiple treats the angle as already on a
        /// step.
        /// </summary>
        private static readonly float _tolerance = 0.001f;

        private static readonly SKPaint _edgePaint = new SKPaint
        {
            Style = SKPaintStyle.Fill,
            Color = SKColors.Teal,
            StrokeWidth = 2,
        };

        private static readonly SKPaint _handlePaint = new SKPaint
        {
            Style = SKPaintStyle.Fill,
            Color = SKColors.White,
            StrokeWidth = 2,
        };

        private static readonly SKPaint _handleStrokePaint = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            Color = SKColors.Teal,
            StrokeWidth = 2,
        };

        /// <summary>
        /// Pulls the editor's Selection into the tool's Selection and ToolsTransform into
        /// Transform, so the tool follows changes made elsewhere.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<SelectionTool, Editor> _bindingDescription =
            new SimpleOneWayBindingDescription<SelectionTool, Editor>
            {
                { t => t.Selection, e => e.Selection },
                { t => t.Transform, e => e.ToolsTransform },
            };

        /// <summary>
        /// Tracks the selected element's Bounds, Rotation and Scale; each bound setter calls
        /// UpdateToolBounds so the outline gets redrawn.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<SelectionTool, Element> _elementBindingDescription =
            new SimpleOneWayBindingDescription<SelectionTool, Element>
            {
                { t => t.SelectionElementBounds, e => e.Bounds },
                { t => t.SelectionRotation, e => e.Rotation },
                { t => t.SelectionScale, e => e.Scale },
            };

        /// <summary>
        /// Distance from the corner to the rotation handle, converted to viewport units in
        /// RotationHandleOffsetInViewportSpace.
        /// </summary>
        private const int _rotationHandleOffset = 45; // in pixels at scale 1

        private readonly float _maxSelectionLength;
        private readonly SKBitmap _rotateHandleBitmap;
        private readonly float _rotationImageAspect;

        private SimpleOneWayBindingContext<SelectionTool, Editor> _bindingContext;
        private SimpleOneWayBindingContext<SelectionTool, Element> _elementBindingContext;
        private SKRect _elementBounds;

        private SKPoint _grabHandleClickOffsetFromCenter;

        private bool _isMoving;
        private bool _isResizing;
        private bool _isRotating;
        private bool _pendingMove;

        private double _rotation;

        private SKPoint _scale;
        private int _selectedCorner;

        private SKMatrix _transform;

        public SelectionTool(Editor editor)
            : base(editor)
        {
            var rotateImage = CoreIoc.Provider.Resolve<IResourceService>()
                .GetImage("canvas_rotate.emf");
            // The handle image is rasterized at 100×100; its native aspect ratio is kept
            // separately to size the handle rectangle.
            _rotateHandleBitmap = rotateImage.ToSkBitmap(100, 100);
            _renderer.GetNativeSize(rotateImage.Data, out var renderWidth, out var renderHeight);
            _rotationImageAspect = (float)renderWidth / renderHeight;
            // Maximum side is twice the target width, later scaled by Dpi and ZoomScale like the
            // minimum.
            _maxSelectionLength = _editor.TargetSize.Width * 2;
            _bindingContext =
                new SimpleOneWayBindingContext<SelectionTool, Editor>(this, editor, _bindingDescription, true);
        }

        public override EditorToolType ToolType => EditorToolType.Select;
        public override bool HasCursor => false;

        public bool CanMoveBackward => _editor.CanMoveElementBackward(Selection);

        public bool CanMoveForward => _editor.CanMoveElementForward(Selection);

        public Element Selection
        {
            get => _editor.Selection;
            set
            {
                if (value != _editor.Selection)
                {
                    // The old element binding is disposed before the selection changes, so it
                    // stops pushing values from the previous element.
                    _elementBindingContext?.Dispose();
                    _elementBindingContext = null;

                    // The first call runs while ToolBounds still describes the old selection, so
                    // its area is invalidated; the call after the switch covers the new one.
                    UpdateToolBounds();
                    _editor.Selection = value;
                    if (_editor.Selection != null)
                    {
                        _elementBindingContext = new SimpleOneWayBindingContext<SelectionTool, Element>(this,
                            _editor.Selection, _elementBindingDescription, true);
                    }

                    UpdateToolBounds();

                    NotifyPropertyChanged();
                    NotifyPropertyChanged(nameof(CanMoveBackward));
                    NotifyPropertyChanged(nameof(CanMoveForward));
                }
            }
        }

        protected override SKRect ToolBounds
        {
            get
            {
                if (Selection == null)
                {
                    return SKRect.Empty;
                }

                // Corner outline grown by the handle radius plus 2 so the corner circles fit,
                // joined with the rotation handle's rectangle.
                return SKRect.Union(SKRect.Inflate(PointsToRect(SelectionCornersInToolSpace),
                    _handleRadius + 2, _handleRadius + 2), RotationHandleRectInToolSpace);
            }
        }

        private int RotationHandleIndex
        {
            get
            {
                // Picks the corner that carries the rotation handle from the scale signs: no flip
                // gives 1, X flip 0, Y flip 2, both flips 3.
                var xFlip = Selection.Scale.X < 0;
                var yFlip = Selection.Scale.Y < 0;
                return xFlip && yFlip
                    ? 3
                    : xFlip
                        ? 0
                        : yFlip
                            ? 2
                            : 1;
            }
        }

        private SKRect RotationHandleRectInViewportSpace
        {
            get
            {
                // Width is stretched by the image aspect: with aspect 2 the rectangle is 80 wide
                // and 40 high around the handle center.
                return new SKRect(
                    RotationHandleCenterInViewportSpace.X - _handleRadius * _rotationImageAspect,
                    RotationHandleCenterInViewportSpace.Y - _handleRadius,
                    RotationHandleCenterInViewportSpace.X + _handleRadius * _rotationImageAspect,
                    RotationHandleCenterInViewportSpace.Y + _handleRadius);
            }
        }

        private SKRect RotationHandleRectInToolSpace => ViewportRectToToolRect(RotationHandleRectInViewportSpace);

        private SKPoint[] SelectionCornersInViewportSpace => ElementCornersToViewportPoints(Selection);

        private SKPoint[] SelectionCornersInToolSpace => ElementCornersToToolPoints(Selection);

        private SKPoint RotationHandleOffsetInViewportSpace
        {
            get
            {
                // Adds the unit vectors along the two edges leaving the handle corner, giving the
                // inward diagonal; RotationHandleCenterInViewportSpace subtracts it, so the handle
                // sits outside the corner. For edges (-1,0) and (0,1) the sum normalizes to
                // (-0.707, 0.707).
                var normalized = SKPoint.Normalize(SKPoint.Normalize(
                                                       SelectionCornersInViewportSpace[
                                                           (RotationHandleIndex + 1) % 4] -
                                                       SelectionCornersInViewportSpace[RotationHandleIndex]) +
                                                   SKPoint.Normalize(SelectionCornersInViewportSpace[
                                                                         (RotationHandleIndex + 3) % 4] -
                                                                     SelectionCornersInViewportSpace[
                                                                         RotationHandleIndex]));
                return new SKPoint(normalized.X * ToolRadiusToViewportRadius(_rotationHandleOffset),
                    normalized.Y * ToolRadiusToViewportRadius(_rotationHandleOffset));
            }
        }

        /// <summary>
        /// With Dpi 1 and ZoomScale 2 the minimum side becomes 160 viewport units.
        /// </summary>
        private float MinimumSelectionLength => _minSelectionLength * _editor.Dpi * _editor.ZoomScale;

        private float MaximumSelectionLength => _maxSelectionLength * _editor.Dpi * _editor.ZoomScale;

        private float HandleRadiusInToolSpace => ViewportRadiusToToolRadius(_handleRadius);

        private SKPoint RotationHandleCenterInViewportSpace => SelectionCornersInViewportSpace[RotationHandleIndex] -
                                                               RotationHandleOffsetInViewportSpace;

        /// <summary>
        /// Center taken as the midpoint of the diagonal from corner 0 to corner 2.
        /// </summary>
        private SKPoint SelectionCenter => new SKPoint(
            (SelectionCornersInViewportSpace[0].X + SelectionCornersInViewportSpace[2].X) / 2,
            (SelectionCornersInViewportSpace[0].Y + SelectionCornersInViewportSpace[2].Y) / 2);

        private SKRect SelectionElementBounds
        {
            get => _elementBounds;
            set
            {
                // Only this setter skips unchanged values; the rotation, scale and transform
                // setters always call UpdateToolBounds.
                if (_elementBounds == value)
                {
                    return;
                }

                _elementBounds = value;
                UpdateToolBounds();
            }
        }

        private double SelectionRotation
        {
            get => _rotation;
            set
            {
                _rotation = value;
                UpdateToolBounds();
            }
        }

        private SKPoint SelectionScale
        {
            get => _scale;
            set
            {
                _scale = value;
                UpdateToolBounds();
            }
        }

        private SKMatrix Transform
        {
            get => _transform;
            set
            {
                _transform = value;
                UpdateToolBounds();
            }
        }

        public override bool OnPrimaryMouseDown(SKPoint point)
        {
            base.OnPrimaryMouseDown(point);
            return SelectHitElement();
        }

        public override bool OnPrimaryMouseMove(SKPoint point)
        {
            // State is saved once, on the first move after a click-select whose point differs from
            // PreviousCursorPosition, so a click without a drag records nothing.
            if (_pendingMove && PreviousCursorPosition != point)
            {
                _editor.SaveState();
                _pendingMove = false;
            }
            base.OnPrimaryMouseMove(point);
            if (_isResizing)
            {
                ResizeSelection();
            }
            else if (_isRotating)
            {
                FreeRotateSelection();
            }
            else if (_isMoving)
            {
                MoveSelectedElement();
            }

            // Returns true only while a resize, rotate or move drag is active.
            return _isResizing || _isRotating || _isMoving;
        }

        public override bool OnPrimaryMouseUp(SKPoint point)
        {
            base.OnPrimaryMouseUp(point);
            _isResizing = false;
            _isRotating = false;
            _isMoving = false;
            return false;
        }

        public override void OnGestureStarted(EditorGestureEventArgs args)
        {
            base.OnGestureStarted(args);
            // A gesture records one state at its start, however many scale steps follow.
            _editor.SaveState();
        }

        public override bool OnGestureScale(float scale, SKPoint point)
        {
            base.OnGestureScale(scale, point);
            if (Selection == null)
            {
                return false;
            }

            // Scale is treated as an increment: 0.1 makes ResizeRectangle grow the half-diagonal
            // by a factor of 1.1.
            return InflateSelection(scale);
        }

        public void Deselect()
        {
            Selection = null;
        }

        public void MoveSelectionBackward()
        {
            _editor.SaveState();
            _editor.MoveElementBackward(Selection);
            NotifyPropertyChanged(nameof(CanMoveBackward));
            NotifyPropertyChanged(nameof(CanMoveForward));
        }

        public void MoveSelectionForward()
        {
            _editor.SaveState();
            _editor.MoveElementForward(Selection);
            NotifyPropertyChanged(nameof(CanMoveBackward));
            NotifyPropertyChanged(nameof(CanMoveForward));
        }

        public bool FlipSelectionHorizontally()
        {
            if (Selection == null)
            {
                return false;
            }

            _editor.SaveState();
            // Rotation is negated along with the scale component because mirroring reverses the
            // sense of the angle.
            Selection.Scale = new SKPoint(-Selection.Scale.X, Selection.Scale.Y);
            Selection.Rotation = -Selection.Rotation;
            UpdateToolBounds();
            return true;
        }

        public bool FlipSelectionVertically()
        {
            if (Selection == null)
            {
                return false;
            }

            _editor.SaveState();
            Selection.Scale = new SKPoint(Selection.Scale.X, -Selection.Scale.Y);
            Selection.Rotation = -Selection.Rotation;
            UpdateToolBounds();
            return true;
        }

        public bool RotateSelectionLeft()
        {
            if (Selection == null)
            {
                return false;
            }

            _editor.SaveState();
            // Left steps by -π/4 and right by +π/4 through the same snapping routine.
            RotateSelectionToNearestMultiple(-(Math.PI / 4));

            return true;
        }

        public bool RotateSelectionRight()
        {
            if (Selection == null)
            {
                return false;
            }

            _editor.SaveState();
            RotateSelectionToNearestMultiple(Math.PI / 4);

            return true;
        }

        public override void Draw(SKCanvas canvas)
        {
            if (Selection == null)
            {
                return;
            }

            // Draws the edges between consecutive corners, with the modulo closing the loop from
            // the last corner back to the first.
            for (var i = 0; i < SelectionCornersInToolSpace.Length; i++)
            {
                canvas.DrawLine(SelectionCornersInToolSpace[i],
                    SelectionCornersInToolSpace[(i + 1) % SelectionCornersInToolSpace.Length],
                    _edgePaint);
            }

            for (var i = 0; i < SelectionCornersInToolSpace.Length; i++)
            {
                // Each handle is a white filled circle with a teal ring drawn over it.
                canvas.DrawCircle(SelectionCornersInToolSpace[i], HandleRadiusInToolSpace, _handlePaint);
                canvas.DrawCircle(SelectionCornersInToolSpace[i], HandleRadiusInToolSpace, _handleStrokePaint);
            }

            canvas.DrawBitmap(_rotateHandleBitmap, RotationHandleRectInToolSpace);
        }

        private SKRect _previousToolBounds = SKRect.Empty;
        public override void UpdateToolBounds()
        {
            // Invalidates the union of the last bounds and the current ones, so both the vacated
            // area and the new area get redrawn.
            MaybeInvalidateRect(SKRect.Union(_previousToolBounds, ToolBounds));
            _previousToolBounds = ToolBounds;
        }

        public override bool OnKeyDown(IKeyEvent args)
        {
            base.OnKeyDown(args);
            if (Selection == null)
            {
                return false;
            }

            // The current outline is invalidated before the key acts; the nudge and rotation
            // themselves then reach UpdateToolBounds through the element bindings.
            UpdateToolBounds();

            switch (args.Key)
            {
                case KeyCode.Up:
                case KeyCode.Down:
                case KeyCode.Left:
                case KeyCode.Right:
                    // Arrows nudge, R rotates right and Delete goes to the editor; every other key
                    // returns false.
                    return ArrowKeyNudgeSelection(args);
                case KeyCode.R:
                    return RotateSelectionRight();
                case KeyCode.Delete:
                    return _editor.DeleteSelection();
            }

            return false;
        }

        private bool ArrowKeyNudgeSelection(IKeyEvent args)
        {
            if (Selection == null)
            {
                return false;
            }

            var nudge = new SKPoint();

            switch (args.Key)
            {
                case KeyCode.Up:
                    // Shifts by 10 units on the pressed axis, added straight to Position in canvas
                    // units with no zoom conversion.
                    nudge.Y -= _translationOffset;
                    break;
                case KeyCode.Down:
                    nudge.Y += _translationOffset;
                    break;
                case KeyCode.Left:
                    nudge.X -= _translationOffset;
                    break;
                case KeyCode.Right:
                    nudge.X += _translationOffset;
                    break;
            }

            _editor.SaveState();
            Selection.Position += nudge;
            return true;
        }

        /// <summary>
        /// Snaps the rotation to a multiple of the step. When the remainder is under the tolerance,
        /// the angle is moved one full step. With step π/4, 0 becomes 0.785. Otherwise the angle moves
        /// to the next multiple in the step's direction: 0.5 gives ceil(0.637) × 0.785 = 0.785, and
        /// -0.5 gives ceil(-0.637) × 0.785 = 0.
        /// </summary>
        private void RotateSelectionToNearestMultiple(double multiple)
        {
            if (Selection == null)
            {
                return;
            }

            var rotation = Selection.Rotation;
            var delta = rotation % multiple;
            if (Math.Abs(delta) < _tolerance)
            {
                Selection.Rotation = rotation - delta + (float)multiple;
                return;
            }

            var targetRotation = (float)(Math.Ceiling(rotation / multiple) * multiple);

            Selection.Rotation = targetRotation;
        }

        private bool SelectHitElement()
        {
            UpdateToolBounds();
            // Corner handles are tested before the rotation handle and the elements, so a handle
            // lying over another element still wins.
            var index = GrabHandleHitTest(CurrentCursorPosition);
            if (index != -1)
            {
                _selectedCorner = index;
                // Stores where the cursor grabbed relative to the corner, so ResizeSelection
                // subtracts it and the corner does not jump to the cursor.
                _grabHandleClickOffsetFromCenter = CurrentCursorPosition - SelectionCornersInViewportSpace[_selectedCorner];
                _editor.SaveState();
                _isResizing = true;
            }
            else if (RotationHandleHitTest(CurrentCursorPosition))
            {
                _editor.SaveState();
                _isRotating = true;
            }
            else
            {
                var elementHit = _editor.HitTest(ViewportPointToCanvasPoint(CurrentCursorPosition), true);
                // if something is selected don't change the selection if the hittest hits an unselected element
                if (Selection != null && elementHit != Selection)
                {
                    elementHit = _editor.HitTest(ViewportPointToCanvasPoint(CurrentCursorPosition), false);
                }
                if (elementHit != null)
                {
                    Selection = elementHit;
                    // The move flag starts the drag at once, while _pendingMove defers SaveState
                    // until the cursor actually moves.
                    _pendingMove = true;
                    _isMoving = true;
                }
                else
                {
                    // A click on empty canvas clears the selection and leaves every drag mode off.
                    Deselect();
                }
            }

            return _isResizing || _isRotating || _isMoving;
        }

        private bool RotationHandleHitTest(SKPoint point)
        {
            if (Selection == null)
            {
                return false;
            }

            // Hit when the cursor is within 30 viewport units of the handle center.
            if (SKPoint.Distance(RotationHandleCenterInViewportSpace, point) < _touchHitExpandFactor * _handleRadius)
            {
                return true;
            }

            return false;
        }

        private int GrabHandleHitTest(SKPoint point)
        {
            if (Selection == null)
            {
                return -1;
            }

            // Corners are tested in index order and the first one within range is returned.
            for (var i = 0; i < SelectionCornersInViewportSpace.Length; i++)
            {
                if (SKPoint.Distance(SelectionCornersInViewportSpace[i], point) < _touchHitExpandFactor * _handleRadius)
                {
                    return i;
                }
            }

            return -1;
        }

        private void MoveSelectedElement()
        {
            if (Selection == null)
            {
                return;
            }

            var delta = GetTranslationDelta();
            Selection.Position += delta;
        }

        /// <summary>
        /// The delta is measured in canvas space, so the element follows the cursor at any zoom
        /// level.
        /// </summary>
        private SKPoint GetTranslationDelta()
        {
            var cursor = ViewportPointToCanvasPoint(CurrentCursorPosition);
            var previousCursor = ViewportPointToCanvasPoint(PreviousCursorPosition);
            var delta = cursor - previousCursor;
            return delta;
        }

        private bool ResizeSelection()
        {
            if (Selection == null)
            {
                return false;
            }

            // The target corner is the cursor minus the grab offset; ResizeRectangleWithCorner
            // keeps the opposite corner fixed and clamps both sides between the scaled minimum and
            // maximum lengths.
            var corners = ResizeRectangleWithCorner(SelectionCornersInViewportSpace, _selectedCorner,
                CurrentCursorPosition - _grabHandleClickOffsetFromCenter, MinimumSelectionLength, MaximumSelectionLength);
            // Width and height are measured between corners 0–1 and 1–2 after
            // ViewportPointsToElementPoints, while the position comes from the viewport corners
            // converted to canvas space.
            var offset = GetAdjustedPositionForElementCorners(corners);
            var transformedCorners = ViewportPointsToElementPoints(corners, Selection);
            var width = SKPoint.Distance(transformedCorners[0], transformedCorners[1]);
            var height = SKPoint.Distance(transformedCorners[1], transformedCorners[2]);
            var size = new SKSize(width, height);
            var position = ViewportPointToCanvasPoint(offset);
            Selection.Size = size;
            Selection.Position = position;
            return true;
        }

        private bool InflateSelection(float scaleIncrement)
        {
            if (Selection == null)
            {
                return false;
            }

            var originalCorners = SelectionCornersInViewportSpace;
            var corners = ResizeRectangle(originalCorners, scaleIncrement, MinimumSelectionLength, MaximumSelectionLength);
            var offset = GetAdjustedPositionForElementCorners(corners);
            var transformedCorners = ViewportPointsToElementPoints(corners, Selection);
            var width = SKPoint.Distance(transformedCorners[0], transformedCorners[1]);
            var height = SKPoint.Distance(transformedCorners[1], transformedCorners[2]);
            var size = new SKSize(width, height);
            var position = ViewportPointToCanvasPoint(offset);
            Selection.Size = size;
            Selection.Position = position;
            return true;
        }


        private SKPoint[] ResizeRectangle(SKPoint[] corners, float scaleIncrement, float minimumSelectionLength, float maxSelectionLength)
        {
            var newCorners = new SKPoint[corners.Length];
            // Half-diagonal is the distance from corner 0 to the center times (1 + increment), so
            // 100 with increment 0.2 becomes 120; each new corner lies that far from the center
            // along the direction from the old corner toward the center.
            var halfDiagonalLength = SKPoint.Distance(corners[0], SelectionCenter) * (1 + scaleIncrement);
            for (var i = 0; i < corners.Length; i++)
            {
                var direction = SKPoint.Normalize(SelectionCenter - corners[i]);
                newCorners[i] = SelectionCenter + new SKPoint(direction.X * halfDiagonalLength, direction.Y * halfDiagonalLength);
            }

            var xLength = SKPoint.Distance(newCorners[0], newCorners[1]);
            var yLength = SKPoint.Distance(newCorners[1], newCorners[2]);
            
            // A violating size is rejected only when it moves further the wrong way: shrinking
            // stops once either side is at or below the minimum, and growing stops once either
            // side is at or above the maximum; the original corners are then returned.
            if (xLength <= minimumSelectionLength || yLength <= minimumSelectionLength)
            {
                if (scaleIncrement < 0)
                {
                    return corners;
                }
            }

            if (xLength >= maxSelectionLength || yLength >= maxSelectionLength)
            {
                if (scaleIncrement > 0)
                {
                    return corners;
                }
            }

            return newCorners;
        }


        private void FreeRotateSelection()
        {
            if (Selection == null)
            {
                return;
            }

            // Turns the element by the change in the cursor's angle around the selection center
            // between the previous and current positions.
            var currentAngle = Math.Atan2(CurrentCursorPosition.Y - SelectionCenter.Y,
                CurrentCursorPosition.X - SelectionCenter.X);
            var previousAngle = Math.Atan2(PreviousCursorPosition.Y - SelectionCenter.Y,
                PreviousCursorPosition.X - SelectionCenter.X);
            var delta = currentAngle - previousAngle;
            Selection.Rotation += (float)delta;
        }

        private static SKPoint[] ResizeRectangleWithCorner(SKPoint[] originalCorners, int movingCornerIdx,
            SKPoint movingCornerPosition, float minlength, float maxLength)
        {
            // Neighbors wrap around the four corners: for corner 1, next is 2, previous is 0 and
            // opposite is 3.
            var nextCornerIdx = (movingCornerIdx + 1) % 4;
            var prevCornerIdx = (movingCornerIdx + 3) % 4;
            var oppoCornerIdx = (movingCornerIdx + 2) % 4;

            // Create a new array of the selection corners.
            var newCorners = new SKPoint[4];
            // Compute the new location of the nearest two corners by dotting onto the corner lines.
            var dottedLeft = MapPointOntoLine(originalCorners[prevCornerIdx], originalCorners[movingCornerIdx], movingCornerPosition);
            var dottedRight = MapPointOntoLine(originalCorners[nextCornerIdx], originalCorners[movingCornerIdx], movingCornerPosition);
            // Each side's new length is the distance from the fixed neighbor to the cursor's
            // projection on that edge.
            var leftLength = SKPoint.Distance(originalCorners[prevCornerIdx], dottedLeft);
            var rightLength = SKPoint.Distance(originalCorners[nextCornerIdx], dottedRight);

            // Negate the sides if a moving pivot is inside the opposite corner.
            var negLeftLength = SKPoint.Distance(originalCorners[movingCornerIdx], dottedLeft) > leftLength;
            var negRightLength = SKPoint.Distance(originalCorners[movingCornerIdx], dottedRight) > rightLength;

            // Clamp the side length between arbitrary values.
            leftLength = Math.Min(Math.Max(minlength, negLeftLength ? -leftLength : leftLength), maxLength);
            rightLength = Math.Min(Math.Max(minlength, negRightLength ? -rightLength : rightLength), maxLength);

            // Compute the direction of the two sides, normalized.
            var oldLeftVector = SKPoint.Normalize(originalCorners[prevCornerIdx] - originalCorners[movingCornerIdx]);
            var newLeftVector = new SKPoint((float)(leftLength * oldLeftVector.X), (float)(leftLength * oldLeftVector.Y));
            var oldRightVector = SKPoint.Normalize(originalCorners[nextCornerIdx] - originalCorners[movingCornerIdx]);
            var newRightVector = new SKPoint((float)(rightLength * oldRightVector.X), (float)(rightLength * oldRightVector.Y));

            // Compute the new position of the moving corner, clamped between valid lengths.
            movingCornerPosition = originalCorners[oppoCornerIdx] - newRightVector - newLeftVector;

            // Set the results.
            newCorners[movingCornerIdx] = movingCornerPosition;
            newCorners[oppoCornerIdx] = originalCorners[oppoCornerIdx];
            // The two neighbors are found by projecting the new moving corner onto the lines from
            // the opposite corner through each old neighbor, which keeps the right angles.
            newCorners[prevCornerIdx] = MapPointOntoLine(originalCorners[oppoCornerIdx],
                originalCorners[prevCornerIdx], movingCornerPosition);
            newCorners[nextCornerIdx] = MapPointOntoLine(originalCorners[oppoCornerIdx],
                originalCorners[nextCornerIdx], movingCornerPosition);

            return newCorners;
        }

        private static SKPoint MapPointOntoLine(SKPoint lineStart, SKPoint lineEnd, SKPoint point)
        {
            // Find the vectors of the line itself and from line start to the point.
            var lineVector = new SKPoint(lineEnd.X - lineStart.X, lineEnd.Y - lineStart.Y);
            var pointVector = new SKPoint(point.X - lineStart.X, point.Y - lineStart.Y);

            // This projects pointVector onto lineVector as a parametric unit.
            var dotPointWithLine = (lineVector.X * pointVector.X + lineVector.Y * pointVector.Y);
            var dotLines = (lineVector.X * lineVector.X + lineVector.Y * lineVector.Y);
            // Fraction of the line at the projection: for line (0,0)–(10,0) and point (3,4), 30 /
            // 100 = 0.3, giving (3,0).
            var multiple = dotPointWithLine / dotLines;

            // Get the mapped point and return.
            return SKPoint.Add(lineStart, new SKPoint(lineVector.X * multiple, lineVector.Y * multiple));
        }

        /// <summary>
        /// Returns the top-left of an axis-aligned box of the corners' width and height centered on
        /// their center: center (100,100), width 40 and height 20 give (80,90).
        /// </summary>
        private static SKPoint GetAdjustedPositionForElementCorners(System.Collections.Generic.IReadOnlyList<SKPoint> corners)
        {
            var center = new SKPoint((corners[0].X + corners[2].X) / 2, (corners[0].Y + corners[2].Y) / 2);
            var width = SKPoint.Distance(corners[0], corners[1]);
            var height = SKPoint.Distance(corners[1], corners[2]);
            return new SKPoint(center.X - width / 2, center.Y - height / 2);
        }
    }
}
