using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.IO;
using PelteMex.AppManager;
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Rubicon.AppManager;
using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using SkiaSharp;
using Briteza.Atlas.Interfaces;
using Briteza.Atlas.Internal.DataModel;
using Briteza.Atlas.Internal.Extensions;
using Briteza.Atlas.Types;

namespace Briteza.Atlas.Skia
{
    /// <summary>
    /// Renders the atom tree with SkiaSharp, then accessibility highlights on top; also measures
    /// text and produces scaled bitmaps.
    /// </summary>
    public class BritezaAtlasSkiaRenderer : IBritezaAtlasRenderer
    {
        public BritezaAtlasSkiaRenderer(IBritezaAtlasVgRender vgRender)
        {
            VgRender = vgRender;
        }

        #region IBritezaAtlasRenderer Implementation

        public IBritezaAtlasVgRender VgRender { get; }

        public BritezaAtlasTextMeasurement MeasureText(string text, AtomFont font)
        {
            SKPaint paint = SkiaExtensions.ToSkiaFontPaint(font, BritezaAtlasFontService.Instance, SKColor.Empty);
            paint.GetFontMetrics(out SKFontMetrics metrics);
            float textWidth = paint.MeasureText(text);
            // Skia ascent is negative (above the baseline), so line height is descent minus
            // ascent: ascent -12 and descent 3 give 15.
            return new BritezaAtlasTextMeasurement(-metrics.Ascent + metrics.Descent, textWidth, metrics.Ascent, metrics.Descent);
        }

        public void Draw(IBritezaAtlasDC dc, IMainWindowHost mainWindowHost, List<BritezaAtlasAccessibilityItem> screenModel, IBritezaAtlasVideoPlayerService videoPlayerService, IBritezaAtlasTextCaretService textCaretService)
        {
            if (!(dc is BritezaAtlasSkiaDC castDC))
            {
                throw new Exception("The DC does not match what was expected");
            }

            if (castDC.Canvas is not { } canvas)
            {
                throw new Exception("Canvas object cannot be null");
            }

            // With no host there is nothing to render, so the canvas is just cleared to light
            // gray.
            if (mainWindowHost == null)
            {
                canvas.Clear(SKColors.LightGray);
                return;
            }

            if (mainWindowHost is not MainWindowHost castMainWindowHost)
            {
                throw new Exception("Not the mainwindowhost we were expecting");
            }

            Rectangle invalidatedRect = mainWindowHost.GetInvalidateRect();
            // Nothing was invalidated, so the canvas is left untouched.
            if (invalidatedRect.IsEmpty)
            {
                return;
            }

            // request updates from the host
            List<AtomRenderData> renderData = castMainWindowHost.Update(false);
            if (renderData == null || renderData.Count == 0)
            {
                return;
            }

            // Maps atom units to device pixels: at DPI 2, a 100x50 rect becomes 200x100.
            SKMatrix matrix = SKMatrix.CreateScale(castDC.Dpi, castDC.Dpi);

            // create default clip region based on host
            SKRegion clip = new SKRegion();
            // InvalidateAll marks a full redraw, so the clip covers the whole window rather than
            // one rect.
            clip.SetRect(matrix.MapRectI(invalidatedRect != AtomDC.InvalidateAll ? invalidatedRect : mainWindowHost.MainWindow.BoundingBox));

            var initialState = new BritezaAtlasSkiaCanvasState(
                matrix,
                clip
            );

            // Paired with Restore below so transforms and clips set while drawing do not leak to
            // the caller's canvas.
            canvas.Save();

            var atomRenderer = new BritezaAtlasSkiaAtomRenderer(initialState, VgRender, castDC.Dpi, videoPlayerService, textCaretService, mainWindowHost);
            // Order matters: atoms, then the commander atoms from their last data, then
            // highlights, so highlights end up on top.
            atomRenderer.DrawAtoms(canvas, renderData, true);
            // commander is not updating every frame - it needs to be redrawn from the last available data
            atomRenderer.DrawCommanderAtoms(canvas);

            // draw accessibility highlights on top of everything
            DrawAccessHighlights(canvas, initialState, screenModel, mainWindowHost, videoPlayerService);

            canvas.Restore();
        }

        public byte[] GetScreenshot(IMainWindowHost mainWindowHost, float dpi)
        {
            MainWindow mainWindow = mainWindowHost?.MainWindow;
            if (mainWindow == null)
            {
                return null;
            }

            // A host of any other type casts to null, and BitmapFromAtom then returns null.
            SKBitmap bitmap = BitmapFromAtom(mainWindow, mainWindowHost as BritezaAtlasMainWindowHost, dpi, null);
            if (bitmap == null)
            {
                return null;
            }

            using (MemoryStream memoryStream = new MemoryStream())
            using (SKManagedWStream squirrelyStream = new SKManagedWStream(memoryStream))
            {
                bitmap.Encode(squirrelyStream, SKEncodedImageFormat.Jpeg, 8);
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Scales fromImage to width x height. Returns a new image the caller disposes, or null for
        /// no source or empty size.
        /// </summary>
        public IBritezaAtlasImage RenderBitmap(IBritezaAtlasImage fromImage, int width, int height, ImgSizeFlags flags, object backgroundFill)
        {
            if (fromImage == null)
            {
                return null;
            }

            // Both sizes non-positive keep the source size. One non-positive is derived from the
            // aspect ratio: a 200x100 source with height 50 gives width 100.
            if (width <= 0 && height <= 0)
            {
                width = fromImage.Width;
                height = fromImage.Height;
            }
            else if (width <= 0)
            {
                width = (int)((float)(height * fromImage.Width) / fromImage.Height);
            }
            else if (height <= 0)
            {
                height = (int)((float)(width * fromImage.Height) / fromImage.Width);
            }

            // Kept for the retry without supersampling in the catch block.
            int originalWidth = width;
            int originalHeight = height;

            bool maintainAspect = flags.HasFlag(ImgSizeFlags.MaintainAspect);
            // Justify takes effect only together with MaintainAspect.
            bool centerJustified = flags.HasFlag(ImgSizeFlags.Justify) && maintainAspect;

            bool useSuperSampling = flags.HasFlag(ImgSizeFlags.SuperSampleHigh) || flags.HasFlag(ImgSizeFlags.SuperSampleLow);
            // Only vector images take the two-pass supersampling path; raster images already get
            // smoothed by scaling.
            bool antiAliasPassed = !fromImage.IsVector;

            int superSampleLevel = 2;
            if (flags.HasFlag(ImgSizeFlags.SuperSampleHigh))
            {
                superSampleLevel = 3;
            }

            //Downsampled.  No need to anti-alias image when it's already done so as a result of scaling it.
            if (!antiAliasPassed && superSampleLevel == 1)
            {
                useSuperSampling = false;
            }

            HorizontalJust horizAlign = centerJustified ? HorizontalJust.Center : HorizontalJust.Left;
            VerticalJust vertAlign = centerJustified ? VerticalJust.Top : VerticalJust.Center;

            int addedPadding = 0;

            // Vector supersampling renders at level times the size, with level pixels of padding
            // on every side. A 100x50 target at High (3) draws into 306x156.
            if (!antiAliasPassed && useSuperSampling && superSampleLevel > 1)
            {
                addedPadding = superSampleLevel;
                width *= superSampleLevel;
                height *= superSampleLevel;
            }

            var sourceRect = new SKRect(0, 0, fromImage.Width, fromImage.Height);
            var destRect = (maintainAspect ? (AtomRectF)PelteMex.Core.Common.AspectRect(fromImage.Width, fromImage.Height, width, height, horizAlign, vertAlign, true) : new AtomRectF(0, 0, width, height)).ToSkiaRect();
            // When centered, the output shrinks to the fitted rect, leaving no empty margins.
            if (centerJustified)
            {
                width = (int)destRect.Width;
                height = (int)destRect.Height;
            }

            if (width <= 0 || height <= 0)
            {
                return null;
            }

            try
            {
                SKImageInfo imageInfo = new SKImageInfo(width + 2 * addedPadding, height + 2 * addedPadding, SKImageInfo.PlatformColorType, SKAlphaType.Premul);
                SKBitmap skBitmap = new SKBitmap(imageInfo);

                BritezaAtlasSkiaBitmap bitmap;
                SKCanvas canvas;
                bool usingFirstPassBitmap = false;

                // First pass: draw the vector image large, offset by the padding. That bitmap then
                // becomes a raster source, drawn down to the target size.
                if (useSuperSampling && !antiAliasPassed)
                {
                    destRect.Left += addedPadding;
                    destRect.Top += addedPadding;

                    using (SKCanvas drawImageCanvas = new SKCanvas(skBitmap))
                    {
                        drawImageCanvas.Clear();
                        BritezaAtlasSkiaAtomRenderer.DrawImage(fromImage, drawImageCanvas, VgRender, destRect, false);
                    }

                    // now we don't care about the original image, we need just the bitmap
                    sourceRect = new SKRect(addedPadding, addedPadding, addedPadding + width, addedPadding + height);
                    width /= superSampleLevel;
                    height /= superSampleLevel;
                    destRect = new SKRect(0, 0, width, height);

                    // The temporary first-pass bitmap replaces fromImage and is disposed after the
                    // second pass.
                    fromImage = new BritezaAtlasSkiaBitmap(skBitmap);
                    antiAliasPassed = true;
                    usingFirstPassBitmap = true;

                    // set up the next image capture
                    bitmap = new BritezaAtlasSkiaBitmap(new SKBitmap(width, height, SKImageInfo.PlatformColorType, SKAlphaType.Premul));
                    canvas = new SKCanvas(bitmap.GetBitmap());
                }
                else
                {
                    bitmap = new BritezaAtlasSkiaBitmap(skBitmap);
                    canvas = new SKCanvas(skBitmap);
                }

                using (canvas)
                {
                    canvas.Clear();

                    // Raster sources are drawn with an explicit source rect, which lets the
                    // first-pass padding be cropped off.
                    if (antiAliasPassed)
                    {
                        BritezaAtlasSkiaAtomRenderer.DrawImage(fromImage, canvas, VgRender, destRect, sourceRect, useSuperSampling);
                    }
                    else
                    {
                        BritezaAtlasSkiaAtomRenderer.DrawImage(fromImage, canvas, VgRender, destRect, useSuperSampling);
                    }
                }

                if (usingFirstPassBitmap)
                {
                    fromImage.Dispose();
                }
                return bitmap;
            }
            catch
            {
                // On any failure, a supersampled render is retried once without either supersample
                // flag; a plain render returns null.
                return useSuperSampling ? RenderBitmap(fromImage, originalWidth, originalHeight, flags & ~ImgSizeFlags.SuperSampleHigh & ~ImgSizeFlags.SuperSampleLow, backgroundFill) : null;
            }
        }
        #endregion

        #region Accessibility Highlights
        /// <summary>
        /// Highlights use window coordinates under the frame's clip and DPI matrix; SetMatrix
        /// replaces any transform left by atom drawing.
        /// </summary>
        private void DrawAccessHighlights(SKCanvas canvas, BritezaAtlasSkiaCanvasState initialState, List<BritezaAtlasAccessibilityItem> screenModel, IMainWindowHost host, IBritezaAtlasVideoPlayerService videoPlayerService)
        {
            if (screenModel == null || screenModel.Count == 0)
            {
                return;
            }

            canvas.Save();
            canvas.ClipRegion(initialState.ClipRegion, SKClipOperation.Intersect);
            canvas.SetMatrix(initialState.Matrix);

            foreach (BritezaAtlasAccessibilityItem item in screenModel)
            {
                if (item.HighlightInfo.State == BritezaAtlasAccessHighlightState.None)
                {
                    continue;
                }

                // Cancel-drag items draw a fixed icon and ignore the highlight type.
                if (item is BritezaAtlasCancelDragAccessibilityItem cancelDragItem)
                {
                    DrawCancelDragItem(canvas, cancelDragItem);
                    continue;
                }

                DrawAccessHighlight(canvas, item, host, videoPlayerService);
            }
            canvas.Restore();
        }

        private void DrawAccessHighlight(SKCanvas canvas, BritezaAtlasAccessibilityItem item, IMainWindowHost host, IBritezaAtlasVideoPlayerService videoPlayerService)
        {
            if (host is not BritezaAtlasMainWindowHost castHost)
            {
                throw new Exception("Not the mainwindowhost we were expecting");
            }

            Atom atom = item.Tag as Atom;

            bool doZoom = item.DoZoom;

            // When zooming, the path is placed at the origin because it is drawn onto the atom's
            // own bitmap, not the window.
            SKPath path = GetAccessHighlightPath(atom, item.Bounds, doZoom);

            if (path == null || path.IsEmpty)
            {
                return;
            }

            if (doZoom && atom != null)
            {
                SKMatrix matrix = canvas.TotalMatrix;

                // zoom on the item by rendering and scaling it
                using SKBitmap pic = BitmapFromAtom(atom, castHost, matrix.ScaleX, videoPlayerService, (bitmapCanvas) =>
                {
                    DrawAccessHighlight(bitmapCanvas, path, item.HighlightInfo, atom);
                });

                if (pic == null)
                {
                    return;
                }

                canvas.Save();

                // The on-screen rect the enlarged copy fills; the zoom factor it reports is not
                // used.
                BritezaAtlasRect result = item.HighlightInfo.SafeZoomBoundsCalculator(host.MainWindow.BoundingBox.ToBritezaAtlasRect(), item.Bounds, out float _);
                canvas.ClipRect(result.ToSkiaRect(), SKClipOperation.Intersect, true);

                SKPaint paint = new SKPaint() { IsAntialias = true, FilterQuality = SKFilterQuality.High };


                Rectangle screenRect = atom.ScreenRect;

                matrix = canvas.TotalMatrix;
                float scale = matrix.ScaleX;

                // we are using the atom's position on-screen to get the source rect from the bitmap (which will always be the same size as the atom)
                // and using the acessibility item's bounds for the dest rect since it could be scaled off for the top level atom
                float srcLeft = (item.Bounds.Left - screenRect.X) * scale;
                float srcTop = (item.Bounds.Top - screenRect.Y) * scale;
                float srcRight = srcLeft + (item.Bounds.Width * scale);
                float srcBottom = srcTop + (item.Bounds.Height * scale);

                // draw the zoomed bitmap
                canvas.DrawBitmap(pic, new SKRect(srcLeft, srcTop, srcRight, srcBottom), result.ToSkiaRect(), paint);

                // clean up
                canvas.Restore();
            }
            else
            {
                DrawAccessHighlight(canvas, path, item.HighlightInfo, atom);
            }
        }

        private void DrawAccessHighlight(SKCanvas canvas, SKPath path, BritezaAtlasAccessHighlightInfo highlightInfo, Atom targetAtom)
        {
            canvas.Save();

            // clip to the path to prevent effects (glow etc) overflowing onto other atoms
            canvas.ClipPath(path, SKClipOperation.Intersect, false);

            BritezaAtlasAccessHighlightType type = highlightInfo.Type;
            SKColor color = highlightInfo.Color.ToSkiaColor();

            // We can't do anything about an Invert highlight on keyboards because those keys
            // have no background color, so we'll do an Inverted-Outline instead.
            if (highlightInfo.Type == BritezaAtlasAccessHighlightType.Invert && highlightInfo.State == BritezaAtlasAccessHighlightState.Primed)
            {
                type = BritezaAtlasAccessHighlightType.Outline;
                color = (targetAtom?.BgColor.CurVal ?? Color.FromArgb(255, 255, 255, 255)).ToInvertedSkiaColor();
            }

            // Outline thickness follows the atom's x scale (thickness 2 at scale 1.5 strokes 3),
            // or 1 with no atom.
            float strokeWidth = targetAtom?.ScreenMatrix.Elements[0] ?? 1;

            switch (type)
            {
                case BritezaAtlasAccessHighlightType.Outline:
                    DrawAccessHighlightOutline(canvas, path, color, (highlightInfo.OutlineThickness * strokeWidth));
                    break;
                case BritezaAtlasAccessHighlightType.Overlay:
                    DrawAccessHighlightOverlay(canvas, path, color);
                    break;
                case BritezaAtlasAccessHighlightType.Invert:
                    DrawAccessHighlightInvert(canvas, path);
                    break;
            }

            canvas.Restore();
        }

        private void DrawAccessHighlightOutline(SKCanvas canvas, SKPath path, SKColor color, float outlineThickness)
        {
            var stroke = new SKPaint();
            stroke.Style = SKPaintStyle.Stroke;
            stroke.StrokeWidth = outlineThickness;
            stroke.Color = color;
            stroke.IsAntialias = true;

            // for now we're not using a matrix
            canvas.DrawPath(path, stroke);
        }

        private void DrawAccessHighlightOverlay(SKCanvas canvas, SKPath path, SKColor color)
        {
            var fill = new SKPaint();
            fill.Style = SKPaintStyle.Fill;
            fill.Color = color;
            fill.IsAntialias = true;

            // for now we're not using a matrix
            canvas.DrawPath(path, fill);
        }

        /// <summary>
        /// Exclusion with opaque white inverts the colors beneath. DrawPaint covers the whole clip,
        /// which the caller has set to the highlight path.
        /// </summary>
        private void DrawAccessHighlightInvert(SKCanvas canvas, SKPath path)
        {
            var paint = new SKPaint();
            paint.BlendMode = SKBlendMode.Exclusion;
            paint.Color = new SKColor(255, 255, 255, 255);
            paint.Style = SKPaintStyle.Fill;
            paint.IsAntialias = true;

            canvas.DrawPaint(paint);
        }

        /// <summary>
        /// Icon: rounded rect with radius 5, filled, then a 3px gray border. Inset 10, a white 6px
        /// circle with a slash from top-right to bottom-left.
        /// </summary>
        private void DrawCancelDragItem(SKCanvas canvas, BritezaAtlasCancelDragAccessibilityItem item)
        {
            SKRect itemRect = item.Bounds.ToSkiaRect();

            SKPath filled = new SKPath();
            filled.AddRoundRect(itemRect, 5, 5, SKPathDirection.Clockwise);

            var paint = new SKPaint();
            paint.Style = SKPaintStyle.Fill;
            paint.Color = new SKColor(65, 154, 172, 255);
            paint.IsAntialias = true;
            canvas.DrawPath(filled, paint);

            paint.Style = SKPaintStyle.Stroke;
            paint.StrokeWidth = 3;
            paint.Color = SKColors.Gray;
            canvas.DrawPath(filled, paint);

            itemRect = SKRect.Inflate(itemRect, -10, -10);
            SKPath path = new SKPath();
            // Radius comes from the width only, so on a non-square item the circle follows the
            // width.
            path.AddCircle(itemRect.Left + (itemRect.Width / 2), itemRect.Top + (itemRect.Height / 2), itemRect.Width / 2, SKPathDirection.Clockwise);

            // now the circle and the slash
            paint.Style = SKPaintStyle.Stroke;
            paint.Color = SKColors.White;
            paint.StrokeWidth = 6;
            canvas.DrawPath(path, paint);

            canvas.Save();

            // reusing the return path is causing it to draw a flat line in a corner on Android
            // use a separate one and clip it to be safe
            canvas.ClipPath(path, SKClipOperation.Intersect);

            canvas.DrawLine(new SKPoint(itemRect.Right, itemRect.Top), new SKPoint(itemRect.Left, itemRect.Bottom), paint);

            canvas.Restore();
        }

        /// <summary>
        /// Freeform vertices are scaled by the bounds' width and height, then moved to its origin.
        /// Vertex (0.5, 1) in a 100x40 rect at (10,20) maps to (60,60).
        /// </summary>
        private static SKPath GetAccessHighlightPath(Atom atom, BritezaAtlasRect accessibilityBounds, bool removeOffset = false)
        {
            SKRect skRect = accessibilityBounds.ToSkiaRect();

            // if the path is being drawn onto a transformed canvas, we don't want to apply the transform twice
            if (removeOffset)
            {
                // The zoom bitmap already starts at the atom, so keeping the offset would apply
                // the position twice.
                skRect.Location = new SKPoint(0, 0);
            }

            SKPath path = new SKPath();
            if (atom is FreeformButton || atom is FreeformHotspot)
            {
                FreeformButton ffb = atom as FreeformButton;
                SKPoint[] vertices = new SKPoint[ffb.VertexArray.Length];
                for (int i = 0; i < ffb.VertexArray.Length; ++i)
                {
                    vertices[i] = new SKPoint(ffb.VertexArray[i].X, ffb.VertexArray[i].Y);
                }
                path.AddPoly(vertices, true);
                SKMatrix matrix = SKMatrix.CreateScaleTranslation(skRect.Width, skRect.Height, skRect.Left, skRect.Top);
                path.Transform(matrix);
            }
            else
            {
                path.AddRect(skRect);
            }

            return path;
        }
        #endregion

        // This is the *inaccurate* version of BitmapFromAtom.  It is used by features that don't require distinguishing bg from fg (events, accessibility zoom, etc.)
        // This implementation mimics the original when there's no bg because it's still the features fault for not providing a bg.
        // Proper implementation entails where there is a bg atom providing the text only for this call, and also integrating with atom resource requests.
        private SKBitmap BitmapFromAtom(Atom atom, BritezaAtlasMainWindowHost host, float dpi, IBritezaAtlasVideoPlayerService videoPlayerService, Action<SKCanvas> postDrawAction = null)
        {
            if (atom is null || host?.MainWindow is null)
            {
                return null;
            }

            // handle transform like a html combobox's position
            AtomMatrix atomTransform = atom.Parent?.ScreenMatrix ?? host.MainWindow.ScreenMatrix;
            Rectangle localRect = atom.Parent?.LocalRect ?? host.MainWindow.LocalRect;

            // to construct the image of the fg or bg, we ask for only those components to be generated and set that as our backup draw operation
            var tempDC = new AtomDC((PelteMex.Rubicon.Rubicon.ITextMeasurementService)host.TextMeasurementService);
            tempDC.Resize(host.MainWindow.BoundingBox.Size);
            tempDC.StartNewRenderCycle(new Rectangle(-1, -1, -1, -1));
            tempDC.SetClientSpace(atomTransform, localRect);

            // draw the atom to the temp dc
            atom.Draw(tempDC);

            // get the render data as if it was from running an update - similar to how it's done in BritezaAtlasMainWindowHost
            List<AtomRenderData> bitmapData = tempDC.GetRenderUpdates();

            // abort if we don't have any render data to process
            if (bitmapData is null || bitmapData.Count <= 0)
            {
                return null;
            }

            // the render data is relative to the host, so to get the right width and height of just the atom and children,
            // we have take the first item (which will be the atom) and set its rect - the bounds of the skbitmap will be based only on that.
            AtomRenderData data = bitmapData[0];

            // having a parentId set will make the atom renderer apply the transform from that parent, so clear it
            data.ParentAtomId = null;

            // set the rect to be the width and height of the atom, as positioned relative to (0,0)
            data.Rect = new AtomRect(0, 0, data.Rect.Width, data.Rect.Height);

            data.Scale = new AtomPointF(atom.ScreenMatrix.Elements[0], atom.ScreenMatrix.Elements[3]);

            // create our SkiaSharp items (this is done outside BritezaAtlasSkiaAtomRenderer because this is a rendered atom, not one on-screen)
            int parentBitmapWidth = (int)Math.Round(data.Rect.Width * atom.ScreenMatrix.Elements[0] * dpi);
            int parentBitmapHeight = (int)Math.Round(data.Rect.Height * atom.ScreenMatrix.Elements[3] * dpi);
            SKRegion parentRegion = new SKRegion();
            parentRegion.SetRect(new SKRectI(0, 0, parentBitmapWidth, parentBitmapHeight));
            var initialState = new BritezaAtlasSkiaCanvasState(
                SKMatrix.CreateScale(dpi, dpi),
                parentRegion
            );
            SKBitmap skBitmap = new SKBitmap(parentBitmapWidth, parentBitmapHeight, false);
            SKCanvas skCanvas = new SKCanvas(skBitmap);

            skCanvas.Clear();

            var atomRenderer = new BritezaAtlasSkiaAtomRenderer(initialState, VgRender, dpi, videoPlayerService, null, host);
            atomRenderer.DrawAtoms(skCanvas, bitmapData, true);

            // Scaled after the atoms are drawn, so postDrawAction draws in atom units on the
            // DPI-sized bitmap.
            skCanvas.Scale(dpi);

            if (postDrawAction != null)
            {
                postDrawAction(skCanvas);
            }

            atom.OnTransformChanged(AtomTransformType.LocalChanged);

            // The caller owns the returned bitmap.
            return skBitmap;
        }
    }
}
