/*
 * Mutable float width and height for print sizes. Implicit conversions to and from AtomSizeF, and
 * from System.Drawing.Size, let either be passed where a PrintSize is expected.
 */
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using System.Drawing;

namespace PelteMex.Rubicon.Printing
{
    public class PrintSize
    {
        public float Width { get; set; }
        public float Height { get; set; }

        public static implicit operator PrintSize(AtomSizeF size)
        {
            return new PrintSize { Width = size.Width, Height = size.Height };
        }

        public static implicit operator PrintSize(Size size)
        {
            return new PrintSize { Width = size.Width, Height = size.Height };
        }

        public static implicit operator AtomSizeF(PrintSize size)
        { 
            return new AtomSizeF(size.Width, size.Height);
        }
    }
}
