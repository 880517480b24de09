using System;

namespace Snap.Core.LanguageModel
{
    /// <summary>
    /// Formatting of a range of text. Formatting toggles bits, so the values are flags.
    /// </summary>
    [Flags]
    public enum TextAttribute
    {
        None = 0,
        Bold = 1 << 0,
        Italic = 1 << 1,
        Underline = 1 << 2,
        Strikethrough = 1 << 3,
        Autocapitalize = 1 << 4,
        NonLinguistic = 1 << 5,
        All = Bold | Italic | Underline | Strikethrough | Autocapitalize | NonLinguistic
    }
}
