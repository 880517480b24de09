using System;
using System.IO;
using PelteMex.Core;
using PelteMex.LWData;

namespace PelteMex.Atom.Render
{
    /// <summary>
    /// An image the engine draws: loaded from a file, stream, bytes or reader, resized into a new
    /// image, and written back when editing. GetNativeImage hands the platform's own image to the
    /// renderer.
    /// </summary>
    public interface IImage : IDisposable
    {
        bool IsValid { get; }
        int Height { get; }
        int Width { get; }
        float ImageScale { get; }
        int NumFrames { get; }
        bool IsVector { get; }
        bool IsMetaFile { get; }
        bool SupportsMetaFiles { get; }

        object GetNativeImage();
        int? GetPixelAlpha(int x, int y);

        bool InitFromFile(string fileName);
        bool InitFromResourceStream(Stream resourceStream);
        bool LoadFromByteArray(byte[] data);
        bool LoadFromReader(BinaryReader reader);
        void InitFromGifFile(string imagePath, int frameIndex);

        /// <summary>
        /// Returns a new image; this one stays as it is.
        /// </summary>
        IImage ResizeImage(int width, int height, ImgSizeFlags flags, object backgroundFill);

        bool SaveToDataManager(DataManager.DataRecord dataRecord, int streamIndex, out SymbolImageType? symbolType);
        void SetImageFrame(int imgFrame);
        bool SaveImage(BinaryWriter writer, bool forceJpegCompression);
        bool UsesTransparency(uint rawArgb);
        void MakeTransparent(uint rawArgb);
    }
}
