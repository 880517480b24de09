/*
 * Renders a tree of atom render data onto a SkiaSharp canvas from a flat list in which each entry
 * names its parent by id. For each atom it combines the parent's matrix with the atom's own scale
 * and offset, and intersects the parent's clip with the atom's bounds. It then draws the atom's
 * shapes or images under that clip and records a child clip and matrix by atom id, so later
 * entries can inherit them. Drawing dispatches first on the render data class, then on each
 * draw-shape class, down to fill and stroke helpers. Atoms held by a non-copy move command are
 * skipped in the normal pass and drawn by DrawCommanderAtoms, which also draws a blinking
 * highlight clipped to its parent. Video atoms report their device bounds to a video player
 * service, and the main window reports its caret to a caret service.
 */
using PelteMex.Atom;
using PelteMex.Atom.Render;
using PelteMex.AppManager;
using PelteMex.Rubicon;
using PelteMex.Rubicon.AppManager;
using PelteMex.Rubicon.Drawing.AtomRenderers;
using PelteMex.Rubicon.Drawing.AtomRenderers.MainWindowRenderer;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Commands;
using PelteMex.Rubicon.Drawing.Shapes;
using PelteMex.Themes;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using Common.Base.DataTypes;
using Briteza.Atlas.Internal.DataModel;
using Briteza.Atlas.Internal.Extensions;
using Briteza.Atlas.Interfaces;
using SkiaSharp;
using RectangleF = System.Drawing.RectangleF;

namespace Briteza.Atlas.Skia
{
    /// <summary>
    /// Keeps state across calls: the recorded state of every drawn atom by id, and the state of the
    /// atom being drawn, which nested atom shapes use as their parent.
    /// </summary>
    internal class BritezaAtlasSkiaAtomRenderer
    {
        /// <summary>
        /// Selects which area GetClipRegion builds: Local is the atom's full Rect and clips the
        /// atom's own drawing, Client is its client rect or shape region and clips its children.
        /// </summary>
        private enum ClipSpace
        {
            Local,
            Client
        }

        /// <summary>
        /// Rasterises vector images for DrawImage; where null is passed instead, vector images are
        /// not drawn at all.
        /// </summary>
        private readonly IBritezaAtlasVgRender _vgRender;
        /// <summary>
        /// Divided out of the canvas transform when reporting video bounds, so at dpi 2 the
        /// reported rect is half the device size.
        /// </summary>
        private readonly float _dpi;
        private readonly IBritezaAtlasVideoPlayerService _videoPlayerService;
        private readonly IBritezaAtlasTextCaretService _textCaretService;
        private readonly IMainWindowHost _mainWindowHost;
        /// <summary>
        /// Despite the name, a map from atom id to the matrix, child clip region and visibility
        /// recorded after that atom is drawn. Entries are overwritten by id and nothing in this
        /// class removes them, so a child finds state for its parent only if that parent was drawn
        /// earlier in this call or an earlier one.
        /// </summary>
        private readonly Dictionary<string, BritezaAtlasSkiaCanvasState> _drawingStack;
        /// <summary>
        /// Root state for atoms with no parent id or no recorded parent state, and the parent state
        /// used to place the modal backdrop.
        /// </summary>
        private readonly BritezaAtlasSkiaCanvasState _initialState;

        /// <summary>
        /// Set by DrawAtom before the atom's shapes are drawn, so an AtomDrawShape among those
        /// shapes draws its nested atoms relative to the enclosing atom; null until the first
        /// DrawAtom call that updates it.
        /// </summary>
        private BritezaAtlasSkiaCanvasState _currentState;

        /// <summary>
        /// The video player and caret services may be null, since every use of them checks; the
        /// host must be a MainWindowHost by draw time or drawing throws.
        /// </summary>
        public BritezaAtlasSkiaAtomRenderer(BritezaAtlasSkiaCanvasState initialState, IBritezaAtlasVgRender vgRender, float dpi, IBritezaAtlasVideoPlayerService videoPlayerService, IBritezaAtlasTextCaretService textCaretService, IMainWindowHost mainWindowHost)
        {
            _initialState = initialState;
            _vgRender = vgRender;
            _dpi = dpi;
            _videoPlayerService = videoPlayerService;
            _textCaretService = textCaretService;
            _mainWindowHost = mainWindowHost;
            _drawingStack = new Dictionary<string, BritezaAtlasSkiaCanvasState>();
        }

        /// <summary>
        /// Public entry for the normal pass; by default atoms held by a non-copy move command are
        /// left out here so DrawCommanderAtoms can draw them instead.
        /// </summary>
        public void DrawAtoms(SKCanvas canvas, IReadOnlyList<AtomRenderData> updates, bool skipCommanderAtom = true)
        {
            DrawAtoms(canvas, _initialState, updates, skipCommanderAtom);
        }

        /// <summary>
        /// Meant to run after the normal pass, because the blink entry needs its parent's state
        /// already recorded in _drawingStack. Throws if the host or its command service is not of
        /// the concrete type expected.
        /// </summary>
        public void DrawCommanderAtoms(SKCanvas canvas)
        {
            var mainWindowHost = _mainWindowHost as MainWindowHost;
            if (mainWindowHost == null)
            {
                throw new Exception("Not the mainwindowhost we were expecting");
            }

            var atomCommander = mainWindowHost.AtomCommandService as BritezaAtlasAtomCommander;
            if (atomCommander == null)
            {
                throw new Exception("Not the atomcommanderservice we were expecting");
            }

            //////////////////////////////////////////////////////////////////////////
            //There can be multiple BritezaAtlasAtomCommanderRenderers if we are copying
            //  multiple atoms... They can overlap each other too...
            foreach (var atomCommanderRenderer in atomCommander.Renderers)
            {
                // A copy, so removing the blink entry leaves the renderer's own list intact; the
                // entries are shared references, so the visibility toggle made by
                // MaybeUpdateBlinkState is still seen through this copy.
                var list = new List<AtomRenderData>(atomCommanderRenderer.RenderDataList);

                //////////////////////////////////////////////////////////////////////////
                //The blink data is also in our list of commander render data.  But it needs to be
                //  drawn on top of the atom being operated on and properly clipped.  The blink
                //  render data is already overlayed on it so it gets the proper clip and stays
                //  on top - now we have to remove it from our list of commander renderers
                var blinkRenderData = list.FirstOrDefault(data => data.AtomId == "BlinkRenderDataId");
                // The blink phase is updated before drawing, and the entry is then removed so the
                // general pass below does not draw it under the ordinary clip.
                if (blinkRenderData != null)
                {
                    MaybeUpdateBlinkState(atomCommanderRenderer);
                    list.Remove(blinkRenderData);
                }

                //////////////////////////////////////////////////////////////////////////
                //Draw the atoms
                DrawAtoms(canvas, list, false);

                //////////////////////////////////////////////////////////////////////////
                //If we have a blink render data, draw it as well
                if (blinkRenderData != null)
                {
                    BritezaAtlasSkiaCanvasState blinkParentState;
                    // The parent state may come from the pass just drawn or from any earlier one;
                    // if no state is recorded for the parent, the blink is not drawn this frame.
                    _drawingStack.TryGetValue(blinkRenderData.ParentAtomId, out blinkParentState);
                    if (blinkParentState != null)
                    {
                        // The blink's parent must also be in this renderer's list; First throws
                        // InvalidOperationException otherwise.
                        var blinkParentRenderData = list.First(data => data.AtomId == blinkRenderData.ParentAtomId);
                        // Forcing Region makes the clip follow a button parent's background shapes
                        // instead of its client rect. This writes to the shared render data, so
                        // the setting stays for later draws of that parent.
                        blinkParentRenderData.ClipContent = ThemeClipContent.Region;
                        // The blink uses the parent's matrix and visibility, and a clip built from
                        // the parent's client space alone, without intersecting the clip of the
                        // parent's own ancestors.
                        var blinkState = new BritezaAtlasSkiaCanvasState(
                            blinkParentState.Matrix,
                            GetClipRegion(ClipSpace.Client, blinkParentRenderData, blinkParentState.Matrix),
                            blinkParentState.Visible);
                        // Commander skipping is turned off because the blink's parent may itself
                        // be an atom being moved.
                        DrawAtom(canvas, blinkState, blinkRenderData, false);
                    }
                }
            }
            //////////////////////////////////////////////////////////////////////////
        }

        /// <summary>
        /// Draws updates in list order, each under its parent's recorded state or under
        /// initialState. A child listed before its parent falls back to initialState or to stale
        /// state from an earlier call. Nested atoms pass updateCurrentState false so they do not
        /// replace the enclosing atom's _currentState.
        /// </summary>
        private void DrawAtoms(SKCanvas canvas, BritezaAtlasSkiaCanvasState initialState, IReadOnlyList<AtomRenderData> updates, bool skipCommanderAtom = true, bool updateCurrentState = true)
        {
            PageRenderData modalPageRenderData = null;
            foreach (var updateData in updates)
            {
                var matrix = initialState.Matrix;
                var clipRegion = initialState.ClipRegion;
                var visible = initialState.Visible;

                BritezaAtlasSkiaCanvasState parentState;
                if (updateData.ParentAtomId != null && _drawingStack.TryGetValue(updateData.ParentAtomId, out parentState))
                {
                    matrix = parentState.Matrix;
                    clipRegion = parentState.ClipRegion;
                    visible = parentState.Visible;
                }
                
                var parentCanvasState = new BritezaAtlasSkiaCanvasState(matrix, clipRegion, visible);
                DrawAtom(canvas, parentCanvasState, updateData, skipCommanderAtom, updateCurrentState);

                // Only one backdrop is drawn: if several pages have a backdrop color with nonzero
                // alpha, the last one in the list wins and the others get none.
                var pageRenderData = updateData as PageRenderData;
                if (pageRenderData?.ModalBackdropColor != null)
                {
                    if (pageRenderData.ModalBackdropColor.Value.A > 0)
                    {
                        modalPageRenderData = pageRenderData;
                    }
                }
            }

            //////////////////////////////////////////////////////////////////////////
            //Draw the modal backdrop page last
            if (modalPageRenderData != null)
            {
                // The page matrix is rebuilt against initialState rather than the page's parent,
                // so the backdrop is placed as though the page hung directly from the root.
                var localMatrix = SKMatrix.CreateScaleTranslation(modalPageRenderData.Scale.X,
                    modalPageRenderData.Scale.Y, modalPageRenderData.Rect.X, modalPageRenderData.Rect.Y);
                SKMatrix.Concat(ref localMatrix, initialState.Matrix, localMatrix);
                // Difference removes the page's own bounds from the root clip. For example, with a
                // root clip of 800x600 and a page at (200,150) sized 400x300, the backdrop fills
                // everything outside 200..600 by 150..450.
                var newClipRegion = IntersectClipRegion(ClipSpace.Local, modalPageRenderData, localMatrix, initialState.ClipRegion, SKRegionOperation.Difference);

                // Save and Restore keep this clip and matrix from leaking into later drawing on
                // the same canvas.
                canvas.Save();
                canvas.ClipRegion(newClipRegion);
                canvas.SetMatrix(localMatrix);
                DrawModalOverlay(canvas, modalPageRenderData);
                canvas.Restore();
            }
            //////////////////////////////////////////////////////////////////////////
        }

        /// <summary>
        /// Handles one atom: builds its matrix, clip and visibility, draws it if visible, then
        /// records state for its children. State is recorded even when the atom is invisible, so a
        /// hidden parent also hides its children.
        /// </summary>
        private void DrawAtom(SKCanvas canvas, BritezaAtlasSkiaCanvasState parentState, AtomRenderData renderData, bool skipCommanderAtom = true, bool updateCurrentState = true)
        {
            var mainWindowHost = _mainWindowHost as MainWindowHost;
            if (mainWindowHost == null)
            {
                throw new Exception("Not the mainwindowhost we were expecting");
            }

            // A skipped atom records no state, so its children find only whatever state an earlier
            // call left for that id.
            if (skipCommanderAtom && ShouldSkipDraw(renderData, mainWindowHost.AtomCommandService as BritezaAtlasAtomCommander))
            {
                return;
            }

            //////////////////////////////////////////////////////////////////////////
            //Update our state
            var localMatrix = SKMatrix.CreateScaleTranslation(renderData.Scale.X, renderData.Scale.Y, renderData.Rect.X,
                renderData.Rect.Y);
            // Concat(ref target, first, second) sets target to first × second, so the atom's own
            // offset applies before the parent's. With Rect at (5,5), scale 2 and a parent
            // translating by (10,20), the local point (1,1) maps to (7,7) and then to (17,27).
            SKMatrix.Concat(ref localMatrix, parentState.Matrix, localMatrix);
            // Clips the atom's own drawing to its full rectangle in device space, intersected with
            // the clip its parent recorded for children.
            var clipRegion = IntersectClipRegion(ClipSpace.Local, renderData, localMatrix, parentState.ClipRegion);
            // Visible only if every ancestor is visible and the atom is both Visible and not
            // Hidden.
            var visible = parentState.Visible && renderData.Visible && !renderData.Hidden;
            
            if (updateCurrentState)
            {
                // Assigned before drawing so that AtomDrawShape shapes drawn just below already
                // see this atom as their parent.
                _currentState = new BritezaAtlasSkiaCanvasState(localMatrix, clipRegion, visible);
            }
            //////////////////////////////////////////////////////////////////////////

            //////////////////////////////////////////////////////////////////////////
            //Draw the atom
            //   Clip it to what we are expecting (this clip region already factors in parent's clip regions)
            //   Scale and translate it for wherever it belongs
            canvas.Save();
            // SKCanvas.ClipRegion works in device coordinates, which is why every region is built
            // already mapped through the matrix. SetMatrix replaces the canvas matrix instead of
            // combining with it, so the recorded matrices are absolute.
            canvas.ClipRegion(clipRegion);
            canvas.SetMatrix(localMatrix);
            if (visible)
            {
                DrawAtom(canvas, renderData);
            }
            canvas.Restore();
            //////////////////////////////////////////////////////////////////////////

            //////////////////////////////////////////////////////////////////////////
            //Save off the state so our children can use it.
            //  
            //////////////////////////////////////////////////////////////////////////
            var childClipRegion = IntersectClipRegion(ClipSpace.Client, renderData, localMatrix, clipRegion);
            // Children are clipped to the intersection of this atom's clip and its client-space
            // region, so they can draw outside neither.
            _drawingStack[renderData.AtomId] = new BritezaAtlasSkiaCanvasState(localMatrix, childClipRegion, visible);
            //////////////////////////////////////////////////////////////////////////
        }

        /// <summary>
        /// Chooses the drawing for each render data type; a type with no case here draws nothing
        /// but still records state in DrawAtom.
        /// </summary>
        private void DrawAtom(SKCanvas canvas, AtomRenderData renderData)
        {
            switch (renderData)
            {
                case MainWindowRenderData data:
                    // The text caret service is updated from here on every visible draw of the
                    // main window.
                    DrawMainWindow(canvas, data, _textCaretService);
                    break;
                // Pages and buttons draw background shapes first, then the background image, then
                // grid lines on top.
                case PageRenderData data:
                    DrawShapes(canvas, data.Background);
                    DrawBackgroundImage(data.BackgroundImage, canvas, _vgRender);
                    DrawShapes(canvas, data.GridLines);
                    break;
                case ButtonRenderData data:
                    DrawShapes(canvas, data.Background);
                    DrawBackgroundImage(data.BackgroundImage, canvas, _vgRender);
                    DrawShapes(canvas, data.GridLines);
                    break;
                case GroupBoxRenderData data:
                    DrawShapes(canvas, data.HeaderBorder);
                    DrawShapes(canvas, data.HeaderText);
                    DrawShapes(canvas, data.GridLines);
                    break;
                case MessageWindowRenderData data:
                    DrawShapes(canvas, data.Background);
                    DrawShapes(canvas, data.Text);
                    DrawShapes(canvas, data.Misspellings);
                    break;
                case FreeformButtonRenderData data:
                    DrawPath(canvas, data.Points, data.Rect, data.Pen, data.Brush);
                    DrawShapes(canvas, data.GridLines);
                    break;
                case SmartSymRenderData smartSymRenderData:
                    DrawSmartSymImage(smartSymRenderData, canvas, _vgRender);
                    break;
                case LabelRenderData data:
                    DrawShapes(canvas, data.Shapes);
                    break;
                case CheckboxRenderData data:
                    DrawShapes(canvas, data.Background);
                    DrawShapes(canvas, data.Frame);
                    DrawShapes(canvas, data.Check);
                    DrawShape(canvas, data.Image);
                    break;
                case TabControlRenderData data:
                    DrawTabControl(canvas, data, _vgRender);
                    break;
                case TabRenderData data:
                    DrawShapes(canvas, data.Background);
                    DrawShapes(canvas, data.GridLines);
                    break;
                case LineRenderData data:
                    DrawShape(canvas, data.Line);
                    break;
                case VideoRenderData data:
                    DrawVideo(canvas, data, _dpi, _videoPlayerService);
                    break;
                case HotspotRenderData data:
                    DrawShape(canvas, data.RectShape);
                    break;
                case DvScrollbarRenderData data:
                    DrawShapes(canvas, data.Shapes);
                    break;
                case PlaceholderAtomRenderData data:
                    DrawShape(canvas, data.RectShape);
                    break;
            }
        }

        /// <summary>
        /// Draws the whole image scaled into destRect, because an empty source rect means no
        /// sub-rectangle.
        /// </summary>
        public static void DrawImage(IBritezaAtlasImage image, SKCanvas canvas, IBritezaAtlasVgRender vgRender, SKRect destRect, bool smooth = true, AtomImageWrap imageWrap = AtomImageWrap.Clamp)
        {
            DrawImage(image, canvas, vgRender, destRect, SKRect.Empty, smooth, imageWrap);
        }

        /// <summary>
        /// Takes a bitmap either by rasterising a vector image or from a Skia bitmap image, then
        /// draws it with the paint alpha taken from image.Opacity. In Tile mode it repeats the
        /// bitmap; otherwise it stretches the whole bitmap or sourceRect into destRect.
        /// </summary>
        public static void DrawImage(IBritezaAtlasImage image, SKCanvas canvas, IBritezaAtlasVgRender vgRender, SKRect destRect, SKRect sourceRect, bool smooth, AtomImageWrap imageWrap = AtomImageWrap.Clamp)
        {
            if (image == null)
            {
                return;
            }

            var deleteBitmap = false;
            SKBitmap bitmap = null;
            //////////////////////////////////////////////////////////////////////////
            //Could be a vector image, convert to bitmap first
            if (image.IsVector)
            {
                if (image is BritezaAtlasVectorImage vectorImage)
                {
                    // Without a vector renderer, vector images are skipped quietly.
                    if (vgRender == null)
                    {
                        return;
                    }

                    // Rasterises at the destination size in local units, cut to whole pixels, so
                    // 100.7 becomes 100. A canvas scale of 2 then enlarges this raster rather than
                    // rendering it more finely.
                    var width = (int)destRect.Width;
                    var height = (int)destRect.Height;
                    // Four bytes per pixel, matching the 32-bit platform color type used for the
                    // image info.
                    var stride = width * 4;
                    var data = vgRender.RenderPixels(vectorImage.GetImageData(), width, height, stride);

                    bitmap = new SKBitmap();
                    // The buffer is pinned so the garbage collector cannot move it while Skia
                    // reads it. The release callback unpins it when Skia lets go of the pixels,
                    // which disposing the bitmap below triggers.
                    var pData = GCHandle.Alloc(data, GCHandleType.Pinned);
                    var info = new SKImageInfo(width, height, SKImageInfo.PlatformColorType, SKAlphaType.Premul);
                    bitmap.InstallPixels(info, pData.AddrOfPinnedObject(), info.RowBytes, (addr, context) => { pData.Free(); });

                    //We allocate every time a vector image is rendered so free it when done.
                    deleteBitmap = true;
                }
            }
            //////////////////////////////////////////////////////////////////////////

            //////////////////////////////////////////////////////////////////////////
            //Check if we converted to bitmap from a vector image
            if (bitmap == null)
            {
                //If not, cast to a bitmap.
                if (image is BritezaAtlasSkiaBitmap bitmapImage)
                {
                    // An image that is neither a handled vector image nor a Skia bitmap leaves
                    // bitmap null, and nothing is drawn.
                    bitmap = bitmapImage.GetBitmap();
                }
            }
            //////////////////////////////////////////////////////////////////////////

            if (bitmap != null)
            {
                // For bitmap drawing only the paint's alpha matters, so an Opacity of 128 draws
                // the image about half transparent. Medium filtering applies only when smoothing.
                using (var paint = new SKPaint
                {
                    IsAntialias = smooth,
                    FilterQuality = smooth ? SKFilterQuality.Medium : SKFilterQuality.None,
                    Color =
                        new SKColor(0, 0, 0, (byte)image.Opacity)
                })
                {
                    if (imageWrap == AtomImageWrap.Tile)
                    {
                        // The shader tiles from the local origin, not from destRect's corner, so
                        // the tiles line up with the atom's origin and destRect only limits the
                        // painted area.
                        using (var shader = SKShader.CreateBitmap(bitmap, SKShaderTileMode.Repeat, SKShaderTileMode.Repeat))
                        {
                            paint.Shader = shader;
                            canvas.DrawRect(destRect, paint);
                            // The shader is detached from the paint before the using block
                            // disposes it.
                            paint.Shader = null;
                        }
                    }
                    else if (sourceRect.IsEmpty)
                    {
                        canvas.DrawBitmap(bitmap, destRect, paint);
                    }
                    else
                    {
                        canvas.DrawBitmap(bitmap, sourceRect, destRect, paint);
                    }
                }
            }

            //If it came from a vector, free the underlying resource.
            if (deleteBitmap)
            {
                // Only rasterised bitmaps are disposed; a bitmap from BritezaAtlasSkiaBitmap stays
                // owned by that image.
                bitmap.Dispose();
            }
        }

        /// <summary>
        /// Draws the control background, then the tab strip background, then each tab's shapes
        /// followed by its symbol image and label.
        /// </summary>
        private void DrawTabControl(SKCanvas canvas, TabControlRenderData tabControlRenderData, IBritezaAtlasVgRender vgRender)
        {
            DrawShapes(canvas, tabControlRenderData.ControlBackground);
            DrawShapes(canvas, tabControlRenderData.TabBackground);

            foreach (var shapeData in tabControlRenderData.TabShapes)
            {
                DrawShapes(canvas, shapeData.TabDrawShapes);
                var smartSymRenderData = shapeData.TabSmartSymbol;
                if (smartSymRenderData != null)
                {
                    // Moves the symbol to its place inside the tab strip; the image rect is then
                    // taken relative to that point.
                    var symbolMatrix = SKMatrix.CreateScaleTranslation(1, 1, smartSymRenderData.TabSpaceSymbolRect.X, smartSymRenderData.TabSpaceSymbolRect.Y);
                    if (smartSymRenderData.Image != null)
                    {
                        canvas.Save();
                        canvas.Concat(ref symbolMatrix);
                        DrawImage(smartSymRenderData.Image.ImageSrc, canvas, vgRender, smartSymRenderData.Image.Rect.ToSkiaRect());
                        canvas.Restore();
                    }

                    if (smartSymRenderData.LabelRenderData != null)
                    {
                        canvas.Save();
                        var labelMatrix = SKMatrix.CreateScaleTranslation(1, 1, smartSymRenderData.TabSpaceLabelRect.X, smartSymRenderData.TabSpaceLabelRect.Y);
                        // The label offset is combined with the symbol offset, so it is relative
                        // to the symbol. A symbol at (10,4) with a label at (0,20) puts the label
                        // at (10,24).
                        SKMatrix.Concat(ref labelMatrix, symbolMatrix, labelMatrix);
                        canvas.Concat(ref labelMatrix);
                        foreach (var shape in smartSymRenderData.LabelRenderData.Shapes)
                        {
                            DrawShape(canvas, shape);
                        }
                        canvas.Restore();
                    }
                }
            }
        }

        /// <summary>
        /// Draws background and preview, signals renderer readiness once, and pushes the video's
        /// device bounds to the player service on every visible draw.
        /// </summary>
        private void DrawVideo(SKCanvas canvas, VideoRenderData videoRenderData, float dpi, IBritezaAtlasVideoPlayerService videoPlayerService)
        {
            DrawShapes(canvas, videoRenderData.Background);

            //////////////////////////////////////////////////////////////////////////
            //Draw the preview image
            var videoRect = videoRenderData.VideoRect.ToSkiaRect();
            // No vector renderer is passed, so a vector preview image is not drawn; a missing
            // preview draws nothing.
            DrawImage(videoRenderData.PreviewImage?.ImageSrc, canvas, null, videoRect);
            //////////////////////////////////////////////////////////////////////////

            if (videoPlayerService == null)
            {
                return;
            }

            //////////////////////////////////////////////////////////////////////////
            // We need to know when we are ready to accept video input, we count on the
            // renderer to let us know that.  If we told the video player to play before
            // it was initialized the video player service would not know this atom and
            // would throw an exception.  So the only way to get videos to play when
            // being opened/navigated to is to call Play after being notified here
            // that the renderer is ready.
            if (videoRenderData.OnRendererReady is BritezaAtlasActionCallback<string> OnRendererReady && !OnRendererReady.WasInvoked)
            {
                // WasInvoked limits the signal to the first draw that sees this callback object,
                // and the PlayOnLoad request goes out at that same moment only.
                OnRendererReady.Invoke(videoRenderData.AtomId);

                //////////////////////////////////////////////////////////////////////////
                // We stash this off to be launched when we hear the callback. This information
                // is native to Rubicon atoms but we plan to remove it shortly in favor of
                // commands.
                if (videoRenderData.PlayOnLoad)
                {
                    videoPlayerService.Play(videoRenderData.AtomId);
                }
                //////////////////////////////////////////////////////////////////////////
            }
            //////////////////////////////////////////////////////////////////////////

            //////////////////////////////////////////////////////////////////////////
            //Update the bound of the video player service
            var matrix = SKMatrix.CreateScale(dpi, dpi);
            // The inverse of the dpi scale is a scale of 1/dpi on each axis, written back into the
            // same variable.
            matrix.TryInvert(out matrix);
            // The result is inverse × canvas total, so a point goes through the canvas transform
            // first and is divided by dpi after.
            SKMatrix.Concat(ref matrix, matrix, canvas.TotalMatrix);
            var mappedRect = matrix.MapRect(videoRect);
            videoPlayerService.UpdateBounds(videoRenderData.AtomId, mappedRect.ToAtlasRect());
            //////////////////////////////////////////////////////////////////////////
        }
        
        /// <summary>
        /// Fills the window rect with light gray, then shows or hides the text caret to match
        /// CaretRect on every draw.
        /// </summary>
        private void DrawMainWindow(SKCanvas canvas, MainWindowRenderData mainWindowRenderData, IBritezaAtlasTextCaretService textCaretService)
        {
            using (var paint = new SKPaint())
            {
                paint.Color = SKColors.LightGray;
                canvas.DrawRect(mainWindowRenderData.Rect.ToSkiaRect(), paint);
            }

            // A null CaretRect hides the caret; with no caret service both branches do nothing.
            if (mainWindowRenderData.CaretRect == null)
            {
                textCaretService?.HideTextCaret();
            }
            else
            {
                textCaretService?.ShowTextCaret(mainWindowRenderData.CaretRect.Rect.ToBritezaAtlasRect(), mainWindowRenderData.CaretRect.Fill.Color.ToBritezaAtlasColor());
            }
        }

        /// <summary>
        /// A null canvas or null shape list draws nothing; null entries are dropped by DrawShape.
        /// </summary>
        private void DrawShapes(SKCanvas canvas, IEnumerable<IDrawShape> shapes)
        {
            if (canvas == null || shapes == null)
            {
                return;
            }

            foreach (var shape in shapes)
            {
                DrawShape(canvas, shape);
            }
        }

        /// <summary>
        /// Draws one shape in the canvas's current matrix and clip, choosing the helper by shape
        /// class; unknown shape classes draw nothing.
        /// </summary>
        private void DrawShape(SKCanvas canvas, IDrawShape shape)
        {
            if (canvas == null || shape == null)
            {
                return;
            }

            switch (shape)
            {
                case RectDrawShape data:
                    DrawRect(canvas, data.Rect.ToSkiaRect(), data.Fill, data.Outline);
                    break;
                case CircleDrawShape data:
                    DrawCircle(canvas, data.Center.ToSkiaPoint(), data.Radius, data.Fill, data.Outline);
                    break;
                case EllipseDrawShape data:
                    DrawEllipse(canvas, data.Rect.ToSkiaRect(), data.Fill, data.Outline);
                    break;
                case TextDrawShape data:
                    DrawText(canvas, data.Text, data.Rect.ToSkiaRect(), data.TextColor.ToSkiaColor(), data.Font);
                    break;
                case PathDrawShape data:
                    // The SVG path text is parsed again on every draw, and the parsed path is
                    // disposed right after use.
                    using (var path = SKPath.ParseSvgPathData(data.Path))
                    {
                        DrawPath(canvas, path, data.Outline, data.Fill);
                    }
                    break;
                case LineDrawShape data:
                    DrawLine(canvas, data.Start.ToSkiaPoint(), data.End.ToSkiaPoint(), data.Pen);
                    break;
                case ArcDrawShape data:
                    DrawArc(canvas, data.Rect.ToSkiaRect(), data.StartAngle, data.SweepAngle, data.Pen, data.Brush);
                    break;
                case BezierDrawShape data:
                    DrawBezier(canvas, new[] { data.P1.ToSkiaPoint(), data.P2.ToSkiaPoint(), data.P3.ToSkiaPoint(), data.P4.ToSkiaPoint() }, data.Pen, data.Brush);
                    break;
                case ImageDrawShape data:
                    // A disabled image shape is drawn at half opacity through the enabled flag.
                    DrawImage(data.ImageSrc, canvas, _vgRender, data.Rect.ToSkiaRect(), true, AtomImageWrap.Clamp, !data.Disabled);
                    break;

                case BritezaAtlasDragSourceBlinkShape data:
                    // Exclusion with opaque white over the whole current clip inverts the colors
                    // below, since the result is 1 − destination; a pixel of (200,50,0) becomes
                    // (55,205,255).
                    DrawDragSourceBlinkShape(canvas);
                    break;

                case AtomDrawShape data:
                    // Nested atoms are drawn under the enclosing atom's state with commander
                    // skipping on, and without replacing _currentState.
                    DrawAtoms(canvas, _currentState, data.RenderData, true, false);
                    break;
            }
        }

        /// <summary>
        /// The fill covers the full rect; the outline is inset by half the pen width so the stroke
        /// ends flush with the fill's edges.
        /// </summary>
        private static void DrawRect(SKCanvas canvas, SKRect rect, Brush fillBrush, Pen outlinePen)
        {
            if (fillBrush != null)
            {
                using (var paint = new SKPaint())
                {
                    paint.SetFillPaint(rect, fillBrush.Color.ToSkiaColor(), fillBrush.Gradient, fillBrush.GradientColor.ToSkiaColor());
                    canvas.DrawRect(rect, paint);
                }
            }

            if (outlinePen != null)
            {
                using (var paint = new SKPaint())
                {
                    paint.SetStrokePaint(outlinePen.Width, outlinePen.Color.ToSkiaColor(), outlinePen.LineStyle);
                    // With rect 0..100 and pen width 4, the stroke is centered on 2..98, so its
                    // outer edge lands exactly on 0..100.
                    var borderRect = GetAdjustedBorderRect(rect, outlinePen.Width);
                    canvas.DrawRect(borderRect, paint);
                }
            }
        }

        private static void DrawCircle(SKCanvas canvas, SKPoint center, float radius, Brush fillBrush, Pen outlinePen)
        {
            if (fillBrush != null)
            {
                using (var paint = new SKPaint())
                {
                    // The gradient spans the circle's bounding square.
                    var boundingRect = new SKRect(center.X - radius, center.Y - radius, center.X + radius, center.Y + radius);
                    paint.SetFillPaint(boundingRect, fillBrush.Color.ToSkiaColor(), fillBrush.Gradient, fillBrush.GradientColor.ToSkiaColor());
                    canvas.DrawCircle(center, radius, paint);
                }
            }

            if (outlinePen != null)
            {
                using (var paint = new SKPaint())
                {
                    paint.SetStrokePaint(outlinePen.Width, outlinePen.Color.ToSkiaColor(), outlinePen.LineStyle);
                    // The circle outline is not inset, so the stroke reaches half the pen width
                    // beyond the radius.
                    canvas.DrawCircle(center, radius, paint);
                }
            }
        }

        private static void DrawEllipse(SKCanvas canvas, SKRect boundingRect, Brush fillBrush, Pen outlinePen)
        {
            if (fillBrush != null)
            {
                using (var paint = new SKPaint())
                {
                    paint.SetFillPaint(boundingRect, fillBrush.Color.ToSkiaColor(), fillBrush.Gradient, fillBrush.GradientColor.ToSkiaColor());
                    canvas.DrawOval(boundingRect, paint);
                }
            }

            if (outlinePen != null)
            {
                using (var paint = new SKPaint())
                {
                    paint.SetStrokePaint(outlinePen.Width, outlinePen.Color.ToSkiaColor(), outlinePen.LineStyle);
                    // Same half-width inset as DrawRect, so the oval's stroke stays inside the
                    // bounding rect.
                    var borderRect = GetAdjustedBorderRect(boundingRect, outlinePen.Width);
                    canvas.DrawOval(borderRect, paint);
                }
            }
        }

        private static void DrawArc(SKCanvas canvas, SKRect rect, float startAngle, float sweepAngle, Pen linePen, Brush backgroundBrush)
        {
            using (var path = new SKPath())
            {
                // AddArc leaves the path open; filling still treats it as closed, so a brush fills
                // the chord segment rather than a pie slice.
                path.AddArc(rect, startAngle, sweepAngle);
                DrawPath(canvas, path, linePen, backgroundBrush);
            }
        }

        private static void DrawLine(SKCanvas canvas, SKPoint start, SKPoint end, Pen linePen)
        {
            using (var paint = new SKPaint())
            {
                // Requires a pen, since it reads the pen's width and color with no null check.
                paint.SetStrokePaint(linePen.Width, linePen.Color.ToSkiaColor(), linePen.LineStyle);
                // Each end is pulled inward by half the pen width, so the stroke stays within the
                // original endpoints.
                GetAdjustedLinePoints(ref start, ref end, linePen.Width);
                canvas.DrawLine(start, end, paint);
            }
        }

        private static void DrawText(SKCanvas canvas, string text, SKRect rect, SKColor color, AtomFont font)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            using (var paint = font.ToSkiaFontPaint(BritezaAtlasFontService.Instance, color))
            {
                paint.GetFontMetrics(out var metrics);
                // Skia's ascent is negative, so the baseline sits below the rect top: with top 10
                // and ascent −12 the baseline is 22. Only the rect's left and top are used, so
                // there is no wrapping or clipping to the rect.
                canvas.DrawText(text, rect.Left, rect.Top - metrics.Ascent, paint);
                // Receives the rect's top, not the baseline, as its y position.
                MaybeUnderlineOrStrikethroughText(canvas, text, rect.Left, rect.Top, paint, font);
            }
        }

        /// <summary>
        /// Builds a closed polygon from the freeform points in the atom's local space and shrinks
        /// it so the outline fits inside the atom.
        /// </summary>
        private static void DrawPath(SKCanvas canvas, List<AtomPoint> points, AtomRect renderDataRect, Pen outlinePen, Brush backgroundBrush)
        {
            using (var path = new SKPath())
            {
                SKPoint[] pathPoints = new SKPoint[points.Count];
                for (var i = 0; i < points.Count; ++i)
                {
                    pathPoints[i] = new SKPoint(points[i].X, points[i].Y);
                }

                path.AddPoly(pathPoints, true);

                if (outlinePen != null)
                {
                    var rect = renderDataRect;
                    // With width 100 and pen 4, scaleX is 100/104 ≈ 0.96 and the offset is 2, so x
                    // = 0 maps to 2 and x = 100 maps to about 98.15.
                    var scaleX = rect.Width / (rect.Width + outlinePen.Width);
                    var scaleY = rect.Height / (rect.Height + outlinePen.Width);

                    //////////////////////////////////////////////////////////////////////////
                    //Scale down so the outline is visible.
                    var matrix =
                        SKMatrix.CreateScaleTranslation(scaleX, scaleY, outlinePen.Width / 2, outlinePen.Width / 2);
                    path.Transform(matrix);
                    //////////////////////////////////////////////////////////////////////////
                }

                DrawPath(canvas, path, outlinePen, backgroundBrush);
            }
        }

        /// <summary>
        /// Fills first and strokes second, so the outline always sits on top; a fill gradient spans
        /// the path's bounds.
        /// </summary>
        private static void DrawPath(SKCanvas canvas, SKPath path, Pen outlinePen, Brush backgroundBrush)
        {
            if (path == null)
            {
                return;
            }

            if (backgroundBrush != null)
            {
                using (var paint = new SKPaint())
                {
                    paint.SetFillPaint(path.Bounds, backgroundBrush.Color.ToSkiaColor(), backgroundBrush.Gradient,
                        backgroundBrush.GradientColor.ToSkiaColor());
                    canvas.DrawPath(path, paint);
                }
            }

            if (outlinePen != null)
            {
                using (var paint = new SKPaint())
                {
                    paint.SetStrokePaint(outlinePen.Width, outlinePen.Color.ToSkiaColor(), outlinePen.LineStyle);
                    canvas.DrawPath(path, paint);
                }
            }
        }

        /// <summary>
        /// Draws one cubic curve from the first point to the fourth, with the middle two as control
        /// points; fewer than four points draws nothing.
        /// </summary>
        private static void DrawBezier(SKCanvas canvas, IReadOnlyList<SKPoint> points, Pen outlinePen, Brush backgroundBrush)
        {
            if (points == null || points.Count < 4)
            {
                return;
            }

            using (var path = new SKPath())
            {
                path.MoveTo(points[0]);
                path.CubicTo(points[1], points[2], points[3]);
                DrawPath(canvas, path, outlinePen, backgroundBrush);
            }
        }

        /// <summary>
        /// Draws the symbol's image at its rect, at half opacity when the symbol is not Enabled.
        /// </summary>
        private static void DrawSmartSymImage(SmartSymRenderData smartSymRenderData, SKCanvas canvas, IBritezaAtlasVgRender vgRender)
        {
            var image = smartSymRenderData?.Image?.ImageSrc;
            if (image == null)
            {
                return;
            }

            //////////////////////////////////////////////////////////////////////////
            //Having to use the vector image renderer for now on the .Net side.
            //  We need to refactor the service so we don't have UI level things in
            //  in the service renderer.
            DrawImage(image, canvas, vgRender, smartSymRenderData.Image.Rect.ToSkiaRect(), true, AtomImageWrap.Clamp, smartSymRenderData.Enabled);
            //////////////////////////////////////////////////////////////////////////
        }

        /// <summary>
        /// Unwraps the native atlas image and sets its Opacity on every call. Because that object
        /// may be shared, the value stays on it until the next draw sets it again.
        /// </summary>
        private static void DrawImage(IImage image, SKCanvas canvas, IBritezaAtlasVgRender vgRender, SKRect destRect, bool smooth = true, AtomImageWrap imageWrap = AtomImageWrap.Clamp, bool enabled = true)
        {
            if(image == null || !image.IsValid || !(image.GetNativeImage() is IBritezaAtlasImage atlasImage))
            {
                return;
            }

            // Enabled draws fully opaque (255); disabled uses 128, about half transparent.
            atlasImage.Opacity = enabled ? (byte)255 : (byte)128;
            DrawImage(atlasImage, canvas, vgRender, destRect, smooth, imageWrap);
        }

        private static void DrawBackgroundImage(AtomBackgroundImageRenderData backgroundImageRenderData, SKCanvas canvas, IBritezaAtlasVgRender vgRender)
        {
            if (backgroundImageRenderData == null)
            {
                return;
            }

            //////////////////////////////////////////////////////////////////////////
            //Modfy some drawing options based on background image type
            var rect = new AtomRectF((RectangleF)backgroundImageRenderData.Rect);
            // Only the size is scaled and the origin stays put: a 200x100 rect with scales 0.5 and
            // 2 becomes 100x200 from the same corner.
            rect.Width *= backgroundImageRenderData.ImageScaleX;
            rect.Height *= backgroundImageRenderData.ImageScaleY;
            // The wrap mode comes from the data, so Tile repeats the image across the scaled rect.
            DrawImage(backgroundImageRenderData.ImageSrc, canvas, vgRender, rect.ToSkiaRect(), true, backgroundImageRenderData.WrapMode);
            //////////////////////////////////////////////////////////////////////////
        }

        /// <summary>
        /// Inverts everything under the current clip; drawn in the blink's visible phase only.
        /// </summary>
        private static void DrawDragSourceBlinkShape(SKCanvas canvas)
        {
            using (var paint = new SKPaint())
            {
                paint.BlendMode = SKBlendMode.Exclusion;
                paint.Color = new SKColor(255, 255, 255, 255);
                canvas.DrawPaint(paint);
            }
        }

        private static void DrawModalOverlay(SKCanvas canvas, PageRenderData pageRenderData)
        {
            using (var paint = new SKPaint())
            {
                // With no gradient the bounds are not needed, so an empty rect is passed;
                // DrawPaint then fills the entire current clip with the backdrop color.
                paint.SetFillPaint(SKRect.Empty, pageRenderData.ModalBackdropColor.ToSkiaColor(), ThemeGradient.None, SKColor.Empty);
                canvas.DrawPaint(paint);
            }
        }

        private static void MaybeUnderlineOrStrikethroughText(SKCanvas canvas, string text, float x, float y, SKPaint paint, AtomFont font)
        {
            // Whitespace-only text gets no decoration lines, matching the empty check in DrawText,
            // which does not cover whitespace.
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }

            // The measured width sets the length of the underline and strikethrough lines.
            var textWidth = paint.MeasureText(text); //https://developer.xamarin.com/api/member/SkiaSharp.SKPaint.MeasureText/p/SkiaSharp.SKStringMeasuringOptions/p/System.String/

            if (font.Style.HasFlag(AtomFontStyle.Underline))
            {
                canvas.DrawTextUnderline(x, y, textWidth, paint);
            }

            if (font.Style.HasFlag(AtomFontStyle.Strikethrough))
            {
                canvas.DrawTextStrikethrough(x, y, textWidth, paint);
            }
        }

        /// <summary>
        /// Pulls both endpoints inward by half the line width, on each axis where they differ.
        /// </summary>
        private static void GetAdjustedLinePoints(ref SKPoint pt1, ref SKPoint pt2, float lineWidth)
        {
            var halfLineWidth = lineWidth / 2.0f;
            // An axis is adjusted only when the endpoints differ on it. (0,0)–(0,50) at width 2
            // becomes (0,1)–(0,49), and the diagonal (0,0)–(10,10) becomes (1,1)–(9,9).
            if (Math.Abs(pt1.X - pt2.X) > float.Epsilon)
            {
                //////////////////////////////////////////////////////////////////////////
                //Avoid bleeding
                if (pt1.X < pt2.X)
                {
                    pt1.X += halfLineWidth;
                    pt2.X -= halfLineWidth;
                }
                else
                {
                    pt1.X -= halfLineWidth;
                    pt2.X += halfLineWidth;
                }
                //////////////////////////////////////////////////////////////////////////
            }

            if (Math.Abs(pt1.Y - pt2.Y) > float.Epsilon)
            {
                //////////////////////////////////////////////////////////////////////////
                //Avoid bleeding
                if (pt1.Y < pt2.Y)
                {
                    pt1.Y += halfLineWidth;
                    pt2.Y -= halfLineWidth;
                }
                else
                {
                    pt1.Y -= halfLineWidth;
                    pt2.Y += halfLineWidth;
                }
                //////////////////////////////////////////////////////////////////////////
            }
        }

        /// <summary>
        ///     Need to adjust border rect based on border width to 'shrink' it a little
        ///     Otherwise the edges of our border will shrink
        /// </summary>
        private static SKRect GetAdjustedBorderRect(SKRect sourceRect, float borderWidth)
        {
            // Moves each edge inward by half the border width, so a width-4 border on 0..100
            // yields 2..98.
            var inset = borderWidth / 2.0f;
            return new SKRect(sourceRect.Left + inset, sourceRect.Top + inset,
                sourceRect.Right - inset, sourceRect.Bottom - inset);
        }

        /// <summary>
        ///     In Atlas/Skia land, the clip context for drawing children atoms can be vastly different
        ///     based on a parent atom's clip content.  ClipForeground ~= ClientRect, ClipBackground ~= Rect,
        ///     ClipRegion ~= Shape.  Further, ClipRegion can be even more specific by clipping individual
        ///     contents within an atom OR it can expand the parent clip region to add more shape adding room
        ///     for atoms to clip to it...
        /// </summary>
        private static SKRegion GetClipRegion(ClipSpace clipSpace, AtomRenderData renderData, SKMatrix renderDataLocalMatrix)
        {
            // Starts empty. A region-clipped button with no background shapes therefore keeps an
            // empty region and clips its children away entirely.
            var newRegion = new SKRegion();

            //////////////////////////////////////////////////////////////////////////
            //Overlay the clip content on top of the current region
            if (clipSpace == ClipSpace.Local)
            {
                // The rect starts at (0,0) with the atom's size because the matrix already carries
                // Rect.X and Rect.Y; the result is an integer device rect.
                newRegion.SetRect(renderDataLocalMatrix.MapRectI(new SKRect(0, 0, renderData.Rect.Width, renderData.Rect.Height)));
            }
            else
            {
                // Freeform buttons always clip children to their polygon, whatever ClipContent
                // says.
                if (renderData is FreeformButtonRenderData freeFormData)
                {
                    //Since ClientRect is implemented differently for freeform buttons
                    //  we need to make it an SKPath via the points
                    SKPoint[] points = new SKPoint[freeFormData.Points.Count];
                    for (var i = 0; i < freeFormData.Points.Count; ++i)
                    {
                        points[i] = new SKPoint(freeFormData.Points[i].X, freeFormData.Points[i].Y);
                    }
                    using (var path = new SKPath())
                    {
                        path.AddPoly(points);
                        // The points are in the atom's local space and are mapped to device space
                        // before the region is built.
                        path.Transform(renderDataLocalMatrix);
                        newRegion.SetPath(path);
                    }
                }
                else
                {
                    // Region clipping uses the background shapes only for buttons; any other type
                    // falls back to its client rect.
                    if (renderData.ClipContent == ThemeClipContent.Region)
                    {
                        //////////////////////////////////////////////////////////////////////////
                        //If clipping to the shape, we need to loop through all the draw shapes in the background
                        if (renderData is ButtonRenderData buttonRenderData)
                        {
                            //////////////////////////////////////////////////////////////////////////
                            //Currently only handling the Circle (jump, Speak, back, home), Ellipse (BritezaButtonWord),
                            //  and Path (arrow, arrow shaft) draw shapes which are used to define the clipping points
                            foreach (var dataShape in buttonRenderData.Background)
                            {
                                // Circle, ellipse and path backgrounds are unioned, so the clip
                                // covers all of them together.
                                switch (dataShape)
                                {
                                    case CircleDrawShape circleShape:
                                        using (var circlePath = new SKPath())
                                        {
                                            circlePath.AddCircle(circleShape.Center.X, circleShape.Center.Y,
                                                circleShape.Radius);
                                            MapAndUnionPathWithRegion(ref newRegion, circlePath, renderDataLocalMatrix);
                                        }
                                        break;

                                    case EllipseDrawShape ellipseShape:
                                        using (var ellipsePath = new SKPath())
                                        {
                                            ellipsePath.AddOval(ellipseShape.Rect.ToSkiaRect());
                                            MapAndUnionPathWithRegion(ref newRegion, ellipsePath, renderDataLocalMatrix);
                                        }
                                        break;

                                    case PathDrawShape pathShape:
                                        using (var path = new SKPath())
                                        {
                                            using (var mapPath = SKPath.ParseSvgPathData(pathShape.Path))
                                            {
                                                path.AddPath(mapPath);
                                            }
                                            MapAndUnionPathWithRegion(ref newRegion, path, renderDataLocalMatrix);
                                        }
                                        break;

                                    // SetRect replaces everything unioned so far with the client
                                    // rect; known shapes that come later in the list are still
                                    // unioned on top of it.
                                    default:
                                        //If we don't know what this shape is, assume it is within the rect
                                        //  that contains the shape as its parent's area
                                        newRegion.SetRect(renderDataLocalMatrix.MapRectI(renderData.ClientRect));
                                        break;
                                }
                            }
                            //////////////////////////////////////////////////////////////////////////
                        }
                        else
                        {
                            newRegion.SetRect(renderDataLocalMatrix.MapRectI(renderData.ClientRect));
                        }
                        //////////////////////////////////////////////////////////////////////////
                    }
                    else
                    {
                        //////////////////////////////////////////////////////////////////////////
                        //If we aren't clipping to the region, clip to client rect
                        newRegion.SetRect(renderDataLocalMatrix.MapRectI(renderData.ClientRect));
                        //////////////////////////////////////////////////////////////////////////
                    }
                }

            }
            //////////////////////////////////////////////////////////////////////////

            return newRegion;
        }

        /// <summary>
        ///     Helper to map points to work with a transform and intersect them with the current region
        /// </summary>
        private static SKRegion IntersectClipRegion(ClipSpace clipSpace, AtomRenderData renderData, SKMatrix renderDataLocalMatrix, SKRegion currentClip, SKRegionOperation op = SKRegionOperation.Intersect)
        {
            // Works on a copy so the caller's region, such as a parent's recorded clip, is left
            // unchanged.
            var region = new SKRegion(currentClip);
            // Intersect by default; the modal backdrop passes Difference to cut the page out of
            // the clip instead.
            region.Op(GetClipRegion(clipSpace, renderData, renderDataLocalMatrix), op);
            return region;
        }

        /// <summary>
        /// Transforms the caller's path in place, then unions its device-space region into the
        /// given region.
        /// </summary>
        private static void MapAndUnionPathWithRegion(ref SKRegion region, SKPath path, SKMatrix matrix)
        {
            //////////////////////////////////////////////////////////////////////////
            //Map our path to the current translation & scale
            path.Transform(matrix);

            //////////////////////////////////////////////////////////////////////////
            //Setup a region from our path
            var pathRegion = new SKRegion();
            pathRegion.SetPath(path);

            //////////////////////////////////////////////////////////////////////////
            //Union the two regions together
            region.Op(pathRegion, SKRegionOperation.Union);
        }

        /// <summary>
        /// Returns true for atoms listed by a move renderer that is not a copy, so they are drawn
        /// only by DrawCommanderAtoms; a copy leaves the original drawn where it is. The commander
        /// passed in must not be null.
        /// </summary>
        private static bool ShouldSkipDraw(AtomRenderData renderData, BritezaAtlasAtomCommander britezaAtlasAtomCommander)
        {
            //Need to skip running commander moves to the actual drawing list
            foreach (var atomCommanderRenderer in britezaAtlasAtomCommander.Renderers)
            {
                var moveRenderer = atomCommanderRenderer as BritezaAtlasMoveAtomCommanderRenderer;
                if (moveRenderer != null)
                {
                    if (!moveRenderer.IsCopy)
                    {
                        if (moveRenderer.RenderDataList.Any(moveAtomRenderData => moveAtomRenderData.AtomId == renderData.AtomId))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Toggles the blink entry of a move renderer in the Normal state once at least 600 ms have
        /// passed since the last toggle.
        /// </summary>
        private static void MaybeUpdateBlinkState(BritezaAtlasAtomCommanderRenderer atomCommanderRenderer)
        {
            var moveCommanderRenderer = atomCommanderRenderer as BritezaAtlasMoveAtomCommanderRenderer;
            if (moveCommanderRenderer == null)
            {
                return;
            }

            //////////////////////////////////////////////////////////////////////////
            //Should probably pass in time to the renderer, but for now... This is .6
            //  seconds per on/off
            if (moveCommanderRenderer.MoveState == AtomMoveState.Normal &&
                Environment.TickCount - moveCommanderRenderer.LastBlinkTick > 600)
            {
                foreach (var atomData in moveCommanderRenderer.RenderDataList)
                {
                    if (atomData.AtomId == "BlinkRenderDataId")
                    {
                        // Toggled on the shared render data and timed only when this runs, so each
                        // phase lasts at least 600 ms and longer when frames are sparse: with a
                        // frame every 250 ms, the toggle lands at 750 ms.
                        atomData.Visible = !atomData.Visible;
                        moveCommanderRenderer.LastBlinkTick = Environment.TickCount;
                        break;
                    }
                }
            }
            //////////////////////////////////////////////////////////////////////////
        }
    }
}
