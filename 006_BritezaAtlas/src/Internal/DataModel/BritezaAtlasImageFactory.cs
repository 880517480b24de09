/*
 * Adapts an IBritezaAtlasImage to the IImage interface. Setup stores a renderer and player
 * delegate in static fields shared by every instance, and loading and resizing use them, so Setup
 * must run first. Each loading entry point funnels into LoadFromStream, which reads the whole
 * stream into memory. If the renderer's vector component recognises the bytes, it builds a vector
 * image; otherwise it asks the player delegate for a bitmap. Editing members throw
 * NotImplementedException.
 */
using System.IO;

using PelteMex.Atom.Render;
using PelteMex.Core;
using PelteMex.LWData;

using Briteza.Atlas.Interfaces;

#pragma warning disable 67

namespace Briteza.Atlas.Internal.DataModel
{
    internal sealed class BritezaAtlasImageFactory : IImage
    {
        private static IBritezaAtlasRenderer _renderer;
        private static IBritezaAtlasPlayerDelegate _playerDelegate;
        private IBritezaAtlasImage _image;

        public static void Setup(IBritezaAtlasPlayerDelegate playerDelegate, IBritezaAtlasRenderer renderer)
        {
            _renderer = renderer;
            _playerDelegate = playerDelegate;
        }

        /// <summary>
        /// Starts empty: IsValid is false and Width and Height are 0 until a load succeeds.
        /// </summary>
        public BritezaAtlasImageFactory()
        {
        }

        /// <summary>
        /// Used by ResizeImage to wrap the resized result.
        /// </summary>
        private BritezaAtlasImageFactory(IBritezaAtlasImage image)
        {
            _image = image;
        }

        /// <summary>
        /// Returns true if IImage includes valid image
        /// </summary>
        public bool IsValid => _image?.IsValid == true;
        /// <summary>
        /// For playback belay managing size related fields
        /// </summary>
        public int Height => _image?.Height ?? 0;

        /// <summary>
        /// For playback belay managing size related fields
        /// </summary>
        public int Width => _image?.Width ?? 0;

        public float ImageScale => 1.0f;

        public int NumFrames => 0;

        public bool IsVector => _image?.IsVector == true;

        public bool IsMetaFile => IsVector;

        public bool SupportsMetaFiles => true;

        public void Dispose()
        {
            _image?.Dispose();
            // Clearing the field makes later size and validity queries fall back to 0 and false.
            _image = null;
        }

        /// <summary>
        /// Allows the rendering player to access the native image object.
        /// </summary>
        public object GetNativeImage()
        {
            return _image;
        }

        public int? GetPixelAlpha(int x, int y) => _image.GetPixelAlpha(x, y);

        /// <returns>true is successful</returns>
        public bool InitFromFile(string fileName)
        {
            // Errors opening the file are thrown here, outside LoadFromStream's catch, rather than
            // returned as false; the file stream is closed after loading.
            using (var fileStream = new System.IO.FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                return LoadFromStream(fileStream);
            }
        }

        /// <returns>true is successful</returns>
        public bool InitFromResourceStream(Stream resourceStream)
        {
            // The caller's stream is read from its current position and is not closed here.
            return LoadFromStream(resourceStream);
        }

        /// <returns>true is successful</returns>
        public bool LoadFromByteArray(byte[] data)
        {
            using (MemoryStream stream = new MemoryStream(data))
            {
                return LoadFromStream(stream);
            }
        }

        /// <returns>true is successful</returns>
        public bool LoadFromReader(BinaryReader reader)
        {
            // Reads from the reader's underlying stream, not through the reader.
            return LoadFromStream(reader.BaseStream);
        }

        public IImage ResizeImage(int width, int height, ImgSizeFlags flags, object backgroundFill)
        {
            // Returns a new wrapper and leaves this image unchanged; with no renderer, or a null
            // render result, the wrapper is empty and invalid.
            return new BritezaAtlasImageFactory(_renderer?.RenderBitmap(_image, width, height, flags, backgroundFill));
        }

        #region editing

        /// <returns>true if successful</returns>
        public bool SaveToDataManager(DataManager.DataRecord dataRecord, int streamIndex, out SymbolImageType? symbolType)
        {
            throw new System.NotImplementedException("SaveToDataManager should only be called for editing");
        }

        public void SetImageFrame(int imgFrame)
        {
            throw new System.NotImplementedException("SetImageFrame should only be called for editing");
        }

        public bool SaveImage(BinaryWriter writer, bool forceJpegCompression)
        {
            throw new System.NotImplementedException("SaveImage should only be called for editing");
        }

        public bool UsesTransparency(uint rawArgb)
        {
            throw new System.NotImplementedException("UsesTransparency should only be called for editing");
        }

        public void MakeTransparent(uint rawArgb)
        {
            throw new System.NotImplementedException("MakeTransparent should only be called for editing");
        }

        public void InitFromGifFile(string imagePath, int frameIndex)
        {
            throw new System.NotImplementedException("InitFromGifFile should only be called for editing");
        }
        #endregion editing

        #region Private Methods

        /// <summary>
        /// Any exception while reading or decoding returns false and leaves the previous image in
        /// place; a stream of length 0 succeeds but sets the image to null.
        /// </summary>
        private bool LoadFromStream(Stream stream)
        {
            try
            {
                _image = FactoryImage(stream);
            }
            catch
            {
                return false;
            }

            return true;
        }

        private IBritezaAtlasImage FactoryImage(Stream stream)
        {
            // Length throws for a stream that cannot seek; LoadFromStream turns that into false.
            if (stream.Length == 0)
            {
                return null;
            }

            using (MemoryStream ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                // The bytes are buffered once because both the vector check and the bitmap factory
                // take a byte array.
                var buffer = ms.ToArray();
                if (_renderer.VgRender != null && _renderer.VgRender.IsVgData(buffer))
                {
                    var width = 0;
                    var height = 0;
                    // Width and height come from the vector data's own native size.
                    _renderer?.VgRender?.GetNativeSize(buffer, out width, out height);
                    return new BritezaAtlasVectorImage(buffer, width, height);
                }
                else
                {
                    // Returns null when no player delegate is set, which still counts as a
                    // successful load.
                    return _playerDelegate?.FactoryBitmap(buffer);
                }
            }
        }

        #endregion Private Methods


    }
}
