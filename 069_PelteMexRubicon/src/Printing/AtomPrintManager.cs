/*
 * Print manager for a single atom named by id: it reports at most one printable page, whose id is
 * the atom id, and looks the atom up again on each call instead of holding it. Page sizes come
 * from AtomPageSizeCalculator with empty margins, and rendering goes either to an
 * AtomPagePrintDataGenerator for page-by-page output or straight to AtomPrintDataGenerator when
 * all pages are printed at once.
 */
using System.Collections.Generic;
using System.Linq;
using AppManager.UWBridge;
using PelteMex.Atom;
using PelteMex.Core.Printing;
using PelteMex.Rubicon.Atoms;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Printing
{
    [RubiconObjectProxyable]
    public class AtomPrintManager : IAtomPrintManager
    {
        private readonly string _atomId;
        private readonly IAtomLookup _atomLookup;
        private readonly AtomPrintDataGenerator _atomPrintDataGenerator;

        public AtomPrintManager(string atomId, IAtomLookup atomLookup, AtomPrintDataGenerator atomPrintDataGenerator)
        {
            _atomId = atomId;
            _atomLookup = atomLookup;
            _atomPrintDataGenerator = atomPrintDataGenerator;
        }

        public bool HasFixedContentSizes() => false;

        /// <summary>
        /// The page size argument is not used; an atom missing from the lookup yields no pages
        /// rather than an error.
        /// </summary>
        public IEnumerable<PrintPageInfo> GetPrintablePages(PrintSize pageSize)
        {
            var atom = _atomLookup.FindAtomById(_atomId);
            if(atom == null)
            {
                return Enumerable.Empty<PrintPageInfo>();
            }
            else
            {
                return new[]
                {
                    new PrintPageInfo
                    {
                        Id = _atomId,
                        Name = atom.Name
                    }
                };
            }
        }

        public IEnumerable<AtomSizeInfo> GetPageAtomSizes(IEnumerable<string> pageIds)
        {
            // Each id is looked up on its own, so the sizes follow whatever ids the caller passes;
            // ToList runs all lookups immediately.
            return pageIds.Select(id => new AtomSizeInfo()
            {
                Id = id,
                Size = (PrintSize)AtomPageSizeCalculator.GetAtomPrintSize(_atomLookup.FindAtomById(id))
            }).ToList();
        }

        public IPagePrintDataGenerator GetPrintDataGenerator(PagePrintOptions options, ApplicationMode mode = ApplicationMode.Use)
        {
            return new AtomPagePrintDataGenerator(options, _atomPrintDataGenerator, _atomLookup);
        }

        /// <summary>
        /// Same single page as GetPrintablePages, rendered at once; the mode argument is not used.
        /// </summary>
        public IEnumerable<PrintPageRenderData> PrintAllPages(PagePrintOptions options, ApplicationMode mode = ApplicationMode.Use)
        {
            var atom = _atomLookup.FindAtomById(_atomId);
            if(atom == null)
            {
                return Enumerable.Empty<PrintPageRenderData>();
            }
            return new []{ _atomPrintDataGenerator.GeneratePrintData(_atomId, atom, options)};
        }

        public IEnumerable<PrintPageSizeInfo> GetPageOutputSizes(IEnumerable<AtomSizeInfo> pages, PagePrintOptions options)
        {
            // No margins are passed here, so the whole paper counts as content area.
            return pages.Select(p => AtomPageSizeCalculator.GetPageSize((AtomSizeF)p.Size, options)).ToList();
        }
    }
}
