using System;
using System.Collections.ObjectModel;
using System.Linq;
using Snap.Core.SymbolEditor.Models.Elements;
using SkiaSharp;

namespace Snap.Core.SymbolEditor.Models.Layers
{
    /// <summary>
    ///     Represents a custom layer where each layer can be displayed on top of one another.
    /// </summary>
    public sealed partial class Layer : ILayer, IDisposable
    {
        /// <summary>
        /// List order is z-order. Draw paints index 0 first, so the last element ends up on top.
        /// HitTest walks the list in reverse so the topmost element wins.
        /// </summary>
        private readonly ObservableCollection<Element> _elements;
        private readonly SKSizeI _layerSize;
        private readonly SKSurface _primarySurface;
        /// <summary>
        /// Transparent, so clearing the element surface lets the primary surface show through
        /// underneath.
        /// </summary>
        private static readonly SKColor _backgroundColor = SKColors.Transparent;
        /// <summary>
        /// Accumulated dirty region for the element surface. Null means Draw has nothing to
        /// repaint. It starts as the whole canvas so the first Draw paints everything.
        /// </summary>
        private SKRect? _clipRect;
        private SKSurface _elementSurface;

        /// <summary>
        ///     Initializes a new instance of the <see cref="Layer" /> clas.
        /// </summary>
        public Layer(SKSizeI size)
        {
            _layerSize = size;
            // Holds the erasable bitmap. Elements are painted onto a separate element surface that
            // is composited above this one.
            _primarySurface = SKSurface.Create(new SKImageInfo(_layerSize.Width, _layerSize.Height,
                SKColorType.Rgba8888));

            _elements = new ObservableCollection<Element>();
            Elements = new ReadOnlyObservableCollection<Element>(_elements);

            //add the whole canvas as the first dirty rect that will need drawing
            _clipRect = new SKRect(0, 0, _layerSize.Width, _layerSize.Height);
        }

        /// <summary>
        ///     Get all the elements in this layer.
        /// </summary>
        public ReadOnlyObservableCollection<Element> Elements { get; }

        /// <summary>
        ///     Permanently free any memory associated with this layer.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        ///     Determine if the specified element can be moved forward in Z space.
        /// </summary>
        /// <param name="element">Item to be moved forward.</param>
        /// <returns>True if possible</returns>
        public bool CanMoveElementForward(Element element)
        {
            if (element == null)
                return false;

            // With 3 elements, index 2 gives 3, which is not below Count, so the top element
            // cannot move forward.
            var oldIndex = GetIndexOfElement(element);
            var newIndex = oldIndex + 1;
            return newIndex < _elements.Count;
        }

        /// <summary>
        ///     Determine if the specified element can be moved backward in Z space.
        /// </summary>
        /// <param name="element">Item to be moved backward.</param>
        /// <returns>True if possible</returns>
        public bool CanMoveElementBackward(Element element)
        {
            if (element == null)
                return false;

            // Index 0 gives -1, so the bottom element cannot move back. An element not in the
            // layer gives -2 and also returns false.
            var oldIndex = GetIndexOfElement(element);
            var newIndex = oldIndex - 1;
            return newIndex > -1;
        }

        /// <summary>
        ///     Move the specified element forward in Z space.
        /// </summary>
        /// <param name="element">The item to move</param>
        public void MoveElementForward(Element element)
        {
            if (element == null)
                return;

            var oldIndex = GetIndexOfElement(element);
            MoveElementToIndex(element, oldIndex + 1);
        }

        /// <summary>
        ///     Move the specified element backward in Z space.
        /// </summary>
        /// <param name="element">The item to move</param>
        public void MoveElementBackward(Element element)
        {
            if (element == null)
                return;

            var oldIndex = GetIndexOfElement(element);
            MoveElementToIndex(element, oldIndex - 1);
        }

        /// <summary>
        /// Returns the topmost element hit at the layer-space point, or null if none is hit.
        /// </summary>
        public Element HitTest(SKPoint point, bool includeTransparent)
        {
            return _elements.Reverse().FirstOrDefault(element => element.HitTest(point, includeTransparent));
        }

        /// <summary>
        ///     Get the pixel color at the specified point.
        /// </summary>
        /// <param name="point">Point in local space.</param>
        /// <returns>Color under point.</returns>
        public SKColor GetPixelAt(SKPoint point)
        {
            var result = SKColors.Transparent;

            // Rounds to the nearest pixel: 3.6 becomes 4 and 3.4 becomes 3.
            var intPoint = new SKPointI((int) Math.Round(point.X), (int) Math.Round(point.Y));

            if (!ContainsPoint(intPoint))
                return result;

            // The element surface is on top, so its pixel wins. The primary surface is read only
            // where the element pixel has zero alpha or is missing.
            if (_elementSurface is not null)
                result = _elementSurface.PeekPixels()?.GetPixelColor(intPoint.X, intPoint.Y) ?? SKColors.Transparent;

            if (result.Alpha == 0)
                result = _primarySurface.PeekPixels()?.GetPixelColor(intPoint.X, intPoint.Y) ?? SKColors.Transparent;

            return result;
        }

        /// <summary>
        ///     Raised after the layer has been updated.
        /// </summary>
        public event LayerUpdatedHandler LayerUpdated;

        /// <summary>
        ///     Get the primary surface as an image.
        /// </summary>
        /// <returns>primary surface as image.</returns>
        public SKImage SaveAsImage()
        {
            // The snapshot is taken after Flatten, so whatever Flatten writes onto the primary
            // surface is included.
            Flatten();

            var primaryImage = _primarySurface.Snapshot();

            return primaryImage;
        }

        /// <summary>
        /// Draw the graphics on the specified canvas using a dirty rect as a dispatch
        /// hint. Only the parts of the surfaces within the dirty rect
        /// </summary>
        /// <param name="canvas">Canvas to be drawn on.. </param>
        public void Draw(SKCanvas canvas)
        {
            // The element surface is repainted only inside the dirty rect; pixels outside it keep
            // their previous content. The Save/Restore pair drops the clip so later passes are not
            // limited by it.
            if (_elementSurface is not null && _clipRect is not null)
            {
                _elementSurface.Canvas.Save();
                _elementSurface.Canvas.ClipRect(_clipRect.Value, SKClipOperation.Intersect, false);
                _elementSurface.Canvas.Clear(_backgroundColor);

                foreach (var element in _elements)
                    element.Draw(_elementSurface.Canvas);

                _elementSurface.Canvas.Restore();
            }

            // Primary first, then elements, matching GetPixelAt's precedence.
            canvas.DrawSurface(_primarySurface, 0, 0);

            if (_elementSurface is not null)
                canvas.DrawSurface(_elementSurface, 0, 0);

            // The dirty region is consumed here. Later Draw calls only composite, until an update
            // adds a new rect.
            _clipRect = null;
        }

        /// <summary>
        // Remove the element from this layer.
        /// </summary>
        /// <param name="element">Element to be removed.</param>
        public void RemoveElement(Element element)
        {
            if (element == null)
                return;

            // Setting Layer to null raises ElementUpdated while this layer is still subscribed.
            // The element's current area is therefore marked dirty before the handler is removed.
            element.Layer = null;
            element.ElementUpdated -= OnElementUpdated;
            _elements.Remove(element);

            // remove the surface since we don't have support for partial updates.
            if (_elements.Count == 0)
            {
                _elementSurface?.Dispose();
                _elementSurface = null;
            }
        }

        /// <summary>
        ///     Erase the bitmap between the two specified points using the specified radius.
        /// </summary>
        /// <param name="from">Local starting point.</param>
        /// <param name="to">Local ending point</param>
        /// <param name="radius">Radius of eraser.</param>
        public void EraseSegment(SKPoint from, SKPoint to, float radius)
        {
            // The eraser only affects the primary surface. The Clear blend mode makes touched
            // pixels fully transparent.
            Flatten();

            var paint = new SKPaint();
            paint.BlendMode = SKBlendMode.Clear;

            paint.StrokeWidth = radius;
            paint.StrokeCap = SKStrokeCap.Round;

            _primarySurface.Canvas.DrawLine(from, to, paint);

            var dirtyRect = RectFromPoints(from, to);

            // The stroke width equals radius, so inflating by radius on each side covers it along
            // with the round caps. For example, (10,10) to (20,10) with radius 4 gives the dirty
            // rect (6,6,24,14).
            dirtyRect = SKRect.Inflate(dirtyRect, radius, radius);

            OnLayerUpdated(dirtyRect);
        }

        /// <summary>
        /// Get the bytes that make up the primary surface.  Any elements will not
        /// be part of this.
        /// </summary>
        /// <returns></returns>
        public byte[] GetPrimarySurfaceBytes()
        {
            // Only the primary surface is encoded, as PNG. Returns null if the snapshot or the
            // encoding fails.
            using var image = _primarySurface.Snapshot();

			if( image is null )
			{
				return null;
			}

            using var data = image.Encode(SKEncodedImageFormat.Png, 100);

            if (data == null)
            {
                return null;
            }

            return data.ToArray();
        }

        /// <summary>
        /// Get the z-index of this element within this layer.
        /// </summary>
        /// <param name="element">Element to retrieve z-index of.</param>
        /// <returns>z-index</returns>
        public int GetIndexOfElement(Element element)
        {
            // Returns -1 for a null element, an empty layer, or an element not in this layer.
            if (_elements.Count == 0 || element == null)
                return -1;

            return _elements.IndexOf(element);
        }

        /// <summary>
        /// Handlers are removed so cleared elements no longer push dirty rects into this layer.
        /// </summary>
        private void ClearElements()
        {
            if (_elements.Count == 0)
                return;

            foreach (var element in _elements)
                element.ElementUpdated -= OnElementUpdated;

            _elements.Clear();

            // remove the surface since we don't have support for partial updates.
            _elementSurface?.Dispose();
            _elementSurface = null;
        }

        private void OnLayerUpdated(SKRect dirtyRect)
        {
            // Empty rects are ignored. An empty or missing region is replaced rather than unioned,
            // so a zero rect at the origin cannot stretch the region.
            if (dirtyRect.IsEmpty)
                return;

            // Listeners receive only this change's rect, not the accumulated region.
            LayerUpdated?.Invoke(this, dirtyRect);

            if (_clipRect is not null && !_clipRect.Value.IsEmpty)
                _clipRect = SKRect.Union(_clipRect.Value, dirtyRect);
            else
                _clipRect = dirtyRect;
        }

        private void OnElementUpdated(Element sender, SKSize prevSize, SKSize newSize, SKMatrix prevTransform,
            SKMatrix newTransform)
        {
            // Both rects are in layer space. The union covers where the element was and where it
            // is now. Moving a 50x50 element from (0,0) to (100,0) dirties (0,0,150,50).
            var oldBounds = prevTransform.MapRect(new SKRect(0, 0, prevSize.Width, prevSize.Height));
            var newBounds = newTransform.MapRect(new SKRect(0, 0, newSize.Width, newSize.Height));

            var unionRect = SKRect.Union(oldBounds, newBounds);

            if (!unionRect.IsEmpty)
                OnLayerUpdated(unionRect);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                ClearElements();
                _primarySurface.Dispose();
            }
        }

        /// <summary>
        /// Normalizes any drag direction: (20,5) and (10,15) give (10,5,20,15).
        /// </summary>
        private static SKRect RectFromPoints(SKPoint p1, SKPoint p2)
        {
            var left = Math.Min(p1.X, p2.X);
            var right = Math.Max(p1.X, p2.X);
            var top = Math.Min(p1.Y, p2.Y);
            var bottom = Math.Max(p1.Y, p2.Y);

            return new SKRect(left, top, right, bottom);
        }
    }
}
