/*
 * Tests the PDF print service and the page-size calculator. The print service is given a manager
 * double that records the options and returns one page, a PDF generator double whose output is the
 * page count and a script flag as two bytes, and a unique temporary user-data folder that is
 * deleted afterwards. The calculator tests follow fit scaling, per-page orientation with overflow,
 * and margin checks through concrete sizes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PelteMex.Atom;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Printing;
using Xunit;

namespace Program.Tests.PelteMex
{
    public class PrintingTests
    {
        /// <summary>
        /// Every member except PrintAllPages returns null or false, so only the options passed to
        /// PrintAllPages are tested.
        /// </summary>
        private sealed class OnePagePrintManager : IAtomPrintManager
        {
            public PagePrintOptions Options;
            public bool HasFixedContentSizes() => false;
            public IEnumerable<PrintPageInfo> GetPrintablePages(PrintSize pageSize) => null;
            public IEnumerable<AtomSizeInfo> GetPageAtomSizes(IEnumerable<string> pageIds) => null;
            public IPagePrintDataGenerator GetPrintDataGenerator(PagePrintOptions options, ApplicationMode mode = ApplicationMode.Use) => null;
            public IEnumerable<PrintPageSizeInfo> GetPageOutputSizes(IEnumerable<AtomSizeInfo> pages, PagePrintOptions options) => null;
            public IEnumerable<PrintPageRenderData> PrintAllPages(PagePrintOptions options, ApplicationMode mode = ApplicationMode.Use)
            {
                Options = options;
                return new[] { new PrintPageRenderData { Id = "1" } };
            }
        }

        private sealed class FakePdf : IPdfGeneratorService
        {
            /// <summary>
            /// The first byte is the page count, and the second is 1 only when fromScript is true.
            /// </summary>
            public Task<byte[]> GeneratePdfAsync(IEnumerable<PrintPageRenderData> pages, bool fromScript) =>
                Task.FromResult(new byte[] { (byte)pages.Count(), fromScript ? (byte)1 : (byte)0 });
        }

        private sealed class TempPaths : IFilePathService
        {
            public string ApplicationPath => UserDataPath;
            public string ApplicationDataPath => UserDataPath;
            /// <summary>
            /// A new GUID gives each instance its own folder.
            /// </summary>
            public string UserDataPath { get; } = Path.Combine(Path.GetTempPath(), "peltemex-print-" + Guid.NewGuid().ToString("N"));
            public ILanguageFileProvider LanguageFileProvider => null;
            public ISymbolFileProvider SymbolFileProvider => null;
        }

        [Fact]
        public async Task PdfPrint_WritesAllPagesOnLetterPaperUnderTheUsersPdfFolder()
        {
            var paths = new TempPaths();
            var manager = new OnePagePrintManager();
            try
            {
                // Prints a board whose path has a folder and an extension, and the PDF is expected
                // to be written under the user data path.
                await new PdfAtomPrintService(new FakePdf(), paths).PrintAsync(manager, "dir/Board.ce", PrintPageScaling.Fit, true);

                // 816 by 1056 is 8.5 by 11 inch letter paper at 96 units per inch. The orientation
                // is still expected to be Landscape.
                Assert.Equal(816, manager.Options.PaperSize.Width);
                Assert.Equal(1056, manager.Options.PaperSize.Height);
                Assert.Equal(PageOrientation.Landscape, manager.Options.PageOrientation);
                Assert.Equal(PrintPageScaling.Fit, manager.Options.PrintPageScaling);
                // Exactly one file goes into the "pdf" subfolder, named from the board file name
                // without its folder, followed by a space.
                var file = Assert.Single(Directory.GetFiles(Path.Combine(paths.UserDataPath, "pdf")));
                Assert.StartsWith("Board ", Path.GetFileName(file));
                // The bytes {1, 0} show one page, with the generator told the print does not come
                // from a script.
                Assert.Equal(new byte[] { 1, 0 }, File.ReadAllBytes(file));
            }
            finally
            {
                // Removes the temporary folder even when an assertion fails.
                if (Directory.Exists(paths.UserDataPath))
                    Directory.Delete(paths.UserDataPath, true);
            }
        }

        [Fact]
        public void Fit_ScalesAWideAtomOntoThePaperKeepingItsAspect()
        {
            var options = new PagePrintOptions
            {
                PrintScale = 1,
                PaperSize = new PrintSize { Width = 600, Height = 800 },
                PageOrientation = PageOrientation.Portrait,
                PrintPageScaling = PrintPageScaling.Fit
            };
            var info = new PrintPageSizeInfo();

            // The 1200 by 800 atom must fit 600 by 800 paper with no margins. Width allows
            // 600/1200 = 0.5 and height allows 800/800 = 1, so the smaller value, 0.5, gives 600
            // by 400.
            AtomPageSizeCalculator.GetPageSize(new AtomSizeF(1200, 800), options, info, PageMargins.Empty, out float printScale);

            Assert.Equal(0.5f, printScale);
            Assert.Equal(600, info.ContentSize.Width);
            Assert.Equal(400, info.ContentSize.Height);
            Assert.False(info.OverflowsBounds);
        }

        [Fact]
        public void PerPage_TurnsThePaperToTheAtomsShapeAndActualReportsOverflow()
        {
            var options = new PagePrintOptions
            {
                PrintScale = 1,
                PaperSize = new PrintSize { Width = 600, Height = 800 },
                PageOrientation = PageOrientation.PerPage,
                PrintPageScaling = PrintPageScaling.Actual
            };

            // The atom is wider than it is tall, so PerPage turns the paper to 800 by 600. Actual
            // keeps scale 1, and 900 is wider than 800, so the content overflows.
            var info = AtomPageSizeCalculator.GetPageSize(new AtomSizeF(900, 500), options);

            Assert.Equal(800, info.PageSize.Width);
            Assert.Equal(600, info.PageSize.Height);
            Assert.True(info.OverflowsBounds);
        }

        [Fact]
        public void ValidateMargin_ReplacesMarginsThatLeaveTooLittleRoom()
        {
            var kept = new PageMargins(10, 10, 10, 10);
            // Margins of 10 leave enough room on 600 by 800 and are returned unchanged.
            Assert.Equal(kept, AtomPageSizeCalculator.ValidateMargin(new AtomSizeF(600, 800), kept));

            // On a page only 120 high these margins are replaced: left becomes PageMargins.Default
            // and top becomes 0.
            var reset = AtomPageSizeCalculator.ValidateMargin(new AtomSizeF(600, 120), new PageMargins(50, 10, 50, 10));
            Assert.Equal(PageMargins.Default, reset.Left);
            Assert.Equal(0, reset.Top);
        }
    }
}
