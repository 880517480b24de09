namespace DranoRix.Windows
{
    /// <summary>
    /// Raised when the engine has finished a text; it carries only the common event values.
    /// </summary>
    public interface ITtsTextEndEventArgs : ITtsEventArgs
    {
    }
}
