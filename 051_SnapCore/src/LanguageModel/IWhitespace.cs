namespace Snap.Core.LanguageModel
{
    /// <summary>
    /// Whitespace attached to one edge of a token.
    /// </summary>
    public interface IWhitespace : ITokenAttachment
    {
        string Value { get; }
        WhitespaceEdge Edge { get; }
    }
}
