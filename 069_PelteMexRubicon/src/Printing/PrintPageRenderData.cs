/*
 * Adds page identity and the atom render data to draw to a page's size information.
 */
using System.Collections.Generic;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Printing
{
    public class PrintPageRenderData : PrintPageSizeInfo
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public IList<AtomRenderData> RenderData { get; set; }
    }
}
