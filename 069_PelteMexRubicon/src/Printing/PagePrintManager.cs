/*
 * Produces page-based print data for a project. It walks the project's data folders to list
 * printable pages, then renders or measures them through a PagePrintDataGenerator built from the
 * injected services. A generator is created per call and disposed when the call ends, so results
 * are materialized into lists first. HasFixedContentSizes always reports true.
 */
using PelteMex.AppManager;
using PelteMex.Atom;
using PelteMex.Rubicon.AppManager;
using PelteMex.Rubicon.Rubicon;
using DataManager;
using ProjectSys;
using System.Collections.Generic;
using System.Linq;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Printing
{
    [RubiconObjectProxyable]
    public class PagePrintManager : IAtomPrintManager
    {
        private readonly IAppMngr _appMngr;
        private readonly IMainWindowHost _mainWindowHost;
        private readonly MpsManager _manager;
        private readonly OpenPageManager _openPageManager;
        private readonly ITextMeasurementService _textMeasurementService;
        private readonly AtomPrintDataGenerator _printDataGenerator;

        public PagePrintManager(IAppMngr appMngr, IMainWindowHost mainWindowHost, MpsManager manager, OpenPageManager openPageManager, ITextMeasurementService textMeasurementService, AtomPrintDataGenerator printDataGenerator)

        {
            _appMngr = appMngr;
            _mainWindowHost = mainWindowHost;
            _manager = manager;
            _openPageManager = openPageManager;
            _textMeasurementService = textMeasurementService;
            _printDataGenerator = printDataGenerator;
        }

        public bool HasFixedContentSizes()
        {
            return true;
        }

        /// <summary>
        /// The list comes from the folder tree under RootProject, with recursion enabled.
        /// </summary>
        public IEnumerable<PrintPageInfo> GetPrintablePages(PrintSize pageSize)
        {
            var list = new List<PrintPageInfo>();
            GetProjectPages(_manager.RootProject, list, true);
            return list;
        }

        public IEnumerable<AtomSizeInfo> GetPageAtomSizes(IEnumerable<string> pageIds)
        {
            // Uses null options with the default Player mode; ToList runs inside the using block
            // so every size is measured before the generator is disposed.
            using (var printDataGenerator = GetPrintDataGenerator(null))
            {
                return pageIds.Select(p => new AtomSizeInfo { Id = p, Size = printDataGenerator.GetPageSize(p) }).ToList();
            }
        }

        /// <summary>
        /// Explicit interface member that forwards to the public overload, which returns the
        /// concrete generator type.
        /// </summary>
        IPagePrintDataGenerator IAtomPrintManager.GetPrintDataGenerator(PagePrintOptions options, ApplicationMode mode)
        {
            return this.GetPrintDataGenerator(options, mode);
        }
        public PagePrintDataGenerator GetPrintDataGenerator(PagePrintOptions options, ApplicationMode mode = ApplicationMode.Player)
        {
            return new PagePrintDataGenerator(options, mode, _appMngr, _manager, _textMeasurementService, _openPageManager, _printDataGenerator);
        }

        public IEnumerable<PrintPageRenderData> PrintAllPages(PagePrintOptions options, ApplicationMode mode = ApplicationMode.Player)
        {
            using (var printer = GetPrintDataGenerator(options, mode))
            {
                // Pages render in tree order. Id parses back to int because GetProjectPages stores
                // RecordID as text, and ToList forces rendering before the generator is disposed.
                return GetPrintablePages(options.PaperSize).Select(p =>  printer.PrintPage(_mainWindowHost.MainWindow, int.Parse(p.Id))).ToList();
            }
        }

        public IEnumerable<PrintPageSizeInfo> GetPageOutputSizes(IEnumerable<AtomSizeInfo> pages, PagePrintOptions options)
        {
            // Each size is computed independently with the same options, and results keep the
            // input order.
            return pages.Select(p => AtomPageSizeCalculator.GetPageSize(p.Size, options)).ToList();
        }

        private static void GetProjectPages(DataFolder folder, List<PrintPageInfo> pageList, bool recurse)
        {
            foreach (DataRecord child in folder)
            {
                // Children with ObjectTypeID 1010, or 1011 when recurse is set, are descended into
                // as folders; those with 1030 become page entries; all others are skipped.
                if ((recurse && child.ObjectTypeID == 1011) || child.ObjectTypeID == 1010)
                    GetProjectPages((DataFolder)child, pageList, true);
                else if (child.ObjectTypeID == 1030)
                {
                    pageList.Add(new PrintPageInfo
                    {
                        Id = child.RecordID.ToString(),
                        Name = child.Name,
                    });
                }
            }
        }
    }
}
