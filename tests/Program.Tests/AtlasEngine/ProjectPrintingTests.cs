/*
 * Prints a two-page project through PagePrintManager. The pages are created in order and saved
 * with sizes of 800 by 600 and 400 by 300, and only the first page gets a child. The manager then
 * lists the pages, gives their sizes, and prints them. An app manager built with DispatchProxy
 * answers every call with a default value. Host wraps the same window that opened the pages.
 * ChildRenderData makes each printed page's render data mirror that page's children, so the output
 * shows which atoms were rendered.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using PelteMex.AppManager;
using PelteMex.Atom;
using PelteMex.Rubicon.AppManager;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.RenderData;
using PelteMex.Rubicon.Printing;
using ProjectSys;
using Xunit;

namespace Program.Tests.AtlasEngine
{
    /// <summary>
    /// Printing a project: its pages are listed in the project's order and each is opened and
    /// rendered at its own size.
    /// </summary>
    public class ProjectPrintingTests
    {
        /// <summary>
        /// An app manager that answers every member with its default; page printing only hands it
        /// on to the print window.
        /// </summary>
        public class DefaultAppMngr : DispatchProxy
        {
            /// <summary>
            /// Value-type returns other than void get a new default instance, such as 0 for int or
            /// false for bool; void and reference types get null.
            /// </summary>
            protected override object Invoke(MethodInfo targetMethod, object[] args) =>
                targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void) ? Activator.CreateInstance(targetMethod.ReturnType) : null;
        }

        private sealed class Host : MainWindowHostBase
        {
            /// <summary>
            /// This host takes an existing window instead of creating one, so printing works on the
            /// window the pages were opened in.
            /// </summary>
            public Host(MainWindow mainWindow) : base(null)
            {
                MainWindow = mainWindow;
            }
        }

        /// <summary>
        /// One render data per child of the printed atom, named after the child.
        /// </summary>
        private sealed class ChildRenderData : IRenderDataGenerator
        {
            /// <summary>
            /// The atom is cast to AtomOpen, so printing an atom of any other type throws. Each
            /// child yields one entry named after the child, with a uniform scale; size is ignored,
            /// and a page with no children yields an empty list.
            /// </summary>
            public IList<AtomRenderData> GetRenderData(global::PelteMex.Atom.Atom atom, float scale, Size size) =>
                ((AtomOpen)atom).Children.Select(c => new AtomRenderData { AtomId = c.Name, Scale = new AtomPointF(scale, scale) }).ToList<AtomRenderData>();
        }

        [Fact]
        public void ProjectPages_ArePrintedInProjectOrder_EachAtItsOwnSize()
        {
            string file = Path.Combine(Path.GetTempPath(), "atlas print " + Guid.NewGuid().ToString("N") + ".bpf");
            try
            {
                var manager = new MpsManager();
                Assert.True(manager.Open(file, FileAccess.ReadWrite));
                // Records are added Home then More, and that is the project order the listing and
                // printing are expected to keep.
                int homeId = manager.AddRecord(manager.RootProject, new MpsPage("Home"));
                int moreId = manager.AddRecord(manager.RootProject, new MpsPage("More"));

                var window = new MainWindow(null, null) { ProjectContext = new MpsContext(manager) };
                var home = window.PageOpen(homeId);
                home.Name = "Home";
                home.BoundingBox = new Rectangle(0, 0, 800, 600);
                // The label is Home's only child, so Home prints exactly one render data item,
                // "hello".
                home.AddChild(new Label(window) { Name = "hello", BoundingBox = new Rectangle(10, 10, 100, 30) });
                Assert.True(home.Save());
                var more = window.PageOpen(moreId);
                more.Name = "More";
                more.BoundingBox = new Rectangle(0, 0, 400, 300);
                Assert.True(more.Save());

                var printManager = new PagePrintManager(DispatchProxy.Create<IAppMngr, DefaultAppMngr>(), new Host(window), manager, null, null,
                    new AtomPrintDataGenerator(new ChildRenderData()));

                // GetPrintablePages is called with null and still lists both pages; their ids are
                // the record ids written as strings.
                var pages = printManager.GetPrintablePages(null).ToList();
                Assert.Equal(new[] { homeId.ToString(), moreId.ToString() }, pages.Select(p => p.Id));
                Assert.Equal(new[] { "Home", "More" }, pages.Select(p => p.Name));

                // Sizes come back in the order of the ids passed in, and each is the page's own
                // bounding box.
                var sizes = printManager.GetPageAtomSizes(pages.Select(p => p.Id)).ToList();
                Assert.Equal(new[] { 800f, 400f }, sizes.Select(s => s.Size.Width));
                Assert.Equal(new[] { 600f, 300f }, sizes.Select(s => s.Size.Height));

                // Actual scaling at scale 1 is used on an 850 by 1100 portrait paper.
                var printed = printManager.PrintAllPages(new PagePrintOptions
                {
                    PrintScale = 1,
                    PaperSize = new PrintSize { Width = 850, Height = 1100 },
                    PageOrientation = PageOrientation.Portrait,
                    PrintPageScaling = PrintPageScaling.Actual
                }).ToList();
                Assert.Equal(new[] { homeId.ToString(), moreId.ToString() }, printed.Select(p => p.Id));
                Assert.Equal("hello", Assert.Single(printed[0].RenderData).AtomId);
                // More has no children, so its render data is empty.
                Assert.Empty(printed[1].RenderData);
                // The printed page size follows the paper width of 850, not the page's 800.
                Assert.Equal(850, printed[0].PageSize.Width);
                manager.Close();
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
