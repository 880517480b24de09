/*
 * Immutable per-side page margins in whole page units, with per-axis totals that the page size
 * code subtracts from the paper size.
 */
namespace PelteMex.Rubicon.Printing
{
    public struct PageMargins
    {
        /// <summary>
        /// 50 per side, used as the settings fallback and when invalid margins are reset.
        /// </summary>
        public const int Default = 50;
        public static PageMargins Empty = new PageMargins(0, 0, 0, 0);

        public PageMargins(int top, int left, int bottom, int right)
        {
            Top = top;
            Left = left;
            Bottom = bottom;
            Right = right;
        }

        public int Top { get; }
        public int Left { get; }
        public int Bottom { get; }
        public int Right { get; }

        public int HorizontalTotal => Left + Right;
        public int VerticalTotal => Top + Bottom;
    }
}
