using Briteza.Access;
using Program.Tests.SnapCore;
using Xunit;

namespace Program.Tests.Access
{
    /// <summary>
    /// An access method the user picks, as the program creates and starts it, against the states
    /// the WinUI window reads it in.
    /// </summary>
    [Collection(SnapCoreCollection.Name)]
    public class AccessMethodWiringTests
    {
        private readonly SnapCoreFixture _fixture;

        public AccessMethodWiringTests(SnapCoreFixture fixture) => _fixture = fixture;

        [Fact]
        public void ScanningPickedByTheUserReadsAsTheStatesSnapViewBindsSwitchesIn()
        {
            var user = _fixture.NewCurrentUser();

            user.AccessMethodType = AccessMethodType.Scanning;

            // SnapView.ConfigureForAccessibility binds the switches only in LogOn or Calibrating; a
            // paused scan is restarted by a switch press, so it must keep them.
            Assert.Equal(AccessMethodState.LogOn, user.AccessMethodState);
            user.AccessMethod.Pause();
            Assert.Equal(AccessMethodState.Calibrating, user.AccessMethodState);
            user.AccessMethod.Stop();
            Assert.False(user.AccessMethodState is AccessMethodState.LogOn or AccessMethodState.Calibrating);
        }
    }
}
