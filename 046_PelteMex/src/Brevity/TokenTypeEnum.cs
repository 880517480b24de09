namespace Brevity
{
    /// <summary>
    /// The kinds of token a Brevity search boss finds.
    /// </summary>
    internal enum TokenTypeEnum
    {
        Symbol,
        Sense
    }
}
