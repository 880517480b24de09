/*
 * Describes a printed page's layout: page and content sizes, content offset, margins, and whether
 * content overflows.
 */
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Printing
{
    public class PrintPageSizeInfo
    {
        public AtomSizeF PageSize { get; set; }
        public AtomSizeF ContentSize { get; set; }
        public AtomPointF Translation { get; set; }
        public PageMargins Margins { get; set; }
        public bool OverflowsBounds { get; set; }
    }
}
