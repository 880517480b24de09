using PelteMex.Rubicon.Atoms;

namespace PelteMex.Rubicon.Printing
{
    /// <summary>
    /// Prints single atoms: the page id is the atom's id, looked up again for every page.
    /// </summary>
    public class AtomPagePrintDataGenerator : IPagePrintDataGenerator
    {
        private readonly PagePrintOptions _options;
        private readonly AtomPrintDataGenerator _atomPrintDataGenerator;
        private readonly IAtomLookup _atomLookup;

        public AtomPagePrintDataGenerator(PagePrintOptions options, AtomPrintDataGenerator atomPrintDataGenerator, IAtomLookup atomLookup)
        {
            _options = options;
            _atomPrintDataGenerator = atomPrintDataGenerator;
            _atomLookup = atomLookup;
        }

        public PrintPageRenderData PrintPage(string pageId)
        {
            return _atomPrintDataGenerator.GeneratePrintData(pageId, _atomLookup.FindAtomById(pageId), _options);
        }
    }
}
