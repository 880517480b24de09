/*
 * Tests the scanning method on a page of a and b above c and d, 100 units apart. StartScan sets
 * both scan intervals to zero, so each Tick of the test services moves the scan one step. Switch
 * sends a press and a release for one switch id. Highlights are read from each item's recorded
 * list, so [^1] is the most recent one. FakeScanMenu is also shared with the group tests.
 */
using System.Collections.Generic;
using Briteza.Access;
using Briteza.Access.BasicAccess;
using Xunit;

namespace Program.Tests.Access
{
    /// <summary>
    /// Scanning over a 2 x 2 page: rows are lit in turn, a switch enters the row, a switch selects.
    /// </summary>
    public class ScanningAccessMethodTests
    {
        private readonly AccessTestServices _services = new AccessTestServices();
        private readonly FakeAccessItem _a = new FakeAccessItem("a", 0, 0);
        private readonly FakeAccessItem _b = new FakeAccessItem("b", 100, 0);
        private readonly FakeAccessItem _c = new FakeAccessItem("c", 0, 100);
        private readonly FakeAccessItem _d = new FakeAccessItem("d", 100, 100);

        /// <summary>
        /// switchHoldTime defaults to 0, so only the hold-time test has to hold a switch down for
        /// it to count.
        /// </summary>
        private ScanningAccessMethod StartScan(ScanType type, int switchHoldTime = 0)
        {
            var scan = new ScanningAccessMethod(_services, _services)
            {
                ScanType = type, AutoScanInterval = 0, AutoScanTransitionInterval = 0, SwitchHoldTime = switchHoldTime,
            };
            // Joined as SnapViewModel does: root group first, then the menu delegate.
            scan.SetRootGroup(new FakeScanGroup("page", _a, _b, _c, _d));
            scan.ScanMenuDelegate = new FakeScanMenu();
            scan.Start();
            return scan;
        }

        private static void Switch(IAccessMethod scan, int id)
        {
            scan.OnSwitchEvent(new SwitchInfo(id, true));
            scan.OnSwitchEvent(new SwitchInfo(id, false));
        }

        [Fact]
        public void AutoScan_LightsRowsThenItems_AndSelectsOnTheSwitch()
        {
            var scan = StartScan(ScanType.AutoScan);

            // The whole first row is lit; its first item carries the row's featured highlight.
            Assert.Equal(HighlightOptions.Featured | HighlightOptions.GroupHighlight, _a.Highlights[^1].Options);
            // b is lit with the row but carries no options; only the row's first item is featured.
            Assert.Equal((HighlightState.Primary, HighlightOptions.None), (_b.Highlights[^1].State, _b.Highlights[^1].Options));

            // One Tick moves the row highlight from a and b to c and d.
            _services.Tick();
            Assert.Equal((HighlightState.None, HighlightState.Primary), (_a.LastState, _c.LastState));

            // Switch 1 enters the lit row: c becomes the featured item and d is cleared.
            Switch(scan, 1);
            Assert.Equal(HighlightOptions.Featured, _c.Highlights[^1].Options);
            Assert.Equal(HighlightState.None, _d.LastState);

            // A Tick moves from c to d, and switch 1 then selects d, so c is never selected.
            _services.Tick();
            Switch(scan, 1);

            Assert.Equal((0, 1), (_c.Selections, _d.Selections));
            // After the selection the scan starts again from the first row.
            Assert.Equal(HighlightState.Primary, _a.LastState);
        }

        [Fact]
        public void TwoSwitch_FirstSwitchAdvances_SecondSelects()
        {
            var scan = StartScan(ScanType.TwoSwitch);

            // Switch 1 moves from row a, b to row c, d. Switch 2 enters that row at c, and a
            // second switch 2 selects c, which gives the expected 0, 0, 1, 0.
            Switch(scan, 1);
            Switch(scan, 2);
            Switch(scan, 2);

            Assert.Equal(new[] { 0, 0, 1, 0 }, new[] { _a.Selections, _b.Selections, _c.Selections, _d.Selections });
        }

        [Theory]
        [InlineData(0, false)]
        [InlineData(150, true)]
        public void SwitchCountsOnlyWhenHeldLongerThanTheHoldTime(int heldMs, bool advanced)
        {
            // With a 100 ms SwitchHoldTime, a press released at once is expected not to advance. A
            // press held 150 ms, with a Tick made while the switch is still down, moves the scan
            // from row a to row c.
            var scan = StartScan(ScanType.TwoSwitch, switchHoldTime: 100);

            scan.OnSwitchEvent(new SwitchInfo(1, true));
            System.Threading.Thread.Sleep(heldMs);
            _services.Tick();
            scan.OnSwitchEvent(new SwitchInfo(1, false));

            Assert.Equal(advanced, _c.LastState == HighlightState.Primary);
            Assert.Equal(!advanced, _a.LastState == HighlightState.Primary);
        }

        [Fact]
        public void AutoScan_SetToGoOnImmediately_KeepsScanningWhileSpeaking()
        {
            var scan = StartScan(ScanType.AutoScan);
            // Immediate is what a new method reports here without the test setting it.
            Assert.Equal(AutoScanAfterSpeaking.Immediate, scan.AutoScanAfterSpeaking);

            // After SpeechStarted, one Tick still moves the highlight from row a to row c.
            scan.OnScreenModelNotification(ScreenModelNotification.SpeechStarted, null);
            _services.Tick();

            Assert.Equal((HighlightState.None, HighlightState.Primary), (_a.LastState, _c.LastState));
        }

        [Fact]
        public void SwitchWhilePaused_OnlyResumesTheScan()
        {
            var scan = StartScan(ScanType.AutoScan);
            // One Tick moves to row c before Pause, and c is cleared once the scan is paused.
            _services.Tick();
            scan.Pause();
            Assert.Equal(HighlightState.None, _c.LastState);

            // A switch while paused puts the method back to Started at the first row and selects
            // nothing.
            Switch(scan, 1);

            Assert.Equal(AccessMethodState.Started, scan.State);
            Assert.Equal(HighlightState.Primary, _a.LastState);
            Assert.Equal(0, _a.Selections + _b.Selections + _c.Selections + _d.Selections);
        }

        [Fact]
        public void Stopped_ClearsTheScanAndIgnoresSwitches()
        {
            var scan = StartScan(ScanType.AutoScan);

            scan.Stop();
            // After Stop, the switch leaves the state Stopped, with a unlit and unselected.
            Switch(scan, 1);

            Assert.Equal(AccessMethodState.Stopped, scan.State);
            Assert.Equal((HighlightState.None, 0), (_a.LastState, _a.Selections));
        }

        /// <summary>
        /// Stands for SnapViewModel's drawing of the up-level item.
        /// </summary>
        internal sealed class FakeScanMenu : IScanMenuDelegate
        {
            /// <summary>
            /// Each entry pairs a highlight with the bounds proposed for the up-level item, so
            /// tests can check both where it is drawn and how it is lit.
            /// </summary>
            public List<(HighlightInfo Info, BritezaAccessRect Bounds)> Highlights { get; } = new List<(HighlightInfo, BritezaAccessRect)>();
            public int Selections { get; private set; }

            /// <summary>
            /// Cues are accepted and dropped, and finished is not called.
            /// </summary>
            public void PlayAccessibilityCue(ScanMenuItem menuItem, AccessibilityCueOptions options, System.Action finished) { }
            public void AccessibilityHighlight(ScanMenuItem menuItem, HighlightInfo highlightInfo, BritezaAccessRect proposedBounds) => Highlights.Add((highlightInfo, proposedBounds));
            public void AccessibilitySelect(ScanMenuItem menuItem) => Selections++;
        }
    }
}
