using System.Collections.Generic;
using System.Drawing;
using PelteMex.Atom;
using PelteMex.Core;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Drawing.RenderData
{
    /// <summary>
    /// Makes the render data of an atom and its children apart from the window's render cycle (a
    /// page's thumbnail or print image): the atom is drawn into a device context of its own, with
    /// its top left corner at the origin and scaled by the given scale.
    /// </summary>
    public class RenderDataGenerator : IRenderDataGenerator
    {
        private readonly ITextMeasurementService _textMeasurementService;

        public RenderDataGenerator(ITextMeasurementService textMeasurementService)
        {
            _textMeasurementService = textMeasurementService;
        }

        public IList<AtomRenderData> GetRenderData(Atom.Atom atom, float scale, Size size)
        {
            var dc = new AtomDC(_textMeasurementService);
            dc.Resize(size);
            dc.StartNewRenderCycle(AtomDC.InvalidateAll);

            var matrix = new AtomMatrix();
            matrix.Translate(-atom.BoundingBox.X, -atom.BoundingBox.Y);
            matrix.Scale(scale, scale);
            dc.SetClientSpace(matrix, atom.BoundingBox);

            atom.Draw(dc);
            return dc.GetRenderUpdates();
        }
    }
}
