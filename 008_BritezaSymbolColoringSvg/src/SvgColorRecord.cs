/*
 * Describes one color found in SVG text: its value, the notation it was written in, and the
 * character span that replacement overwrites.
 */
using Briteza.SymbolColoring.Interfaces;

namespace Briteza.SymbolColoring.Svg
{
    public enum SvgColorType
    {
        Hex3Digit,
        Hex6Digit,
        RgbValues,
        RgbPercentages,
        Named
    }

    public readonly struct SvgColorRecord : ISymbolColorData
    {
        /// <inheritdoc />
        public SymbolColor Color { get; }

        public SvgColorType ColorType { get; }

        /// <summary>
        /// Character index into the UTF-8-decoded string, not a byte offset.
        /// </summary>
        public int Position { get; }

        public int Length { get; }

        public SvgColorRecord(SymbolColor color, SvgColorType colorType, int position, int length)
        {
            Color = color;
            ColorType = colorType;
            Position = position;
            Length = length;
        }
    }
}
