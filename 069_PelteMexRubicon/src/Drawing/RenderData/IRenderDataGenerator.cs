using System.Collections.Generic;
using System.Drawing;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Drawing.RenderData
{
    /// <summary>
    /// Makes the render data of an atom and its children at the given scale.
    /// </summary>
    public interface IRenderDataGenerator
    {
        IList<AtomRenderData> GetRenderData(Atom.Atom atom, float scale, Size size);
    }
}
