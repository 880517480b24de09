namespace Snap.Windows.WinUI.Common.Formatting;

using System;
using System.Collections.Generic;
using System.Linq;
using Snap.Core.Common;
using Briteza.DataStructures;

/// <summary>
/// Helper class for converting between code units and code points.
/// Code Unit: The smallest possible representation of text likely represented in some encoding (such as UTF-8).
/// Code Point: Typically represents single character, but in some cases it takes multiple code units to represent the codepoint,
///             such as unicode representations of emojis (e.g. [👩, zwj, 🚀])
/// </summary>
/// <remarks>
/// This is important because startIndex and length properties of a string are based upon code units, but our attributed string
/// ranges are based upon code points. When using an attributed string method that takes a StringRange (which is code point based)
/// we first need to convert it to a code unit range before invoking.
/// </remarks>
public class CodePointMetrics
{
    /// <summary>
    /// Text
    /// </summary>
    public string Text { get; }

    /// <summary>
    /// Holds the code-unit index where each code point starts. It is built once and is valid
    /// because Text never changes.
    /// </summary>
    private readonly Lazy<IReadOnlyList<int>> _codePoints;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="text">text we are computing the metrics of</param>
    public CodePointMetrics(string text)
    {
        // Construction stays cheap. The scan runs once, on the first conversion, and the default
        // Lazy mode makes that first build thread-safe.
        _codePoints = new Lazy<IReadOnlyList<int>>(ComputeCodePointMetrics);
        Text = text;
    }

    /// <summary>
    /// Converts the specified code point into a code unit. In other words,
    /// returns the index position of the specified code point.
    /// </summary>
    /// <param name="codePoint">The code point to convert into a code unit.</param>
    /// <returns>index into text of a codepoint, that is, how many code points in from the start of the string it is.</returns>
    public int ConvertToCodeUnit(int codePoint)
    {
        // Zero and negative positions clamp to the start of the string.
        if (codePoint <= 0)
        {
            return 0;
        }

        // Positions at or past the last code point clamp to Text.Length. For "a😀b", the starts are
        // [0, 1, 3]: point 2 maps to 3, and point 3 maps to 4.
        if (codePoint >= _codePoints.Value.Count)
        {
            return Text.Length;
        }

        return _codePoints.Value[codePoint];
    }

    /// <summary>
    /// Converts a code point range into a code unit range.
    /// </summary>
    /// <param name="codePointRange">The code point range to convert into a code unit range.</param>
    /// <returns>Returns a range where the location and length are measures in code units</returns>
    public BritezaRange<int> ConvertToCodeUnit(BritezaRange<int> codePointRange)
    {
        var startCodeUnit = ConvertToCodeUnit(codePointRange.Location);
        var endCodeUnit = ConvertToCodeUnit(codePointRange.Location + codePointRange.Length);
        // The length is the difference of the converted ends. In "a😀b", the code-point range (1,
        // 1) becomes (1, 2).
        return new BritezaRange<int>(startCodeUnit, endCodeUnit - startCodeUnit);
    }

    /// <summary>
    /// Converts the given code point ranges into code unit ranges.
    /// </summary>
    /// <param name="codepointRanges">The code point ranges to convert into code unit ranges.</param>
    /// <returns>Returns an enumeration of the value range after conversion</returns>
    public (BritezaRange<int>, BritezaRange<int>) ConvertToCodeUnits((BritezaRange<int>, BritezaRange<int>) codepointRanges)
    {
        // The pair is flattened into two ranges in order, so r[0] and r[1] are Item1 and Item2
        // converted.
        var r = ConvertToCodeUnits(codepointRanges.Item1.AsEnumerable().Concat(codepointRanges.Item2.AsEnumerable())).ToList();
        return (r[0], r[1]);
    }

    /// <summary>
    /// Converts the given code point ranges into code unit ranges.
    /// </summary>
    /// <param name="codepointRanges">The code point ranges to convert into code unit ranges.</param>
    /// <returns>Returns an enumeration of the valuee range after conversion</returns>
    public IEnumerable<BritezaRange<int>> ConvertToCodeUnits(IEnumerable<BritezaRange<int>> codepointRanges)
    {
        // This is a lazy iterator, so nothing is converted until the result is enumerated.
        foreach (var codePointRange in codepointRanges)
        {
            var startCodeUnit = ConvertToCodeUnit(codePointRange.Location);
            var endCodeUnit = ConvertToCodeUnit(codePointRange.Location + codePointRange.Length);
            yield return new BritezaRange<int>(startCodeUnit, endCodeUnit - startCodeUnit);
        }
    }

    /// <summary>
    /// Computes the code point metrics of the text
    /// </summary>
    /// <returns>list of code unit indices representing code points in the string</returns>
    private IReadOnlyList<int> ComputeCodePointMetrics()
    {
        var codePoints = new List<int>();
        var charIndex = 0;

        // For some reason using Char.ConvertToUtf32 and passing in the decoded string doesn't work (it returns bad values)
        // so we are doing the decoding ourselves.

        while (charIndex < Text.Length)
        {
            // The start is recorded before advancing. Each code point, including a joiner inside
            // an emoji sequence, gets its own entry.
            codePoints.Add(charIndex);

            // A high surrogate also skips its partner, so the low half is not counted as a
            // separate code point. A lone low surrogate still counts as one.
            if (char.IsHighSurrogate(Text, charIndex))
            {
                charIndex++;
            }

            charIndex++;
        }

        return codePoints;
    }
}
