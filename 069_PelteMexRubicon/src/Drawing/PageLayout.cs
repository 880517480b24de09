using PelteMex.Core;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Drawing
{
    /// <summary>
    /// Where the page lies in the window and the design aids drawn over it: the grid (its spacing
    /// in window units) and the rulers.
    /// </summary>
    public class PageLayout
    {
        public PageLayout(AtomRect pageRect, AtomRect screenRect)
        {
            PageRect = pageRect;
            ScreenRect = screenRect;
        }

        /// <summary>
        /// The page's bounding box.
        /// </summary>
        public AtomRect PageRect { get; }

        /// <summary>
        /// The page's rectangle in window coordinates.
        /// </summary>
        public AtomRect ScreenRect { get; }

        public bool GridVisible { get; set; }

        public float GridSpacingX { get; set; }

        public float GridSpacingY { get; set; }

        public bool RulersVisible { get; set; }

        public UnitType RulerUnitType { get; set; }
    }
}
