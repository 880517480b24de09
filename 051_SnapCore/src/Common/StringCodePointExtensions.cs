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

        /// <summary>
        /// The code unit (char) index at which the code point numbered codePointIndex starts.
        /// </summary>
        public static int GetCodeUnitIndexForCodePointIndex(this string text, int codePointIndex)
        {
            var codeUnitIndex = 0;
            for (var i = 0; i < codePointIndex && codeUnitIndex < text.Length; i++)
            {
                codeUnitIndex += char.IsSurrogatePair(text, codeUnitIndex) ? 2 : 1;
            }

            return codeUnitIndex;
        }

        /// <summary>
        /// The number of code points that start before the code unit (char) index codeUnitIndex.
        /// </summary>
        public static int GetCodePointIndexForCodeUnitIndex(this string text, int codeUnitIndex)
        {
            var codePointIndex = 0;
            for (var i = 0; i < codeUnitIndex && i < text.Length; i += char.IsSurrogatePair(text, i) ? 2 : 1)
            {
                codePointIndex++;
            }

            return codePointIndex;
        }
    }
}
