using System.Collections.Generic;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Storage
{
    /// <summary>
    /// Draws the render data of a page into a thumbnail image of the given size and gives its
    /// encoded bytes, or null when the platform makes no thumbnails.
    /// </summary>
    public interface IThumbnailGeneratorService
    {
        byte[] GenerateThumbnail(IEnumerable<AtomRenderData> update, AtomSizeF size, bool useJpegCompression);
    }
}
