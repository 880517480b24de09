/*
 * Drives whole user jobs through the view models resolved from the static CoreIoc container, with
 * every test in the collection sharing one SnapCoreFixture. Most tests get a fresh current user
 * from the fixture, add buttons or pages to its page set, then run top-bar, editor and dialog
 * commands. Results are checked on the view models, on the page set, or by reopening the page set
 * file after Done. Setup is entered through the Settings button, and dialogs are reached through
 * IDialogPresenter.CurrentDialog. Work the view models finish in the background is polled with
 * SpinWait.SpinUntil under a timeout.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Briteza.Access;
using Program.Tests.SnapCore;
using Snap.Core.Commands;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;
using Snap.Core.ViewModels.DataTracking;
using Snap.Core.ViewModels.Editor.Button;
using Snap.Core.ViewModels.Editor.Button.Content;
using Snap.Core.ViewModels.Editor.Common.Command;
using Snap.Core.ViewModels.Editor.Page;
using Snap.Core.ViewModels.Editor.SystemSettings;
using Snap.Core.ViewModels.Editor.UserSettings;
using Snap.Core.ViewModels.Editor.UserSettings.NewUser;
using Snap.Core.ViewModels.Printing;
using Xunit;

namespace Program.Tests.ViewModels
{
    /// <summary>
    /// One test per job a user does through the view models, on the program's own application
    /// object and its Snap view model.
    /// </summary>
    [Collection(SnapCoreCollection.Name)]
    public class JobTests
    {
        /// <summary>
        /// The collection fixture is shared with the other classes in SnapCoreCollection. The
        /// container, the Snap view model and the global settings outlive a single test, so later
        /// tests can see what a test leaves behind.
        /// </summary>
        private readonly SnapCoreFixture _fixture;

        public JobTests(SnapCoreFixture fixture) => _fixture = fixture;

        [Fact]
        public void TheStyleTabOfAButtonOnABoldPageSetShowsBold()
        {
            var snap = SelectAButtonInSetup(out var pageSet, out _);
            // The bold style is set on the page set, not on the button, so IsFontBold can only
            // come from the page set's default. It is set before the Appearance category is
            // selected below.
            pageSet.FontStyle = BritezaFontStyle.Bold;
            var panel = (ButtonEditorPanelViewModel)snap.EditorPanelViewModel.EditorViewModel;
            // Selecting a category replaces panel.EditorViewModel with that category's view model,
            // which the cast in the assert relies on.
            panel.SelectedCategory = panel.Categories.Single(c => c.Value == ButtonEditorCategory.Appearance);

            Assert.True(((ButtonEditorAppearanceViewModel)panel.EditorViewModel).IsFontBold);
        }

        [Fact]
        public void ThePreferencesTabOfAButtonWithNoLanguageShowsThePageSetsLanguage()
        {
            var snap = SelectAButtonInSetup(out var pageSet, out _);
            var panel = (ButtonEditorPanelViewModel)snap.EditorPanelViewModel.EditorViewModel;
            panel.SelectedCategory = panel.Categories.Single(c => c.Value == ButtonEditorCategory.Preferences);

            // The button was added with no language of its own, so the effective language must
            // fall back to the page set's Language.
            Assert.Equal(pageSet.Language, ((ButtonEditorPreferencesViewModel)panel.EditorViewModel).EffectiveButtonLanguage);
        }

        [Fact]
        public void BackingUpAUserToAFileOpensTheBackupWizardWithoutALogin()
        {
            var user = _fixture.NewCurrentUser();
            var presenter = CoreIoc.Provider.Resolve<IDialogPresenter>();
            var users = new UserPickerViewModel(user.PageSet.Editor, "UserTitle");

            // The user's row is found by comparing its User with the descriptor; Single fails if
            // the picker lists that user twice or not at all. BackupCommand opens the destination
            // chooser read on the next line.
            users.UserViewModels.Single(u => u.User.Equals(user.Descriptor)).BackupCommand.Execute();
            var chooser = users.BackupDestinationChooserViewModel;
            chooser.Destination = ExportDestination.Local;
            // Closing the chooser with Ok and a Local destination goes straight to the backup
            // wizard. The wizard being the current dialog shows that no login dialog came first.
            chooser.Close(ModalResult.Ok);

            // Cancel ends the wizard this test opened, and Dispose releases the picker, since the
            // presenter and container are shared with later tests.
            Assert.IsType<BackupUserWizardViewModel>(presenter.CurrentDialog?.Dialog).CancelCommand.Execute();
            users.Dispose();
        }

        [Fact]
        public void TheStartWithNoUserMakesAUserInTheNewUserWizard()
        {
            // The fixture makes the Snap view model as the program's start does, before any user.
            var snap = CoreIoc.Provider.Resolve<SnapViewModel>();
            // No user has been made through the wizard yet, so the Snap view model still holds the
            // new-user wizard.
            var wizard = snap.NewUserWizardViewModel;

            Assert.NotNull(wizard);
            // The wizard reaches its EULA page from background work, so the page is polled for up
            // to 10 seconds before it is used.
            Assert.True(SpinWait.SpinUntil(() => wizard.CurrentPage.ViewModel is NewUserWizardEulaViewModel, TimeSpan.FromSeconds(10)));
            ((NewUserWizardEulaViewModel)wizard.CurrentPage.ViewModel).OkCommand.Execute();
            // Accepting the EULA leads to the splash page, and NewUser starts the profile pages.
            Assert.IsType<NewUserWizardSplashViewModel>(wizard.CurrentPage.ViewModel).NewUserCommand.Execute();

            // A new user on the page set the install ships: a name, then Next (or Skip) to the last page.
            Assert.IsType<NewUserWizardUserProfileViewModel>(wizard.CurrentPage.ViewModel).RawName = "First";
            // At most 10 Next presses are made, so a page that never advances fails at the
            // Finalize assertion instead of looping forever. Skippable pages are passed the same
            // way.
            for (var page = 0; page < 10 && wizard.CurrentPage.ViewModel is not NewUserWizardFinalizeViewModel; page++)
                wizard.NextCommand.Execute();
            // Wait blocks until the user is made. An exception inside the finalization task
            // surfaces here as an AggregateException.
            Assert.IsType<NewUserWizardFinalizeViewModel>(wizard.CurrentPage.ViewModel).UserFinalizationTask.Wait();

            var user = CoreIoc.Provider.Resolve<IUserService>().CurrentUser;
            // Finishing the wizard clears it from the Snap view model.
            Assert.Null(snap.NewUserWizardViewModel);
            Assert.Equal("First", user.Descriptor.FriendlyName);
            // The user's page set must be the blank English US one the install ships.
            Assert.Equal(PageSetContentIdentifiers.BlankEnglishUSIdentifier, user.PageSet.GetDescriptor().ContentIdentifier);
            Assert.NotNull(snap.PageSetViewModel.PagesViewModel.CurrentPageViewModel);

            // The home page reads as licensed: when the walkthrough (the first user's) ends, and back from Setup, no invalid-page dialog comes up.
            snap.GuidedWalkthroughViewModel?.ExitCommand.Execute();
            snap.TopBarViewModel.SettingsButtonData.SingleTappedCommand.Execute();
            snap.TopBarViewModel.DoneButtonData.SingleTappedCommand.Execute();
            // Result blocks on the product info task of the page the navigator is on after leaving
            // Setup.
            Assert.Equal(PageDrmStatus.ValidLicense, user.PageSet.Navigator.CurrentPage.GetProductInfo().Result.DrmStatus);
            // SpinUntil returning false means the invalid-page dialog did not appear within 2
            // seconds. A dialog that appears later than that is not caught.
            Assert.False(SpinWait.SpinUntil(() => CoreIoc.Provider.Resolve<IDialogPresenter>().CurrentDialog?.Dialog is InvalidPageDialogViewModel,
                TimeSpan.FromSeconds(2)));
        }

        [Fact]
        public void SelectingAButtonPutsItsWordInTheMessageBar()
        {
            var pageSet = _fixture.NewCurrentUser().PageSet;
            SnapCoreFixture.AddButton(pageSet, pageSet.Navigator.CurrentPage, "Hello", 0, new DoMessage());
            var snap = CoreIoc.Provider.Resolve<SnapViewModel>();

            // Single fails if the page has any other button element than the one added. The tap
            // runs in Use, not Setup, so it runs the button's DoMessage command.
            Elements<ButtonElementViewModel>(snap.PageSetViewModel.PagesViewModel.CurrentPageViewModel).Single().Tapped.Execute(AccessMethodType.Touch);

            var messageWindow = Elements<MessageWindowElementViewModel>(snap.PageSetViewModel.MessageBarViewModel).Single().MessageWindowViewModel;
            // The message bar's only message window element shows the word of the tapped button.
            Assert.Equal("Hello", messageWindow.Label);
            // Undo on the page set's message window also empties the view model's label. CanUndo
            // being false shows that the tap made the only undo entry.
            pageSet.MessageWindow.Undo();
            Assert.Equal("", messageWindow.Label);
            Assert.False(pageSet.MessageWindow.CanUndo);
        }

        [Fact]
        public void TheCopyToButtonOpensCopyToModeWithItsBar()
        {
            var pageSet = _fixture.NewCurrentUser().PageSet;
            SnapCoreFixture.AddButton(pageSet, pageSet.Navigator.CurrentPage, "Hello", 0, new DoMessage());
            SnapCoreFixture.AddButton(pageSet, pageSet.Navigator.CurrentPage, "Copy to", 1, new CopyMessageWindowToButton());
            var snap = CoreIoc.Provider.Resolve<SnapViewModel>();

            // The buttons are tapped in the order the grid lists its elements, running DoMessage
            // and CopyMessageWindowToButton in turn.
            foreach (var button in Elements<ButtonElementViewModel>(snap.PageSetViewModel.PagesViewModel.CurrentPageViewModel))
            {
                button.Tapped.Execute(AccessMethodType.Touch);
            }

            // The mode is read on the page set model, and the Snap view model must then expose a
            // CopyTo view model for the bar.
            Assert.Equal(PageSetMode.CopyTo, pageSet.Mode);
            Assert.NotNull(snap.CopyToViewModel);
        }

        [Fact]
        public void ALabelChangedInTheButtonEditorIsSaved()
        {
            var snap = SelectAButtonInSetup(out var pageSet, out var home);
            // No category is chosen, so the cast expects the panel to open on the content view
            // model for a selected button. The content editor lies under the action button
            // editor's content sub-editor.
            var content = (ButtonEditorContentViewModel)((ButtonEditorPanelViewModel)snap.EditorPanelViewModel.EditorViewModel).EditorViewModel;
            ((ActionButtonEditorViewModel)content.ContentTypeEditorViewModel).ButtonContentSubEditorViewModel.ContentEditorViewModel.Label = "goodbye";
            // Done leaves Setup. The file is reopened right after, so the label must have reached
            // storage by the time this command returns.
            snap.TopBarViewModel.DoneButtonData.SingleTappedCommand.Execute();

            // A second PageSet on the same file reads what was stored, not the user's in-memory
            // model. The using statement disposes it at the end of the test.
            using var reopened = new PageSet(pageSet.FilePath);
            Assert.Equal("goodbye", reopened.LoadPage(home.UniqueId, false).Buttons.Single().Label);
        }

        [Fact]
        public void TheBoldPickerOfAButtonOnABoldPageSetShowsBold()
        {
            var snap = SelectAButtonInSetup(out var pageSet, out _);
            pageSet.FontStyle = BritezaFontStyle.Bold;
            var panel = (ButtonEditorPanelViewModel)snap.EditorPanelViewModel.EditorViewModel;
            panel.SelectedCategory = panel.Categories.Single(c => c.Value == ButtonEditorCategory.Appearance);
            var appearance = (ButtonEditorAppearanceViewModel)panel.EditorViewModel;
            // ShowSubEditor puts the bold picker into SubEditorViewModel, which the next line
            // casts.
            appearance.ShowSubEditor(ButtonEditorAppearanceSubEditorType.LabelBold);
            var bold = (ButtonEditorBoldFontViewModel)appearance.SubEditorViewModel;

            // BoldFontUsesDefault shows the button has no bold value of its own, so
            // EffectiveBoldFont must come from the page set's Bold style set above.
            Assert.True(bold.BoldFontUsesDefault);
            Assert.True(bold.EffectiveBoldFont);
        }

        [Fact]
        public void TheSidePanelsDeleteRemovesASelectedButtonForGood()
        {
            var snap = SelectAButtonInSetup(out var pageSet, out var home);
            // DeleteIsVisible is checked first, so a hidden Delete fails here rather than as a
            // delete that silently does nothing.
            Assert.True(snap.EditorSidePanelViewModel.DeleteIsVisible);
            snap.EditorSidePanelViewModel.DeleteCommand.Execute();
            snap.TopBarViewModel.DoneButtonData.SingleTappedCommand.Execute();

            using var reopened = new PageSet(pageSet.FilePath);
            // An empty button list in the reopened file shows the delete was stored after Done,
            // not only dropped from the view.
            Assert.Empty(reopened.LoadPage(home.UniqueId, false).Buttons);
        }

        [Fact]
        public void AnActivityPickedForTheStudentCenterActionIsKeptOnTheAction()
        {
            var command = new LaunchStudentCenter();
            var editor = new LaunchStudentCenterParameterEditorViewModel(command, "ActionEditorTitleLabel");

            // Setting the editor's properties writes straight through to the LaunchStudentCenter
            // command passed in; no save step is run.
            editor.LaunchActivity = true;
            editor.ActivityName = "Shapes";

            Assert.True(command.LaunchActivity);
            Assert.Equal("Shapes", command.ActivityName);
        }

        [Fact]
        public void TheSidePanelsPrintOpensThePrintWizardWithThePageSelected()
        {
            // The home page is read before the wizard opens, while the navigator still stands on
            // it.
            var home = _fixture.NewCurrentUser().PageSet.Navigator.CurrentPage;
            var picker = OpenThePrintWizardsPagePicker();
            // The picker fills its selection in the background, so the home page's id is polled
            // for up to 10 seconds.
            Assert.True(SpinWait.SpinUntil(() => picker.SelectedPages.Any(p => p.PageUniqueId == home.UniqueId), TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public async Task PagesPickedAgainWhileTheFirstPickIsStillBeingReadAreTheOnlyOnesPrinted()
        {
            var pageSet = _fixture.NewCurrentUser().PageSet;
            var food = pageSet.FactoryPage(PageType.Grid, "Food");
            var drinks = pageSet.FactoryPage(PageType.Grid, "Drinks");
            // The using statement disposes the printing context at the end of the test. Printing
            // reads pages through PrintablePageSet, the copy named in the comment below.
            using var printing = new PagePrintingContext(pageSet, CoreIoc.Provider.Resolve<IPagePrintingService>().CreateSnapPrintPageOwner);

            // The first pick is still reading its page (the copy's connection held closed, as a backup does) when the second is made.
            using (printing.PrintablePageSet.ExecuteClosed())
            {
                // Each pick is followed by a 300 ms sleep, so both picks start reading while the
                // connection is held closed. The second pick must replace the first rather than
                // add to it.
                printing.SetPrintPages(new[] { food.UniqueId });
                Thread.Sleep(300);
                printing.SetPrintPages(new[] { drinks.UniqueId });
                Thread.Sleep(300);
            }

            // Once the block ends and reading can go on, only one page is counted. Page 0 being
            // Drinks and page 1 being null show that the first pick's page was dropped.
            Assert.Equal(1u, await printing.GetTotalPageCountAsync());
            Assert.Equal(drinks.UniqueId, (await printing.GetPageMetadataAsync(0)).PageUniqueId);
            Assert.Null(await printing.GetPageMetadataAsync(1));
        }

        [Fact]
        public void APageOfAnUnboughtPageSetOffersThatPageSetForSaleAndStaysLocked()
        {
            // A Gateway set installed beside the blank one, read by the bundled page set service's next folder scan.
            var gatewaySet = Path.Combine(InstalledData.RootPath, "Assets", "Data", LocalUserService.PageSetsFolder, "Gateway" + LocalUserService.PageSetFileExtension);
            // The UPDATE has no WHERE clause, so every PageSetProperties row of the file at that
            // path gets the Gateway identifier.
            using (var installed = new PageSet(gatewaySet))
                installed.Execute(db => db.Execute("UPDATE PageSetProperties SET ContentIdentifier = ?", PageSetContentIdentifiers.GatewayUSProIdentifier));
            var bundled = CoreIoc.Provider.Resolve<IBundledPageSetService>();
            // The private field is found by name through reflection. If it were renamed, GetField
            // would return null and SetValue would throw NullReferenceException.
            var bundledScan = bundled.GetType().GetField("_bundledPageSetInfos", BindingFlags.NonPublic | BindingFlags.Instance);
            bundledScan.SetValue(bundled, null);
            // Locked pages are offered for sale once the first start's new-user wizard is done (run alone, this test finds it open).
            var snap = CoreIoc.Provider.Resolve<SnapViewModel>();
            // The start wizard is kept and removed so locked pages are offered for sale here. The
            // finally block puts it back for later tests.
            var startWizard = snap.NewUserWizardViewModel;
            snap.NewUserWizardViewModel = null;
            try
            {
                // A user's page from that set: its metadata names the set's content, which requires Gateway.
                var pageSet = _fixture.NewCurrentUser().PageSet;
                var gateway = pageSet.FactoryPage(PageType.Grid, "Gateway");
                // The Gateway metadata is written both to the Page row and to the loaded page
                // through __InternalSetMetadata, so the stored copy and the in-memory copy agree.
                var metadata = PageMetadata.Factory(PageSetContentIdentifiers.GatewayUSProIdentifier, gateway.UniqueId);
                pageSet.Execute(db => db.Execute("UPDATE Page SET SerializedMetadata = ? WHERE UniqueId = ?", metadata.Serialize(), gateway.UniqueId.ToString()));
                gateway.__InternalSetMetadata(metadata);
                var picker = OpenThePrintWizardsPagePicker().PagesPickerViewModel.PagePickerViewModel;
                var presenter = CoreIoc.Provider.Resolve<IDialogPresenter>();

                // Locked in the print page picker, its lock button offers the set for sale; the store has sold nothing.
                LockablePageInfo locked = null;
                // The lambda assigns locked as it polls, so the entry found is kept for the next
                // steps. SingleOrDefault throws if two entries match.
                Assert.True(SpinWait.SpinUntil(() => (locked = picker.PageInfos.SingleOrDefault(p => p.PageUniqueId == gateway.UniqueId && p.IsLicenseProtected)) != null,
                    TimeSpan.FromSeconds(10)));
                locked.LockButtonCommand.Execute();
                // The product dialog is closed without buying, so the page must still be license
                // protected afterwards.
                Assert.IsType<PageSetProductDialogViewModel>(presenter.CurrentDialog.Dialog).CloseCommand.Execute();
                Assert.True(locked.IsLicenseProtected);
                ((PagePrintingWizardViewModel)presenter.CurrentDialog.Dialog).CancelCommand.Execute();

                // Opened in Use (shown, as the pages view reports), the page offers the set for sale too, and "Not now" leaves it for the page before.
                snap.TopBarViewModel.DoneButtonData.SingleTappedCommand.Execute();
                // GotoPage alone is not enough here: the product dialog comes up once the pages
                // view reports the page Visible.
                pageSet.Navigator.GotoPage(gateway, false);
                snap.PageSetViewModel.PagesViewModel.NotifyPageUiStateChanged(PageUiState.Visible);
                Assert.True(SpinWait.SpinUntil(() => presenter.CurrentDialog?.Dialog is PageSetProductDialogViewModel, TimeSpan.FromSeconds(10)));
                ((PageSetProductDialogViewModel)presenter.CurrentDialog.Dialog).CloseCommand.Execute();
                // The home page was the page before, so the navigator's current page must be the
                // active home page again.
                Assert.Equal(pageSet.ActiveHomePage.UniqueId, pageSet.Navigator.CurrentPage.UniqueId);
            }
            finally
            {
                snap.NewUserWizardViewModel = startWizard;
                // Deleting the Gateway file and clearing the cached scan again leaves the next
                // scan with only the sets that were there before this test.
                File.Delete(gatewaySet);
                bundledScan.SetValue(bundled, null);
            }
        }

        [Fact]
        public void ThePageImportWizardImportsThePagesOfALocalPackage()
        {
            var source = _fixture.NewCurrentUser().PageSet;
            var food = source.FactoryPage(PageType.Grid, "Food");
            SnapCoreFixture.AddButton(source, food, "apple", 0, new DoMessage());
            // The package path lies under the fixture root, with a random name and the page bundle
            // extension.
            var package = Path.Combine(_fixture.Root, Path.GetRandomFileName() + LocalUserService.PageBundleFileExtension);
            Exception failure = null;
            // The export writes into the stream the factory creates. Any error handed to the
            // callback's delegate is kept in failure and checked right after.
            CoreIoc.Provider.Resolve<IPackageImportExportService>().ExportPagesToStream(source, new[] { food.UniqueId }, "Food", "",
                () => File.Create(package), CancellationToken.None, new ConcreteProgressOperationCallback(1, null, (_, error) => failure = error));
            Assert.Null(failure);
            // A second new user becomes current, and the package is imported into that user's page
            // set. The final assert expects the imported page to keep Food's unique id.
            var pageSet = _fixture.NewCurrentUser().PageSet;
            var snap = CoreIoc.Provider.Resolve<SnapViewModel>();

            snap.TopBarViewModel.SettingsButtonData.SingleTappedCommand.Execute();
            // The editor panel is switched to Page mode so the page panel, with its ImportExport
            // category, can be cast.
            snap.EditorPanelViewModel.EditorPanelMode = EditorPanelMode.Page;
            var pagePanel = (PageEditorPanelViewModel)snap.EditorPanelViewModel.EditorViewModel;
            pagePanel.SelectedCategory = pagePanel.Categories.Single(c => c.Value == PageEditorCategory.ImportExport);
            var importExport = (PageImportExportViewModel)pagePanel.EditorViewModel;
            importExport.ImportCommand.Execute();
            // LocalCommand takes a parameter; null is passed.
            importExport.ImportSourceChooserViewModel.LocalCommand.Execute(null);
            var wizard = (ImportPagesWizardViewModel)CoreIoc.Provider.Resolve<IDialogPresenter>().CurrentDialog.Dialog;
            var local = (ImportPagesLocalViewModel)wizard.CurrentPage.ViewModel;
            local.ImportFilePath = package;
            // Both the path and a stream provider are set, since the wizard reads the package
            // through the provider.
            local.ImportFileStreamProvider = () => File.OpenRead(package);
            wizard.NextCommand.Execute();
            wizard.NextCommand.Execute();
            // NextEnabled turns true later, from work the wizard does off this thread, so it is
            // polled before the last Next.
            Assert.True(SpinWait.SpinUntil(() => wizard.NextEnabled, TimeSpan.FromSeconds(10)));
            wizard.NextCommand.Execute();
            // Done leaves Setup before the imported page is read back from the second user's page
            // set.
            snap.TopBarViewModel.DoneButtonData.SingleTappedCommand.Execute();

            Assert.Equal("apple", pageSet.LoadPage(food.UniqueId, false).Buttons.Single().Label);
        }

        [Fact]
        public async Task ASearchFindsAButtonOnALinkedPage()
        {
            var pageSet = _fixture.NewCurrentUser().PageSet;
            var home = pageSet.Navigator.CurrentPage;
            var food = pageSet.FactoryPage(PageType.Grid, "Food");
            // Home only links to Food, and apple lives on Food, so the search must follow the link
            // to find it.
            SnapCoreFixture.AddButton(pageSet, home, "Food", 0, new Link { LinkedPageId = food.UniqueId });
            var apple = SnapCoreFixture.AddButton(pageSet, food, "apple", 0, new DoMessage());
            var topBar = CoreIoc.Provider.Resolve<SnapViewModel>().TopBarViewModel;

            topBar.SearchButtonData.SingleTappedCommand.Execute();
            var search = topBar.SearchViewModel;
            search.SearchTerm = "apple";
            // Setting SearchTerm starts a search, and awaiting SearchTask waits for that search's
            // results.
            await search.SearchTask;
            // Assert.Single fails on zero or several results, so apple must match exactly once.
            var found = Assert.Single(search.Results);
            // Starting navigation on the result puts the page set into Search mode, and its search
            // engine aims at the found button's id.
            search.StartNavigationCommand.Execute(found);

            Assert.Equal("apple", found.ButtonLabel);
            Assert.Equal(apple.Id, pageSet.SearchEngine.SearchResult.TargetButtonId);
            Assert.Equal(PageSetMode.Search, pageSet.Mode);
        }

        [Fact]
        public void AYouTubeLinkWithATimeAndMoreParametersStartsAtThatTime()
        {
            var editor = new PlayYouTubeVideoParametersViewModel(new PlayYouTubeVideo(), "ActionEditorTitleLabel");

            // The time parameter sits between other query parameters, and the editor must still
            // read 90 seconds from it and enable the start time.
            editor.VideoUrl = "https://www.youtube.com/watch?v=dQw4w9WgXcQ&t=90s&ab_channel=Music";

            Assert.Equal(90, editor.StartTime);
            Assert.True(editor.StartTimeEnabled);
        }

        [Fact]
        public void PickingYesterdayInTheDataTrackingViewSetsTheUsersCountingPeriod()
        {
            var user = _fixture.NewCurrentUser();
            var topBar = CoreIoc.Provider.Resolve<SnapViewModel>().TopBarViewModel;

            topBar.DataTrackingButtonData.SingleTappedCommand.Execute();
            // The DataTracking button opens a flyout as the current dialog, holding the main
            // tracking view model.
            var flyout = (DataTrackingFlyoutViewModel)CoreIoc.Provider.Resolve<IDialogPresenter>().CurrentDialog.Dialog;
            var tracking = flyout.MainViewModel;
            tracking.ShowTimeRangePickerCommand.Execute();
            var picker = tracking.TimeRangeShortcutPickerViewModel;
            picker.SelectItemCommand.Execute(picker.ValueOptions.Single(o => o.Value == TimeRangeShortcut.Yesterday));
            // The flyout is closed before the asserts, and the user's counting period is read only
            // after that.
            flyout.CloseCommand.Execute();

            Assert.Equal(ButtonUsageCountViewMode.Range, tracking.ViewMode);
            // The user's period is compared after ToLocalTime against local dates. The start must
            // be exactly yesterday's midnight, while only the date part of the end is checked, so
            // any time on yesterday passes.
            Assert.Equal(DateTime.Today.AddDays(-1), user.ButtonUsageCountPeriodStart.ToLocalTime());
            Assert.Equal(DateTime.Today.AddDays(-1), user.ButtonUsageCountPeriodEnd.ToLocalTime().Date);
        }

        [Fact]
        public void ChangingThePasscodeLeavesAnAreaUntickedBeforeUnprotected()
        {
            var settings = CoreIoc.Provider.Resolve<IGlobalSettings>();
            var presenter = CoreIoc.Provider.Resolve<IDialogPresenter>();
            // These global settings are shared by all tests, so the finally block turns the flags
            // off and saves.
            settings.Passcode = 1234;
            settings.PasscodeEnabled = true;
            settings.PasscodeForSync = true;
            try
            {
                using var passcode = new SystemSettingsPasscodeViewModel(nameof(Snap.Core.Locale.Strings.SystemSettingsCategory_Preferences));
                passcode.UsePasscodeForSearch = true;
                // Ticking and then unticking search leaves the view model with search unticked
                // before the passcode is changed.
                passcode.UsePasscodeForSearch = false;

                // The same four digits are entered twice: first as the new passcode, then as the
                // check. Between the two, the prompt must switch to the verify label and the first
                // digit slot must be cleared.
                passcode.ChangePasscodeCommand.Execute();
                var pad = (PasscodeViewModel)presenter.CurrentDialog.Dialog;
                foreach (var number in new[] { 4, 3, 2, 1 })
                    pad.NumberPressedCommand.Execute(number);
                Assert.True(SpinWait.SpinUntil(() => pad.PromptLabel == pad.VerifyPasscodeLabel && pad.Number1 == null, TimeSpan.FromSeconds(10)));
                foreach (var number in new[] { 4, 3, 2, 1 })
                    pad.NumberPressedCommand.Execute(number);
                // The change is done when the pad is no longer the current dialog.
                Assert.True(SpinWait.SpinUntil(() => presenter.CurrentDialog?.Dialog != pad, TimeSpan.FromSeconds(10)));

                // After the change, search stays unprotected, both in the settings and in the view
                // model.
                Assert.False(settings.PasscodeForSearch);
                Assert.False(passcode.UsePasscodeForSearch);
            }
            finally
            {
                settings.PasscodeEnabled = false;
                settings.PasscodeForSync = false;
                settings.PasscodeForSearch = false;
                settings.Save();
            }
        }

        /// <summary>
        /// A new user's home page with one button, in Setup (from the top bar) with the button
        /// tapped, which selects it.
        /// </summary>
        private SnapViewModel SelectAButtonInSetup(out PageSet pageSet, out Page home)
        {
            // Each call makes a new current user, so the helper always starts from a home page
            // holding only the one button.
            pageSet = _fixture.NewCurrentUser().PageSet;
            home = pageSet.Navigator.CurrentPage;
            SnapCoreFixture.AddButton(pageSet, home, "hello", 0, new DoMessage());
            var snap = CoreIoc.Provider.Resolve<SnapViewModel>();

            // Setup is entered before the tap. In Use the same tap would run the DoMessage command
            // instead of selecting the button.
            snap.TopBarViewModel.SettingsButtonData.SingleTappedCommand.Execute();
            Elements<ButtonElementViewModel>(snap.PageSetViewModel.PagesViewModel.CurrentPageViewModel).Single().Tapped.Execute(AccessMethodType.Touch);
            return snap;
        }

        /// <summary>
        /// Opens the print wizard as Setup's side panel Print does, and gives its page picker.
        /// </summary>
        private static ExportPagesPickerViewModel OpenThePrintWizardsPagePicker()
        {
            var snap = CoreIoc.Provider.Resolve<SnapViewModel>();
            snap.TopBarViewModel.SettingsButtonData.SingleTappedCommand.Execute();
            // Page mode makes the side panel show Print for the page.
            snap.EditorPanelViewModel.EditorPanelMode = EditorPanelMode.Page;
            var sidePanel = snap.EditorSidePanelViewModel;

            Assert.True(sidePanel.PrintVisible);
            // PrintCommand may not be executable at first, so it is polled for up to 10 seconds
            // before it runs.
            Assert.True(SpinWait.SpinUntil(() => sidePanel.PrintCommand.CanExecute(), TimeSpan.FromSeconds(10)));
            sidePanel.PrintCommand.Execute();
            var wizard = (PagePrintingWizardViewModel)CoreIoc.Provider.Resolve<IDialogPresenter>().CurrentDialog.Dialog;
            // The print wizard opens on its page picker, which the cast expects.
            return (ExportPagesPickerViewModel)wizard.CurrentPage.ViewModel;
        }

        /// <summary>
        /// The view models of a page's grid elements.
        /// </summary>
        private static T[] Elements<T>(IPageViewModel page) =>
            ((PageViewModel)page).GridViewModel.GridElementViewModels.Select(e => e.ElementViewModel).OfType<T>().ToArray();
    }
}
