using Common.Base.DataTypes;

namespace PelteMex.Atom
{
    /// <summary>
    /// A font as an atom keeps it: face name, size in points and style flags. It never changes;
    /// a changed font is a new descriptor.
    /// </summary>
    public class FontDescr
    {
        public FontDescr(string name, float ptSize, AtomFontStyle style)
        {
            Name = name;
            PtSize = ptSize;
            Style = style;
        }

        public string Name { get; }

        public float PtSize { get; }

        public AtomFontStyle Style { get; }
    }
}
