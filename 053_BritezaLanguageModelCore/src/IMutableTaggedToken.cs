/*
 * Tagged token whose tag can be written, which lets a tagger assign tags in place.
 */
namespace Briteza.LanguageModel.Core
{
    public interface IMutableTaggedToken : ITaggedToken
    {
        new string Tag { get; set; }
    }
}
