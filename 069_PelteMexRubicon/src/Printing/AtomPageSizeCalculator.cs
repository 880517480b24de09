/*
 * Works out how an atom sits on a printed page: which size to print, what paper size and
 * orientation to use, which margins are kept, and how the content is scaled and offset inside
 * them. The core GetPageSize overload does the work in order: it picks the paper (the explicit
 * paper size, else the atom's own size), orients it, validates the margins, applies any preview
 * shrink, then applies the scaling mode and fills a PrintPageSizeInfo. The other public methods
 * are entry points and helpers around that sequence, and the margin check is also reused for
 * message window margins.
 */
using System;
using System.Drawing;
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;

namespace PelteMex.Rubicon.Printing
{
    public static class AtomPageSizeCalculator
    {
        /// <summary>
        /// For a MainWindow the size of its current page is printed, not the window's own size; any
        /// other atom prints at its own size.
        /// </summary>
        public static Size GetAtomPrintSize(Atom.Atom atom)
        {
            if (atom is MainWindow mainWindow)
            {
                return mainWindow.CurrentPage.Size;
            }
            else
            {
                return atom.Size;
            }
        }

        /// <summary>
        /// Convenience overload: allocates the result, treats null margins as PageMargins.Empty and
        /// discards the print scale.
        /// </summary>
        public static PrintPageSizeInfo GetPageSize(AtomSizeF atomSize, PagePrintOptions printOptions, PageMargins? margins = null)
        {
            var info = new PrintPageSizeInfo();
            GetPageSize(atomSize, printOptions, info, margins ?? PageMargins.Empty, out _);
            return info;
        }

        public static PageMargins ValidateMargin(AtomSizeF paperSize, PageMargins margins)
        {
            //  Reset the margins if they would leave less than 25% for content
            if (margins.HorizontalTotal > .75 * paperSize.Width ||
                margins.VerticalTotal >= .75 * paperSize.Height)
            {
                // Replacement margins are PageMargins.Default (50) when the dimension leaves more
                // than 50 after two defaults, else 0; e.g. width 800 gives 800-100=700 > 50, so
                // 50, while width 120 gives 20, so 0. Top and bottom come from the height, left
                // and right from the width.
                var verticalMargin = ClipMargin(paperSize.Width);
                var horizontalMargin = ClipMargin(paperSize.Height);

                return new PageMargins(horizontalMargin, verticalMargin,
                    horizontalMargin, verticalMargin);
            }
            return margins;
        }

        /// <summary>
        /// Fills pageSizeInfo in place and returns through printScale the product of the preview
        /// shrink, the option's PrintScale and any Fit factor.
        /// </summary>
        public static void GetPageSize(AtomSizeF atomSize, PagePrintOptions printOptions, PrintPageSizeInfo pageSizeInfo, PageMargins margins, out float printScale)
        {
            //  First determine the printing size
            var printSize = printOptions.PaperSize != null
                ? new AtomSizeF(printOptions.PaperSize.Width, printOptions.PaperSize.Height)
                : atomSize;
            // Orientation is settled before the margin check, so the quarter-of-paper test and the
            // content area use the oriented dimensions.
            printSize = AdjustPageSize(printOptions.PageOrientation, atomSize, printSize);

            pageSizeInfo.Margins = ValidateMargin(printSize, margins);

            var contentSize = new AtomSizeF(printSize.Width - pageSizeInfo.Margins.HorizontalTotal,
                printSize.Height - pageSizeInfo.Margins.VerticalTotal);

            var scale = 1.0F;
            if (printOptions.PreviewSize != null)
            {
                // Preview shrinks atom, paper and content uniformly to fit the preview box, e.g.
                // 800x1000 paper into 400x400 gives min(0.5, 0.4) = 0.4; margins are scaled later,
                // when the translation is built.
                scale = Math.Min(printOptions.PreviewSize.Width / printSize.Width, printOptions.PreviewSize.Height / printSize.Height);
                atomSize = new AtomSizeF(atomSize.Width * scale, atomSize.Height * scale);
                printSize = new AtomSizeF(printSize.Width * scale, printSize.Height * scale);
                contentSize = new AtomSizeF(contentSize.Width * scale, contentSize.Height * scale);
            }

            var translate = new AtomPointF(0, 0);
            var overflows = false;
            var printScaleAdjust = printOptions.PrintScale;
            switch (printOptions.PrintPageScaling)
            {
                case PrintPageScaling.Actual:
                    // Actual leaves the atom unscaled and only flags when it is larger than the
                    // content area.
                    overflows = atomSize.Width > contentSize.Width || atomSize.Height > contentSize.Height;
                    break;

                case PrintPageScaling.Center:
                    // Center offsets the atom by half the spare room on each axis; the offset goes
                    // negative when the atom is bigger than the content area.
                    translate = new AtomPointF((contentSize.Width - atomSize.Width) / 2.0F,
                        (contentSize.Height - atomSize.Height) / 2.0F);
                    overflows = translate.X < margins.Left || translate.Y < margins.Right;
                    break;

                case PrintPageScaling.Fit:
                    // Fit takes the largest uniform factor that keeps both sides inside the
                    // content area, e.g. a 350x300 atom in 700x900 gives min(2, 3) = 2 and a
                    // 700x600 atom; this case never sets the overflow flag.
                    var newScale = Math.Min(contentSize.Width / atomSize.Width, contentSize.Height / atomSize.Height);
                    printScaleAdjust *= newScale;
                    atomSize = new AtomSizeF(atomSize.Width * newScale, atomSize.Height * newScale);
                    break;
            }

            printScale = scale * printScaleAdjust;
            pageSizeInfo.PageSize = printSize;
            // The reported content size is the atom's size clipped to the content area.
            pageSizeInfo.ContentSize = new AtomSizeF(Math.Min(atomSize.Width, contentSize.Width),
                Math.Min(atomSize.Height, contentSize.Height));
            // The final offset adds the top and left margins, scaled by the preview factor, to any
            // centering offset.
            pageSizeInfo.Translation = new AtomPointF(translate.X + pageSizeInfo.Margins.Left * scale,
                translate.Y + pageSizeInfo.Margins.Top * scale);
            pageSizeInfo.OverflowsBounds = overflows;
        }

        private static int ClipMargin(float pageSize)
        {
            return pageSize - 2 * PageMargins.Default > PageMargins.Default
                ? PageMargins.Default
                : 0;
        }

        /// <summary>
        /// With PerPage the paper is turned to match the atom's shape: a portrait or square atom
        /// gets the shorter paper side as width, a landscape atom the longer, e.g. a 400x300 atom
        /// on 850x1100 paper yields 1100x850. Any other orientation leaves the paper as given.
        /// </summary>
        private static AtomSizeF AdjustPageSize(PageOrientation pageOrientation, AtomSizeF atomSize, AtomSizeF paperSize)
        {
            if (pageOrientation == PageOrientation.PerPage)
            {
                if (atomSize.Width <= atomSize.Height)
                {
                    return new AtomSizeF(Math.Min(paperSize.Width, paperSize.Height),
                        Math.Max(paperSize.Width, paperSize.Height));
                }
                else
                {
                    return new AtomSizeF(Math.Max(paperSize.Width, paperSize.Height),
                        Math.Min(paperSize.Width, paperSize.Height));
                }
            }
            return paperSize;
        }
    }
}
