using System.Collections.Generic;
using Briteza.LanguageModel.Core.Impl;

namespace Snap.Core.Common
{
    /// <summary>
    /// Text measured and split by Unicode code points, as the tokenizer counts them, so that a
    /// surrogate pair is one character.
    /// </summary>
    public static class StringCodePointExtensions
    {
        public static int GetCodePointLength(this string text)
        {
            return BasicTokenizer.CodePointLength(text);
        }

        public static IEnumerable<string> GetCharacters(this string text)
        {
            return BasicTokenizer.GetCharacters(text);
        }
    }
}
