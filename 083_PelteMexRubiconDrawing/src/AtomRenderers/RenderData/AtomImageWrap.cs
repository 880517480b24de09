namespace PelteMex.Rubicon.Drawing.AtomRenderers.RenderData
{
    /// <summary>
    /// Whether an image is stretched once over its rect or repeated across it.
    /// </summary>
    public enum AtomImageWrap
    {
        Clamp,
        Tile
    }
}
