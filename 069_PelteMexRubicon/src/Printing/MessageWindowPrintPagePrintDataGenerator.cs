/*
 * Renders one page of paginated message window text as print data. PrintPage finds the page range
 * by id in the shared MessageWindowPrintData, runs the page geometry through
 * AtomPageSizeCalculator with the margins used for pagination, draws only that page's lines into
 * the area inside the margins and wraps the shapes in a single MessageWindowRenderData.
 */
using System;
using System.Linq;
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Drawing.AtomRenderers;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.TextContentRenderers;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Printing
{
    public class MessageWindowPrintPagePrintDataGenerator : IPagePrintDataGenerator, IDisposable
    {
        private readonly MessageWindowPrintData _printData;
        private readonly PagePrintOptions _options;
        private readonly ITextMeasurementService _textMeasurementService;

        public MessageWindowPrintPagePrintDataGenerator(MessageWindowPrintData printData, PagePrintOptions options, ITextMeasurementService textMeasurementService)
        {
            _printData = printData;
            _options = options;
            _textMeasurementService = textMeasurementService;
        }

        public PrintPageRenderData PrintPage(string pageId)
        {
            // Unknown ids, including ids from an earlier pagination, give null.
            var page = _printData.Pages.FirstOrDefault(p => p.Id == pageId);
            if (page == null)
            {
                return null;
            }

            var renderer = new TextContentRenderer(_printData.TextContent);

            var paperSize = (AtomSizeF)_printData.PrintSize;
            var renderData = new PrintPageSizeInfo();
            // The cached paper size is passed, so the drawing area below matches the area the text
            // was paginated into; preview and print scaling reach the output only through
            // printScale and the translation.
            AtomPageSizeCalculator.GetPageSize(paperSize, _options, renderData, _printData.RequestedMargins, out float printScale);
            var drawDC = new AtomDrawDC(_printData.TextContent.Owner, _textMeasurementService);
            var size = new System.Drawing.SizeF(paperSize.Width - renderData.Margins.HorizontalTotal,
                paperSize.Height - renderData.Margins.VerticalTotal);
            var shapeData = renderer.Draw(drawDC, new System.Drawing.RectangleF(System.Drawing.PointF.Empty, size), page.Start, page.End, null);

            return new PrintPageRenderData
            {
                Id = pageId,
                Name = pageId,
                PageSize = renderData.PageSize,
                ContentSize = renderData.ContentSize,
                Translation = renderData.Translation,
                OverflowsBounds = false,
                RenderData = new AtomRenderData[]
                {
                    new MessageWindowRenderData
                    {
                        // The page id doubles as atom id, the text is drawn from the page origin,
                        // and the background and misspelling lists are empty. OverflowsBounds is
                        // false since each page holds only lines visible in the text area.
                        AtomId = pageId,
                        AtomType = "MessageWindow",
                        Visible = true,
                        Hidden = false,
                        Enabled = true,
                        ZOrder = 0,
                        Rect = new AtomRect(0, 0, (int) size.Width, (int) size.Height),
                        Scale = new AtomPointF(printScale, printScale),
                        Text = shapeData,
                        Background = new System.Collections.Generic.List<PelteMex.Atom.IDrawShape>(),
                        Misspellings = new System.Collections.Generic.List<PelteMex.Atom.IDrawShape>()
                    }
                }
            };
        }

        /// <summary>
        /// Holds nothing to release; it exists for the IDisposable contract used with using in
        /// MessageWindowPrintManager.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
