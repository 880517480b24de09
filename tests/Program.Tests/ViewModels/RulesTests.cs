/*
 * Each test builds one view model or helper directly, sets one or two properties or runs one
 * command, and checks a single rule. Most of them work on a new user's page set from the shared
 * SnapCoreFixture. Several pass null for constructor arguments, so they also cover the case with
 * no selection, command or service. The grid tests use LeftToRightGridItemLayoutSynthesizer with
 * null arguments and a 3-by-2 GridRect.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Briteza.Access;
using Briteza.DataStructures;
using Program.Tests.SnapCore;
using Program.Tests.Tts;
using Snap.Core.Commands;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Services.Impl;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;
using Snap.Core.ViewModels.DataTracking;
using Snap.Core.ViewModels.Editor.Button;
using Snap.Core.ViewModels.Editor.Common.Command;
using Snap.Core.ViewModels.Editor.Page;
using Snap.Core.ViewModels.Editor.PageSet;
using Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload;
using Snap.Core.ViewModels.VocabPlanner.ListEditor;
using Xunit;

namespace Program.Tests.ViewModels
{
    /// <summary>
    /// Rules the view model jobs rest on: how the data-tracking view reads a period back as a
    /// time range, what the page import wizard does with a file that is not a package, which
    /// voices the voice picker lists as online, how a grid's tiles and screens are counted, and
    /// what a sound player holds once cleared.
    /// </summary>
    [Collection(SnapCoreCollection.Name)]
    public class RulesTests
    {
        private readonly SnapCoreFixture _fixture;

        public RulesTests(SnapCoreFixture fixture) => _fixture = fixture;

        [Fact]
        public void ALanguageChosenInAButtonEditorWithNoSelectionsIsKept()
        {
            // The null argument means the editor has no buttons selected, yet the chosen language
            // must stay.
            using var preferences = new ButtonEditorPreferencesViewModel(_fixture.NewCurrentUser().PageSet.Editor, null);

            preferences.EffectiveButtonLanguage = "es";

            Assert.Equal("es", preferences.EffectiveButtonLanguage);
        }

        [Fact]
        public void StudentCenterPickedInAnApplicationEditorWithNoCommandLaunchesStudentCenter()
        {
            // The editor starts with no command, so picking an application must create one.
            using var editor = new LaunchApplicationParameterEditorViewModel(null, "ActionEditorTitleLabel");

            // Picking StudentCenter must build a LaunchApplication command holding a
            // LaunchableStudentCenterApplication, along with a nested Student Center editor.
            editor.SelectedWhitelistApplication = new WhitelistApplicationItem(WhitelistApplication.StudentCenter, editor.CheckmarkImage);

            Assert.NotNull(editor.LaunchStudentCenterEditorViewModel);
            Assert.IsType<LaunchableStudentCenterApplication>(((LaunchApplication)editor.Command).Application);
        }

        [Fact]
        public void ANameTakenByAnotherPageSetCannotBeSavedForAPageSetWithNoName()
        {
            var user = _fixture.NewCurrentUser();
            // The current user's page set is named Talk, while the dialog edits a descriptor on a
            // fresh file that has no name.
            user.UpdatePageSetFriendlyNameAndDescription(user.PageSet.GetDescriptor(), "Talk", "");
            var dialog = new PageSetDescriptorEditorDialogViewModel(new LocalPageSetDescriptor(_fixture.NewPageSetFile()), _ => { });

            // "talk" differs from Talk only in case, so the name check must ignore case to refuse
            // it.
            dialog.RawName = "talk";

            Assert.False(dialog.CanSave);
            Assert.NotNull(dialog.ErrorText);
        }

        [Fact]
        public void APeriodSpanningOneOfTheRangesSelectsItAndAStartPastTheEndIsHeldAtTheEnd()
        {
            var tracking = new DataTrackingViewModel(_fixture.NewCurrentUser().PageSet);

            // The end is the last tick of today and the start is today's midnight, which spans
            // exactly the Today range.
            tracking.PeriodEndDateAndTime = DateTime.Today.AddDays(1).AddTicks(-1);
            tracking.PeriodStartDateAndTime = DateTime.Today;
            Assert.Equal(TimeRangeShortcut.Today, tracking.SelectedTimeRangeShortcut);

            // A start date two days after the end is held at the end rather than kept past it.
            tracking.PeriodStartDate = DateTime.Today.AddDays(2);
            Assert.Equal(tracking.PeriodEndDateAndTime, tracking.PeriodStartDateAndTime);
        }

        [Fact]
        public void AFileThatIsNotAPackageKeepsTheImportWizardOnItsFilePageWithAnError()
        {
            var pageSet = _fixture.NewCurrentUser().PageSet;
            var file = Path.Combine(_fixture.Root, Path.GetRandomFileName() + LocalUserService.PageBundleFileExtension);
            // The file has the bundle extension but plain text inside, so only reading it can
            // reveal that it is not a package.
            File.WriteAllText(file, "not a page bundle");
            var wizard = new ImportPagesWizardViewModel(pageSet.Editor, ImportSource.Local, false, _ => { });
            var local = (ImportPagesLocalViewModel)wizard.CurrentPage.ViewModel;

            local.ImportFilePath = file;
            local.ImportFileStreamProvider = () => File.OpenRead(file);
            // Next tries to read the file and fails. The wizard must stay on the same page object,
            // with Next disabled and an error shown.
            wizard.NextCommand.Execute();

            Assert.Same(local, wizard.CurrentPage.ViewModel);
            Assert.False(wizard.NextEnabled);
            Assert.NotNull(local.ErrorText);
        }

        [Fact]
        public void APageSetSettingsListThatClearsItsSelectionKeepsTheShownCategory()
        {
            var panel = new PageSetSettingsPanelViewModel(_fixture.NewCurrentUser().PageSet.Editor);
            var shown = panel.EditorViewModel;

            // A null selection leaves the shown editor in place instead of clearing it.
            panel.SelectedCategory = null;

            Assert.Same(shown, panel.EditorViewModel);
        }

        [Fact]
        public void AWordFileWithBlankLinesMakesAVocabListOfItsWordsOnly()
        {
            var pageSet = (PageSet)_fixture.NewCurrentUser().PageSet;
            // The vocab planner is enabled before the list is built from the file.
            pageSet.VocabPlannerEnabled = true;
            // The bytes hold CRLF line ends, an empty line and a line of spaces. Only cat and dog
            // may come through, so a line of spaces also counts as blank.
            var file = Encoding.UTF8.GetBytes("cat\r\n\r\ndog\r\n  \r\n");

            var list = new VocabListFileDescriptor(pageSet, "animals.txt", () => new MemoryStream(file)).FactoryVocabList();

            Assert.Equal(new[] { "cat", "dog" }, list.Entries.Select(e => e.Text));
        }

        [Fact]
        public async Task TheVoicePickerListsTheOnlineEnginesVoicesAsOnline()
        {
            // The fake server answers every request with status 200 and one premade voice, v1,
            // with has_more false, so a single page lists all the voices.
            using var server = new FakeElevenLabsServer((request, body) =>
                (200, "{\"voices\":[" + ElevenLabsTests.Voice("v1", "premade", "female", "old", "en-US") + "],\"has_more\":false}"));
            using var engine = ElevenLabsTests.CreateEngine(server);
            var voices = await engine.Value.GetVoicesAsync(CancellationToken.None);

            // The category is built from the engine's voices for en-US, with its last two
            // arguments null.
            var online = new OnlineVoicesCategory(voices, new CultureInfo("en-US"), null, null);

            Assert.Equal("Voice v1", online.Cast<InstalledVoicePickerItemInfo>().Single().DisplayName);
        }

        [Fact]
        public void AWideContentAreaWithTwoColumnsAndThreeRowsKeepsItsTilesOnBothAxes()
        {
            // The margin is the smaller one (7.5, from the height), so the rows still fit: (300 - 15 - 15) / 3.
            var values = GridLayoutHelper.GetGridLayoutValues(new BritezaSize(3000, 300), 3, 2, 12, 1);

            // The third argument of Assert.Equal sets the precision at 3 decimal places.
            Assert.Equal(90, values.NominalSize.Height, 3);
        }

        [Fact]
        public void AnEmptyScrollableGridIsOneScreen()
        {
            var grid = new ScrollableGridPageViewModel(new ObservableCollection<IGridItem>(),
                new LeftToRightGridItemLayoutSynthesizer(null, null, null), NavigationType.Swipe, null);

            // An empty item list laid out in a 3-by-2 rect still counts as one screen, not zero.
            grid.GridRect = new GridRect(0, 0, 3, 2);

            Assert.Equal(1, grid.NumScreens);
        }

        [Fact]
        public void ClearingASoundThatIsNotThereLeavesNothingToPlay()
        {
            using var player = new AudioPlayingViewModel();

            player.ClearSoundCommand.Execute(null);

            Assert.Equal(PlayingState.NoData, player.PlayingState);
        }

        [Fact]
        public void AGridsAccessibilityModelHoldsItsActiveButtons()
        {
            // The button is given a single-tap command before it is added to the grids.
            var button = new GridAlignedButtonViewModel { SingleTappedCommand = new BritezaCommand(() => { }) };
            var single = new SinglePageGridViewModel(null);
            single.AddGridItem(button);
            var scrollable = new ScrollableGridPageViewModel(new IGridItem[] { button },
                new LeftToRightGridItemLayoutSynthesizer(null, null, null), NavigationType.Swipe, null);
            scrollable.GridRect = new GridRect(0, 0, 3, 2);
            var model = new List<IAccessibilityItem>();

            single.BuildAccessibilityModel(model, false);
            // Both grids add to the same list, so the one button appears once per grid, in call
            // order.
            scrollable.BuildAccessibilityModel(model, false);

            Assert.Equal(new IAccessibilityItem[] { button, button }, model);
        }

        [Fact]
        public void AnElementThatLeavesItsPlacementAndComesBackHasAViewModelAgain()
        {
            _fixture.NewCurrentUser();
            var grid = ((PageViewModel)CoreIoc.Provider.Resolve<SnapViewModel>().PageSetViewModel.PagesViewModel.CurrentPageViewModel).GridViewModel;
            var button = ElementReference.Factory(ElementType.Button);
            var placement = ElementPlacement.Factory(button, new GridPosition(0, 0));
            // The placement gets the grid's page layout before the element view model is built on
            // it.
            placement.__InternalSetPageLayout(grid.PageLayout);
            var element = new GridElementViewModel(grid, placement, (parent, model) => new ButtonElementViewModel(parent, model.GetAs<Button>()));

            // Removing the element and then setting it back must make the GridElementViewModel
            // rebuild its ElementViewModel through the factory lambda.
            placement.__InternalSetElement(null);
            placement.__InternalSetElement(button);

            Assert.NotNull(element.ElementViewModel);
        }
    }
}
