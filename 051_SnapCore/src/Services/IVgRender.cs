using System;

namespace Snap.Core.Services
{
    /// <summary>
    /// Rendering service interface to hide whether rendering is done on native or managed layers
    /// </summary>
    public interface IVgRender
    {
        /// <summary>
        /// Whether the payload is VectorGraphics
        /// </summary>
        bool IsVgData(byte[] data);
        /// <summary>
        /// Gets the native size of the rendered artifact
        /// </summary>
        bool GetNativeSize(byte[] vgData, out int nativeWidth, out int nativeHeight);
        /// <summary>
        /// Rasterizes Vector Graphics data into a byte array of pixel data. When using this
        /// method, note that the renderer renders from the top of the rendering window and returned
        /// bitmap may therefore not be entirely filled if AspectFit is true and the pixel array is not
        /// perfectly square in proportion to the vector data.  (AspectFit scaling)
        /// </summary>
        /// <param name="aspectFit">If true, then native aspect ratio will be preserved during rendering</param>
        byte[] RenderPixels(byte[] vgData, int width, int height, int rowBytes, bool aspectFit);

        /// <summary>
        /// detailed as as the RenderPixels proxy above but does not copy the pixel data back to managed layers
        /// </summary>
        bool RenderPixels(byte[] vgData, int width, int height, int rowBytes, bool aspectFit, IntPtr fillPixelDataPtr);
    }
}
