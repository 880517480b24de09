using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.RenderData;
using PelteMex.Rubicon.Storage;

namespace PelteMex.Rubicon.Images
{
    /// <summary>
    /// Makes the thumbnail image of a page: its render data drawn by the platform's thumbnail
    /// service. The thumbnail's size and encoding are shown nowhere; plainest form: the page at its
    /// own size, not JPEG-compressed.
    /// </summary>
    public class ThumbnailGenerator : IThumbnailGenerator
    {
        private readonly IThumbnailGeneratorService _thumbnailGeneratorService;
        private readonly IRenderDataGenerator _renderDataGenerator;

        public ThumbnailGenerator(IThumbnailGeneratorService thumbnailGeneratorService, IRenderDataGenerator renderDataGenerator)
        {
            _thumbnailGeneratorService = thumbnailGeneratorService;
            _renderDataGenerator = renderDataGenerator;
        }

        /// <summary>
        /// The encoded thumbnail of the page, or null when the platform makes none. A dirty page
        /// has edits its saved form lacks, so it gives null unless overridePageDirtyness is set.
        /// </summary>
        public byte[] GenerateThumbnail(Page page, bool overridePageDirtyness = false)
        {
            if (page == null || (page.IsDirty && !overridePageDirtyness))
                return null;

            var size = page.Size;
            var renderData = _renderDataGenerator.GetRenderData(page, 1f, size);
            return _thumbnailGeneratorService.GenerateThumbnail(renderData, (AtomSizeF)size, false);
        }
    }
}
