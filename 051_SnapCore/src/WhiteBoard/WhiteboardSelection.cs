/*
 * Draws a teal outline, four corner handles and a delete button around one selected whiteboard
 * atom, and turns touch input into changes to that atom's transform. HitTest picks the operation
 * (corner scale, move or delete) and records it with the press point, and the following
 * OnInputMoved calls carry it out. Multi-touch gestures instead snapshot the atom's matrix in
 * OnGestureBegan and rebuild it from cumulative translation, scale and snapped rotation. After
 * each change, Update refits the bounds, handles and delete button to the atom. Releasing input or
 * ending a gesture clears the image's in-progress flag and arms SelectionUpdated for the next
 * draw.
 */
using SkiaSharp;
using Snap.Core.Common;
using Snap.Core.Locale;
using System;
using System.Collections.Generic;

namespace Snap.Core.WhiteBoard
{
    /// <summary>
    /// Atom to draw selection nodes around another atom.
    /// </summary>
    public class WhiteboardSelection : WhiteboardAtom, IWhiteboardGestureHandler
    {
        /// <summary>
        /// Used for corner selection.
        /// </summary>
        private struct SelectionCornerPoint
        {
            public SelectionCornerPoint(SelectionCorner corner, SKPoint center)
            {
                Corner = corner;
                CenterPoint = center;
            }

            public SelectionCorner Corner { get; }
            public SKPoint CenterPoint { get; }
        }

        /// <summary>
        /// Move is the zero value, so _currentOp starts as Move until HitTest or OnGestureBegan
        /// assigns it. None is set only when a gesture ends.
        /// </summary>
        private enum SelectionOp
        {
            Move,
            Scale,
            Gesture,
            None
        }

        /// <summary>
        /// Handles are drawn with radius ResizeHandleSize / 2 (10), while HitTest accepts a square
        /// reaching ResizeHandleSize (20) from each corner, so the touch target is 40 by 40.
        /// </summary>
        private const float ResizeHandleSize = 20f;
        private const float ResizeHandleHitSize = 40f;
        /// <summary>
        /// The delete button is 256 scaled by 0.33203125, which is exactly 85, so DeleteSize
        /// matches its drawn width.
        /// </summary>
        private const float DeleteSize = 85f;
        private const float DeleteMargin = 15f;

        /// <summary>
        /// The minimum pixel size of the atom
        /// </summary>
        public const float MinAtomSize = 115.0f;

        /// <summary>
        /// Rotation snapping threshold in radians.
        /// </summary>
        private const float RotationRutAngle = (float)(8 * Math.PI / 180.0);

        private readonly WhiteboardImageButton _deleteImageButton;
        /// <summary>
        /// Holds either nothing or the four corners in the order top-left, top-right, bottom-right,
        /// bottom-left. OnDraw indexes 0 to 3 in that order to draw the outline.
        /// </summary>
        private readonly List<SelectionCornerPoint> _resizePoints;

        private WhiteboardAtom _atom;

        private SelectionOp _currentOp;

        /// <summary>
        /// The atom's local transform at gesture start. Every gesture step rebuilds from it, so the
        /// stored gesture values are totals since the start, not increments.
        /// </summary>
        private SKMatrix _gestureInitialMatrix;

        //
        // Gesture Handling
        private float _gestureInProgressRotation;
        private SKPoint _gestureInProgressRotationCentroid;

        private SKPoint _gestureInProgressScale;
        private SKPoint _gestureInProgressScaleCentroid;

        private SKPoint _gestureInProgressTranslation;

        /// <summary>
        /// If we are scaling.
        /// </summary>
        private SelectionCorner _hitCorner;

        /// <summary>
        /// Press point in selection-local space, recorded by HitTest when a move starts.
        /// </summary>
        private SKPoint _moveOffsetPoint;
        private SnapPaint _resizeHandlePaint;
        /// <summary>
        /// When false, the next OnDraw raises SelectionUpdated and sets this back to true, so the
        /// event fires once per finished interaction.
        /// </summary>
        private bool _renderedSelectionUpdate = true;

        private SnapPaint _selectionOutlinePaint;

        public WhiteboardSelection(IWhiteboardEditor editor, IBritezaImage deleteImage, string buttonFontFamily) : base(editor)
        {
            // Ui
            _resizePoints = new List<SelectionCornerPoint>();
            _resizeHandlePaint = new SnapPaint(BritezaColors.Teal.ToSkColor(), 10f, SKPaintStyle.Fill,
                SKBlendMode.SrcOver);
            _selectionOutlinePaint = new SnapPaint(BritezaColors.Teal.ToSkColor(), 3f, SKPaintStyle.Stroke,
                SKBlendMode.SrcOver);

            // Stays hidden until an atom is selected; the Atom setter toggles it.
            _deleteImageButton = new WhiteboardImageButton(editor, deleteImage, new SKColor(202, 202, 202, 200), Strings.GenericDelete, BritezaColors.Space.ToSkColor(), buttonFontFamily);
            _deleteImageButton.SetSize(new SKSize(256, 256));
            _deleteImageButton.SetScale(0.33203125f, 0.33203125f);
            _deleteImageButton.ImageButtonPressedEvent += OnDeleteSelected;
            _deleteImageButton.Hidden = true;
            AddChild(_deleteImageButton);
        }

        public bool HasSelection => Atom != null;

        
        public WhiteboardAtom Atom
        {
            get => _atom;
            set
            {
                // Assigning the current atom again is a no-op, so no change events or refit
                // happen.
                if (Equals(_atom, value)) return;       
                if (_atom != null && _atom.Equals(value)) return;    // Selecting the same thing 

                _atom = value;
                // HasSelection is derived from Atom, so its change is raised explicitly alongside
                // Atom's.
                OnPropertyChanged(nameof(HasSelection));
                OnPropertyChanged();
                _deleteImageButton.Hidden = _atom == null;
                // Refits to the new atom. With no atom it only repaints, and OnDraw then skips the
                // outline.
                Update();
            }
        }

        #region Gestures (Public interface)
        public void OnGestureBegan()
        {
            // A repeated begin during a running gesture is ignored, so the snapshot from the first
            // begin stays the base.
            if (!HasSelection || _currentOp == SelectionOp.Gesture) return;

            _currentOp = SelectionOp.Gesture;
            _gestureInitialMatrix = Atom.GetLocalTransform();
            // Identity accumulators: zero translation and rotation, unit scale. SKPoint.Empty
            // marks both centroids as not yet captured.
            _gestureInProgressTranslation = new SKPoint(0, 0);
            _gestureInProgressScale = new SKPoint(1, 1);
            _gestureInProgressScaleCentroid = SKPoint.Empty;
            _gestureInProgressRotation = 0;
            _gestureInProgressRotationCentroid = SKPoint.Empty;
        }

        public void OnGestureTranslate(SKPoint translationInScreen)
        {
            if (!HasSelection) return;

            // Replaces rather than adds to the stored translation, mapped into the atom's parent
            // space. UpdateTransformFromGesture applies it there, after the existing transform.
            _gestureInProgressTranslation = MapScreenPointToAtomSpace(Atom.Parent, translationInScreen);
            UpdateTransformFromGesture();
        }

        public void OnGestureScale(SKPoint scale, SKPoint centroidInScreen)
        {
            if (!HasSelection) return;

            // The pivot is captured from the first scale event only, in the atom's own space, so
            // it stays on the same spot of the atom for the rest of the gesture.
            if (_gestureInProgressScaleCentroid == SKPoint.Empty)
            {
                _gestureInProgressScaleCentroid = MapScreenPointToAtomSpace(Atom, centroidInScreen);
            }

            _gestureInProgressScale = MaybeLimitGestureScale(scale);
            UpdateTransformFromGesture();
        }

        public void OnGestureRotate(float angle)
        {
            if (!HasSelection) return;

            if (_gestureInProgressRotationCentroid == SKPoint.Empty)
            {
                var atomSize = Atom.GetSize();
                // Rotation pivots about the atom's local center; for example, a 200 by 100 atom
                // rotates about (100, 50).
                _gestureInProgressRotationCentroid = new SKPoint(atomSize.Width / 2, atomSize.Height / 2);
            }

            // The angle is the total since gesture start and may be snapped to a right angle by
            // MaybeBinGestureRotation.
            _gestureInProgressRotation = MaybeBinGestureRotation(angle);
            UpdateTransformFromGesture();
        }

        public void OnGestureEnded()
        {
            // Cleared before the selection check, so the next OnGestureBegan can start even if the
            // selection was cleared mid-gesture.
            _currentOp = SelectionOp.None;
            if (!HasSelection) return;

            if(_atom is WhiteboardImageAtom imageAtom)
            {
                imageAtom.GestureInProgress = false;
            }

            // Releases capture and arms SelectionUpdated for the next draw, as OnInputReleased
            // does.
            WhiteboardEditor.SetCapture(null);
            _renderedSelectionUpdate = false;
            WhiteboardEditor.Invalidate();
        }
        #endregion

        /// <summary>
        /// Fired when the selection image is updated together with the ui.
        /// </summary>
        public event EventHandler SelectionUpdated;
        public event EventHandler SelectionDeleted;

        /// <summary>
        /// Update for the target changing in order to redo the full selection.
        /// </summary>
        public void Update()
        {
            if (Atom == null)
            {
                WhiteboardEditor.Invalidate();
                return;
            }
            // While the selection ui is updating for a selected image, the image is marked
            // as having a gesture in progress.
            if(_atom is WhiteboardImageAtom imageAtom)
            {
                // Update runs on every move and gesture step, so the image stays flagged until
                // OnInputReleased or OnGestureEnded clears it.
                imageAtom.GestureInProgress = true;
            }

            // The transform is reset before MapRect, so the atom's local bounds are mapped into
            // this selection's space without the previous fit applied.
            ResetTransform();
            SetBounds(MapRect(Atom, this, Atom.GetLocalBounds()));

            // Corners and the delete button position come from the new size, so they must follow
            // SetBounds.
            UpdateResizePoints();
            UpdateDeleteRect();

            WhiteboardEditor.Invalidate();
        }

        protected override void OnUpdateTransform(TransformTarget target)
        {
            base.OnUpdateTransform(target);

            // Only transform changes coming from the parent refit the selection; other targets are
            // ignored.
            if (target != TransformTarget.Parent) return;

            Update();
        }

        public override WhiteboardAtom HitTest(SKPoint screenPoint)
        {
            if (Atom == null) return null;

            // Every hit area below is tested in selection-local coordinates.
            var pt = MapScreenPointToAtomSpace(this, screenPoint);

            //
            // Are we in a resize corner?
            foreach (SelectionCornerPoint corner in _resizePoints)
            {
                var rr = new SKRect(corner.CenterPoint.X - ResizeHandleSize,
                    corner.CenterPoint.Y - ResizeHandleSize, corner.CenterPoint.X + ResizeHandleSize,
                    corner.CenterPoint.Y + ResizeHandleSize);
                // Corners are tested before the interior, so a press on a handle scales rather
                // than moves. HitTest also records the operation that OnInputMoved will perform.
                if (rr.Contains(pt))
                {
                    _hitCorner = corner.Corner;
                    _currentOp = SelectionOp.Scale;
                    return this;
                }
            }

            //
            // Are we inside the selection area?
            var bounds = GetLocalBounds();
            if (bounds.Contains(pt))
            {
                // Check the delete button first
                if(_deleteImageButton.HitTest(screenPoint) != null)
                {
                    // The delete button wins over a move, but only when the press also lies inside
                    // the selection box.
                    return _deleteImageButton;
                }

                // A press anywhere else inside the box starts a move anchored at this point.
                _moveOffsetPoint = pt;
                _currentOp = SelectionOp.Move;
                return this;
            }

            return null;
        }

        private void UpdateTransformFromGesture()
        {
            // Each step starts from the snapshot, so the stored totals are never applied twice.
            var nxt = _gestureInitialMatrix;

            // Apply
            var rot = SKMatrix.CreateRotation(_gestureInProgressRotation, _gestureInProgressRotationCentroid.X,
                _gestureInProgressRotationCentroid.Y);
            // PreConcat applies rotation and then scale in the atom's local space before its
            // existing transform: a point is scaled, rotated, then mapped by the initial matrix.
            // PostConcat applies the translation afterwards, in parent space.
            nxt = nxt.PreConcat(rot);

            var scl = SKMatrix.CreateScale(_gestureInProgressScale.X, _gestureInProgressScale.Y,
                _gestureInProgressScaleCentroid.X, _gestureInProgressScaleCentroid.Y);
            nxt = nxt.PreConcat(scl);

            var tran = SKMatrix.CreateTranslation(_gestureInProgressTranslation.X, _gestureInProgressTranslation.Y);
            nxt = nxt.PostConcat(tran);

            Atom.SetLocalTransform(nxt);
            // Refits the handles to the atom's new transform.
            Update();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            _resizeHandlePaint?.Dispose();
            _resizeHandlePaint = null;

            _selectionOutlinePaint?.Dispose();
            _selectionOutlinePaint = null;
        }

        protected override void OnDraw(SKCanvas canvas, bool preview = false)
        {
            base.OnDraw(canvas, false);

            if (Atom == null) return;

            foreach (SelectionCornerPoint corner in _resizePoints)
            {
                canvas.DrawCircle(corner.CenterPoint.X, corner.CenterPoint.Y, ResizeHandleSize/2f, _resizeHandlePaint);
            }

            // The outline joins the corners in list order (top-left, top-right, bottom-right,
            // bottom-left) and back to the start.
            canvas.DrawLine(_resizePoints[0].CenterPoint, _resizePoints[1].CenterPoint, _selectionOutlinePaint);
            canvas.DrawLine(_resizePoints[1].CenterPoint, _resizePoints[2].CenterPoint, _selectionOutlinePaint);
            canvas.DrawLine(_resizePoints[2].CenterPoint, _resizePoints[3].CenterPoint, _selectionOutlinePaint);
            canvas.DrawLine(_resizePoints[3].CenterPoint, _resizePoints[0].CenterPoint, _selectionOutlinePaint);

            // Raised during drawing, after a release or gesture end armed it, so it follows a
            // repaint of the final state. Null event args are passed.
            if(!_renderedSelectionUpdate)
            {
                _renderedSelectionUpdate = true;
                SelectionUpdated?.Invoke(this, null);
            }
        }


        #region Atom hts processing
        protected override void OnInputPressed(SKPoint localPt)
        {
            base.OnInputPressed(localPt);
            // The capture taken here is released by OnInputReleased or OnGestureEnded.
            WhiteboardEditor.SetCapture(this);
        }

        protected override void OnInputMoved(SKPoint localPt)
        {
            base.OnInputMoved(localPt);

            // _currentOp was set by the preceding HitTest. Gesture and None do nothing here, but
            // the selection is still refitted below.
            switch (_currentOp)
            {
                case SelectionOp.Move:
                    if (Atom != null)
                    {
                        var currentPosition = Atom.GetPosition();

                        // Both points are mapped into the parent space, where the atom's position
                        // lives, and their difference is added to it. Update then refits the
                        // selection to the moved atom, so each event applies only the offset since
                        // the previous one. For example, a press at (10, 10) moved to (15, 10)
                        // shifts the atom by that 5 unit offset.
                        var start = MapPoint(this, Atom.Parent, _moveOffsetPoint);
                        var end = MapPoint(this, Atom.Parent, localPt);

                        var newPosition =
                            new SKPoint(currentPosition.X + end.X - start.X, currentPosition.Y + end.Y - start.Y);
                        Atom.SetPosition(newPosition);
                    }

                    break;
                case SelectionOp.Scale:
                    // UpdateScale works in screen space, so the local point is converted first.
                    UpdateScale(MapAtomPointToScreenSpace(this, localPt), _hitCorner);
                    break;
            }

            Update();
        }

        protected override void OnInputReleased(SKPoint localPt)
        {
            // Clears the flag that Update set throughout the interaction.
            if(_atom is WhiteboardImageAtom imageAtom)
            {
                imageAtom.GestureInProgress = false;
            }

            base.OnInputReleased(localPt);
            WhiteboardEditor.SetCapture(null);
            _renderedSelectionUpdate = false;
            WhiteboardEditor.Invalidate();
        }
        #endregion

        #region Resizing
        /// <summary>
        /// Update the local location of the selection points to the corners of the selected atom.
        /// </summary>
        private void UpdateResizePoints()
        {
            // Rebuilt from scratch, so the list ends up with exactly four corners.
            _resizePoints.Clear();

            var size = GetSize();

            var width = size.Width;
            var height = size.Height;

            _resizePoints.Add(new SelectionCornerPoint(SelectionCorner.TopLeft, new SKPoint(0, 0)));
            _resizePoints.Add(new SelectionCornerPoint(SelectionCorner.TopRight, new SKPoint(width, 0)));
            _resizePoints.Add(new SelectionCornerPoint(SelectionCorner.BottomRight, new SKPoint(width, height)));
            _resizePoints.Add(new SelectionCornerPoint(SelectionCorner.BottomLeft, new SKPoint(0, height)));
        }

        /// <summary>
        /// Scale our selected atom using screen space coordinates.
        /// </summary>
        /// <param name="newCornerScreenPoint"></param>
        /// <param name="corner"></param>
        private void UpdateScale(SKPoint newCornerScreenPoint, SelectionCorner corner)
        {
            if (Atom == null) return;

            // Works on the selection box in screen space. The aspect is width over height and is
            // kept fixed while resizing.
            var screenBounds = MapAtomRectToScreenSpace(this, GetLocalBounds());
            var aspect = screenBounds.Width / screenBounds.Height;

            var newBounds = screenBounds;
            SKPoint scaleCenter = default;

            // MinAtomSize (115) is converted to screen units using the parent's X scale; a parent
            // scale of 0.5 gives 57.5.
            var minimumScreenSize = MinAtomSize * Parent.GetScale().X;
            var height = 0f;

            // Resize from that corner and lock the aspect
            switch (corner)
            {
                case SelectionCorner.TopLeft:
                    // Dragging a top corner measures height from the fixed bottom edge. Below the
                    // minimum, the top is clamped so the shorter side equals the minimum.
                    height = screenBounds.Bottom - newCornerScreenPoint.Y;
                    if (HeightLessThanMinimum(minimumScreenSize, height, aspect))
                    {
                        // For landscape (aspect ≥ 1), height is clamped to the minimum. For
                        // portrait, height is clamped to minimum / aspect, so width = aspect ×
                        // height equals the minimum. For example, aspect 0.5 and minimum 115 give
                        // height 230 and width 115.
                        newBounds.Top = aspect >= 1 ? screenBounds.Bottom - minimumScreenSize : screenBounds.Bottom - minimumScreenSize / aspect;
                    }
                    else
                    {
                        newBounds.Top = newCornerScreenPoint.Y;
                    }

                    // Width is derived from the new height: the right edge is kept and the left
                    // edge moves. The opposite corner, bottom-right, is the scale center.
                    newBounds.Left = screenBounds.Right - aspect * newBounds.Height;
                    scaleCenter.X = screenBounds.Right;
                    scaleCenter.Y = screenBounds.Bottom;
                    break;

                case SelectionCorner.TopRight:
                    height = screenBounds.Bottom - newCornerScreenPoint.Y;
                    if (HeightLessThanMinimum(minimumScreenSize, height, aspect))
                    {
                        newBounds.Top = aspect >= 1 ? screenBounds.Bottom - minimumScreenSize : screenBounds.Bottom - minimumScreenSize / aspect;
                    }
                    else
                    {
                        newBounds.Top = newCornerScreenPoint.Y;
                    }

                    // The left edge stays and the right edge moves; bottom-left is the pivot.
                    newBounds.Right = newBounds.Left + aspect * newBounds.Height;
                    scaleCenter.X = screenBounds.Left;
                    scaleCenter.Y = screenBounds.Bottom;
                    break;

                case SelectionCorner.BottomLeft:
                    // Bottom corners measure height from the fixed top edge instead.
                    height = newCornerScreenPoint.Y - screenBounds.Top;
                    if (HeightLessThanMinimum(minimumScreenSize, height, aspect))
                    {
                        newBounds.Bottom = aspect >= 1 ? screenBounds.Top + minimumScreenSize : screenBounds.Top + minimumScreenSize / aspect;
                    }
                    else
                    {
                        newBounds.Bottom = newCornerScreenPoint.Y;
                    }
                    newBounds.Left = screenBounds.Right - aspect * newBounds.Height;
                    scaleCenter.X = screenBounds.Right;
                    scaleCenter.Y = screenBounds.Top;
                    break;

                case SelectionCorner.BottomRight:
                    height = newCornerScreenPoint.Y - screenBounds.Top;
                    if (HeightLessThanMinimum(minimumScreenSize, height, aspect))
                    {
                        newBounds.Bottom = aspect >= 1 ? screenBounds.Top + minimumScreenSize : screenBounds.Top + minimumScreenSize / aspect;
                    }
                    else
                    {
                        newBounds.Bottom = newCornerScreenPoint.Y;
                    }

                    newBounds.Right = newBounds.Left + aspect * newBounds.Height;
                    scaleCenter.X = screenBounds.Left;
                    scaleCenter.Y = screenBounds.Top;
                    break;
            }

            // The uniform factor comes from the widths. For example, a 200 by 100 box dragged at
            // bottom-right to 150 below the top becomes 300 by 150, a factor of 1.5 about the
            // top-left, which stays put.
            var scale = newBounds.Width / screenBounds.Width;
            // The atom's top-left is scaled about the fixed corner in screen space, then mapped
            // back to parent space to become its new position, so the opposite corner does not
            // move.
            var atomTopLeftScreen = MapAtomPointToScreenSpace(Atom, new SKPoint(0, 0));
            var m = SKMatrix.CreateScale(scale, scale, scaleCenter.X, scaleCenter.Y);
            var newTopLeftScreen = m.MapPoint(atomTopLeftScreen);
            var newTopLeftAtomSpace = MapScreenPointToAtomSpace(Atom.Parent, newTopLeftScreen);

            // The new scale is the current X scale times the factor, passed as a single value.
            Atom.SetScale(Atom.GetScale().X * scale);
            Atom.SetPosition(newTopLeftAtomSpace);
        }

        private static bool HeightLessThanMinimum(float minHeight, float height, float aspect)
        {
            // For landscape, the height is the short side and must reach minHeight. For portrait,
            // the width is the short side, so height must reach minHeight / aspect.
            return (aspect >= 1 && height < minHeight) || (aspect < 1 && height < minHeight / aspect);
        }
        #endregion

        #region Rotating
        /// <summary>
        /// Computes the resulting scale of the gesture; the requested scale is returned unchanged.
        /// </summary>
        /// <param name="scale"></param>
        /// <returns></returns>
        private SKPoint MaybeLimitGestureScale(SKPoint scale)
        {
            var newScale = scale;

            // First, we add up the in progress scale and the scale specified during the gesture
            var initial = _gestureInitialMatrix;
            var rot = SKMatrix.CreateRotation(_gestureInProgressRotation, _gestureInProgressRotationCentroid.X,
                _gestureInProgressRotationCentroid.Y);
            initial = initial.PreConcat(rot);

            var scl = SKMatrix.CreateScale(scale.X, scale.Y, _gestureInProgressScaleCentroid.X,
                _gestureInProgressScaleCentroid.Y);
            initial = initial.PreConcat(scl);

            // Then we find the scale of the final transform. http://stackoverflow.com/a/32125756
            // The new scale is based on the initial scale.
            newScale.X = (float)Math.Sqrt(initial.ScaleX * initial.ScaleX + initial.SkewY * initial.SkewY);
            newScale.Y = (float)Math.Sqrt(initial.ScaleY * initial.ScaleY + initial.SkewX * initial.SkewX);

            // We should be using IWhiteboardAtom.GetSize() to ensure that it's the CURRENT size of the atom.
            // GetBounds() might be wrong if it's transformed. For example, VB atoms are always transformed.
            var currentImageAtomSize = Atom.GetSize();
            var transformedSize = new SKSize(currentImageAtomSize.Width * newScale.X,
                currentImageAtomSize.Height * newScale.Y);
            var r = MapAtomRectToScreenSpace(Atom.Parent, new SKRect(0, 0, transformedSize.Width, transformedSize.Height));
            var screenSize = Math.Min(r.Width, r.Height);

            return scale;
        }

        /// <summary>
        /// Ruts for 0, 90, 180, 270. Light snapping.
        /// </summary>
        /// <param name="angle"></param>
        /// <returns></returns>
        private float MaybeBinGestureRotation(float angle)
        {
            // Initial angle
            var initialAngle = (float)Math.Atan2(-_gestureInitialMatrix.SkewX, _gestureInitialMatrix.ScaleX);

            // Calculate what the angle would be after adding.
            var nextAngle = initialAngle + angle;

            // Combine into an normalized angle
            var normalized = Math.Atan2(Math.Sin(nextAngle), Math.Cos(nextAngle));

            // The initial angle is read as atan2(-SkewX, ScaleX), and the total is wrapped by
            // Atan2 into [-π, π]. Within 8 degrees of 0, ±90 or ±180 degrees, the returned delta
            // is replaced so the total lands exactly on that angle. For example, initial 0 plus a
            // gesture of 85 degrees normalizes to 85, which is within 8 of 90, so π/2 is returned.
            if(normalized < RotationRutAngle && normalized > -RotationRutAngle)
            {
                // Cancels the initial angle so the total becomes 0.
                angle = -initialAngle;
            }
            else if(normalized < (Math.PI/2) + RotationRutAngle && normalized > (Math.PI/2) - RotationRutAngle)
            {
                angle = (float)(Math.PI / 2) - initialAngle;
            }
            else if(normalized < Math.PI + RotationRutAngle && normalized > Math.PI - RotationRutAngle)
            {
                angle = (float)Math.PI - initialAngle;
            }
            else if (normalized > -(Math.PI / 2) - RotationRutAngle && normalized < -(Math.PI / 2) + RotationRutAngle)
            {
                angle = (float)-(Math.PI / 2) - initialAngle;
            }
            else if(normalized > -Math.PI - RotationRutAngle && normalized < -Math.PI + RotationRutAngle)
            {
                // Near ±180 degrees the wrapped value can fall on either sign, so both sides are
                // checked.
                angle = (float)-Math.PI - initialAngle;
            }

            // Outside every snap window, the raw delta is returned unchanged.
            return angle;
        }
        #endregion

        /// <summary>
        /// Calculates the position of the delete button
        /// </summary>
        private void UpdateDeleteRect()
        {
            // Places the button at the top-right inside the selection: x = width − 85 − 15, y =
            // 15. A width of 400 puts it at (300, 15).
            var bounds = GetBounds();
            
            _deleteImageButton.SetPosition(new SKPoint(bounds.Width - DeleteSize - DeleteMargin, DeleteMargin));
        }

        private void OnDeleteSelected(object sender, EventArgs e)
        {
            // The image model is read before removal; it becomes the event's sender, or null for
            // atoms that are not images.
            object eventValue = null;
            if (Atom is WhiteboardImageAtom imageAtom)
            {
                eventValue = imageAtom.WhiteboardImage;
            }
            // The atom is removed from its parent before Atom is cleared, since the parent is
            // reached through it. Clearing Atom then hides the delete button.
            Atom.Parent.RemoveChild(Atom, true);
            Atom = null;

            // Raised after the selection is already empty, with null event args.
            SelectionDeleted?.Invoke(eventValue, null);
        }
    }
}
