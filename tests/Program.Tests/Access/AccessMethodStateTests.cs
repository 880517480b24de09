/*
 * Checks behaviour that the access methods share, each driven only through the access-method
 * interfaces. One AccessTestServices object serves as both the update service and the cue service,
 * so its Running flag shows whether a method has its update timer on. The first test builds each
 * of six method types and gives it something that needs updates: proactive methods get a root
 * group, reactive ones a move and a press. It then expects Stop to turn the timer off. The second
 * test puts a touch-enter method in a given state and counts which presses select an item.
 */
using Briteza.Access;
using Briteza.Access.BasicAccess;
using Xunit;

namespace Program.Tests.Access
{
    /// <summary>
    /// What every access method shares: which items it takes in each state, and that Stop ends the
    /// app's update timer.
    /// </summary>
    public class AccessMethodStateTests
    {
        /// <summary>
        /// xUnit builds the class anew for each test case, so each case gets its own services with
        /// Running false until the method under test calls Start on them.
        /// </summary>
        private readonly AccessTestServices _services = new AccessTestServices();
        private readonly FakeAccessItem _a = new FakeAccessItem("a");

        [Theory]
        [InlineData(AccessMethodType.Scanning)]
        [InlineData(AccessMethodType.GazeSelection)]
        [InlineData(AccessMethodType.AuditoryTouch)]
        [InlineData(AccessMethodType.MouseDwell)]
        [InlineData(AccessMethodType.TouchEnter)]
        [InlineData(AccessMethodType.TouchExit)]
        public void Stop_EndsTheUpdates(AccessMethodType type)
        {
            // The default arm covers TouchExit, the only InlineData value not matched above. Both
            // touch methods get a HoldTime of 1000 ms.
            IAccessMethod method = type switch
            {
                AccessMethodType.Scanning => new ScanningAccessMethod(_services, _services),
                AccessMethodType.GazeSelection => new GazeSelectionAccessMethod(new FakeEyeTracker(), _services, _services),
                AccessMethodType.AuditoryTouch => new AuditoryTouchAccessMethod(_services, _services),
                AccessMethodType.MouseDwell => new MouseDwellAccessMethod(_services, _services),
                AccessMethodType.TouchEnter => new TouchEnterAccessMethod(_services, _services) { HoldTime = 1000 },
                _ => new TouchExitAccessMethod(_services, _services) { HoldTime = 1000 },
            };
            (method as IProactiveAccessMethod)?.SetRootGroup(new FakeScanGroup("page", _a, new FakeAccessItem("b", 100)));
            method.Start();
            // The touch methods and dwell run updates only while an item is held or dwelt on.
            (method as IReactiveAccessMethod)?.Move(_a);
            (method as IReactiveAccessMethod)?.Press(_a);
            // Checked before Stop, so the test shows that Stop turned off a timer that was
            // running, not one that never started.
            Assert.True(_services.Running);

            method.Stop();

            Assert.False(_services.Running);
            Assert.Equal(AccessMethodState.Stopped, method.State);
        }

        /// <summary>
        /// Each row gives the method state, the item's PauseAccessible flag, its AccessibilityState
        /// and the expected selections. For example, Paused with a pause-accessible active item
        /// expects 1, while the same item on a Stopped method expects 0.
        /// </summary>
        [Theory]
        [InlineData(AccessMethodState.Started, false, AccessibilityState.Active, 1)]
        [InlineData(AccessMethodState.Started, false, AccessibilityState.Inactive, 0)]
        [InlineData(AccessMethodState.Paused, true, AccessibilityState.Active, 1)]
        [InlineData(AccessMethodState.Paused, false, AccessibilityState.Active, 0)]
        [InlineData(AccessMethodState.Stopped, true, AccessibilityState.Active, 0)]
        public void ItemsAreTakenOnlyWhenActive_AndWhilePausedOnlyIfPauseAccessible(AccessMethodState state, bool pauseAccessible, AccessibilityState itemState, int selections)
        {
            var touch = new TouchEnterAccessMethod(_services, _services);
            if (state == AccessMethodState.Started) touch.Start();
            if (state == AccessMethodState.Paused) touch.Pause();
            // The Stopped row calls Stop on a method that was never started, so it also covers
            // stopping from the freshly built state.
            if (state == AccessMethodState.Stopped) touch.Stop();
            // The item flags are set after the state change and before the press, so only the
            // press can observe them.
            _a.PauseAccessible = pauseAccessible;
            _a.AccessibilityState = itemState;

            // HoldTime is left at its default here, and the test expects this single press to be
            // enough for a selection when the state and item allow it.
            touch.Press(_a);

            Assert.Equal(selections, _a.Selections);
        }
    }
}
