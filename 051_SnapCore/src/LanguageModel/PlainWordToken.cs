using Briteza.LanguageModel.Core;

namespace Snap.Core.LanguageModel
{
    /// <summary>
    /// A word token that holds only its text, so any language model can take it over.
    /// </summary>
    public class PlainWordToken : IWordToken
    {
        public PlainWordToken(string text)
        {
            Text = text ?? string.Empty;
        }

        public string Text { get; }
    }
}
