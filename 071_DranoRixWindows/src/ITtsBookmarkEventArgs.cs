/*
 * Bookmark event: the bookmark name with its position and length values.
 */
namespace DranoRix.Windows
{
    public interface ITtsBookmarkEventArgs : ITtsEventArgs
    {
        string Bookmark { get; }
                
        int Position { get; }
        
        int Length { get; }
    }
}
