/*
 * Render data for a line atom carries a single draw shape rather than a list.
 */
using System.Collections.Generic;
using PelteMex.Atom;

namespace PelteMex.Rubicon.Drawing.AtomRenderers.RenderData
{
    /// <summary>
    /// A line atom.
    /// </summary>
    public class LineRenderData : AtomRenderData
    {
        public IDrawShape Line { get; set; }
    }
}
