namespace Snap.Core.EntityModel
{
    /// <summary>
    /// Identifies a page set by the file it is stored in.
    /// </summary>
    public class PageSetIdentifier
    {
        private PageSetIdentifier(string filePath)
        {
            FilePath = filePath;
        }

        public string FilePath { get; }

        public static PageSetIdentifier FromFilePath(string filePath)
        {
            return new PageSetIdentifier(filePath);
        }
    }
}
