namespace PelteMex.Rubicon.Drawing.AtomRenderers.RenderData
{
    /// <summary>
    /// A point (or a pair of x and y factors) in floating point.
    /// </summary>
    public struct AtomPointF
    {
        public AtomPointF(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; set; }
        public float Y { get; set; }
    }
}
