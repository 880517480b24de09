using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Snap.Core.Common;
using Snap.Core.SymbolEditor.Models.Elements;
using SkiaSharp;

namespace Snap.Core.SymbolEditor.Models.Layers
{
    /// <summary>
    /// Represents the current state of a layer so that we can
    /// serialize in a undo stack.
    /// </summary>
    public class LayerState
    {
        /// <summary>
        /// Base64 PNG of the primary surface only. It is null when the layer produced no bytes.
        /// </summary>
        [JsonProperty] private readonly string _base64LayerBytes;

        /// <summary>
        /// Keyed by element UniqueId, so Restore can match saved states to live elements.
        /// </summary>
        [JsonProperty] private readonly Dictionary<Guid, ElementState> _elementStates;

        private LayerState()
        {
        }

        [JsonConstructor]
        private LayerState(string base64LayerBytes, Dictionary<Guid, ElementState> elementStates)
        {
            _base64LayerBytes = base64LayerBytes;
            _elementStates = elementStates;
        }

        /// <summary>
        /// Construct a LayerState from a specific layer.f
        /// </summary>
        /// <param name="layer">Layer to create a LayerState for.</param>
        /// <returns>New LayerState object.</returns>
        public static LayerState Factory(Layer layer)
        {
            if (layer == null)
                return null;

            string base64Image = null;

            // Elements are not in these bytes; they are captured separately in elementStates.
            var bytes = layer.GetPrimarySurfaceBytes();

            if (bytes != null && bytes.Length > 0)
            {
                base64Image = Convert.ToBase64String(bytes);
            }

            var elementStates = new Dictionary<Guid, ElementState>();

            foreach (var element in layer.Elements)
                elementStates[element.UniqueId] = ElementState.Factory(element);

            return new LayerState(base64Image, elementStates);
        }

        /// <summary>
        /// Create a new layer based on this state.
        /// </summary>
        /// <param name="editor">Editor to create a new layer for.</param>
        /// <param name="imageRetriever">Ability to retrieve images</param>
        /// <returns></returns>
        public Layer FactoryLayer(Editor editor, Func<string , IBritezaImage> imageRetriever)
        {
            var newLayer = new Layer( editor.TargetSize );

            Restore(newLayer, imageRetriever);

            return newLayer;
        }

        /// <summary>
        /// Restores the specific layer back to this state.
        /// </summary>
        /// <param name="layer">Layer to be restored.</param>
        /// <param name="imageRetriever">Image retriever..</param>
        public void Restore(Layer layer, Func<string, IBritezaImage> imageRetriever)
        {
            if (layer == null)
                return;

            // Invalid base64 is swallowed, and the layer's bitmap is then left as it is.
            if (_base64LayerBytes != null)
            {
                byte[] data = null;
                try
                {
                    data = Convert.FromBase64String(_base64LayerBytes);
                }
                catch (Exception)
                {
                }

                if (data != null)
                {
                    layer.SetPrimarySurfaceBitmapBytes(data);
                }
            }

            // A null dictionary leaves the layer's elements untouched.
            if (_elementStates != null)
            {
                var touched = new List<Guid>();

                //This restores all elements that are in BOTH
                foreach (var element in (layer.Elements.ToList()))
                {
                    touched.Add(element.UniqueId);
                    if (_elementStates.TryGetValue(element.UniqueId, out var state))
                    {
                        state.Restore(element);
                    }
                    else
                    {
                        //there is an element that isn't in this state, so we need to remove it
                        layer.RemoveElement(element);
                    }
                }

                // Only ids absent from the layer are created here; live ids were handled in the
                // loop above.
                foreach (var id in _elementStates.Keys)
                {
                    //didn't restore it, now we have to restore it.
                    if (touched.Contains(id) == false)
                    {
                        // If the image for the id cannot be retrieved, FactoryElement returns null
                        // and the element is skipped.
                        _elementStates[id].FactoryElement(imageRetriever, layer);
                    }
                }
            }
        }

        /// <summary>
        /// Represents the saved state of an element.
        /// </summary>
        private class ElementState
        {
            [JsonProperty] private readonly string _imageId;

            [JsonProperty] private readonly SKPoint _position;

            [JsonProperty] private readonly double _rotation;

            [JsonProperty] private readonly SKPoint _scale;

            [JsonProperty] private readonly SKSize _size;

            [JsonProperty] private readonly int _zIndex;

            private ElementState()
            {
            }

            [JsonConstructor]
            private ElementState(SKPoint position, SKSize size, double rotation, SKPoint scale, string imageId, int zIndex )
            {
                _position = position;
                _size = size;
                _rotation = rotation;
                _scale = scale;
                _imageId = imageId;
                _zIndex = zIndex;
            }
            /// <summary>
            /// Factory method used to create a new ElementState from a specified element.
            /// </summary>
            /// <param name="element"></param>
            /// <returns></returns>
            public static ElementState Factory(Element element)
            {
                if (element == null)
                    return null;

                string imageId = null;

                // Only ImageElement carries an image id. Other element kinds are saved with a null
                // id.
                if (element is ImageElement img)
                {
                    imageId = img.ImageId;
                }

                return new ElementState(
                    element.Position,
                    element.Size,
                    element.Rotation,
                    element.Scale,
                    imageId,
                    (int) element.Layer?.GetIndexOfElement(element));
            }

            /// <summary>
            /// Factory method used to create a new element from the current state of this object.
            /// </summary>
            /// <param name="imageRetriever">Delegate for retrieving the image.</param>
            /// <param name="parent">Layer to store this new element on.</param>
            /// <returns></returns>
            public ImageElement FactoryElement(Func<string, IBritezaImage> imageRetriever, Layer parent )
            {
                var  image = imageRetriever?.Invoke(_imageId);

                if (image == null)
                    return null;

                var newElement = new ImageElement(image);

                // The element is added before Restore so that element.Layer is set and the saved
                // z-index can be applied.
                parent.AddElement(newElement);

                Restore(newElement);

                return newElement;
            }

            /// <summary>
            /// Restores the specified element with this saved state.
            /// </summary>
            /// <param name="element">Element to be restored.</param>
            public void Restore(Element element)
            {
                if (element == null)
                    return;

                // Each setter raises ElementUpdated when its value changes, marking the layer
                // dirty. Z-order is applied last.
                element.Position = _position;
                element.Size = _size;
                element.Rotation = _rotation;
                element.Scale = _scale;
                element.Layer?.MoveElementToIndex(element, _zIndex);
            }
        }
    }
}
