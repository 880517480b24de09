/*
 * Drives three touch access methods by hand and checks what two fake items record: their
 * selections, last highlight state and cues. Each test starts a method built on one
 * AccessTestServices object, then presses, moves and releases on the items. Anything that depends
 * on elapsed time is seen only when the test calls Tick after a real sleep, so the sleep length
 * decides which case runs.
 */
using System.Threading;
using Briteza.Access;
using Briteza.Access.BasicAccess;
using Xunit;

namespace Program.Tests.Access
{
    /// <summary>
    /// Touch enter (select on touching), touch exit (select on lifting) and auditory touch (hear,
    /// then select).
    /// </summary>
    public class TouchAccessMethodTests
    {
        private readonly AccessTestServices _services = new AccessTestServices();
        private readonly FakeAccessItem _a = new FakeAccessItem("a");
        private readonly FakeAccessItem _b = new FakeAccessItem("b", 100);

        /// <summary>
        /// Generic so the caller keeps the concrete method type and can set its properties in the
        /// initializer; every test needs the method started before the first Press.
        /// </summary>
        private T Started<T>(T method) where T : IAccessMethod
        {
            method.Start();
            return method;
        }

        /// <summary>
        /// Hold 0 selects at the tick; hold 100 held for 150 ms selects; hold 100 ticked at once
        /// has not reached the hold time, so nothing is selected.
        /// </summary>
        [Theory]
        [InlineData(0, 0, 1)]
        [InlineData(100, 150, 1)]
        [InlineData(100, 0, 0)]
        public void TouchEnter_SelectsOnceTheTouchIsHeldForHoldTime(int holdTime, int heldMs, int selections)
        {
            var touch = Started(new TouchEnterAccessMethod(_services, _services) { HoldTime = holdTime });

            touch.Press(_a);
            Thread.Sleep(heldMs);
            _services.Tick();

            Assert.Equal(selections, _a.Selections);
        }

        [Fact]
        public void TouchEnter_IgnoresTouchesDuringTheDelayAfterASelection()
        {
            // With the default hold time, _a is selected without any tick, and the 10000 ms delay
            // is still running when _b is pressed.
            var touch = Started(new TouchEnterAccessMethod(_services, _services) { DelayTime = 10000 });

            touch.Press(_a);
            touch.Release(_a);
            touch.Press(_b);

            Assert.Equal((1, 0), (_a.Selections, _b.Selections));
        }

        [Fact]
        public void TouchEnter_IgnoresTouchesWhileThePageChanges()
        {
            var touch = Started(new TouchEnterAccessMethod(_services, _services));

            touch.OnScreenModelNotification(ScreenModelNotification.PageChangeStarted, null);
            touch.Press(_a);
            touch.OnScreenModelNotification(ScreenModelNotification.PageChangeEnded, null);
            touch.Press(_b);

            Assert.Equal((0, 1), (_a.Selections, _b.Selections));
        }

        /// <summary>
        /// A lift on _b after pressing _a selects nothing; a lift on _a selects only if the hold
        /// time had passed by the tick.
        /// </summary>
        [Theory]
        [InlineData("a", 0, 0, 1)]
        [InlineData("b", 0, 0, 0)]
        [InlineData("a", 100, 0, 0)]
        [InlineData("a", 100, 150, 1)]
        public void TouchExit_SelectsWhenLiftedFromTheReadyItem(string liftedOn, int holdTime, int heldMs, int selections)
        {
            var touch = Started(new TouchExitAccessMethod(_services, _services) { HoldTime = holdTime });

            touch.Press(_a);
            Thread.Sleep(heldMs);
            _services.Tick();
            touch.Release(liftedOn == "a" ? _a : _b);

            Assert.Equal(selections, _a.Selections);
            Assert.Equal(HighlightState.None, _a.LastState);
        }

        [Fact]
        public void AuditoryTouch_FirstLiftPrimesTheItem_SecondSelectsIt()
        {
            var touch = Started(new AuditoryTouchAccessMethod(_services, _services) { RequireTwoSelections = true });

            touch.Press(_a);
            touch.Release(_a);
            Assert.Equal((0, HighlightState.Primed), (_a.Selections, _a.LastState));
            Assert.Equal(new[] { AccessibilityCueOptions.Descriptive }, _a.Cues);

            touch.Press(_a);
            touch.Release(_a);
            Assert.Equal(1, _a.Selections);
        }

        [Fact]
        public void AuditoryTouch_PlaysEntranceCueOnTouch_AndExitCueOnceTheFingerHasLeft()
        {
            var touch = Started(new AuditoryTouchAccessMethod(_services, _services) { UseBoundaryFeedbackSound = true });

            touch.Press(_a);
            // Moving onto no item does not play the exit cue at once; it waits for time to pass,
            // here the 300 ms before the second tick.
            touch.Move(null);
            _services.Tick();
            Assert.Single(_a.Cues);
            Thread.Sleep(300);
            _services.Tick();

            // The entrance boundary flag is carried on the descriptive cue rather than making a
            // cue of its own.
            Assert.Equal(new[] { AccessibilityCueOptions.Descriptive | AccessibilityCueOptions.EntranceBoundary, AccessibilityCueOptions.ExitBoundary }, _a.Cues);
            Assert.Equal(0, _a.Selections);
        }
    }
}
