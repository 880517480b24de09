/*
 * Satisfies the thumbnail interface without producing one: GenerateThumbnail ignores its render
 * data, size and compression flag and returns null.
 */
using Briteza.Atlas.Interfaces;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Rubicon;
using PelteMex.Rubicon.Storage;
using System.Collections.Generic;

namespace Briteza.Atlas.Internal.DataModel
{
    internal class BritezaAtlasThumbnailGeneratorService : IThumbnailGeneratorService
    {
        public byte[] GenerateThumbnail(IEnumerable<AtomRenderData> update, AtomSizeF size, bool useJpegCompression)
        {
            return null;
        }
    }
}
