/*
 * Defines a counted set of word replacements; GetReplacementWord reports through an out bool
 * whether one applied.
 */
using SQLiteNetExtensions.Attributes;

namespace Snap.Core.EntityModel.PronunciationExceptions
{
    public interface IPronunciationExceptionCollection
    {
        int Count { get; }

        string GetReplacementWord(string targetWord, out bool replacment);
    }
}
