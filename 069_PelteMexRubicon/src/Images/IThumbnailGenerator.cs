using PelteMex.Atom;

namespace PelteMex.Rubicon.Images
{
    /// <summary>
    /// Draws a page into a thumbnail and gives its image data. overridePageDirtyness draws the
    /// page as it is now, unsaved edits included.
    /// </summary>
    public interface IThumbnailGenerator
    {
        byte[] GenerateThumbnail(Page page, bool overridePageDirtyness);
    }
}
