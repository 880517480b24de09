using Briteza.LanguageModel.Core;

namespace Snap.Core.LanguageModel
{
    /// <summary>
    /// Whitespace attached to one edge of a token.
    /// </summary>
    public interface IWhitespace : ITokenAttachment
    {
        string Value { get; }
        WhitespaceEdge Edge { get; }

        /// <summary>
        /// The word token this whitespace was given for (the word it separates from the next), or
        /// null when it stands on its own.
        /// </summary>
        IWordToken WhitespaceProviderToken { get; set; }
    }
}
