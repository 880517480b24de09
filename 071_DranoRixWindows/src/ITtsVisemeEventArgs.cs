/*
 * Viseme event: the viseme number and its length in samples.
 */
namespace DranoRix.Windows
{
    public interface ITtsVisemeEventArgs : ITtsEventArgs
    {
        uint Viseme { get; }
        
        uint SamplesLength { get; }

    }
}
