using System;
using Common.Base.DataTypes;

namespace PelteMex.Rubicon.Drawing.AtomRenderers.RenderData
{
    /// <summary>
    /// The font a text shape is drawn and measured with. Two fonts are equal when family, size
    /// and style are, so a font can key a measurement cache.
    /// </summary>
    public class AtomFont : IEquatable<AtomFont>
    {
        public AtomFont()
        {
        }

        public AtomFont(AtomFont font)
        {
            Family = font.Family;
            Size = font.Size;
            Style = font.Style;
        }

        public string Family { get; set; }
        public float Size { get; set; }
        public AtomFontStyle Style { get; set; }

        public bool Equals(AtomFont other)
        {
            return other != null && string.Equals(Family, other.Family) && Size.Equals(other.Size) && Style == other.Style;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as AtomFont);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Family, Size, Style);
        }
    }
}
