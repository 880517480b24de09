using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Program.Tests.SnapCore;
using Program.Tests.Tts;
using Snap.Core.Services.Impl;
using Snap.Core.ViewModels.DataTracking;
using Snap.Core.ViewModels.Editor.Page;
using Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload;
using Xunit;

namespace Program.Tests.ViewModels
{
    /// <summary>
    /// Rules the view model jobs rest on: how the data-tracking view reads a period back as a
    /// time range, what the page import wizard does with a file that is not a package, and which
    /// voices the voice picker lists as online.
    /// </summary>
    [Collection(SnapCoreCollection.Name)]
    public class RulesTests
    {
        private readonly SnapCoreFixture _fixture;

        public RulesTests(SnapCoreFixture fixture) => _fixture = fixture;

        [Fact]
        public void APeriodSpanningOneOfTheRangesSelectsItAndAStartPastTheEndIsHeldAtTheEnd()
        {
            var tracking = new DataTrackingViewModel(_fixture.NewCurrentUser().PageSet);

            tracking.PeriodEndDateAndTime = DateTime.Today.AddDays(1).AddTicks(-1);
            tracking.PeriodStartDateAndTime = DateTime.Today;
            Assert.Equal(TimeRangeShortcut.Today, tracking.SelectedTimeRangeShortcut);

            tracking.PeriodStartDate = DateTime.Today.AddDays(2);
            Assert.Equal(tracking.PeriodEndDateAndTime, tracking.PeriodStartDateAndTime);
        }

        [Fact]
        public void AFileThatIsNotAPackageKeepsTheImportWizardOnItsFilePageWithAnError()
        {
            var pageSet = _fixture.NewCurrentUser().PageSet;
            var file = Path.Combine(_fixture.Root, Path.GetRandomFileName() + LocalUserService.PageBundleFileExtension);
            File.WriteAllText(file, "not a page bundle");
            var wizard = new ImportPagesWizardViewModel(pageSet.Editor, ImportSource.Local, false, _ => { });
            var local = (ImportPagesLocalViewModel)wizard.CurrentPage.ViewModel;

            local.ImportFilePath = file;
            local.ImportFileStreamProvider = () => File.OpenRead(file);
            wizard.NextCommand.Execute();

            Assert.Same(local, wizard.CurrentPage.ViewModel);
            Assert.False(wizard.NextEnabled);
            Assert.NotNull(local.ErrorText);
        }

        [Fact]
        public async Task TheVoicePickerListsTheOnlineEnginesVoicesAsOnline()
        {
            using var server = new FakeElevenLabsServer((request, body) =>
                (200, "{\"voices\":[" + ElevenLabsTests.Voice("v1", "premade", "female", "old", "en-US") + "],\"has_more\":false}"));
            using var engine = ElevenLabsTests.CreateEngine(server);
            var voices = await engine.Value.GetVoicesAsync(CancellationToken.None);

            var online = new OnlineVoicesCategory(voices, new CultureInfo("en-US"), null, null);

            Assert.Equal("Voice v1", online.Cast<InstalledVoicePickerItemInfo>().Single().DisplayName);
        }
    }
}
