using System.Collections.Generic;
using PelteMex.Atom;

namespace PelteMex.Rubicon.Printing
{
    /// <summary>
    /// Offers the pages of something printable (an atom, the pages of a project, the message
    /// window) with their sizes, and makes their print data.
    /// </summary>
    public interface IAtomPrintManager
    {
        bool HasFixedContentSizes();
        IEnumerable<PrintPageInfo> GetPrintablePages(PrintSize pageSize);
        IEnumerable<AtomSizeInfo> GetPageAtomSizes(IEnumerable<string> pageIds);
        IPagePrintDataGenerator GetPrintDataGenerator(PagePrintOptions options, ApplicationMode mode = ApplicationMode.Use);
        IEnumerable<PrintPageRenderData> PrintAllPages(PagePrintOptions options, ApplicationMode mode = ApplicationMode.Use);
        IEnumerable<PrintPageSizeInfo> GetPageOutputSizes(IEnumerable<AtomSizeInfo> pages, PagePrintOptions options);
    }
}
