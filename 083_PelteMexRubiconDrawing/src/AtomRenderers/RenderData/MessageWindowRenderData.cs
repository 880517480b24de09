using System.Collections.Generic;
using PelteMex.Atom;

namespace PelteMex.Rubicon.Drawing.AtomRenderers.RenderData
{
    /// <summary>
    /// The message window: background, text, then the misspelling marks.
    /// </summary>
    public class MessageWindowRenderData : AtomRenderData
    {
        public List<IDrawShape> Background { get; set; }
        public List<IDrawShape> Text { get; set; }
        public List<IDrawShape> Misspellings { get; set; }
    }
}
