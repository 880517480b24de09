namespace PelteMex.Rubicon.Drawing.AtomRenderers.RenderData
{
    /// <summary>
    /// What a renderer needs to draw one atom: which atom it is and where it lies.
    /// </summary>
    public class AtomRenderData
    {
        public string AtomId { get; set; }
        public AtomRect Rect { get; set; }
    }
}
