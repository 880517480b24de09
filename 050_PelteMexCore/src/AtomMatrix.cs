using System.Drawing;

namespace PelteMex.Core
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

        /// <summary>
        /// Drops the translation, so the matrix only scales and skews.
        /// </summary>
        public void ResetTranslation()
        {
            Elements[4] = 0;
            Elements[5] = 0;
        }

        /// <summary>
        /// Turns the matrix into its inverse; a matrix that cannot be inverted is left as it is.
        /// </summary>
        public void Invert()
        {
            float[] e = Elements;
            float det = e[0] * e[3] - e[1] * e[2];
            if (det == 0)
                return;

            float m11 = e[3] / det;
            float m12 = -e[1] / det;
            float m21 = -e[2] / det;
            float m22 = e[0] / det;
            float dx = -(e[4] * m11 + e[5] * m21);
            float dy = -(e[4] * m12 + e[5] * m22);
            e[0] = m11;
            e[1] = m12;
            e[2] = m21;
            e[3] = m22;
            e[4] = dx;
            e[5] = dy;
        }

        /// <summary>
        /// Appends a translation by (dx, dy), applied after this transform.
        /// </summary>
        public void Translate(float dx, float dy)
        {
            Elements[4] += dx;
            Elements[5] += dy;
        }

        /// <summary>
        /// Appends a scale by (sx, sy), applied after this transform.
        /// </summary>
        public void Scale(float sx, float sy)
        {
            Elements[0] *= sx;
            Elements[1] *= sy;
            Elements[2] *= sx;
            Elements[3] *= sy;
            Elements[4] *= sx;
            Elements[5] *= sy;
        }

        public void TransformPoint(ref PointF pt)
        {
            float[] e = Elements;
            pt = new PointF(pt.X * e[0] + pt.Y * e[2] + e[4], pt.X * e[1] + pt.Y * e[3] + e[5]);
        }
    }
}
