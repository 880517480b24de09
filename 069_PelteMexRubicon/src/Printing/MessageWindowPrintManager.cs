/*
 * Prints a message window's text over as many pages as it needs. GetPrintData lays the whole text
 * out in a TextContent sized to the paper minus margins, walks it into page ranges of visible
 * lines and caches the result keyed by paper size. The page-listing and printing entry points go
 * through it, so page ids stay stable while the paper size is unchanged. Margins come from
 * settings and are checked by AtomPageSizeCalculator.ValidateMargin, and single pages are rendered
 * by MessageWindowPrintPagePrintDataGenerator.
 */
using System.Collections.Generic;
using System.Linq;
using AppManager.UWBridge;
using PelteMex.Atom;
using PelteMex.Atom.Entities;
using PelteMex.Core.Printing;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Rubicon;
using PelteMex.LWData;

namespace PelteMex.Rubicon.Printing
{
    public class MessageWindowPrintManager : IAtomPrintManager
    {
        private readonly MessageWindow _messageWindow;
        private readonly ITextMeasurementService _textMeasurementService;
        private MessageWindowPrintData _cachedPrintData;

        public MessageWindowPrintManager(MessageWindow messageWindow, ITextMeasurementService textMeasurementService)
        {
            _messageWindow = messageWindow;
            _textMeasurementService = textMeasurementService;
        }

        public IEnumerable<PrintPageInfo> GetPrintablePages(PrintSize pageSize)
        {
            var printData = GetPrintData(pageSize);
            return printData.Pages.Select(p => new PrintPageInfo { Id = p.Id }).ToList();
        }

        /// <summary>
        /// Each page runs from a start line to the last line visible from it in the text area; the
        /// next page starts after that line, and the walk ends when NextLine returns null.
        /// </summary>
        private static IEnumerable<MessageWindowPage> TextLineIterator(TextContent textContent)
        {
            var start = textContent.GetFirstLine();
            while (start != null)
            {
                var end = textContent.GetLastVisibleLine(start, false);
                yield return new MessageWindowPage(start, end);

                start = textContent.NextLine(end);
            }
        }

        public IEnumerable<AtomSizeInfo> GetPageAtomSizes(IEnumerable<string> pageIds)
        {
            // Every page reports the whole window's size, whatever its id.
            return pageIds.Select(id => new AtomSizeInfo() { Id = id, Size = (PrintSize)_messageWindow.Size }).ToList();
        }

        public IPagePrintDataGenerator GetPrintDataGenerator(PagePrintOptions options, ApplicationMode mode = ApplicationMode.Use)
        {
            // Pagination is refreshed for this paper size first, so the generator holds the
            // current page ids.
            var printData = GetPrintData(options.PaperSize);
            return new MessageWindowPrintPagePrintDataGenerator(printData, options, _textMeasurementService);
        }

        public IEnumerable<PrintPageRenderData> PrintAllPages(PagePrintOptions options, ApplicationMode mode = ApplicationMode.Use)
        {
            var printData = GetPrintData(options.PaperSize);
            using (var printer = new MessageWindowPrintPagePrintDataGenerator(printData, options, _textMeasurementService))
            {
                // The cache was just set for this paper size by GetPrintData; ToList makes every
                // page render before the generator is disposed.
                return _cachedPrintData.Pages.Select(p => printer.PrintPage(p.Id)).ToList();
            }
        }

        public IEnumerable<PrintPageSizeInfo> GetPageOutputSizes(IEnumerable<AtomSizeInfo> pages, PagePrintOptions options)
        {
            // Margins are rebuilt from the resolved paper size, which is the window's client area
            // when no paper is set.
            var paperSize = GetPaperSize(options.PaperSize);
            var margin = MessageWindowPrintMargins((AtomSizeF)paperSize);

            return pages.Select(p => AtomPageSizeCalculator.GetPageSize((AtomSizeF)p.Size, options, margin)).ToList();
        }

        private MessageWindowPrintData GetPrintData(PrintSize pageSize)
        {
            pageSize = GetPaperSize(pageSize);

            // Rebuilds only when there is no cache or the paper size differs.
            if (_cachedPrintData?.IsValid(pageSize) != true)
            {
                var margin = MessageWindowPrintMargins((AtomSizeF)pageSize);

                var textContent = CreateTextContent(pageSize, margin);
                var pages = TextLineIterator(textContent).ToList();
                _cachedPrintData = new MessageWindowPrintData(pageSize, textContent, pages, margin);
            }

            return _cachedPrintData;
        }

        private static PageMargins MessageWindowPrintMargins(AtomSizeF paperSize)
        {
            // Each side reads its own setting with a fallback of 50; the PageMargins constructor
            // takes top, left, bottom, right.
            return AtomPageSizeCalculator.ValidateMargin(paperSize, new PageMargins(
                LWDataManager.Settings.GetInteger("MsgWndPrintMarginTop", PageMargins.Default),
                LWDataManager.Settings.GetInteger("MsgWndPrintMarginLeft", PageMargins.Default),
                LWDataManager.Settings.GetInteger("MsgWndPrintMarginBottom", PageMargins.Default),
                LWDataManager.Settings.GetInteger("MsgWndPrintMarginRight", PageMargins.Default)));
        }

        private TextContent CreateTextContent(PrintSize pageSize, PageMargins margin)
        {
            var text = _messageWindow.GetText(null, null, GetTextType.All, true, true, true);
            // The text area is the paper minus margins, cut to integers, e.g. 850x1100 paper with
            // 50 on each side gives 750x1000.
            return new TextContent(_messageWindow, text,
                (int)(pageSize.Width - margin.HorizontalTotal),
                (int)(pageSize.Height - margin.VerticalTotal),
                _messageWindow.GetTextFormattingStyle(), MessageWindow.DefaultParaFormat(_messageWindow.HorzJust),
                _messageWindow.VertJust, singleLine: false, isAutomatic: false);
        }

        private PrintSize GetPaperSize(PrintSize paperSize)
        {
            var printSize = paperSize;
            // With no paper size the window's client area is used as the page, so pagination
            // follows the on-screen layout.
            if(paperSize == null)
            {
                printSize = new PrintSize();
                printSize.Width = _messageWindow.ClientRect.Width;
                printSize.Height = _messageWindow.ClientRect.Height;
            }

            return printSize;
        }

        public bool HasFixedContentSizes() => false;
    }
}
