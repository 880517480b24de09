using PelteMex.Rubicon.Drawing.Shapes;

namespace PelteMex.Rubicon.Drawing.AtomRenderers.RenderData
{
    /// <summary>
    /// A symbol with its label. Inside a tab control the symbol and label are placed at their tab-space rects.
    /// </summary>
    public class SmartSymRenderData : AtomRenderData
    {
        public ImageDrawShape Image { get; set; }
        public LabelRenderData LabelRenderData { get; set; }
        public AtomRectF TabSpaceSymbolRect { get; set; }
        public AtomRectF TabSpaceLabelRect { get; set; }
    }
}
