using System.Collections.Generic;
using System.Linq;
using Briteza.Access;
using Program.Tests.SnapCore;
using Snap.Core.Commands;
using Snap.Core.Ioc;
using Snap.Core.ViewModels.Content;
using Snap.Core.ViewModels.CopyTo;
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

        [Fact]
        public void AScanningUserReachesTheSpotsACopiedMessageCanBePutIn()
        {
            var pageSet = _fixture.NewCurrentUser().PageSet;
            var home = pageSet.Navigator.CurrentPage;
            SnapCoreFixture.AddButton(pageSet, home, "Hello", 0, new DoMessage());
            SnapCoreFixture.AddButton(pageSet, home, "Copy", 1, new CopyMessageWindowToButton());
            var snap = CoreIoc.Provider.Resolve<SnapViewModel>();
            var buttons = ((PageViewModel)snap.PageSetViewModel.PagesViewModel.CurrentPageViewModel).GridViewModel.GridElementViewModels
                .Select(e => e.ElementViewModel).OfType<ButtonElementViewModel>().ToArray();
            buttons.Single(b => b.Button.Label == "Hello").Tapped.Execute(AccessMethodType.Touch);
            buttons.Single(b => b.Button.Label == "Copy").Tapped.Execute(AccessMethodType.Touch);
            pageSet.User.AccessMethodType = AccessMethodType.Scanning;
            // As the pages view reports the copy-to page shown.
            snap.PageSetViewModel.PagesViewModel.NotifyPageUiStateChanged(PageUiState.Visible);

            // The scanning method reads the screen through the Snap view model, its root group.
            var model = new List<IAccessibilityItem>();
            snap.BuildAccessibilityModel(model, false);
            Assert.Contains(model, item => item is CopyToGhostButtonViewModel);
        }
    }
}
