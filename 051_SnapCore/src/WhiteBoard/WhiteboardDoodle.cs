/*
 * Collects freehand pen and eraser strokes on one whiteboard, shows each finished stroke as a
 * child path atom, and saves it to the Whiteboard in a fixed 1024x768 coordinate space. A press
 * starts an in-progress path and takes input capture. Each move adds a line segment. A release
 * adds the stroke as a child, normalizes a copy, and stores it with FactoryDoodlePath and Save
 * after the next invalidation. When this atom's own transform changes with a positive size, the
 * offscreen bitmap is reallocated at screen resolution and every child is rebuilt from the stored
 * paths, scaled back to the current size. When the whiteboard has images, live drawing goes
 * through that bitmap, so a Clear-blended eraser stroke wipes only doodle pixels and leaves the
 * images beneath intact.
 */
using Snap.Core.Common;
using Snap.Core.EntityModel;
using SkiaSharp;

namespace Snap.Core.WhiteBoard
{
    public class WhiteboardDoodle : WhiteboardAtom
    {
        private readonly Whiteboard _whiteboard;
        /// <summary>
        /// The stroke being drawn; the input handlers treat non-null as "stroke active", and it is
        /// set on press and reset on release.
        /// </summary>
        private WhiteboardDoodlePathAtom _currentDoodlePath;
        /// <summary>
        /// Last input point, used as the centre of the eraser cursor ring.
        /// </summary>
        private SKPoint _currentPoint;
        /// <summary>
        /// Offscreen layer in screen pixels; the empty constructor bitmap is replaced in
        /// OnUpdateTransform once the bounds are positive.
        /// </summary>
        private SKBitmap _doodleBitmap;

        public WhiteboardDoodle(IWhiteboardEditor editor, Whiteboard whiteboard) : base(editor)
        {
            _whiteboard = whiteboard;
            _doodleBitmap = new SKBitmap();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                _currentDoodlePath?.Dispose();
                _currentDoodlePath = null;
            }
        }

        public void Clear()
        {
            // Removes the displayed strokes and wipes the offscreen layer, then requests a redraw.
            ClearChildren();
            _doodleBitmap.Erase(SKColors.Transparent);
            WhiteboardEditor.Invalidate();
        }

        public override void Draw(SKCanvas canvas, bool preview = false)
        {
            // The offscreen layer is used only for live rendering with images present; previews
            // such as snapshots draw straight onto the target canvas.
            if (_whiteboard.Images.Count > 0 && !preview)
            {
                _doodleBitmap.Erase(SKColors.Transparent);
                using (var workCanvas = new SKCanvas(_doodleBitmap))
                {
                    // Only the scale is copied because DrawBitmap then places the layer at the
                    // local bounds; at scale 2 a 100-unit stroke covers 200 layer pixels, which
                    // matches a layer sized Width*ScaleX.
                    var matrix = canvas.TotalMatrix;
                    workCanvas.Scale(matrix.ScaleX, matrix.ScaleY);
                    foreach (var child in Children)
                    {
                        child.Draw(workCanvas);
                    }

                    // The in-progress stroke is drawn last so it appears above the finished ones.
                    _currentDoodlePath?.Draw(workCanvas);
                }

                canvas.DrawBitmap(_doodleBitmap, GetLocalBounds());
            }
            else
            {
                foreach (var child in Children)
                {
                    child.Draw(canvas);
                }

                _currentDoodlePath?.Draw(canvas, preview);
            }

            // The eraser ring is shown only during an active eraser stroke and never in previews,
            // with radius DoodleWidth around the last input point.
            if (!preview)
            {
                if (_currentDoodlePath != null)
                {
                    if (WhiteboardEditor.DoodleTool == DoodleTool.Eraser)
                    {
                        canvas.DrawCircle(_currentPoint.X, _currentPoint.Y, WhiteboardEditor.DoodleWidth,
                            new SnapPaint(SKColors.Gray, 2, SKPaintStyle.Stroke, SKBlendMode.SrcOver));
                    }
                }
            }
        }

        /// <summary>
        ///     Creates a new bitmap from the current doodles. Caller is responsible for disposing this bitmap later.
        /// </summary>
        public SKBitmap GetDoodleSnapshot()
        {
            var bounds = GetBounds();
            // Size comes from GetBounds truncated to whole pixels; preview mode skips the
            // offscreen layer and the eraser ring.
            var snapshot = new SKBitmap(new SKImageInfo((int) bounds.Width, (int) bounds.Height));
            using (var canvas = new SKCanvas(snapshot))
            {
                Draw(canvas, true);
                return snapshot;
            }
        }

        protected override void OnUpdateTransform(TransformTarget target)
        {
            base.OnUpdateTransform(target);

            // Changes to a child's transform leave this atom's size unchanged, so nothing is
            // rebuilt.
            if (target == TransformTarget.Child)
            {
                return;
            }

            var position = GetBounds();
            // Until the atom has a positive size there is no layer to allocate and no scale to map
            // stored paths with.
            if (position.Width <= 0 || position.Height <= 0)
            {
                return;
            }

            var t = GetScreenTransform();
            _doodleBitmap.Dispose();
            // For example, 512x384 bounds at a screen scale of 2 give a 1024x768 pixel layer.
            var imageInfo = new SKImageInfo((int) (position.Width * t.ScaleX), (int) (position.Height * t.ScaleY));
            _doodleBitmap = new SKBitmap(imageInfo);
            // Stored paths are normalized, so rebuilding makes them fit the new size.
            RepopulateChildren();
        }

        protected override void OnInputPressed(SKPoint localPt)
        {
            // A second press during an active stroke is ignored.
            if (_currentDoodlePath != null)
            {
                return;
            }

            // This atom becomes the editor's capture until the release clears it.
            WhiteboardEditor.SetCapture(this);
            // The paint takes the current colour and width; the eraser gets SKBlendMode.Clear so
            // its stroke removes pixels instead of painting.
            _currentDoodlePath =
                new WhiteboardDoodlePathAtom(WhiteboardEditor,
                    WhiteboardDoodlePath.Factory(new SKPath(), new SnapPaint(WhiteboardEditor.DoodleColor,
                        WhiteboardEditor.DoodleWidth, SKPaintStyle.Stroke, BlendModeFromCurrentTool())));
            _currentDoodlePath.Path.MoveTo(localPt);
            _currentPoint = localPt;
            WhiteboardEditor.Invalidate();
        }

        protected override void OnInputMoved(SKPoint localPt)
        {
            if (_currentDoodlePath == null)
            {
                return;
            }

            _currentDoodlePath.Path.LineTo(localPt);
            _currentPoint = localPt;
            WhiteboardEditor.Invalidate();
        }

        protected override void OnInputReleased(SKPoint localPt)
        {
            if (_currentDoodlePath == null)
            {
                return;
            }

            WhiteboardEditor.SetCapture(null);
            // Haxx for single dot on a single line thingy. Thanks internets.
            // http://stackoverflow.com/questions/29414026/skiasharp-oncanvas-drawpoint-method-is-to-slow
            var paintStyle = SKPaintStyle.Stroke;
            // A tap leaves only the MoveTo point, which a stroke paint would not show, so a filled
            // circle of diameter StrokeWidthFromCurrentTool is used instead: width 4 gives radius
            // 2 for the pen and 6 for the eraser.
            if (_currentDoodlePath.Path.PointCount == 1)
            {
                var singlePointPath = new SKPath();
                singlePointPath.MoveTo(localPt);
                singlePointPath.AddCircle(_currentDoodlePath.Path.LastPoint.X, _currentDoodlePath.Path.LastPoint.Y,
                    StrokeWidthFromCurrentTool() / 2, SKPathDirection.Clockwise);
                // The circle is also added to the stroke path, so the saved copy holds the dot.
                _currentDoodlePath.Path.AddPath(new SKPath(singlePointPath));
                paintStyle = SKPaintStyle.Fill;
                var previewAtom =
                    new WhiteboardDoodlePathAtom(WhiteboardEditor,
                        WhiteboardDoodlePath.Factory(singlePointPath,
                            new SnapPaint(WhiteboardEditor.DoodleColor, WhiteboardEditor.DoodleWidth,
                                paintStyle, BlendModeFromCurrentTool())));
                // Only the separate filled circle atom is shown for a tap; the stroke atom itself
                // is not added as a child.
                AddChild(previewAtom);
            }
            else
            {
                AddChild(_currentDoodlePath);
            }

            // A copy is normalized so the displayed child keeps its local coordinates.
            var normalizedPath = NormalizePath(new SKPath(_currentDoodlePath.Path));
            _currentDoodlePath = null;

            // The deferred save reads the editor's colour, width and tool when the callback runs,
            // together with the captured paintStyle.
            WhiteboardEditor.Invalidate(() =>
            {
                _whiteboard.FactoryDoodlePath(normalizedPath, new SnapPaint(WhiteboardEditor.DoodleColor,
                    WhiteboardEditor.DoodleWidth, paintStyle, BlendModeFromCurrentTool()));
                _whiteboard.Save();
            });
        }

        protected override void OnInputCancelled()
        {
            // Not needed.
        }

        /// <summary>
        /// Paths are copied before DenormalizePath so its in-place transform leaves the stored
        /// paths in _whiteboard unchanged.
        /// </summary>
        private void RepopulateChildren()
        {
            ClearChildren();

            foreach (var doodlePath in _whiteboard.DoodlePaths)
            {
                var path = DenormalizePath(new SKPath(doodlePath.Path));
                AddChild(new WhiteboardDoodlePathAtom(WhiteboardEditor,
                    WhiteboardDoodlePath.Factory(path, new SnapPaint(doodlePath.Paint))));
            }

            WhiteboardEditor.Invalidate();
        }

        /// <summary>
        /// The eraser's width is tripled; this value sets only the radius of a tap dot.
        /// </summary>
        private float StrokeWidthFromCurrentTool()
        {
            return WhiteboardEditor.DoodleTool == DoodleTool.Eraser
                ? WhiteboardEditor.DoodleWidth * 3f
                : WhiteboardEditor.DoodleWidth;
        }

        private SKBlendMode BlendModeFromCurrentTool()
        {
            return WhiteboardEditor.DoodleTool == DoodleTool.Eraser ? SKBlendMode.Clear : SKBlendMode.SrcOver;
        }
        
        /// <summary>
        /// Scales local coordinates into the 1024x768 space by 1024 / width / scaleX; with width
        /// 512 and scale 1 the factor is 2, so x = 100 becomes 200. The path passed in is changed
        /// in place and returned.
        /// </summary>
        private SKPath NormalizePath(SKPath path)
        {
            var currentScale = GetScale();
            var currentSize = GetBounds();

            const float normalizedWidth = 1024.0f;
            const float normalizedHeight = 768.0f;

            var newScaleX = normalizedWidth / currentSize.Width / currentScale.X;
            var newScaleY = normalizedHeight / currentSize.Height / currentScale.Y;
            var normalizationMatrix = SKMatrix.CreateScale(newScaleX, newScaleY);

            path.Transform(normalizationMatrix);

            return path;
        }

        /// <summary>
        /// Reverses NormalizePath: with width 512 and scale 1 the factor is 0.5, so a stored x =
        /// 200 becomes 100.
        /// </summary>
        private SKPath DenormalizePath(SKPath path)
        {
            var currentScale = GetScale();
            var currentSize = GetBounds();

            const float normalizedWidth = 1024.0f;
            const float normalizedHeight = 768.0f;

            var newScaleX = currentSize.Width / normalizedWidth * currentScale.X;
            var newScaleY = currentSize.Height / normalizedHeight * currentScale.Y;
            var normalizationMatrix = SKMatrix.CreateScale(newScaleX, newScaleY);

            path.Transform(normalizationMatrix);

            return path;
        }
    }
}
