namespace Snap.Core.LanguageModel
{
    /// <summary>
    /// The side of its token a whitespace stands on.
    /// </summary>
    public enum WhitespaceEdge
    {
        Leading,
        Trailing
    }
}
