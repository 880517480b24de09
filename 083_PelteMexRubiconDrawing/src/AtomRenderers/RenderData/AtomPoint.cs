namespace PelteMex.Rubicon.Drawing.AtomRenderers.RenderData
{
    /// <summary>
    /// An integer point, as in the outline of a polygon shape.
    /// </summary>
    public struct AtomPoint
    {
        public AtomPoint(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; set; }
        public int Y { get; set; }
    }
}
