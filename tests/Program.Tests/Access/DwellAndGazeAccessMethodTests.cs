/*
 * Drives mouse dwell and gaze selection against fake items, a fake eye tracker and an update
 * service that runs only when the test calls Tick. Time passes through real Thread.Sleep calls:
 * sleeps of 150 ms against dwell times of 100 ms. Because each Tick runs the method's update once,
 * a selection can only appear on a Tick made after the sleep. The gaze tests share StartGaze,
 * which gives the method a page of four items, of which only a and b are expected to become
 * tracker regions.
 */
using System.Linq;
using System.Threading;
using Briteza.Access;
using Briteza.Access.BasicAccess;
using Xunit;

namespace Program.Tests.Access
{
    /// <summary>
    /// Mouse dwell (rest the pointer on a button) and gaze selection (look at a button).
    /// </summary>
    public class DwellAndGazeAccessMethodTests
    {
        private readonly AccessTestServices _services = new AccessTestServices();
        private readonly FakeEyeTracker _tracker = new FakeEyeTracker();
        /// <summary>
        /// _a is pause-accessible and _b is not, and this difference is what separates the paused
        /// region list from the running one.
        /// </summary>
        private readonly FakeAccessItem _a = new FakeAccessItem("a") { PauseAccessible = true };
        private readonly FakeAccessItem _b = new FakeAccessItem("b", 100);

        /// <summary>
        /// The root group is set before Start or Pause, so the regions sent to the tracker come
        /// from this page. The item "empty" has zero size and "inactive" is Inactive; neither
        /// appears in the expected region lists.
        /// </summary>
        private GazeSelectionAccessMethod StartGaze(bool paused = false)
        {
            var gaze = new GazeSelectionAccessMethod(_tracker, _services, _services) { DwellDuration = 100 };
            gaze.SetRootGroup(new FakeScanGroup("page", _a, _b,
                new FakeAccessItem("empty", 200, 0, 0), new FakeAccessItem("inactive", 300) { AccessibilityState = AccessibilityState.Inactive }));
            if (paused) gaze.Pause(); else gaze.Start();
            return gaze;
        }

        [Fact]
        public void MouseDwell_SelectsAfterTheDwellTime_AndOnlyOnce()
        {
            var dwell = new MouseDwellAccessMethod(_services, _services) { DwellTime = 100 };
            dwell.Start();

            // The first Tick comes right after the move, well within the 100 ms DwellTime, so the
            // item is only lit Primary and not yet selected.
            dwell.Move(_a);
            _services.Tick();
            Assert.Equal((0, HighlightState.Primary), (_a.Selections, _a.LastState));
            Thread.Sleep(150);
            _services.Tick();
            // The pointer moves again onto the item it just selected and waits past the dwell time
            // a second time. The test still expects one selection in total.
            dwell.Move(_a);
            Thread.Sleep(150);
            _services.Tick();

            Assert.Equal(1, _a.Selections);
        }

        /// <summary>
        /// In Switch mode, switch 1 selects the pointed item and switch 2 does not; in Dwell mode a
        /// switch selects nothing. Every row also expects the Primary highlight left by the move.
        /// </summary>
        [Theory]
        [InlineData(MouseDwellSelectType.Switch, 1, 1)]
        [InlineData(MouseDwellSelectType.Switch, 2, 0)]
        [InlineData(MouseDwellSelectType.Dwell, 1, 0)]
        public void MouseDwell_InSwitchModeTheFirstSwitchSelectsThePointedItem(MouseDwellSelectType type, int switchId, int selections)
        {
            var dwell = new MouseDwellAccessMethod(_services, _services) { SelectType = type };
            dwell.Start();

            dwell.Move(_a);
            dwell.OnSwitchEvent(new SwitchInfo(switchId, true));

            Assert.Equal(selections, _a.Selections);
            Assert.Equal(HighlightState.Primary, _a.LastState);
        }

        [Theory]
        [InlineData(false, new[] { "a", "b" })]
        [InlineData(true, new[] { "a" })]
        public void Gaze_RegionsCoverActiveVisibleItems_AndWhilePausedOnlyPauseAccessibleOnes(bool paused, string[] regions)
        {
            StartGaze(paused);

            // Names are compared as a sequence, so the order of the regions matters: a before b.
            Assert.Equal(regions, _tracker.Regions.Select(r => r.Name));
        }

        [Fact]
        public void Gaze_SelectsTheLookedAtItemAfterTheDwellDuration()
        {
            StartGaze();

            // The first Tick after the gaze enters reports the full 100 ms DwellDuration as
            // TimeLeft. After 150 ms, the second Tick selects the item and the highlight turns
            // Secondary.
            _tracker.Enter("a");
            _services.Tick();
            Assert.Equal((0, 100), (_a.Selections, _a.Highlights[^1].Timing.Value.TimeLeft));
            Thread.Sleep(150);
            _services.Tick();

            Assert.Equal((1, HighlightState.Secondary), (_a.Selections, _a.LastState));
        }

        [Theory]
        [InlineData(true, 1)]
        [InlineData(false, 2)]
        public void Gaze_PreventReselection_NeedsTheGazeToLeaveBeforeSelectingAgain(bool preventReselection, int selections)
        {
            // Two sleeps of 150 ms each pass the 100 ms dwell twice while the gaze never leaves.
            // With PreventReselection the second pass adds nothing (1 selection); without it the
            // item is selected again (2).
            var gaze = StartGaze();
            gaze.PreventReselection = preventReselection;

            _tracker.Enter("a");
            for (var i = 0; i < 2; i++)
            {
                Thread.Sleep(150);
                _services.Tick();
            }

            Assert.Equal(selections, _a.Selections);
        }

        [Fact]
        public void Gaze_DwellGatheredBeforeLeavingCountsOnReturn()
        {
            var gaze = StartGaze();
            // DwellDuration is changed on the running method, after StartGaze has already set it
            // to 100.
            gaze.DwellDuration = 1000;

            _tracker.Enter("a");
            Thread.Sleep(300);
            _tracker.Leave("a");
            _tracker.Enter("a");

            // About 300 ms gathered before leaving leaves roughly 700 of the 1000 ms. The upper
            // bound of 720 allows for sleep overshoot, and a dwell that restarted from zero would
            // report about 1000.
            Assert.InRange(_a.Highlights[^1].Timing.Value.TimeLeft, 300, 720);
        }

        [Fact]
        public void Gaze_SwitchSelectsTheLookedAtItem_OnceWithinTheRepeatTime()
        {
            var gaze = StartGaze();
            gaze.ActivationMethod = GazeSelectionActivationMethod.Switch;
            // 10000 ms is far longer than the test runs, so the second press falls within the
            // repeat time and is expected to add no selection.
            gaze.SwitchRepeatDuration = 10000;

            _tracker.Enter("a");
            gaze.OnSwitchEvent(new SwitchInfo(1, true));
            gaze.OnSwitchEvent(new SwitchInfo(1, false));
            gaze.OnSwitchEvent(new SwitchInfo(1, true));

            Assert.Equal(1, _a.Selections);
        }

        [Fact]
        public void Gaze_PageChangeDropsTheRegions_UntilTheDelayAfterItHasPassed()
        {
            var gaze = StartGaze();
            gaze.DelayAfterPageChange = 100;

            // From the start of a page change the tracker holds no regions. The first Tick after
            // the end still finds none, because the 100 ms delay has not yet passed.
            gaze.OnScreenModelNotification(ScreenModelNotification.PageChangeStarted, null);
            Assert.Empty(_tracker.Regions);
            gaze.OnScreenModelNotification(ScreenModelNotification.PageChangeEnded, null);
            _services.Tick();
            Assert.Empty(_tracker.Regions);
            Thread.Sleep(150);
            _services.Tick();

            // Two regions again, the same a and b that StartGaze produced.
            Assert.Equal(2, _tracker.Regions.Length);
        }
    }
}
