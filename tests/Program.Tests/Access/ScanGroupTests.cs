/*
 * Tests group scanning on a page holding g1 and x. With both scan intervals at zero, each Tick
 * moves the highlight one step, and Switch sends a press and a release of switch 1. The menu fake
 * records where the up-level item is drawn and how often it is chosen, and _passesReached counts
 * the NumberOfPassesReached events.
 */
using Briteza.Access;
using Briteza.Access.BasicAccess;
using Xunit;

namespace Program.Tests.Access
{
    /// <summary>
    /// Group scanning: a page holding scan group g1 (a, b) above button x.
    /// </summary>
    public class ScanGroupTests
    {
        private readonly AccessTestServices _services = new AccessTestServices();
        /// <summary>
        /// Shared from ScanningAccessMethodTests; it records the up-level item's highlights with
        /// their proposed bounds, and counts its selections.
        /// </summary>
        private readonly ScanningAccessMethodTests.FakeScanMenu _menu = new ScanningAccessMethodTests.FakeScanMenu();
        private readonly FakeAccessItem _a = new FakeAccessItem("a", 0, 0);
        private readonly FakeAccessItem _b = new FakeAccessItem("b", 100, 0);
        private readonly FakeAccessItem _x = new FakeAccessItem("x", 0, 200);
        private readonly FakeScanGroup _g1;
        private readonly ScanningAccessMethod _scan;
        private int _passesReached;

        public ScanGroupTests()
        {
            _g1 = new FakeScanGroup("g1", _a, _b);
            // Zero intervals let each Tick advance one step without real waiting. GroupScan makes
            // g1 a single stop on the page until it is entered.
            _scan = new ScanningAccessMethod(_services, _services) { GroupScan = true, AutoScanInterval = 0, AutoScanTransitionInterval = 0 };
            _scan.NumberOfPassesReached += (_, _) => _passesReached++;
        }

        /// <summary>
        /// The root group is set before the menu delegate and Start, the same order StartScan uses
        /// in the scanning tests.
        /// </summary>
        private void Start(FakeScanGroup page)
        {
            _scan.SetRootGroup(page);
            _scan.ScanMenuDelegate = _menu;
            _scan.Start();
        }

        /// <summary>
        /// The first highlight lands on g1 as a whole, and one switch enters it and lights a.
        /// </summary>
        private void EnterG1()
        {
            Start(new FakeScanGroup("page", _g1, _x));
            Assert.Equal(HighlightState.Primary, _g1.LastState);
            Switch();
            Assert.Equal(HighlightState.Primary, _a.LastState);
        }

        private void Switch()
        {
            _scan.OnSwitchEvent(new SwitchInfo(1, true));
            _scan.OnSwitchEvent(new SwitchInfo(1, false));
        }

        [Fact]
        public void UpLevelItem_ComesAfterTheGroupsItems_AndLeadsBackToTheParent()
        {
            EnterG1();
            // From a, two Ticks move through b to the up-level item.
            _services.Tick();
            _services.Tick();

            // The up-level item is drawn by the menu delegate beside the last item, b.
            Assert.Equal(HighlightState.Primary, _menu.Highlights[^1].Info.State);
            Assert.Equal(_b.AccessibilityBounds, _menu.Highlights[^1].Bounds);

            Switch();

            // Selecting the up-level item counts only on the menu, selects neither a nor b, and
            // lights g1 again.
            Assert.Equal(1, _menu.Selections);
            Assert.Equal(HighlightState.Primary, _g1.LastState);
            Assert.Equal(0, _a.Selections + _b.Selections);
        }

        [Fact]
        public void LastPassInsideAGroup_SkipsTheUpLevelItem_ThenReturnsToThePage()
        {
            EnterG1();

            // Pass one: b, up; pass two (the last of NumPasses 2): a, b, then back to the page.
            for (var i = 0; i < 5; i++)
            {
                _services.Tick();
            }

            // Only one Primary up-level highlight appears in all five steps, from the first pass,
            // and exactly one NumberOfPassesReached event is raised. At the end g1 is lit and b is
            // cleared.
            Assert.Single(_menu.Highlights, h => h.Info.State == HighlightState.Primary);
            Assert.Equal(1, _passesReached);
            Assert.Equal((HighlightState.Primary, HighlightState.None), (_g1.LastState, _b.LastState));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AfterASelection_StayInsideGroupKeepsScanningItsItems(bool stayInside)
        {
            _g1.StayInside = stayInside;
            EnterG1();

            Switch();

            Assert.Equal(1, _a.Selections);
            // With StayInside, a stays lit after its selection; without it, the highlight goes
            // back to g1.
            Assert.Equal(stayInside, _a.LastState == HighlightState.Primary);
            Assert.Equal(!stayInside, _g1.LastState == HighlightState.Primary);
        }

        [Fact]
        public void PassthroughGroup_ScansItsItemsInItsPlace()
        {
            _g1.Passthrough = true;
            // x is listed first here, yet the loop expects a, then b, then x to be lit in turn.
            Start(new FakeScanGroup("page", _x, _g1));

            foreach (var item in new[] { _a, _b, _x })
            {
                Assert.Equal(HighlightState.Primary, item.LastState);
                _services.Tick();
            }

            // g1 itself is never highlighted.
            Assert.Empty(_g1.Highlights);
        }
    }
}
