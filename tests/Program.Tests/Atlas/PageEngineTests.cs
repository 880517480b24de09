/*
 * Tests the page engine on a bare host whose main window is 400x300 and whose UpdateScreen does
 * nothing. The constructor fills the process-wide user settings and screen-model helper only when
 * they are still unset. The settings fake stores nothing, and the helper fake reports every
 * highlight as done. Small factories build pages and 50x30 closed atoms with chosen capabilities.
 * The tests cover touch selection across the page stack, screen-model listing of groups and drop
 * targets, and the order of page events together with host invalidation.
 */
using System.Collections.Generic;
using System.Drawing;
using PelteMex.Atom;
using PelteMex.AtlasCore.Base.Input;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;
using PelteMex.LWData;
using PelteMex.Rubicon.AppManager;
using Xunit;

namespace Program.Tests.Atlas
{
    /// <summary>
    /// The page engine (atom tree, page stack, screen model) driven by the program's own input
    /// methods, the way a host joins them: the method's target handler is the main window.
    /// </summary>
    public class PageEngineTests
    {
        /// <summary>
        /// Settings fake: every lookup misses with a null value, and every write is dropped.
        /// </summary>
        private sealed class MemorySettings : IUserSettingsProvider
        {
            public WeakMessageSource<UserSettingsChangedMessage> SettingChanged { get; } = new WeakMessageSource<UserSettingsChangedMessage>();
            public bool TryGetSetting(string name, out string value) { value = null; return false; }
            public void SetSetting(string name, string value) { }
        }

        /// <summary>
        /// Accepts every highlight request and returns true without drawing anything.
        /// </summary>
        private sealed class NoHighlights : IScreenModelHelper
        {
            public bool HighlightScreenModelItem(IScreenModelItem item, bool highlightOn, HighlightStyle highlightStyle, Color highlightColor, bool isZoomed) => true;
            public bool HighlightAtom(Atom item, bool highlightOn, HighlightStyle highlightStyle, Color highlightColor, bool isZoomed) => true;
            public bool HighlightArbitraryScreenArea(Rectangle area, Color highlightColor, bool removePrevious) => true;
            public bool HighlightArbitraryScreenArea(Rectangle[] areas, Color highlightColor, bool removePrevious) => true;
            public bool ShowPendingSelection(IScreenModelItem item, ushort percentage, Color highlightColor) => true;
        }

        private sealed class Host : MainWindowHostBase
        {
            public Host() : base(null)
            {
                MainWindow = new MainWindow(null, this) { BoundingBox = new Rectangle(0, 0, 400, 300) };
            }

            public override void UpdateScreen()
            {
            }
        }

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own host and window.
        /// </summary>
        private readonly Host _host = new Host();
        private MainWindow Window => _host.MainWindow;

        public PageEngineTests()
        {
            // The settings and the helper are static, so the null checks keep an earlier test's
            // objects instead of replacing them.
            if (LWDataManager.Settings == null)
                LWDataManager.Settings = new UserSettings(new MemorySettings());
            if (ScreenModelHelperFactory.Create() == null)
                ScreenModelHelperFactory.RegisterHelper(new NoHighlights());
        }

        private Page NewPage(params Atom[] atoms)
        {
            var page = new Page(Window);
            foreach (var atom in atoms)
                page.AddChild(atom);
            return page;
        }

        /// <summary>
        /// Every atom built here is 50x30 at the given offset inside its parent.
        /// </summary>
        private AtomClosed Button(int x, int y, Capability capabilities)
        {
            return new AtomClosed(Window) { BoundingBox = new Rectangle(x, y, 50, 30), Capabilities = capabilities };
        }

        /// <summary>
        /// Left button, one click, no wheel delta.
        /// </summary>
        private static MouseEventArgs At(int x, int y) => new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);

        [Fact]
        public void TouchSelectsTheSelectableAtomUnderTheFingerOnTheTopPageOnly()
        {
            var selectable = Button(10, 10, Capability.Selectable);
            var label = Button(100, 10, Capability.NoCapabilities);
            var page = NewPage(selectable, label);
            page.BoundingBox = new Rectangle(20, 40, 300, 200);
            Window.ChangePage(page);

            var selected = new List<object>();
            // The sender of each selection event is the selected atom, so the list records which
            // atoms were chosen and in what order.
            Window.OnExecuteSelectionEvent += (sender, e) => selected.Add(sender);
            var touch = InputMethod.Factory(InputMethodType.TouchEnter, Window, Window);

            touch.OnMouseDown(At(40, 60));      // page (20,40) + button (10,10) = screen (30,50)..(80,80)
            touch.OnMouseUp(At(40, 60));
            touch.OnMouseDown(At(130, 60));     // the label cannot be selected
            touch.OnMouseUp(At(130, 60));
            Assert.Equal(new object[] { selectable }, selected);

            // While a modal page is open only its atoms can be selected.
            var ok = Button(200, 200, Capability.Selectable);
            Window.OpenModal(NewPage(ok));
            touch.Reset();
            // This tap lands on the first page's button, which now lies under the modal. It adds
            // nothing, so only ok follows in the next check.
            touch.OnMouseDown(At(40, 60));
            touch.OnMouseUp(At(40, 60));
            touch.OnMouseDown(At(210, 210));
            touch.OnMouseUp(At(210, 210));
            Assert.Equal(new object[] { selectable, ok }, selected);

            Window.CloseModal();
            touch.Reset();
            // Only a press is sent here, yet a third selection is expected, so the touch method
            // selects on mouse down.
            touch.OnMouseDown(At(40, 60));
            Assert.Equal(new object[] { selectable, ok, selectable }, selected);
        }

        [Fact]
        public void ScreenModelListsGroupsAndDropTargetsAsTheFlagsAsk()
        {
            var dragged = Button(0, 0, Capability.Selectable | Capability.Droppable);
            var target = Button(60, 0, Capability.Droppable);
            var group = new AtomOpen(Window) { BoundingBox = new Rectangle(0, 100, 200, 50) };
            group.AddChild(Button(0, 0, Capability.Selectable));
            group.AddChild(Button(60, 0, Capability.Selectable));
            Window.ChangePage(NewPage(dragged, target, group));

            var model = new List<IScreenModelItem>();
            var groups = new List<Atom>();
            // With Selectable | GroupScan, dragged is listed, target is skipped because it has no
            // Selectable flag, and the open group appears as one IsGroup item with its own bounds
            // instead of its two children. The group is also added to groups.
            Window.AddToScreenModel(Window, model, groups, Capability.HitTestAllowLocked, ScreenModelFlags.Selectable | ScreenModelFlags.GroupScan, null);
            Assert.Equal(2, model.Count);
            Assert.Same(dragged, model[0].TargetAtom);
            Assert.Equal(ScreenModelItemFlags.IsGroup, model[1].Flags);
            Assert.Equal(new Rectangle(0, 100, 200, 50), model[1].BoundingBox);
            Assert.Equal(new Atom[] { group }, groups);

            model.Clear();
            // With DragTarget and dragged as the dragged atom, only the other droppable atom is
            // listed. Dragged is Droppable too but is left out.
            Window.AddToScreenModel(Window, model, groups, Capability.HitTestAllowLocked, ScreenModelFlags.DragTarget, dragged);
            var only = Assert.Single(model);
            Assert.Same(target, only.TargetAtom);
            Assert.Equal(ScreenModelItemFlags.IsTarget, only.Flags);
        }

        [Fact]
        public void PageStackRaisesPageEventsFitsPagesAndInvalidatesTheHost()
        {
            var first = NewPage();
            var second = NewPage();
            var events = new List<string>();
            // Null and unknown pages both map to "none", so the event list reads in page names.
            string Name(Page p) => p == first ? "first" : p == second ? "second" : "none";
            Window.PrePageChanged += p => events.Add("pre " + Name(p));
            Window.PostPageChanged += p => events.Add("post " + Name(p));
            Window.PopupChanged += (p, opened) => events.Add(opened ? "popup open" : "popup closed");

            // Fitting before any page is shown raises no event in the expected list.
            Window.FitCurrentPage();
            Window.ChangePage(first);
            Window.ChangePage(first);           // the page already shown: nothing happens
            Window.ChangePage(second);
            // The modal raises only popup events. PageCloseAll closes the popup first and then
            // raises pre and post for leaving second, which ends at no page.
            Window.OpenModal(NewPage());
            Window.PageCloseAll();

            Assert.Equal(new[] { "pre none", "post first", "pre first", "post second", "popup open", "popup closed", "pre second", "post none" }, events);
            // second was created without a bounding box and ends up the size of the window.
            Assert.Equal(new Rectangle(0, 0, 400, 300), second.BoundingBox);
            Assert.Null(Window.TopPage);
            // After these changes the host's invalidate rect covers the whole 400x300 window.
            Assert.Equal(new Rectangle(0, 0, 400, 300), _host.GetInvalidateRect());
        }
    }
}
