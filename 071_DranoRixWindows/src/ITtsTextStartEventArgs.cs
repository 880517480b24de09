namespace DranoRix.Windows
{
    /// <summary>
    /// Raised when the engine starts speaking a text; it carries only the common event values.
    /// </summary>
    public interface ITtsTextStartEventArgs : ITtsEventArgs
    {
    }
}
