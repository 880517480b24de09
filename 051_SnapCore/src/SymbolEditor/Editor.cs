/*
 * Runs an interactive editing surface for one image layer. Pointer, wheel, key and gesture input
 * is converted from DIPs into viewport device pixels through ToolsTransform, then handled in
 * priority order: scrollbar thumbs, the current tool, then panning or zooming of the canvas
 * through LayerTransform. Layer and tool changes report dirty rectangles, which are mapped into
 * viewport pixels and merged into one clip region; Draw repaints only that region and then clears
 * it. Undo and redo keep LayerState snapshots of the single layer, and images are looked up by
 * identifier in a cache when a snapshot is restored. All view geometry depends on the DPI and
 * viewport size passed to OrientCanvasInViewport.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.SymbolEditor.Models.Elements;
using Snap.Core.SymbolEditor.Models.Layers;
using Snap.Core.SymbolEditor.Models.Tools;
using SkiaSharp;
using Briteza.DataStructures;

namespace Snap.Core.SymbolEditor
{
    public sealed partial class Editor : INotifyPropertyChanged, ILayer
    {
        /// <summary>
        /// Checker square size in viewport pixels (2*8 = 16). DrawCanvas divides it by the layer
        /// scale so squares keep this on-screen size at every zoom.
        /// </summary>
        const int _checkerSquareSize = 2*8;
        /// <summary>
        /// Border stroke width in viewport pixels, divided by the layer scale in DrawCanvas for the
        /// same reason.
        /// </summary>
        const int _borderThickness = 2;
        /// <summary>
        /// Gap in DIPs left around the fitted canvas; it is multiplied by Dpi before use.
        /// </summary>
        const float _margin = 50;
        static readonly SKColor _borderColor = SKColor.Parse("#D1D1D6");
        static readonly SKColor _backgroundColor = SKColor.Parse("#EFEFF4");
        /// <summary>
        /// ZoomCanvas clamps ZoomScale to the range set by MinZoom and MaxZoom. A ZoomScale of 1 is
        /// the fitted view that OrientCanvasInViewport sets.
        /// </summary>
        public static readonly float MinZoom = 1;
        public static readonly float MaxZoom = 6;
        private readonly IVgRender _vgRender;

        /// <summary>
        /// Dirty area accumulated in viewport pixels. A null or empty value means Draw paints
        /// nothing, and Draw resets it to null after painting.
        /// </summary>
        SKRect? _clipRect;
        BritezaColor _currentColor = BritezaColors.Black;
        Element _selection;
        SKSize _viewportSize;
        SKPoint _currentPosition;
        /// <summary>
        /// Set by a left press that no tool claimed while the canvas can scroll. While it is set,
        /// mouse moves pan the canvas instead of reaching the tool.
        /// </summary>
        bool _isDragging;
        /// <summary>
        /// Selects the zoom cursor image in DrawDragCursor. It is cleared on Ctrl release, mouse
        /// up, gesture end, ordinary wheel input and keyboard zoom.
        /// </summary>
        bool _isZoomingByCursorOrGesture;
        SKImage _panImage;
        /// <summary>
        /// Gestures report cumulative rotation and scale, so the last values are kept to turn each
        /// report into a delta.
        /// </summary>
        float _previousGestureRotation;
        float _previousGestureScale;
        SKPoint _previousPosition;
        /// <summary>
        /// While a scrollbar thumb is dragged, mouse moves go to that bar. Both flags are cleared
        /// on any mouse up.
        /// </summary>
        bool _scrollingHorizontally;
        bool _scrollingVertically;
        SKImage _zoomImage;
        /// <summary>
        /// The virtual (scrollable) canvas equals the viewport size times this value.
        /// </summary>
        float _zoomScale = 1;

        readonly Dictionary<string, IBritezaImage> _cachedImages = new Dictionary<string, IBritezaImage>();
        readonly Stack<LayerState> _redoStack = new Stack<LayerState>();
        readonly Stack<LayerState> _undoStack = new Stack<LayerState>();
        float _brushThickness;
        EditorTool _currentTool;
        EraseTool _eraseTool;
        FillTool _fillTool;
        SelectionTool _selectionTool;
        /// <summary>
        /// Maps layer space, where 0,0 is the image's top left, into viewport pixels.
        /// </summary>
        SKMatrix _layerTransform = SKMatrix.Identity;
        /// <summary>
        /// Scales DIPs by Dpi into viewport pixels. Tools draw under this transform.
        /// </summary>
        SKMatrix _toolTransform = SKMatrix.Identity;
        public float Dpi { get; private set; } = 1.0f;
        /// <summary>
        /// Cursor size in the tool drawing space (2*20 = 40 on each side), centered on the pointer
        /// by DragCursorRect.
        /// </summary>
        SKSize _cursorSize = new SKSize(2*20, 2*20);
        /// <summary>
        /// Host callback that requests a repaint. The host is expected to call Draw in response.
        /// </summary>
        public System.Action InvalidateAction { get; set; }

        /// <summary>
        /// The layer must exist before ActivateSelectionTool and LoadImage run, because loading
        /// adds an element to it and selects that element.
        /// </summary>
        public Editor(IBritezaImage sourceImage)
        {
            // Resolved first because GetImageSize needs it to size vector data.
            _vgRender = CoreIoc.Provider.Resolve<IVgRender>();

            if (sourceImage != null)
            {
                // calc image aspect within 1024x1024 frame 
                var imageSize = GetImageSize(sourceImage, out var _);
                TargetSize = AspectHelper.CalcAspectSize(new BritezaSize(1024, 1024),
                    imageSize.ToBritezaSize()).ToSkSizeI();
            }
            else
            {
                TargetSize = new SKSizeI(1024, 1024);
            }         
            
            CurrentLayer = new Layer(TargetSize);
            // Layer changes arrive in layer space; OnLayerInvalidated maps them into the viewport
            // clip.
            CurrentLayer.LayerUpdated += OnLayerInvalidated;
            ActivateSelectionTool();
            // A null image adds nothing, but OriginalImage is still set to a snapshot of the empty
            // layer.
            LoadImage(sourceImage);
        }

        /// <summary>
        /// Raises PropertyChanged only when the value actually changes.
        /// </summary>
        public float ZoomScale
        {
            get => _zoomScale;
            private set => SetField(ref _zoomScale, value);
        }

        public SKSizeI TargetSize { get; }
        public IBritezaImage OriginalImage { get; private set; }
        /// <summary>
        /// Viewport size in device pixels, truncated to whole pixels.
        /// </summary>
        int ViewportWidthPixels => (int)(_viewportSize.Width * Dpi);
        int ViewportHeightPixels => (int)(_viewportSize.Height * Dpi);
        /// <summary>
        /// Canvas size on screen, in viewport pixels, at the current layer scale.
        /// </summary>
        float CanvasHeight => TargetSize.Height * LayerTransform.ScaleY;
        float CanvasWidth => TargetSize.Width * LayerTransform.ScaleX;
        /// <summary>
        /// Scrollable extent. At zoom 1 it equals the viewport, so nothing scrolls.
        /// </summary>
        float VirtualCanvasWidth => ViewportWidthPixels * ZoomScale;
        float VirtualCanvasHeight => ViewportHeightPixels * ZoomScale;

        /// <summary>
        /// Translation limits for the layer. Example: a 1000 px viewport at zoom 2 gives a virtual
        /// width of 2000. If a fitted canvas of 900 px becomes 1800 px, then MinMarginX = 100,
        /// MinXTranslation = 100 + (1000 - 2000) = -900 and MaxXTranslation = 100. At zoom 1 the
        /// same numbers give MinX = MaxX = 50, which keeps the canvas centered.
        /// </summary>
        float MinMarginX => (VirtualCanvasWidth - CanvasWidth) / 2F;
        float MinMarginY => (VirtualCanvasHeight - CanvasHeight) / 2F;
        float MinXTranslation => MinMarginX + (ViewportWidthPixels - VirtualCanvasWidth);
        float MinYTranslation => MinMarginY + ViewportHeightPixels - VirtualCanvasHeight;
        float MaxXTranslation => MinXTranslation + (VirtualCanvasWidth - ViewportWidthPixels);
        float MaxYTranslation => MinYTranslation + (VirtualCanvasHeight - ViewportHeightPixels);

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Resets zoom and fits the whole target into the viewport minus the margin, centered.
        /// Example: dpi 2 and a 600x400 DIP viewport give 1200x800 px, margin 100 and dest
        /// 1000x600. A 1024x1024 target then gets scale 600/1024 and a 600 px side, with
        /// translation (300, 100).
        /// </summary>
        public void OrientCanvasInViewport(float dpi, SKSize viewportSize)
        {
            ZoomScale = 1;
            Dpi = dpi;
            // Input points and tool drawing go through this DIP-to-pixel scale.
            ToolsTransform = SKMatrix.CreateScale(dpi, dpi);
            _viewportSize = viewportSize;
            var margin = _margin * Dpi;
            var availableSpaceInViewport = new SKSize(viewportSize.Width * Dpi, viewportSize.Height * Dpi);
            var dest = SKRect.Create(margin, margin, availableSpaceInViewport.Width - margin * 2, availableSpaceInViewport.Height - margin * 2);
            GetScaleAndTranslation(new SKRect(0, 0, TargetSize.Width, TargetSize.Height), dest, out var scale, out var translation);
            LayerTransform = SKMatrix.CreateScaleTranslation(scale, scale, translation.X, translation.Y);

            // The layer transform changed everywhere, so the whole surface is marked dirty.
            InvalidateAll();
        }

        /// <summary>
        /// Refits using the DPI and viewport size stored by the last orientation call.
        /// </summary>
        public void ResetView()
        {
            OrientCanvasInViewport(Dpi, _viewportSize);
        }

        public void Draw(SKCanvas canvas)
        {
            // Nothing is painted until some change has marked an area dirty.
            if (!_clipRect.HasValue || _clipRect.Value.IsEmpty)
            {
                return;
            }

            // Save and Restore keep the clip from leaking into later drawing on the host canvas.
            canvas.Save();

            // clip region to dirty area
            canvas.ClipRect(_clipRect.Value);

            // clear control background
            canvas.Clear(_backgroundColor);

            // draw the layer
            DrawLayers(canvas);

            // draw any tools on top of the layer
            DrawTools(canvas);

            // restore drawing context
            canvas.Restore();

            // clear the clipping mask
            _clipRect = null;
        }

        /// <summary>
        /// Renders only the layer's elements at target size, without the view transform,
        /// background, checkerboard or tools.
        /// </summary>
        public IBritezaImage Snapshot()
        {
            var bitmap = new SKBitmap(TargetSize.Width, TargetSize.Height, false);
            var canvas = new SKCanvas(bitmap);
            CurrentLayer.Draw(canvas);
            return SKImage.FromBitmap(bitmap).ToBritezaImage();
        }

        public void AddImage(IBritezaImage image)
        {
            // State is saved before the add, so one Undo removes the new image.
            SaveState();
            var imageElement = AddImageToLayer(image, null, null, 0, true);
            if (imageElement == null)
            {
                return;
            }

            // bounds are in pixels, scale is absolute
            var size = new SKSize(imageElement.Size.Width * 0.75F, imageElement.Size.Height * 0.75F);
            // The element is shrunk to 75% of its fitted size and recentered. Example: a 1024x512
            // element on a 1024x1024 target becomes 768x384 at (128, 320).
            var pos = new SKPoint((TargetSize.Width - size.Width) / 2, (TargetSize.Height - size.Height) / 2);
            imageElement.Bounds = SKRect.Create(pos, size);
        }

        /// <summary>
        /// No SaveState here, so the initial image is part of the base state and cannot be undone.
        /// OriginalImage records the layer as it was at load.
        /// </summary>
        void LoadImage(IBritezaImage image)
        {
            AddImageToLayer(image, null, null, 0, true);
            OriginalImage = Snapshot();
        }

        /// <summary>
        /// Adds an image element and returns it, or null if the image is null, cannot be sized, or
        /// is not found in the cache. When size is null, it is fitted to the target from the
        /// decoded or native size. When position is null, the element is centered. A decoded raster
        /// is passed on only when the size had to be measured; otherwise it stays null.
        /// </summary>
        ImageElement AddImageToLayer(IBritezaImage image, SKPoint? position, SKSizeI? size, double rotation, bool select)
        {
            if (image == null)
            {
                return null;
            }

            //add to in memory cache
            CacheImage(image.Identifier, image);

            SKBitmap raster = null;
            if (size == null)
            {
                var imageSize = GetImageSize(image, out raster);
                if (imageSize.IsEmpty)
                {
                    return null;
                }

                size = AspectHelper.CalcAspectSize(TargetSize.ToBritezaSize(), imageSize.ToBritezaSize()).ToSkSizeI();
            }

            if (position == null)
            {
                // Integer division on pixel sizes. Example: a width of 768 on a 1024 target gives
                // X = 128.
                position = new SKPoint((TargetSize.Width - size.Value.Width) / 2,
                    (TargetSize.Height - size.Value.Height) / 2);
            }

            var imageElement = AddCachedImageToLayer(image, raster, position.Value, size.Value, rotation);
            if (imageElement == null)
            {
                return null;
            }

            // Switching to the selection tool clears any previous selection (see the CurrentTool
            // setter) before the new element is selected.
            if (@select)
            {
                ActivateSelectionTool();
                SelectionTool.Selection = imageElement;
            }

            return imageElement;
        }

        ImageElement AddCachedImageToLayer(IBritezaImage image, SKBitmap bitmap, SKPoint position, SKSizeI size,
            double rotation)
        {
            // An element is only built for identifiers present in the cache, so later restores can
            // find the image again.
            if (!ImageIsCached(image.Identifier))
            {
                return null;
            }

            var imageElement = new ImageElement(image, bitmap);

            // bounds are in pixels, scale is absolute
            imageElement.Bounds = SKRect.Create(position, size);
            imageElement.Rotation = rotation;

            CurrentLayer.AddElement(imageElement);

            return imageElement;
        }

        /// <summary>
        /// Draws sized and positioned layer
        /// </summary>
        void DrawLayers(SKCanvas canvas)
        {
            canvas.Save();

            //move from controls to layer space where 0,0 is top left of image layer
            var transform = canvas.TotalMatrix;
            transform = transform.PreConcat(LayerTransform);
            canvas.SetMatrix(transform);

            //draw on the control space
            DrawCanvas(canvas);

            //draw on the layer
            CurrentLayer.Draw(canvas);
            canvas.Restore();
        }

        /// <summary>
        /// Dividing by the layer scale keeps screen sizes constant. Example: at scale 0.5, a
        /// checker square is 32 layer units (16 px) and the border is 4 units (2 px).
        /// </summary>
        void DrawCanvas(SKCanvas canvas)
        {
            var borderThicknessScaler = LayerTransform.ScaleX;
            var layerBounds = new SKRect(0, 0, TargetSize.Width ,TargetSize.Height);
            canvas.ApplyCheckerboardPattern(layerBounds,(int)(_checkerSquareSize / borderThicknessScaler));
            var paint = new SKPaint {Style = SKPaintStyle.Stroke, Color = _borderColor, StrokeWidth = _borderThickness / borderThicknessScaler};
            canvas.DrawRect(layerBounds, paint);
        }

        void Invalidate()
        {
            InvalidateAction?.Invoke();
        }


        void InvalidateAll()
        {
            // Marks a fixed 10000x10000 area from the origin dirty, so the next Draw repaints the
            // control up to that size.
            _clipRect = new SKRect(0, 0, 10000, 10000);
            Invalidate();
        }

        /// <summary>
        /// Tools report dirty areas in their own drawing space; ToolsTransform converts these to
        /// viewport pixels.
        /// </summary>
        void OnEditorToolInvalidated(EditorTool sender, SKRect dirtyRect)
        {
            var r = ToolsTransform.MapRect(dirtyRect);
            AccumulateClip(r);
        }


        void OnLayerInvalidated(Layer sender, SKRect dirtyRect)
        {
            var r = LayerTransform.MapRect(dirtyRect);
            AccumulateClip(r);
        }

        /// <summary>
        /// Merges a dirty rectangle into the pending clip and requests a repaint. Several calls
        /// before a Draw collapse into one union, and empty rectangles are ignored.
        /// </summary>
        void AccumulateClip(SKRect dirtyRectInViewportSpace)
        {
            if (dirtyRectInViewportSpace.IsEmpty)
            {
                return;
            }

            _clipRect = _clipRect == null || _clipRect.Value.IsEmpty
                ? dirtyRectInViewportSpace
                : SKRect.Union(_clipRect.Value, dirtyRectInViewportSpace);

            Invalidate();
        }

        /// <summary>
        /// Clamps the translation into the min/max range computed from the current zoom, then
        /// repaints everything. At zoom 1 the range is a single point, so the canvas stays
        /// centered.
        /// </summary>
        void ConstrainLayerPosition()
        {
            var matrix = LayerTransform;
            matrix.TransX = Math.Min(MaxXTranslation, Math.Max(MinXTranslation, LayerTransform.TransX));
            matrix.TransY = Math.Min(MaxYTranslation, Math.Max(MinYTranslation, LayerTransform.TransY));
            LayerTransform = matrix;

            InvalidateAll();
        }

        /// <summary>
        /// Assigns and notifies only when the value differs, using the default equality for T. The
        /// property name comes from the calling member.
        /// </summary>
        void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }

            field = value;
            RaisePropertyChanged(propertyName);
        }

        void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Tries a raster decode first and treats any decode exception as "not raster". It then
        /// checks for vector data and uses its native size. Any other data gives an empty size. The
        /// raster out value is non-null only for decodable raster data.
        /// </summary>
        SKSizeI GetImageSize(IBritezaImage image, out SKBitmap raster)
        {
            SKBitmap TryDecode(IBritezaImage c)
            {
                try
                {
                    var bitmap = SKBitmap.Decode(c.Data);
                    return bitmap;
                }
                catch (Exception)
                {
                    return null;
                }
            }

            raster = TryDecode(image);
            if (raster != null)
            {
                return new SKSizeI(raster.Width, raster.Height);
            }

            // possibly a VG
            if (!_vgRender.IsVgData(image.Data))
            {
                return SKSizeI.Empty;
            }

            _vgRender.GetNativeSize(image.Data, out var width, out var height);
                return new SKSizeI(width, height);
        }

        /// <summary>
        /// Picks one uniform scale so innerRect fits inside outerRect, then centers the scaled
        /// rectangle. See the example at OrientCanvasInViewport.
        /// </summary>
        static void GetScaleAndTranslation(SKRect innerRect, SKRect outerRect, out float scale,
            out SKPoint translation)
        {
            var scaleX = outerRect.Width / innerRect.Width;
            var scaleY = outerRect.Height / innerRect.Height;

            scale = Math.Min(scaleX, scaleY);

            var innerWidth = innerRect.Width * scale;
            var innerHeight = innerRect.Height * scale;

            translation = new SKPoint(
                (outerRect.Width - innerWidth) / 2 + outerRect.Left,
                (outerRect.Height - innerHeight) / 2 + outerRect.Top);
        }

        public bool OnKeyDown(IKeyEvent args)
        {
            // Only an exact Control modifier matches, so Ctrl shortcuts bypass the tool. Any other
            // combination goes to the tool first.
            if (args.Modifiers == KeyModifier.Control)
            {
                return HandleCtrlModifiedKey(args);
            }

            var handled = CurrentTool?.OnKeyDown(args) ?? false;
            // Arrow keys pan the canvas only when the tool did not handle the key.
            return handled || HandleArrowKey(args);
        }

        public bool OnKeyUp(IKeyEvent args)
        {
            var handled = CurrentTool?.OnKeyUp(args) ?? false;
            // Releasing Ctrl (when the tool ignored it) ends the zoom cursor and repaints its
            // area.
            if (handled || args.Key != KeyCode.Control)
            {
                return handled;
            }

            _isZoomingByCursorOrGesture = false;
            InvalidateDragCursor();
            return handled;
        }

        public bool OnMouseDown(EditorMouseEventArgs e)
        {
            // record mouse position
            _currentPosition = ToViewportPoint(e);
            // Both positions are reset on every button, so the first move after a press yields a
            // delta from the press point.
            _previousPosition = _currentPosition;

            if (e.Button != EditorMouseButtons.Left)
            {
                return false;
            }

            // A press on a scrollbar thumb takes priority over the tool and starts a thumb drag.
            if (VerticalScrollbarHittest(_currentPosition) || HorizontalScrollbarHittest(_currentPosition))
            {
                BeginScrolling(_currentPosition);
                return false;
            }

            var handled = CurrentTool?.OnPrimaryMouseDown(_currentPosition) ?? false;

            if (!handled)
            {
                // An unclaimed press pans only when the canvas is larger than the viewport.
                _isDragging = CanScrollHorizontally || CanScrollVertically;
            }

            InvalidateDragCursor();

            return handled;
        }

        public bool OnMouseMove(EditorMouseEventArgs e)
        {
            // Positions are updated before the button check, so non-left moves keep them current.
            _previousPosition = _currentPosition;
            _currentPosition = ToViewportPoint(e);

            if (e.Button != EditorMouseButtons.Left)
            {
                return false;
            }

            if (_currentPosition.Equals(_previousPosition))
            {
                return false;
            }

            if (_scrollingHorizontally)
            {
                HandleHorizontalScrollbarDrag(_currentPosition);
                return false;
            }

            if (_scrollingVertically)
            {
                HandleVerticalScrollbarDrag(_currentPosition);
                return false;
            }

            if (_isDragging)
            {
                // The delta between successive positions moves the canvas with the pointer.
                // Example: (100,100) to (110,95) translates by (10,-5).
                return TranslateCanvas(_currentPosition - _previousPosition);
            }

            InvalidateDragCursor();
            return CurrentTool?.OnPrimaryMouseMove(_currentPosition) ?? false;
        }

        public bool OnMouseUp(EditorMouseEventArgs e)
        {
            _scrollingHorizontally = false;
            _scrollingVertically = false;
            _previousPosition = _currentPosition;
            _currentPosition = ToViewportPoint(e);

            if (e.Button != EditorMouseButtons.Left)
            {
                return false;
            }

            var handled = false;
            // After a pan, the release is not passed to the tool, so a pan never also acts as a
            // tool click.
            if (!_isDragging)
            {
                handled = CurrentTool?.OnPrimaryMouseUp(_currentPosition) ?? false;
            }

            _isDragging = false;
            _isZoomingByCursorOrGesture = false;
            InvalidateDragCursor();

            return handled;
        }

        public bool OnMouseWheel(int mouseWheelDelta, EditorMouseEventArgs e)
        {
            if (e.Modifier == KeyModifier.Control)
            {
                // Ctrl+wheel zooms around the pointer. Example: a delta of 120 adds 0.24 to
                // ZoomScale.
                var zoomIncrement = mouseWheelDelta / 500F;
                return ZoomCanvas(ToViewportPoint(e), zoomIncrement);
            }

            _isZoomingByCursorOrGesture = false;
            var handled = CurrentTool?.OnMouseWheel(mouseWheelDelta, ToViewportPoint(e)) ?? false;

            if (handled)
            {
                return true;
            }

            // Without Ctrl, the tool gets the wheel first. Otherwise the raw delta pans the canvas
            // by that many pixels, horizontally with Shift and vertically without.
            if (e.Modifier == KeyModifier.Shift)
            {
                return TranslateCanvas(new SKPoint(mouseWheelDelta, 0));
            }

            return TranslateCanvas(new SKPoint(0, mouseWheelDelta));
        }

        public bool OnGesturePan(SKPoint translation)
        {
            var handled = CurrentTool?.OnGesturePan(translation) ?? false;
            return handled || TranslateCanvas(translation);
        }

        public bool OnGestureScale(float scale, SKPoint sKPoint)
        {
            // The tool receives the step relative to the current cumulative scale. The canvas zoom
            // increment is scaled by ZoomScale so zoom grows proportionally. Example: ZoomScale 2
            // and a gesture going from 1.0 to 1.1 add 0.2, giving 2.2.
            var scaleDelta = scale - _previousGestureScale;
            _previousGestureScale = scale;
            var handled = CurrentTool?.OnGestureScale(scaleDelta / scale, sKPoint) ?? false;

            return handled || ZoomCanvas(ToolsTransform.MapPoint(sKPoint), scaleDelta * ZoomScale);
        }

        public bool OnGestureRotate(float rotation, SKPoint pivot)
        {
            var rotationDelta = rotation - _previousGestureRotation;
            _previousGestureRotation = rotation;
            // Rotation only reaches the tool; the canvas itself never rotates.
            return CurrentTool?.OnGestureRotate(rotationDelta, pivot) ?? false;
        }

        public void OnGestureEnded(EditorGestureEventArgs args)
        {
            _isZoomingByCursorOrGesture = false;
            _isDragging = false;
            InvalidateDragCursor();
        }

        public void OnGestureStarted(EditorGestureEventArgs args)
        {
            // Seeding from the gesture's start values makes the first delta relative to the
            // gesture start rather than to the previous gesture.
            _previousGestureScale = args.Scale;
            _previousGestureRotation = args.Rotation;
            CurrentTool?.OnGestureStarted(args);
            InvalidateDragCursor();
        }

        // Convert the mouse event into viewport space so it take the screen size, position and zoom into account
        public SKPoint ToViewportPoint(EditorMouseEventArgs dipMouseEventArgs)
        {
            // Mouse position is in DIPs but editor expects viewport space (device pixels) so transform it
            return ToolsTransform.MapPoint(new SKPoint((float)dipMouseEventArgs.X, (float)dipMouseEventArgs.Y));
        }

        /// <summary>
        /// Pans by 5% of the virtual width on either axis. Example: a 1000 px viewport at zoom 2
        /// moves 100 px. Up shifts the canvas down to reveal content above.
        /// </summary>
        bool HandleArrowKey(IKeyEvent args)
        {
            if (args.Key != KeyCode.Up
                && args.Key != KeyCode.Down
                && args.Key != KeyCode.Left
                && args.Key != KeyCode.Right)
            {
                return false;
            }

            const double arrowKeyDistanceFactor = 0.05;
            var offset = (float)(arrowKeyDistanceFactor * VirtualCanvasWidth);

            switch (args.Key)
            {
                case KeyCode.Up:
                    TranslateCanvas(new SKPoint(0, offset));
                    break;
                case KeyCode.Down:
                    TranslateCanvas(new SKPoint(0, -offset));
                    break;
                case KeyCode.Left:
                    TranslateCanvas(new SKPoint(offset, 0));
                    break;
                case KeyCode.Right:
                    TranslateCanvas(new SKPoint(-offset, 0));
                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Ctrl+Z and Ctrl+Y undo and redo; Ctrl with minus or plus zooms by 0.1 around the
        /// viewport center.
        /// </summary>
        bool HandleCtrlModifiedKey(IKeyEvent key)
        {
            switch (key.Key)
            {
                case KeyCode.Z:
                    return Undo();
                case KeyCode.Y:
                    return Redo();
                case KeyCode.Subtract:
                    return ZoomCanvasAroundCenter(-0.1f);
                case KeyCode.Add:
                    return ZoomCanvasAroundCenter(0.1f);
                default:
                    return false;
            }
        }

        /// <summary>
        /// The thumb follows the pointer delta; the position setter turns that into a canvas
        /// translation.
        /// </summary>
        void HandleHorizontalScrollbarDrag(SKPoint point)
        {
            HorizontalScrollbarPosition += (point.X - _previousPosition.X);
        }

        void HandleVerticalScrollbarDrag(SKPoint point)
        {
            VerticalScrollbarPosition += (point.Y - _previousPosition.Y);
        }

        /// <summary>
        /// A vertical hit wins when both bars are hit.
        /// </summary>
        void BeginScrolling(SKPoint point)
        {
            if (VerticalScrollbarHittest(point))
            {
                _scrollingVertically = true;
                return;
            }

            if (HorizontalScrollbarHittest(point))
            {
                _scrollingHorizontally = true;
            }
        }

        #region ILayer methods

        public bool CanUndo => _undoStack.Count > 0;

        public bool CanRedo => _redoStack.Count > 0;

        /// <summary>
        /// The setter only notifies. Callers invalidate the view themselves.
        /// </summary>
        public SKMatrix LayerTransform
        {
            get => _layerTransform;
            set => SetField(ref _layerTransform, value);
        }

        public SKMatrix ToolsTransform
        {
            get => _toolTransform;
            set => SetField(ref _toolTransform, value);
        }

        /// <summary>
        /// Created once in the constructor and never replaced; undo and redo restore state into
        /// this same instance.
        /// </summary>
        Layer CurrentLayer { get; }

        public bool CanMoveElementForward(Element element)
        {
            return CurrentLayer.CanMoveElementForward(element);
        }

        public bool CanMoveElementBackward(Element element)
        {
            return CurrentLayer.CanMoveElementBackward(element);
        }

        public void MoveElementForward(Element element)
        {
            CurrentLayer.MoveElementForward(element);
        }

        public void MoveElementBackward(Element element)
        {
            CurrentLayer.MoveElementBackward(element);
        }

        #endregion

        #region ILayer

        public Element HitTest(SKPoint point, bool hitTransparentPixels)
        {
            return CurrentLayer.HitTest(point, hitTransparentPixels);
        }

        public SKColor GetPixelAt(SKPoint point)
        {
            return CurrentLayer.GetPixelAt(point);
        }

        public bool ContainsPoint(SKPoint point)
        {
            return CurrentLayer.ContainsPoint(point);
        }

        #endregion
        #region Image Methods

        public bool ImageIsCached(string id)
        {
            return _cachedImages.ContainsKey(id);
        }

        /// <summary>
        /// Keyed by identifier. A later image with the same identifier replaces the earlier one.
        /// </summary>
        public void CacheImage(string id, IBritezaImage image)
        {
            _cachedImages[id] = image;
        }

        public IBritezaImage GetCachedImage(string id)
        {
            _cachedImages.TryGetValue(id, out var image);
            return image;
        }

        #endregion
        #region Tool methods

        public void EraseSegment(SKPoint from, SKPoint to)
        {
            // ZoomScale / ScaleY stays equal to 1 / fitted scale, because zooming multiplies both
            // by the same ratio. So the eraser width in layer units is brush * Dpi / fitted scale,
            // and on screen it widens with zoom. Example: brush 10, dpi 2, fitted scale 0.5 gives
            // 40 layer units.
            CurrentLayer.EraseSegment(from, to, CurrentBrushThicknessValue * (ZoomScale / LayerTransform.ScaleY) * Dpi);
        }

        public void FloodFill(SKPoint point, BritezaColor color)
        {
            // A null color is ignored; nothing is filled.
            if (color == null)
            {
                return;
            }

            CurrentLayer.PerformFill(point, color.ToSkColor());
        }

        public void SaveState()
        {
            // A new snapshot makes any redo history obsolete, so the redo stack is cleared.
            _undoStack.Push(LayerState.Factory(CurrentLayer));
            _redoStack.Clear();
            RaisePropertyChanged(nameof(CanUndo));
            RaisePropertyChanged(nameof(CanRedo));
        }

        #endregion

        #region Application-related methods

        public bool Undo()
        {
            // The current state goes onto the redo stack before the older state is restored. The
            // selection is dropped first so the tool does not keep an element from the replaced
            // state.
            if (CanUndo)
            {
                SelectionTool?.Deselect();
                _redoStack.Push(LayerState.Factory(CurrentLayer));
                var layerState = _undoStack.Pop();
                layerState.Restore(CurrentLayer, GetCachedImage);
                RaisePropertyChanged(nameof(CanUndo));
                RaisePropertyChanged(nameof(CanRedo));
                InvalidateAll();
                return true;
            }

            return false;
        }

        public bool Redo()
        {
            if (CanRedo)
            {
                SelectionTool?.Deselect();
                _undoStack.Push(LayerState.Factory(CurrentLayer));
                var layerState = _redoStack.Pop();
                layerState.Restore(CurrentLayer, GetCachedImage);
                RaisePropertyChanged(nameof(CanUndo));
                RaisePropertyChanged(nameof(CanRedo));
                InvalidateAll();
                return true;
            }

            return false;
        }

        public void DeleteAll()
        {
            // Saved first, so Undo brings the cleared elements back.
            SaveState();
            Selection = null;
            CurrentLayer.Reset();
        }

        public bool DeleteSelection()
        {
            if (Selection == null)
            {
                return false;
            }

            // Saved before removal so the deletion can be undone. The tool is deselected before
            // the element leaves the layer.
            SaveState();
            var element = SelectionTool.Selection;
            SelectionTool.Deselect();
            DeleteElement(element);
            return true;
        }

        #endregion

        #region Location Canvas in Viewport

        /// <summary>
        /// Zooms around the viewport center and clears the zoom cursor flag, because keyboard zoom
        /// has no pointer.
        /// </summary>
        public bool ZoomCanvasAroundCenter(float zoomIncrement)
        {
            var point = new SKPoint(ViewportWidthPixels / 2, ViewportHeightPixels / 2);
            var handled = ZoomCanvas(point, zoomIncrement);
            _isZoomingByCursorOrGesture = false;
            return handled;
        }

        public bool ZoomCanvas(SKPoint pivotPoint, float zoomIncrement)
        {
            // Clamped to [MinZoom, MaxZoom]. Changes under 0.01 return false, which includes any
            // further zoom at a limit.
            var newZoomScale = _zoomScale + zoomIncrement;

            if (newZoomScale < MinZoom)
            {
                newZoomScale = MinZoom;
            }
            else if (newZoomScale > MaxZoom)
            {
                newZoomScale = MaxZoom;
            }

            if (Math.Abs(_zoomScale - newZoomScale) < 0.01)
            {
                return false;
            }

            _previousPosition = _currentPosition;
            _currentPosition = pivotPoint;
            _isZoomingByCursorOrGesture = true;

            // convert pivot point to layer space
            var invertedTransform = LayerTransform.Invert();
            // The pivot is kept fixed on screen. The new matrix is L·T(p)·S(r)·T(-p), so layer
            // point p still maps to L(p). Example: zooming from 2 to 2.2 gives r = 1.1. The clamp
            // that follows may still shift the view.
            var pivotInLayerSpace = invertedTransform.MapPoint(pivotPoint);

            // apply these transforms to the zoom, then orientation, i.e.
            var zoomScaleRatio = (float)newZoomScale / (float)_zoomScale;

            // then we accumulate them transforms in reverse order to their intended transformation order
            var translate = SKMatrix.CreateTranslation(pivotInLayerSpace.X, pivotInLayerSpace.Y);
            var zoom = SKMatrix.CreateScale(zoomScaleRatio, zoomScaleRatio);
            var untranslate = SKMatrix.CreateTranslation(-pivotInLayerSpace.X, -pivotInLayerSpace.Y);

            var matrix = _layerTransform.PreConcat(translate);
            matrix = matrix.PreConcat(zoom);
            matrix = matrix.PreConcat(untranslate);

            LayerTransform = matrix;

            ZoomScale = newZoomScale; // accumulate zooms

            ConstrainLayerPosition(); // scrolls the view so it stays on screen

            return true;
        }

        /// <summary>
        /// PostConcat applies the offset in viewport pixels, whatever the scale. The result is true
        /// only if the clamp left a real move, so it returns false at an edge.
        /// </summary>
        public bool TranslateCanvas(SKPoint offset)
        {
            var beforeTranslation = _layerTransform;
            LayerTransform = LayerTransform.PostConcat(SKMatrix.CreateTranslation(offset.X, offset.Y));

            ConstrainLayerPosition(); // scrolls the view so it stays on screen

            return !LayerTransform.Equals(beforeTranslation); // constraint may has modified value
        }

        public bool CanvasHitTest(SKPoint point)
        {
            return CurrentLayer.ContainsPoint(point);
        }

        #endregion

        #region Add and Delete Images to the Canvas

        void DeleteElement(Element element)
        {
            CurrentLayer.RemoveElement(element);
        }

        #endregion

        #region Properties exposed to the editor user

        public Element Selection
        {
            get => _selection;
            set => SetField(ref _selection, value);
        }

        public EditorTool CurrentTool
        {
            get => _currentTool;

            // Runs on every assignment, even the same tool, so the selection is always cleared.
            // The outgoing tool is unsubscribed before the swap and the incoming one subscribed
            // after it, so only the active tool feeds the clip.
            set
            {
                // deselect the selection
                SelectionTool?.Deselect();

                if (_currentTool != null)
                {
                    _currentTool.EditorToolInvalidated -= OnEditorToolInvalidated;
                }

                _currentTool?.UpdateToolBounds();

                SetField(ref _currentTool, value);

                if (_currentTool != null)
                {
                    _currentTool.EditorToolInvalidated += OnEditorToolInvalidated;
                }

                _currentTool?.UpdateToolBounds();
            }
        }


        public BritezaColor CurrentColor
        {
            get => _currentColor;
            set => SetField(ref _currentColor, value);
        }

        /// <summary>
        /// Created lazily on first use and then reused, so each tool keeps its state across tool
        /// switches.
        /// </summary>
        public SelectionTool SelectionTool
        {
            get
            {
                if (_selectionTool == null)
                {
                    _selectionTool = new SelectionTool(this);
                }

                return _selectionTool;
            }

            private set
            {
                _selectionTool?.UpdateToolBounds();
                SetField(ref _selectionTool, value);
            }
        }

        public FillTool FillTool
        {
            get
            {
                if (_fillTool == null)
                {
                    _fillTool = new FillTool(this);
                }

                return _fillTool;
            }
        }

        public EraseTool EraseTool
        {
            get
            {
                if (_eraseTool == null)
                {
                    _eraseTool = new EraseTool(this);
                }

                return _eraseTool;
            }
        }

        public float CurrentBrushThicknessValue
        {
            get => _brushThickness;
            set => SetField(ref _brushThickness, value);
        }

        #endregion

        #region Viewport Scrolling and Zooming with Scollbars and Cursor Images

        /// <summary>
        /// Built in viewport pixels along the right edge, then mapped through the inverse
        /// ToolsTransform because DrawTools draws under that transform.
        /// </summary>
        SKRect VerticalScrollbarRect
        {
            get
            {
                var matrix = ToolsTransform;
                matrix = matrix.Invert();

                return matrix.MapRect(new SKRect(ViewportWidthPixels - BarThickness,
                    VerticalScrollbarPosition + BarPadding,
                    ViewportWidthPixels - BarPadding,
                    VerticalScrollbarPosition + BarHeight - BarThickness));
            }
        }

        SKRect HorizontalScrollbarRect
        {
            get
            {
                var matrix = ToolsTransform;
                matrix = matrix.Invert();

                return matrix.MapRect(new SKRect(HorizontalScrollbarPosition + BarPadding,
                    ViewportHeightPixels - BarThickness,
                    HorizontalScrollbarPosition + BarWidth - BarThickness,
                    ViewportHeightPixels - BarPadding));
            }
        }

        /// <summary>
        /// Scrolling needs more than 1 px of overflow, so at zoom 1 neither bar is active.
        /// </summary>
        bool CanScrollVertically => VirtualCanvasHeight - ViewportHeightPixels > 1;
        bool CanScrollHorizontally => VirtualCanvasWidth - ViewportWidthPixels > 1;

        float BarPadding => 2 * Dpi;

        /// <summary>
        /// Thumb length is proportional to the visible fraction. Example: viewport 1000 and virtual
        /// 2000 give 500.
        /// </summary>
        float BarWidth => Math.Max(0, ViewportWidthPixels * (ViewportWidthPixels / VirtualCanvasWidth));
        float BarHeight => Math.Max(0, ViewportHeightPixels * (ViewportHeightPixels / VirtualCanvasHeight));
        float BarThickness => 8 * Dpi;

        /// <summary>
        /// Maps the translation in [Min, Max] to a thumb offset in [0, viewport - bar]; at Max the
        /// offset is 0. The setter inverts this and pans by the difference. Example (horizontal):
        /// with Min -900, Max 100 and bar 500, TransX -400 gives an offset of 250.
        /// </summary>
        float VerticalScrollbarPosition
        {
            get => (ViewportHeightPixels - BarHeight) *
                   ((MaxYTranslation - LayerTransform.TransY) / (MaxYTranslation - MinYTranslation));
            set
            {
                var val = MaxYTranslation - (value / (ViewportHeightPixels - BarHeight)) *
                    (MaxYTranslation - MinYTranslation);
                var movement = val - LayerTransform.TransY;
                TranslateCanvas(new SKPoint(0,movement));
            }
        }

        float HorizontalScrollbarPosition
        {
            get => (ViewportWidthPixels - BarWidth) *
                   ((MaxXTranslation - LayerTransform.TransX) / (MaxXTranslation - MinXTranslation));
            set
            {
                var val = MaxXTranslation - (value / (ViewportWidthPixels - BarWidth)) *
                    (MaxXTranslation - MinXTranslation);
                var movement = val - LayerTransform.TransX;
                TranslateCanvas(new SKPoint(movement,0));
            }
        }

        /// <summary>
        /// Rectangle in tool drawing space, centered on the last pointer position.
        /// </summary>
        SKRect DragCursorRect
        {
            get
            {
                var matrix = ToolsTransform;
                matrix = matrix.Invert();
                var point = matrix.MapPoint(_currentPosition);

                return new SKRect(
                    point.X - _cursorSize.Width / 2,
                    point.Y - _cursorSize.Height / 2,
                    point.X + _cursorSize.Width / 2,
                    point.Y + _cursorSize.Height / 2);
            }
        }


        public void ActivateSelectionTool()
        {
            CurrentTool = SelectionTool;
        }

        public void ActivateFillTool()
        {
            CurrentTool = FillTool;
        }


        public void ActivateEraseTool()
        {
            CurrentTool = EraseTool;
        }

        public void SetCursorImages(IBritezaImage zoomImage, IBritezaImage panImage)
        {
            // Both images are rasterized at 100x100 and later drawn scaled into DragCursorRect.
            _zoomImage = SKImage.FromBitmap(zoomImage.ToSkBitmap(100, 100));
            _panImage = SKImage.FromBitmap(panImage.ToSkBitmap(100, 100));
        }

        void DrawTools(SKCanvas canvas)
        {
            canvas.Save();

            // move from control space to viewport space
            var transform = canvas.TotalMatrix;
            transform = transform.PreConcat(ToolsTransform);
            canvas.SetMatrix(transform);

            // The tool is drawn first, then the scrollbars, with the drag cursor on top.
            CurrentTool?.Draw(canvas);
            DrawScrollBars(canvas);
            DrawDragCursor(canvas);

            canvas.Restore();
        }

        void DrawScrollBars(SKCanvas canvas)
        {
            // Only the bars that can scroll are drawn, in the same viewport space their hit tests use.
            using (var paint = new SKPaint { Style = SKPaintStyle.Fill, Color = _borderColor, IsAntialias = true })
            {
                if (CanScrollVertically)
                {
                    var rect = VerticalScrollbarRect;
                    canvas.DrawRoundRect(rect, rect.Width / 2, rect.Width / 2, paint);
                }

                if (CanScrollHorizontally)
                {
                    var rect = HorizontalScrollbarRect;
                    canvas.DrawRoundRect(rect, rect.Height / 2, rect.Height / 2, paint);
                }
            }
        }

        void DrawDragCursor(SKCanvas canvas)
        {
            if ((_isDragging && _panImage != null) || (_isZoomingByCursorOrGesture && _zoomImage != null))
            {
                // When both flags are set, the zoom image is used.
                canvas.DrawImage(_isZoomingByCursorOrGesture ? _zoomImage : _panImage, DragCursorRect);
            }
        }

        void InvalidateDragCursor()
        {
            // Maps the cursor rectangle back into viewport pixels so it joins the same clip as
            // everything else.
            AccumulateClip(ToolsTransform.MapRect(DragCursorRect));
        }

        bool VerticalScrollbarHittest(SKPoint point)
        {
            if (CanScrollVertically)
            {
                var rect = VerticalScrollbarRect;
                var invertedScreenTransform = ToolsTransform;
                invertedScreenTransform = invertedScreenTransform.Invert();
                // The viewport-pixel point is taken into the rectangle's tool space before
                // testing.
                return rect.Contains(invertedScreenTransform.MapPoint(point));
            }

            return false;
        }

        bool HorizontalScrollbarHittest(SKPoint point)
        {
            if (CanScrollHorizontally)
            {
                var rect = HorizontalScrollbarRect;
                var invertedScreenTransform = ToolsTransform;
                invertedScreenTransform = invertedScreenTransform.Invert();
                return rect.Contains(invertedScreenTransform.MapPoint(point));
            }

            return false;
        }

        #endregion
    }
}
