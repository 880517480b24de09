using Snap.Core.Common;

namespace Snap.Core.LanguageModel
{
    /// <summary>
    /// A symbol in the message window: the image shown for a group of word tokens.
    /// </summary>
    public interface ISymbolToken : IAttributedText
    {
        IBritezaImage Image { get; }

        /// <summary>
        /// Set when the symbol was chosen automatically, so it may be taken back.
        /// </summary>
        bool AutoSymbolated { get; }
    }
}
