/*
 * Runs an Atlas page through its host and the Skia renderer, then checks the drag images its
 * commander keeps after move commands. The test-only host gives every constructor dependency null
 * except the page manager. It then sets MainDC, MainWindow and AtomCommandService itself, so both
 * tests use one wired host. The first test draws a scaled page with one red button into a 40x30
 * bitmap and reads back single pixels. The second test sends two moves for one button id and reads
 * the first render data of the commander's only renderer.
 */
using System.Drawing;
using System.Linq;
using Briteza.Atlas.Internal.DataModel;
using Briteza.Atlas.Skia;
using PelteMex.Atom;
using PelteMex.Rubicon.AppManager;
using PelteMex.Rubicon.Drawing;
using PelteMex.Rubicon.Drawing.Commands;
using PelteMex.Themes;
using SkiaSharp;
using Xunit;

namespace Program.Tests.Atlas
{
    public class AtlasRenderPipelineTests
    {
        /// <summary>
        /// Host passes null for every dependency these tests never reach, and builds the main
        /// window and the commander on itself in its constructor.
        /// </summary>
        private sealed class Host : BritezaAtlasMainWindowHost
        {
            public Host() : base(null, null, null, null, null, new OpenPageManager(null))
            {
                MainDC = new AtomDC(null);
                MainWindow = new MainWindow(null, this);
                AtomCommandService = new BritezaAtlasAtomCommander(this);
            }
        }

        [Fact]
        public void APageButtonDrawnThroughTheHostAndTheSkiaRendererFillsItsPixels()
        {
            var host = new Host();
            // The host is sized 40x30, the same as the bitmap below, and the renderer runs with
            // Dpi 1, so a pixel in the bitmap is a pixel on the page.
            host.OnSizeChange(new Size(40, 30));
            var page = new Page(host.MainWindow) { BoundingBox = new Rectangle(0, 0, 40, 30), Scale = new PointF(2, 2) };
            host.MainWindow.ChangePage(page);
            page.AddChild(new Button(host.MainWindow) { BoundingBox = new Rectangle(5, 2, 10, 5), BgColor = new ThemeColorRef(Color.Red) });

            using var bitmap = new SKBitmap(40, 30);
            using (var canvas = new SKCanvas(bitmap))
            {
                new BritezaAtlasSkiaRenderer(null).Draw(new BritezaAtlasSkiaDC { Canvas = canvas, Dpi = 1 }, host, null, null, null);
            }

            // The page's scale of 2 puts the button at (10,4)-(30,14); the window shows light gray.
            Assert.Equal(SKColors.Red, bitmap.GetPixel(10, 4));
            // (29,13) is the last pixel inside the scaled button: 10 + 20 - 1 and 4 + 10 - 1. The
            // next two checks sit one pixel outside it, below and to the right, and to the left.
            Assert.Equal(SKColors.Red, bitmap.GetPixel(29, 13));
            Assert.Equal(SKColors.LightGray, bitmap.GetPixel(30, 14));
            Assert.Equal(SKColors.LightGray, bitmap.GetPixel(9, 4));
            // The test expects drawing to leave the host with no pending invalidate rect.
            Assert.True(host.GetInvalidateRect().IsEmpty);
        }

        [Fact]
        public void AMoveWithoutALocationForADraggedButtonKeepsItsDragImageWhereItWas()
        {
            var host = new Host();
            host.OnSizeChange(new Size(40, 30));
            var page = new Page(host.MainWindow) { BoundingBox = new Rectangle(0, 0, 40, 30) };
            host.MainWindow.ChangePage(page);
            page.AddChild(new Button(host.MainWindow) { UniqueId = "b1", BoundingBox = new Rectangle(5, 2, 10, 5) });
            var commander = (BritezaAtlasAtomCommander)host.AtomCommandService;

            // The first move places the drag image of "b1" at (7,8). The second move names the
            // same id but carries a null location.
            commander.SendCommandAsync(new AtomMoveCommand(new[] { new AtomMoveCommandItem("b1", new Point(7, 8)) }, AtomMoveState.Normal, false));
            commander.SendCommandAsync(new AtomMoveCommand(new[] { new AtomMoveCommandItem("b1", null) }, AtomMoveState.Normal, false));

            // Single requires the commander to hold exactly one renderer here. Its first render
            // data is the drag image of the moved button.
            var dragged = commander.Renderers.Single().RenderDataList.First();
            Assert.Equal((7, 8), (dragged.Rect.X, dragged.Rect.Y));
        }
    }
}
