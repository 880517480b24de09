using System.Drawing;
using PelteMex.Themes;

namespace PelteMex.Rubicon.Drawing.AtomRenderers.RenderData
{
    /// <summary>
    /// What a renderer needs to draw one atom: which atom it is, its parent, where it lies and at
    /// what scale, and what its children are clipped to.
    /// </summary>
    public class AtomRenderData
    {
        public string AtomId { get; set; }
        /// <summary>
        /// The atom whose transform and clip this one is drawn in; null for a top atom.
        /// </summary>
        public string ParentAtomId { get; set; }
        public string AtomType { get; set; }
        public AtomRect Rect { get; set; }
        public AtomPointF Scale { get; set; }
        /// <summary>
        /// The area the children are clipped to, in the atom's own coordinates.
        /// </summary>
        public Rectangle ClientRect { get; set; }
        public ThemeClipContent ClipContent { get; set; }
        /// <summary>
        /// True unless set otherwise, so render data made outside the page engine (a pop-up, say)
        /// shows.
        /// </summary>
        public bool Visible { get; set; } = true;
        public bool Hidden { get; set; }
        public bool Enabled { get; set; }
        public int ZOrder { get; set; }
    }
}
