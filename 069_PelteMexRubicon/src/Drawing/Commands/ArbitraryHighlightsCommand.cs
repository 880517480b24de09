using System.Drawing;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Drawing.Commands
{
    /// <summary>
    /// Highlights screen areas that belong to no atom. Null rectangles highlight nothing.
    /// </summary>
    public class ArbitraryHighlightsCommand : IAtomRendererCommand
    {
        public ArbitraryHighlightsCommand(AtomRect[] rects, Color highlightColor, bool removePrevious)
        {
            Rects = rects;
            HighlightColor = highlightColor;
            RemovePrevious = removePrevious;
        }

        public AtomRect[] Rects { get; }
        public Color HighlightColor { get; }
        public bool RemovePrevious { get; }
    }
}
