/*
 * Word event: the word with its position and length values.
 */
namespace DranoRix.Windows
{
    public interface ITtsWordPositionEventArgs : ITtsEventArgs
    {
        string Word { get; }
        
        int Position { get; }
        
        int Length { get; }

    }
}
