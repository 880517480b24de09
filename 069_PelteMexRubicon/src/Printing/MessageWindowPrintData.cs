/*
 * Holds the pagination of a message window's text for one paper size, namely the laid-out text,
 * its page ranges and the margins used, so the manager can reuse it while the paper size stays the
 * same.
 */
using System.Collections.Generic;
using PelteMex.Atom;

namespace PelteMex.Rubicon.Printing
{
    public class MessageWindowPrintData
    {
        public PrintSize PrintSize { get; }
        public TextContent TextContent { get; }
        public List<MessageWindowPage> Pages { get; }
        public PageMargins RequestedMargins { get; }

        public MessageWindowPrintData(PrintSize printSize, TextContent textContent, List<MessageWindowPage> pages, PageMargins requestedMargins)
        {
            RequestedMargins = requestedMargins;
            PrintSize = printSize;
            TextContent = textContent;
            Pages = pages;
        }

        /// <summary>
        /// Valid only when width and height both match; a null size matches only when the stored
        /// size is null as well.
        /// </summary>
        public bool IsValid(PrintSize pageSize)
        {
            return pageSize?.Width == PrintSize?.Width && pageSize?.Height == PrintSize?.Height;
        }
    }

    public class MessageWindowPage
    {
        public string Id { get; }
        public TextLine Start { get; }
        public TextLine End { get; }

        public MessageWindowPage(TextLine start, TextLine end)
        {
            // Each page gets a fresh random GUID id, so ids change whenever pagination is rebuilt.
            Id = System.Guid.NewGuid().ToString();
            Start = start;
            End = end;
        }
    }
}
