/*
 * Exercises UndoRedoStack as handed out by OpenPageManager, along with that manager's page
 * tracking. xUnit makes a new instance of this class for each test, so every test gets its own
 * window, manager and stacks. Frame captures a page into an UndoFrame. Each test changes the page
 * and adds a frame after each change, then moves Back and Forward through the recorded states.
 */
using System.Collections.Generic;
using System.Drawing;
using PelteMex.Atom;
using PelteMex.Rubicon.AppManager;
using ProjectSys;
using Xunit;

namespace Program.Tests.AtlasEngine
{
    /// <summary>
    /// Page undo and redo, and the pages kept open while they are edited, as the main window host
    /// joins them: an undo stack per PageId from the open page manager, and a frame of the top
    /// page for each edit.
    /// </summary>
    public class UndoRedoTests
    {
        private sealed class Host : MainWindowHostBase
        {
            public Host() : base(null)
            {
                // The window is given a 400 by 300 box.
                MainWindow = new MainWindow(null, this) { BoundingBox = new Rectangle(0, 0, 400, 300) };
            }
        }

        private readonly MainWindow _window = new Host().MainWindow;
        /// <summary>
        /// The open page manager is built over an MpsManager that is never opened.
        /// </summary>
        private readonly OpenPageManager _pages = new OpenPageManager(new MpsManager());

        /// <summary>
        /// Captures the page's state at the time of the call in a frame named "edit"; a later
        /// change needs a new frame to be recorded.
        /// </summary>
        private static UndoFrame Frame(Page page)
        {
            var frame = new UndoFrame("edit");
            frame.Add(page);
            return frame;
        }

        [Fact]
        public void BackAndForward_RestoreTheEditedPage()
        {
            var page = new Page(_window) { PageId = 7 };
            var button = new AtomClosed(_window) { BoundingBox = new Rectangle(10, 10, 50, 20) };
            page.AddChild(button);
            var stack = _pages.GetPageUndoStack(page.PageId);
            var navigation = new List<string>();
            stack.PreNavigate += () => navigation.Add("pre");
            stack.PostNavigate += () => navigation.Add("post");

            // Three frames are recorded: the original state, the button moved, and the label
            // added. Back goes from the third frame to the second, then to the first, and then
            // returns false because no earlier frame exists.
            stack.Add(Frame(page));
            button.BoundingBox = new Rectangle(100, 80, 50, 20);
            stack.Add(Frame(page));
            var label = new AtomClosed(_window) { Name = "label" };
            page.AddChild(label);
            stack.Add(Frame(page));

            Assert.True(stack.Back());
            Assert.Equal(new[] { button }, page.Children);
            // Undoing the label's addition also clears its Parent.
            Assert.Null(label.Parent);
            Assert.True(stack.Back());
            Assert.Equal(new Rectangle(10, 10, 50, 20), button.BoundingBox);
            Assert.False(stack.Back());

            Assert.True(stack.Forward());
            Assert.Equal(new Rectangle(100, 80, 50, 20), button.BoundingBox);
            Assert.True(stack.Forward());
            Assert.Equal(new Atom[] { button, label }, page.Children);
            Assert.False(stack.Forward());
            // Only the four moves that succeed raise a pre and post pair; the two failed moves
            // raise nothing.
            Assert.Equal(new[] { "pre", "post", "pre", "post", "pre", "post", "pre", "post" }, navigation);
        }

        [Fact]
        public void AnEditAfterUndo_DropsTheRedoStates_AndUpdateCurrentItem_MergesEdits()
        {
            var page = new Page(_window) { PageId = 1 };
            var stack = _pages.GetPageUndoStack(page.PageId);
            page.Name = "a";
            stack.Add(Frame(page));
            page.Name = "b";
            stack.Add(Frame(page));

            // With frames "a" and "b", Back returns to "a". Adding "c" then drops "b", so the
            // stack holds "a" and "c" with a size of 2, and Forward has nowhere to go.
            stack.Back();
            page.Name = "c";
            stack.Add(Frame(page));
            Assert.False(stack.Forward());
            Assert.Equal(2, stack.Size);

            page.Name = "d";
            // UpdateCurrentItem replaces the current frame "c" with "d" without growing the stack,
            // so Back and Forward move between "a" and "d".
            stack.UpdateCurrentItem(Frame(page));
            Assert.Equal(2, stack.Size);
            stack.Back();
            Assert.Equal("a", page.Name);
            stack.Forward();
            Assert.Equal("d", page.Name);
        }

        [Fact]
        public void OpenPageManager_KeepsDesignPagesAndOneUndoStackPerPage()
        {
            var created = new List<UndoRedoStack>();
            // Each new stack the manager creates is recorded here.
            _pages.UndoRedoStackCreated += created.Add;
            var designPage = new Page(_window) { PageId = 3 };
            var usePage = new Page(_window) { PageId = 4 };

            _pages.TrackPage(ApplicationMode.Design, designPage);
            _pages.TrackPage(ApplicationMode.Use, usePage);
            Assert.Same(designPage, _pages.FindOpenPage(3));
            // Only the page tracked in Design mode can be found; the page tracked in Use mode is
            // not kept.
            Assert.Null(_pages.FindOpenPage(4));
            // Asking twice for id 3 gives the same stack, and only one creation is recorded.
            Assert.Same(_pages.GetPageUndoStack(3), _pages.GetPageUndoStack(3));
            Assert.Single(created);

            designPage.Dispose();
            // After the page is disposed, CleanupDeletedPages drops it together with its stack, so
            // the next request for id 3 creates a new stack.
            _pages.CleanupDeletedPages();
            Assert.Empty(_pages.GetOpenPages());
            Assert.NotSame(created[0], _pages.GetPageUndoStack(3));

            var other = new Page(_window) { PageId = 5 };
            _pages.TrackPage(ApplicationMode.Design, other);
            // Clear(true) disposes the pages that are still tracked and forgets them.
            _pages.Clear(true);
            Assert.True(other.IsDisposed);
            Assert.Null(_pages.FindOpenPage(5));
        }
    }
}
