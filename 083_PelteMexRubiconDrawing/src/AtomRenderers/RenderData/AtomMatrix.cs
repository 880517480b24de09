namespace PelteMex.Rubicon.Drawing.AtomRenderers.RenderData
{
    /// <summary>
    /// An affine transform as six elements: scale/skew m11, m12, m21, m22, then the translation
    /// dx, dy. Elements 0 and 3 are therefore the horizontal and vertical scale.
    /// </summary>
    public class AtomMatrix
    {
        public AtomMatrix()
        {
            Elements = new float[] { 1, 0, 0, 1, 0, 0 };
        }

        public AtomMatrix(float[] elements)
        {
            Elements = elements;
        }

        public float[] Elements { get; }

        public AtomMatrix Clone()
        {
            return new AtomMatrix((float[])Elements.Clone());
        }
    }
}
