/*
 * Holds a read-only list of PelteMex atom render data that is set once in the constructor; the
 * move renderer builds on it and adds the state of a move.
 */
namespace Briteza.Atlas.Internal.DataModel
{
    class BritezaAtlasAtomCommanderRenderer
    {
        public BritezaAtlasAtomCommanderRenderer(System.Collections.Generic.IReadOnlyList<PelteMex.Rubicon.Drawing.AtomRenderers.RenderData.AtomRenderData> renderDataList)
        {
            RenderDataList = renderDataList;
        }

        public System.Collections.Generic.IReadOnlyList<PelteMex.Rubicon.Drawing.AtomRenderers.RenderData.AtomRenderData> RenderDataList { get; }
    }
}
