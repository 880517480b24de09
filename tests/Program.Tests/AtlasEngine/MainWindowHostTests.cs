/*
 * Checks how MainWindowHostBase gathers invalidated areas and answers a size change. Each
 * Invalidate call joins its rectangle into one pending area and calls RedrawNeeded. Invalidating
 * with AtomDC.InvalidateAll makes the pending area the whole window, and later rectangles leave it
 * that way. A size change to a window whose page was fitted resizes that page and the host's
 * Bounds, and invalidates the whole window.
 */
using System.Drawing;
using PelteMex.Atom;
using PelteMex.Rubicon.AppManager;
using PelteMex.Rubicon.Drawing;
using Xunit;

namespace Program.Tests.AtlasEngine
{
    /// <summary>
    /// What the Atlas player rests on in the host of its main window: the area waiting to be
    /// redrawn, the redraw requests and the window size.
    /// </summary>
    public class MainWindowHostTests
    {
        private sealed class Host : MainWindowHostBase
        {
            public Host() : base(null)
            {
                // MainWindow is assigned after the base constructor runs, because the window takes
                // this host as an argument.
                MainWindow = new MainWindow(null, this);
            }
        }

        [Fact]
        public void InvalidatedAreas_AreJoinedAndAskForARedraw_UntilTheWholeWindowIsAsked()
        {
            var host = new Host();
            var requests = 0;
            host.RedrawNeeded = () => requests++;

            host.Invalidate(new Rectangle(10, 10, 20, 20));
            host.Invalidate(new Rectangle(50, 40, 10, 10));
            // The union spans x 10..30 and 50..60, and y 10..30 and 40..50, so it is left 10, top
            // 10, right 60, bottom 50: a 50 by 40 rectangle.
            Assert.Equal(new Rectangle(10, 10, 50, 40), host.GetInvalidateRect());
            host.Invalidate(AtomDC.InvalidateAll);
            host.Invalidate(new Rectangle(1, 1, 1, 1));
            Assert.Equal(AtomDC.InvalidateAll, host.GetInvalidateRect());
            // Four Invalidate calls give four requests, including the call made after
            // InvalidateAll.
            Assert.Equal(4, requests);
        }

        [Fact]
        public void OnSizeChange_FitsThePageOfAFittingWindow()
        {
            var host = new Host();
            var page = new Page(host.MainWindow) { BoundingBox = new Rectangle(0, 0, 100, 100) };
            host.MainWindow.ChangePage(page);
            // FitCurrentPage is called before the resize so that OnSizeChange stretches the page's
            // 100 by 100 box to the new 640 by 480 size.
            host.MainWindow.FitCurrentPage();

            host.OnSizeChange(new Size(640, 480));

            Assert.Equal(AtomDC.InvalidateAll, host.GetInvalidateRect());
            Assert.Equal(new Rectangle(0, 0, 640, 480), page.BoundingBox);
            Assert.Equal(new Rectangle(0, 0, 640, 480), host.Bounds);
        }
    }
}
