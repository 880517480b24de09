using System;
using System.Linq;
using Snap.Core.Common;

namespace Snap.Core.Utilities;

/// <summary>
///     This converter class converts from a string to various other display text formats.
/// </summary>
/// <remarks>
///     Make sure all the methods here work well with different languages and take the language model changes into
///     consideration.
/// </remarks>
public static class StringExtensions
{
    /// <summary>
    ///     Determines if the string contains characters from a writing system where words are not whitepace separated (e.g.
    ///     Japanese or Chinese)
    /// </summary>
    /// <returns> <c>true</c> if writing system is not whitepace separated; otherwise, <c>false</c>. </returns>
    public static bool ContainsSpacelessScriptCharacters(this string text)
    {
        // https://www.w3.org/TR/2004/REC-xml11-20040204/#sec-suggested-classes
        // https://www.w3.org/TR/1999/WD-charmod-20000026/#AppendixCharacterClasses
        // https://msdn.microsoft.com/en-us/library/20bw873z(v=vs.110).aspx
        foreach (var character in text)
        {
            if (IsSpacelessScriptCharacter(character))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    ///     Determines if the string contains letters from a writing system where space is needed to separate words (e.g.
    ///     spaces are used between words when form is written)
    /// </summary>
    public static bool ContainsSpacedScriptLetters(this string text)
    {
        foreach (var character in text)
        {
            // Spaceless-script letters are excluded, and digits and punctuation are never letters,
            // so only letters such as 'a' count.
            if (char.IsLetter(character) && !IsSpacelessScriptCharacter(character))
            {
                return true;
            }
        }

        return false;
    }

    // https://unicode-table.com/en/blocks/
    private static bool IsSpacelessScriptCharacter(char c)
    {
        // Checks single UTF-16 code units against fixed blocks. For example, 'あ' (0x3042) falls in
        // the first range.
        return (c >= 0x3040 && c <= 0x30FF) || // Japanese Hiragana and Katakana
               (c >= 0x4E00 && c <= 0x9FFF) || // Chinese Han Ideographs
               (c >= 0x3400 && c <= 0x4DBF) || // Han Extension A
               (c >= 0x0E00 && c <= 0x0E7F) || // Thai
               (c >= 0x0E80 && c <= 0x0EFF) || // Lao
               (c >= 0x1000 && c <= 0x109F) || // Myanmar
               (c >= 0x1780 && c <= 0x17FF); // Khmer
    }

    /// <summary>
    ///     Determine if the text can be separated by simple whitespace, or if another technique is needed (e.g. in Chinese
    ///     there is not space between characters without a syllable)
    /// </summary>
    public static bool IsWhitespaceSeparable(this string text)
    {
        // Null, empty, or text without any spaceless-script character is always treated as
        // separable.
        if (string.IsNullOrEmpty(text) || !text.ContainsSpacelessScriptCharacters())
        {
            return true;
        }

        // Mixed text counts as separable only if it has both a spaced-script letter and some
        // whitespace. For example, "東京 Tokyo" gives true, while "東京Tokyo" and "東京" give false.
        return text.ContainsSpacedScriptLetters() && text.Any(char.IsWhiteSpace);
    }

    /// <summary>
    ///     Takes the given string and makes it a valid filename. This method modifies the given string to remove any illegal
    ///     file name chars. Returns the updated best filename.
    /// </summary>
    public static string MakeValidFileName(this string suggestedName)
    {
        var filename = suggestedName;
        // Names that are already valid are returned unchanged.
        if (NameValidator.IsValidFileName(filename))
        {
            return filename;
        }

        // replace the filename's illegal characters with underscores
        var charArray = filename.ToCharArray();
        for (var i = 0; i < charArray.Length; i++)
        {
            if (!NameValidator.IsValidFilenameChar(charArray[i]))
            {
                charArray[i] = '_';
            }
        }

        // Replacement is one-for-one, so the length is kept. If the name is still invalid, the
        // result is a new GUID string unrelated to the input.
        filename = new string(charArray);

        // if the result is still not valid, just a GUID for the id
        return NameValidator.IsValidFileName(filename) ? filename : Guid.NewGuid().ToString();
    }
}
