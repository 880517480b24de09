using System;

namespace Common.Base.DataTypes
{
    /// <summary>
    /// Style flags of an AtomFont; they combine.
    /// </summary>
    [Flags]
    public enum AtomFontStyle
    {
        Regular = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4,
        Strikethrough = 8
    }
}
