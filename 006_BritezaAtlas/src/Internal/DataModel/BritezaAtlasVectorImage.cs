using System;
using Briteza.Atlas.Interfaces;

namespace Briteza.Atlas.Internal.DataModel
{
    internal class BritezaAtlasVectorImage : IBritezaAtlasImage, IDisposable
    {
        /// <summary>
        /// Kept by reference. GetImageData returns this same array, so changes made by either side
        /// are shared.
        /// </summary>
        private readonly byte[] _imageData;

        /// <summary>
        /// Gets or sets the Opacity of the Image from 0 to 255
        /// </summary>
        public int Opacity { get; set; } = 255;

        /// <summary>
        /// Creates a vector image from the given image data
        /// </summary>
        /// <param name="imageData">The byte array of the image.</param>
        /// <param name="width">The width of the image.</param>
        /// <param name="height">The height of the image.</param>
        public BritezaAtlasVectorImage(byte[] imageData, int width, int height)
        {
            _imageData = imageData;
            // Width and Height are stored as given and not checked against the data.
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Null or empty data is invalid.
        /// </summary>
        public bool IsValid => _imageData != null && _imageData.Length > 0;

        /// <summary>
        /// Gets a value indicating whether the image is a vector or raster image
        /// </summary>
        public bool IsVector => true;

        /// <summary>
        /// Gets the width of the image in pixels
        /// </summary>
        public int Width { get; }

        /// <summary>
        /// Gets the height of the image in pixels
        /// </summary>
        public int Height { get; }

        /// <summary>
        /// Releases the image; there are no resources to free.
        /// </summary>
        public void Dispose()
        {
            // Do nothing.
        }

        /// <summary>
        /// Gets the alpha value of the specified pixel; always null for vector images
        /// </summary>
        /// <param name="x">The x coordinate of the pixel to retrieve the alpha value of.</param>
        /// <param name="y">The y coordinate of the pixel to retrieve the alpha value of.</param>
        /// <returns>The alpha value of the specified pixel</returns>
        public int? GetPixelAlpha(int x, int y)
        {
            // The default of int? is null, so every pixel reports no alpha value.
            return default;
        }

        public byte[] GetImageData()
        {
            return _imageData;
        }

    }

}
