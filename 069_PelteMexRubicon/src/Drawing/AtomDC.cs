using System.Drawing;
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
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

        public SizeF MeasureText(string text, FontDescr font)
        {
            var measurement = TextMeasurementService.MeasureText(new TextMeasureRequest(text, ToAtomFont(font)));
            return new SizeF(measurement.Width, measurement.Height);
        }

        public int SplitAt(string text, FontDescr font, float maxWidth)
        {
            return TextMeasurementService.SplitAt(new TextSplitRequest(text, ToAtomFont(font), maxWidth));
        }

        public int SplitAtExact(string text, FontDescr font, float maxWidth)
        {
            return TextMeasurementService.SplitAtExact(new TextSplitRequest(text, ToAtomFont(font), maxWidth));
        }

        /// <summary>
        /// The font as the renderer takes it. No font gives an empty one (no family, size 0),
        /// left to the renderer.
        /// </summary>
        internal static AtomFont ToAtomFont(FontDescr font)
        {
            return font == null
                ? new AtomFont()
                : new AtomFont { Family = font.Name, Size = font.PtSize, Style = font.Style };
        }
    }
}
