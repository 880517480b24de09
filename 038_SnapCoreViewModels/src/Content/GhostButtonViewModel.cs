using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using JetBrains.Annotations;
using PropertyChanged;
using Snap.Core.Commands;
using Snap.Core.Common;
using Snap.Core.DataModel.Impl;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.Page;
using Briteza.Access;

namespace Snap.Core.ViewModels.Content
{
    /// <summary>
    /// Represents a Ghost button on a page set screen.
    /// </summary>
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    [AddINotifyPropertyChangedInterface]
    public class GhostButtonViewModel : GhostButtonViewModelBase
    {
        private readonly IDialogPresenter _dialogPresenter;

        private ImportPagesWizardViewModel _importPagesWizardViewModel;
        /// <summary>
        /// Kept in a field so Dispose can cancel a login that is still running when this button
        /// goes away.
        /// </summary>
        private CancellationTokenSource _loginCancellationTokenSource;
        private NewPageDialogViewModel _newPageDialogViewModel;
        private PagePickerDialogViewModel _pagePickerDialogViewModel;

        /// <summary>
        /// Constructor for GhostButtonViewModel.
        /// </summary>
        /// <param name="parent">The parent <see cref="GridElementViewModel"/> that holds this <see cref="GhostButtonViewModel"/>.</param>
        /// <param name="model">The <see cref="GhostButton"/> that represents this <see cref="GhostButtonViewModel"/>.</param>
        /// <param name="dialogPresenter">The presenter used to show and close dialogs.</param>
        public GhostButtonViewModel(GridElementViewModel parent, GhostButton model, IDialogPresenter dialogPresenter)
            : base(parent, model)
        {
            _dialogPresenter = dialogPresenter;
        }

        /// <summary>
        /// The <see cref="GhostButtonOptionsViewModel"/> for this button when editing.
        /// This can be used as a content control bound separately on a side panel.
        /// </summary>
        public GhostButtonOptionsViewModel GhostButtonOptionsViewModel { get; private set; }

        /// <summary>
        /// Gets the <see cref="ICommand"/> for when the button corner is selected.
        /// This is an edit mode only command that will display a <see cref="GhostButtonOptionsViewModel"/>.
        /// </summary>
        public ICommand CornerSelectedCommand => Commands.Get(OnCornerSelected, CanSelectCorner);

        /// <summary>
        /// Gets the <see cref="AccessibilityState"/> for this <see cref="GridElementViewModel"/>.
        /// Ghost button group uses a group and a single tap behavior. State should stay as
        /// None to avoid interactions such as Select/HitPoint not bubbling up to group.
        /// </summary>
        public override AccessibilityState AccessibilityState => AccessibilityState.Active;

        /// <summary>
        /// If true, this ghost spot will show nothing and not respond to anything during Talk mode.
        /// </summary>
        public bool Hidden => Mode == PageSetMode.Use;

        /// <inheritdoc />
        protected override void OnSingleTap()
        {
            // Taps are ignored while page layouts have pending updates, so no button is placed
            // against a layout that is about to change.
            if (PageSetViewModel.PageLayoutsArePendingUpdates)
            {
                return;
            }

            // A plain tap adds a message button at this slot's position and span.
            AddButtonToPage(FactoryMessageButton());
        }

        /// <inheritdoc />
        protected override void OnModeChanged() => this.SafeRaisePropertyChanged(nameof(Hidden));

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Cancel comes before Dispose so a pending login sees the cancellation. Nulling
                // the field makes a repeated Dispose a no-op.
                _loginCancellationTokenSource?.Cancel();
                _loginCancellationTokenSource?.Dispose();
                _loginCancellationTokenSource = null;
            }

            base.Dispose(disposing);
        }

        private bool CanSelectCorner() => !PageSetViewModel.PageLayoutsArePendingUpdates;

        private void OnCornerSelected()
        {
            // Setting this property raises a change notification so a side panel can show the
            // options. The modal-ended callback sets it back to null.
            GhostButtonOptionsViewModel = new GhostButtonOptionsViewModel(CanChooseGhostOption, OnGhostButtonOptionsModalEnded);
        }

        private bool CanChooseGhostOption(GhostButtonChoice option)
        {
            // Every option except AddMessageWindow is always allowed. A message window is allowed
            // only on a Speak page that has no message window yet and whose page set's active
            // message bar is not visible.
            return option != GhostButtonChoice.AddMessageWindow
                   || Page.PageType == PageType.Grid && !Page.MessageWindows.Any() && !PageSet.ActiveMessageBarVisible;
        }

        private async void OnGhostButtonOptionsModalEnded(ModalResult modalResult)
        {
            // The choice must be read before the property is cleared, because clearing it drops
            // the only reference to the options view model.
            GhostButtonChoice choice = GhostButtonOptionsViewModel.Choice;
            GhostButtonOptionsViewModel = null;

            // Any result other than Ok just closes the options and does nothing.
            if (modalResult != ModalResult.Ok)
            {
                return;
            }

            if (choice == GhostButtonChoice.LinkToNewPage)
            {
                // Each dialog view model is kept in a field because its close callback reads the
                // user's input from it and then clears the field.
                _newPageDialogViewModel = new NewPageDialogViewModel(OnNewPageDialogModalEnded, PageSet.Editor, null, null, "LinkToNewPageTitle", Page.LanguageModel);
                _dialogPresenter.ShowDialog(new StandardDialogInfo(_newPageDialogViewModel));
            }
            else if (choice == GhostButtonChoice.LinkToExistingPage)
            {
                _pagePickerDialogViewModel = new PagePickerDialogViewModel(PageSet.Editor, "LinkToExistingPageTitle", OnExistingPageModalEnded, false);
                _dialogPresenter.ShowDialog(new StandardDialogInfo(_pagePickerDialogViewModel));
            }
            else if (choice == GhostButtonChoice.LinkToCopyOfExistingPage)
            {
                // The trailing true sets up the copy path: OnExistingPageModalEnded copies the
                // picked page instead of linking to it directly.
                _pagePickerDialogViewModel = new PagePickerDialogViewModel(PageSet.Editor, "LinkToCopyOfPageTitle", OnExistingPageModalEnded, true);
                _dialogPresenter.ShowDialog(new StandardDialogInfo(_pagePickerDialogViewModel));
            }
            else if (choice == GhostButtonChoice.LinkToQuadaDorPageAfterImport)
            {
                // The import wizard opens only when login returns true. A failed or cancelled
                // login shows nothing.
                if (await LoginUser())
                {
                    _importPagesWizardViewModel = new ImportPagesWizardViewModel(PageSet.Editor, ImportSource.MyTobiiPeltemex, true, OnImportPackageModalEnded);
                    _dialogPresenter.ShowDialog(new StandardDialogInfo(_importPagesWizardViewModel));
                }
            }
            else if (choice == GhostButtonChoice.LinkToLocalPageAfterImport)
            {
                _importPagesWizardViewModel = new ImportPagesWizardViewModel(PageSet.Editor, ImportSource.Local, true, OnImportPackageModalEnded);
                _dialogPresenter.ShowDialog(new StandardDialogInfo(_importPagesWizardViewModel));
            }
            else if (choice == GhostButtonChoice.AddButton)
            {
                AddButtonToPage(FactoryMessageButton());
            }
            else if (choice == GhostButtonChoice.AddMessageWindow)
            {
                AddMessageWindowToPage();
            }
        }

        /// <summary>
        /// Handles the closing of the <see cref="PagePickerDialogViewModel"/>. When a user selects a page for their ghostbutton, it is handled from here
        /// and turned into a Link button.
        /// </summary>
        /// <param name="modalResult"></param>
        private void OnExistingPageModalEnded(ModalResult modalResult)
        {
            if (modalResult == ModalResult.Ok)
            {
                PageInfo pageInfo = _pagePickerDialogViewModel.SelectedPageInfo;
                if (!_pagePickerDialogViewModel.CreateCopy)
                {
                    // The link points at the picked page and reuses its name and image from the
                    // picker's PageInfo.
                    AddButtonToPage(FactoryLinkButton(pageInfo.PageUniqueId, pageInfo.PageName, pageInfo.PageImage, false, Page));
                }
                else
                {
                    // If the page can't be loaded (null), no button is added, but the dialog is
                    // still closed below.
                    Page existingPage = PageSet.LoadPage(pageInfo.PageUniqueId, false);
                    if (existingPage != null)
                    {
                        Page newPage = existingPage.DeepCopy(null);
                        // A null copy name stays null. Otherwise surrounding whitespace is
                        // removed.
                        newPage.Title = _pagePickerDialogViewModel.PageCopyName?.Trim();
                        newPage.Save(true); // Intentionally use the synchronous method to minimize possibility of halfway-saved pageset state
                        // The link targets the copy's UniqueId and title, not the picked page.
                        AddButtonToPage(FactoryLinkButton(newPage.UniqueId, newPage.Title, newPage.Image, false, Page));
                    }
                }
            }

            // Reached for every result, so the dialog closes on cancel as well as on Ok.
            _dialogPresenter.CloseDialog(_pagePickerDialogViewModel);

            _pagePickerDialogViewModel = null;
        }

        private void OnNewPageDialogModalEnded(ModalResult modalResult)
        {
            // Read before the result check while the dialog view model is still held in the field.
            string name = _newPageDialogViewModel.PageName;
            IBritezaImage image = _newPageDialogViewModel.PageSymbol;

            if (modalResult == ModalResult.Ok)
            {
                Page newPage = PageSet.FactoryPage(PageType.Grid, name, image, Page.Language);
                // A null page means no page was created, so no link button is added.
                if (newPage == null)
                {
                    return;
                }

                AddButtonToPage(FactoryLinkButton(newPage.UniqueId, name, image, false, Page));
            }

            _dialogPresenter.CloseDialog(_newPageDialogViewModel);

            _newPageDialogViewModel = null;
        }

        private void OnImportPackageModalEnded(ModalResult result)
        {
            if (result == ModalResult.Ok)
            {
                PageInfo linkedPage = _importPagesWizardViewModel.LinkedPage;
                // The image is looked up from the page set by id. Only the id and name come from
                // the wizard's LinkedPage.
                IBritezaImage image = PageSet.GetPageImage(linkedPage.PageUniqueId);

                AddButtonToPage(FactoryLinkButton(linkedPage.PageUniqueId, linkedPage.PageName, image, false, Page));
            }

            _dialogPresenter.CloseDialog(_importPagesWizardViewModel);

            _importPagesWizardViewModel = null;
        }

        private async Task<bool> LoginUser()
        {
            IUser user = PageSet.User;
            // Each attempt replaces the field, so Dispose cancels only the most recent login.
            _loginCancellationTokenSource = new CancellationTokenSource();
            return (await QuadaDor.TryOperation(() => user.EnsureUserLoggedIn(_loginCancellationTokenSource.Token))).Value;
        }

        private void AddMessageWindowToPage()
        {
            ElementReference messageWindow = ElementReference.Factory(ElementType.MessageWindow);

            // After the operation runs, the selector finds the placement holding this exact
            // message window. First expects exactly that placement to exist, and its position is
            // passed on so the grid can scroll to it.
            ViewModelAddElementPlacementsOperation newOperation = new ViewModelAddElementPlacementsOperation(
                Page.FactoryAddElementReferenceOperation(messageWindow, GridPosition, GridSpan, true, "AddMessageWindowOperationDescription"),
                PageLayout,
                () => PageLayout
                      .ElementPlacements.First(ep => ep.Element == messageWindow)
                      .GridPosition.AsEnumerable(),
                PageSet.Editor,
                PageSetViewModel.MakeGridPositionsVisible);

            // The change goes through the editor's editing context for this page rather than
            // editing the layout directly.
            PageSet.Editor.EditingContext.AddOperation(newOperation, Page);
        }
    }
}
