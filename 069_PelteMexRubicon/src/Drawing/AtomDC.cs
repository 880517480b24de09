using System.Drawing;
using PelteMex.Atom;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Drawing
{
    /// <summary>
    /// The device context of a main window: text is measured through the platform's service.
    /// </summary>
    public class AtomDC : IAtomDC
    {
        /// <summary>
        /// The area that stands for the whole window when it is invalidated.
        /// </summary>
        public static readonly Rectangle InvalidateAll = new Rectangle(int.MinValue / 2, int.MinValue / 2, int.MaxValue, int.MaxValue);

        public AtomDC(ITextMeasurementService textMeasurementService)
        {
            TextMeasurementService = textMeasurementService;
        }

        public ITextMeasurementService TextMeasurementService { get; }

        /// <summary>
        /// The area drawing is clipped to, in window coordinates; null clips nothing.
        /// </summary>
        public RectangleF? ClipRect { get; set; }
    }
}
