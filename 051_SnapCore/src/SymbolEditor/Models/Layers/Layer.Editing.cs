using System;
using Snap.Core.SymbolEditor.Models.Elements;
using SkiaSharp;

namespace Snap.Core.SymbolEditor.Models.Layers
{
    public sealed partial class Layer
    {
        /// <summary>
        ///     Add the element on top of the other elements of this layer.
        /// </summary>
        /// <param name="element">Element to be added.</param>
        public void AddElement(Element element)
        {
            if (element == null)
                return;

            _elementSurface ??= SKSurface.Create(new SKImageInfo(_layerSize.Width, _layerSize.Height,
                SKColorType.Rgba8888));

            // Subscribed before Layer is set, so the element's area is marked dirty.
            element.ElementUpdated += OnElementUpdated;
            _elements.Add(element);
            element.Layer = this;
        }

        /// <summary>
        ///     Move the element to the specified z-index. An index outside the list leaves it where it is.
        /// </summary>
        /// <param name="element">Element to be moved.</param>
        /// <param name="index">New z-index.</param>
        public void MoveElementToIndex(Element element, int index)
        {
            var oldIndex = GetIndexOfElement(element);
            if (oldIndex < 0 || index < 0 || index >= _elements.Count || index == oldIndex)
                return;

            _elements.Move(oldIndex, index);

            OnLayerUpdated(element.Transform.MapRect(element.LocalBounds));
        }

        /// <summary>
        ///     Paint every element onto the primary surface and remove them from the layer.
        /// </summary>
        public void Flatten()
        {
            if (_elements.Count == 0)
                return;

            var dirtyRect = SKRect.Empty;
            foreach (var element in _elements)
            {
                element.Draw(_primarySurface.Canvas);
                dirtyRect = SKRect.Union(dirtyRect, element.Transform.MapRect(element.LocalBounds));
            }

            ClearElements();

            OnLayerUpdated(dirtyRect);
        }

        /// <summary>
        ///     Flood fill the area of the primary surface around the point with the color.
        /// </summary>
        /// <param name="point">Local point the fill starts at.</param>
        /// <param name="color">Fill color.</param>
        public void PerformFill(SKPoint point, SKColor color)
        {
            var intPoint = new SKPointI((int) Math.Round(point.X), (int) Math.Round(point.Y));

            if (!ContainsPoint(intPoint))
                return;

            // As with the eraser, the fill works on the primary surface only.
            Flatten();

            // FloodFill reads each pixel as a 0xAARRGGBB word, which is the Bgra8888 layout.
            using (var image = _primarySurface.Snapshot())
            using (var bitmap = new SKBitmap(_layerSize.Width, _layerSize.Height, SKColorType.Bgra8888, SKAlphaType.Premul))
            using (var paint = new SKPaint { BlendMode = SKBlendMode.Src })
            {
                image.ReadPixels(bitmap.Info, bitmap.GetPixels(), bitmap.RowBytes, 0, 0);

                var dirtyRect = new FloodFill().Fill(bitmap, null, intPoint.X, intPoint.Y, color, true);

                _primarySurface.Canvas.DrawBitmap(bitmap, 0, 0, paint);

                OnLayerUpdated(dirtyRect);
            }
        }

        /// <summary>
        ///     Remove every element and clear the primary surface.
        /// </summary>
        public void Reset()
        {
            ClearElements();

            _primarySurface.Canvas.Clear(_backgroundColor);

            OnLayerUpdated(new SKRect(0, 0, _layerSize.Width, _layerSize.Height));
        }

        /// <summary>
        ///     Replace the primary surface with the encoded image (as made by <see cref="GetPrimarySurfaceBytes" />).
        ///     Bytes that do not decode leave the surface as it is.
        /// </summary>
        /// <param name="data">Encoded image bytes.</param>
        public void SetPrimarySurfaceBitmapBytes(byte[] data)
        {
            using (var bitmap = SKBitmap.Decode(data))
            {
                if (bitmap == null)
                    return;

                _primarySurface.Canvas.Clear(_backgroundColor);
                _primarySurface.Canvas.DrawBitmap(bitmap, 0, 0);
            }

            OnLayerUpdated(new SKRect(0, 0, _layerSize.Width, _layerSize.Height));
        }
    }
}
