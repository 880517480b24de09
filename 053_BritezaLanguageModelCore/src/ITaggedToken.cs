/*
 * A token's text plus a read-only part-of-speech tag; the mutable form adds a setter.
 */
namespace Briteza.LanguageModel.Core
{
    public interface ITaggedToken : IToken
    {
        string Tag { get; }
    }
}
