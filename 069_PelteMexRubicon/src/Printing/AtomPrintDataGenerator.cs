/*
 * Builds the print record for one atom: it takes the atom's print size, lets
 * AtomPageSizeCalculator fill the page size, content size, translation and overflow fields with no
 * margins, then asks the injected render data generator for the atom's drawing data at the
 * resulting print scale.
 */
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.RenderData;

namespace PelteMex.Rubicon.Printing
{
    public class AtomPrintDataGenerator
    {
        private readonly IRenderDataGenerator _renderDataGenerator;

        public AtomPrintDataGenerator(IRenderDataGenerator renderDataGenerator)
        {
            _renderDataGenerator = renderDataGenerator;
        }

        public PrintPageRenderData GeneratePrintData(string id, Atom.Atom atom, PagePrintOptions printOptions)
        {
            var renderData = new PrintPageRenderData
            {
                Id = id,
                Name = atom.Name
            };

            var printSize = AtomPageSizeCalculator.GetAtomPrintSize(atom);
            AtomPageSizeCalculator.GetPageSize((AtomSizeF)printSize, printOptions, renderData, PageMargins.Empty, out float printScale);

            renderData.RenderData = _renderDataGenerator.GetRenderData(atom, printScale, printSize);

            return renderData;
        }
    }
}
