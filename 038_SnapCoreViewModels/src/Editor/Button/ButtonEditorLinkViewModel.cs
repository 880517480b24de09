/*
 * Runs the page-link part of a button editor: it shows which page the selected buttons link to and
 * lets the user add a link to a new, existing, copied or imported page, toggle the visit flag,
 * jump to the page or delete the link. ButtonSelections' CommandSequence is pushed into the
 * CommandSequence property through a one-way binding, and UpdateLinkProperties then finds the last
 * Link and refreshes every dependent flag and command. Edits go through ButtonSelections, which
 * calls back into LinkCommandSequenceUpdateHandler, registered in the constructor, to build
 * undoable operations grouped per page. A registered conflict resolver sets HasConflictedLinks
 * when the selected buttons disagree on their links, which disables adding and editing. Each
 * dialog view model is kept in a field from the moment it is shown until its end callback reads
 * its result and clears it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.Commands;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Content;

using Snap.Core.ViewModels.Editor.Page;
using Briteza.LanguageModel.Core.Impl;
using Snap.Core.ViewModels.Editor.Common;

namespace Snap.Core.ViewModels.Editor.Button
{
    public class ButtonEditorLinkViewModel : BaseButtonEditorViewModel
    {
        /// <summary>
        /// Supplies the command objects by name key; every command property asks it again on each
        /// read.
        /// </summary>
        private readonly CommandDictionary _commands;

        private readonly IDialogPresenter _dialogPresenter;

        private readonly SnapViewModel _snapViewModel;

        /// <summary>
        /// Shared by all instances and built once in the static constructor; it maps
        /// ButtonSelections.CommandSequence onto this view model's CommandSequence.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<ButtonEditorLinkViewModel, ButtonSelections> BindingDescription;

        private string _conflictedInfoLabel;

        private bool _hasConflictedLinks;

        private string _pageLinkLabel;

        private string _linkedToLabel;

        private string _linkedPageName;

        private string _optionsLabel;

        private string _visitPageLabel;

        private string _visitPageDescLabel;

        private string _linkToNewPageLabel;

        /// <summary>
        /// Held while the new-page dialog is open so OnNewPageDialogEnded can read the name and
        /// symbol; it is cleared after the dialog closes.
        /// </summary>
        private NewPageDialogViewModel _newPageDialogViewModel;

        private string _linkToExistingPageLabel;

        /// <summary>
        /// Shared by the existing-page and copy-of-page commands; the dialog's CreateCopy flag
        /// tells the callback which one was used.
        /// </summary>
        private PagePickerDialogViewModel _pagePickerDialogViewModel;

        private string _linkToCopyOfExistingPageLabel;

        private string _importAndLinkToPageLabel;

        /// <summary>
        /// Set when an import wizard is shown and read back in OnImportPagesModalEnded to get the
        /// page to link.
        /// </summary>
        private ImportPagesWizardViewModel _importPagesWizardViewModel;

        /// <summary>
        /// Source chooser opened directly by ImportAndLinkToPageCommand.
        /// </summary>
        private ImportPagesSourceChooserViewModel _importPagesSourceChooserViewModel_NewLink;

        /// <summary>
        /// Source chooser created together with LinkCreationChooserViewModel;
        /// OnPackageSourceChooserModalEnded uses whichever of the two choosers is non-null.
        /// </summary>
        private ImportPagesSourceChooserViewModel _importPagesSourceChooserViewModel_EditLink;

        private LinkCreationChooserViewModel _linkCreationChooserViewModel;

        private string _goToPageLabel;

        private SimpleOneWayBindingContext<ButtonEditorLinkViewModel, ButtonSelections> _bindingContext;

        private CommandSequence _commandSequence;

        /// <summary>
        /// Last Link in CommandSequence, or null when there is none; CanAddLink,
        /// HasNonConflictedLink, IsVisit and CanDeleteLink all derive from it.
        /// </summary>
        private Link _currentLinkCommand;

        /// <summary>
        /// Created for each login attempt and cancelled in Dispose so a pending login does not
        /// outlive the view model.
        /// </summary>
        private CancellationTokenSource _loginCancellationTokenSource;

        public IBritezaImage EditImage { get; }

        public string ConflictedInfoLabel
        {
            get { return _conflictedInfoLabel; }
            private set
            {
                if (!string.Equals(_conflictedInfoLabel, value, StringComparison.Ordinal))
                {
                    _conflictedInfoLabel = value;
                    RaisePropertyChanged(() => ConflictedInfoLabel);
                }
            }
        }

        /// <summary>
        /// Set only by CommandSequenceConflictResolver.
        /// </summary>
        public bool HasConflictedLinks
        {
            get { return _hasConflictedLinks; }
            // Every property and command whose value or enabled state is computed from this flag
            // is re-announced, so bound views re-read them.
            private set
            {
                if (_hasConflictedLinks != value)
                {
                    _hasConflictedLinks = value;
                    RaisePropertyChanged(() => CanAddLink);
                    RaisePropertyChanged(() => HasNonConflictedLink);
                    RaisePropertyChanged(() => EditPageLinkCommand);
                    RaisePropertyChanged(() => GoToPageCommand);
                    RaisePropertyChanged(() => LinkToNewPageCommand);
                    RaisePropertyChanged(() => LinkToExistingPageCommand);
                    RaisePropertyChanged(() => LinkToCopyOfExistingPageCommand);
                    RaisePropertyChanged(() => ImportAndLinkToPageCommand);
                    RaisePropertyChanged(() => DeleteLinkTitleLabel);
                    RaisePropertyChanged(() => CanDeleteLink);
                    RaisePropertyChanged(() => DeleteLinkCommand);
                    RaisePropertyChanged(() => HasConflictedLinks);
                }
            }
        }

        /// <summary>
        /// True only when the selection has no link and the selected buttons agree; a conflict
        /// blocks adding even when no link is present.
        /// </summary>
        public bool CanAddLink
        {
            get { return _currentLinkCommand == null && !HasConflictedLinks; }
        }

        public bool HasNonConflictedLink
        {
            get { return _currentLinkCommand != null && !HasConflictedLinks; }
        }

        public string PageLinkLabel
        {
            get { return _pageLinkLabel; }
            private set
            {
                if (!string.Equals(_pageLinkLabel, value, StringComparison.Ordinal))
                {
                    _pageLinkLabel = value;
                    RaisePropertyChanged(() => PageLinkLabel);
                }
            }
        }

        public string LinkedToLabel
        {
            get { return _linkedToLabel; }
            private set
            {
                if (!string.Equals(_linkedToLabel, value, StringComparison.Ordinal))
                {
                    _linkedToLabel = value;
                    RaisePropertyChanged(() => LinkedToLabel);
                }
            }
        }

        public string LinkedPageName
        {
            get { return _linkedPageName; }
            private set
            {
                if (!string.Equals(_linkedPageName, value, StringComparison.Ordinal))
                {
                    _linkedPageName = value;
                    RaisePropertyChanged(() => LinkedPageName);
                }
            }
        }

        public string OptionsLabel
        {
            get { return _optionsLabel; }
            private set
            {
                if (!string.Equals(_optionsLabel, value, StringComparison.Ordinal))
                {
                    _optionsLabel = value;
                    RaisePropertyChanged(() => OptionsLabel);
                }
            }
        }

        public string VisitPageLabel
        {
            get { return _visitPageLabel; }
            private set
            {
                if (!string.Equals(_visitPageLabel, value, StringComparison.Ordinal))
                {
                    _visitPageLabel = value;
                    RaisePropertyChanged(() => VisitPageLabel);
                }
            }
        }

        public string VisitPageDescLabel
        {
            get { return _visitPageDescLabel; }
            private set
            {
                if (!string.Equals(_visitPageDescLabel, value, StringComparison.Ordinal))
                {
                    _visitPageDescLabel = value;
                    RaisePropertyChanged(() => VisitPageDescLabel);
                }
            }
        }

        public bool IsVisit
        {
            get { return _currentLinkCommand != null && _currentLinkCommand.IsVisit; }
            // Changes the flag on a deep copy and replaces the link through ButtonSelections
            // rather than mutating the current link in place. With no current link nothing is
            // changed, and the getter keeps returning false after the notification.
            set
            {
                if (IsVisit != value)
                {
                    if (_currentLinkCommand != null)
                    {
                        Link updatedLinkCommand = (Link) _currentLinkCommand.DeepCopy();
                        updatedLinkCommand.IsVisit = value;
                        // The index 0 passed here is not what FactoryEditOperation uses; its
                        // Replace path swaps each button's own last link.
                        ButtonSelections.ReplaceCommandWith(updatedLinkCommand, 0);
                    }

                    RaisePropertyChanged(() => IsVisit);
                }
            }
        }

        public string LinkToNewPageLabel
        {
            get { return _linkToNewPageLabel; }
            private set
            {
                if (!string.Equals(_linkToNewPageLabel, value, StringComparison.Ordinal))
                {
                    _linkToNewPageLabel = value;
                    RaisePropertyChanged(() => LinkToNewPageLabel);
                }
            }
        }

        public IMvxCommand LinkToNewPageCommand
        {
            get
            {
                return _commands.Get(
                    () =>
                    {
                        // The dialog gets the selection's language model; OnNewPageDialogEnded
                        // runs when it closes.
                        _newPageDialogViewModel = new NewPageDialogViewModel (OnNewPageDialogEnded, Editor, null, null, "LinkToNewPageTitle", ButtonSelections.LanguageModel);
                        _dialogPresenter.ShowDialog(new StandardDialogInfo(_newPageDialogViewModel));
                    }
                    , () => !HasConflictedLinks
                    , "LinkToNewPageCommand");                
            }
        }

        public string LinkToExistingPageLabel
        {
            get { return _linkToExistingPageLabel; }
            private set
            {
                if (!string.Equals(_linkToExistingPageLabel, value, StringComparison.Ordinal))
                {
                    _linkToExistingPageLabel = value;
                    RaisePropertyChanged(() => LinkToExistingPageLabel);
                }
            }
        }

        public IMvxCommand LinkToExistingPageCommand
        {
            get
            {
                return _commands.Get(
                    () =>
                    {
                        // Passing false means no copy is made; the copy-of-page command passes
                        // true and uses the same end callback.
                        _pagePickerDialogViewModel = new PagePickerDialogViewModel(Editor, "LinkToExistingPageTitle", OnExistingPageModalEnded, false);
                        _dialogPresenter.ShowDialog(new StandardDialogInfo(_pagePickerDialogViewModel));
                    }
                    , () =>  !HasConflictedLinks
                    , "LinkToExistingPageCommand");
            }
        }

        public string LinkToCopyOfExistingPageLabel
        {
            get { return _linkToCopyOfExistingPageLabel; }
            private set
            {
                if (!string.Equals(_linkToCopyOfExistingPageLabel, value, StringComparison.Ordinal))
                {
                    _linkToCopyOfExistingPageLabel = value;
                    RaisePropertyChanged(() => LinkToCopyOfExistingPageLabel);
                }
            }
        }

        public IMvxCommand LinkToCopyOfExistingPageCommand
        {
            get
            {
                return _commands.Get(
                    () =>
                    {
                        _pagePickerDialogViewModel = new PagePickerDialogViewModel(Editor, "LinkToCopyOfPageTitle", OnExistingPageModalEnded, true);
                        _dialogPresenter.ShowDialog(new StandardDialogInfo(_pagePickerDialogViewModel));
                    }
                    , () => !HasConflictedLinks
                    , "LinkToCopyOfExistingPageCommand");
            }
        }

        public string ImportAndLinkToPageLabel
        {
            get { return _importAndLinkToPageLabel; }
            private set
            {
                if (!string.Equals(_importAndLinkToPageLabel, value, StringComparison.Ordinal))
                {
                    _importAndLinkToPageLabel = value;
                    RaisePropertyChanged(() => ImportAndLinkToPageLabel);
                }
            }
        }

        public IMvxCommand ImportAndLinkToPageCommand
        {
            get
            {
                return _commands.Get(() =>
                    {
                        // No dialog is shown through the presenter here; the command only assigns
                        // the chooser property, whose change notification exposes it, and
                        // OnPackageSourceChooserModalEnded runs when that chooser ends.
                        ImportPagesSourceChooserViewModel_NewLink = new ImportPagesSourceChooserViewModel(OnPackageSourceChooserModalEnded);
                    }
                    , () => !HasConflictedLinks
                    , "ImportAndLinkToPageCommand");
            }
        }

        public IMvxCommand EditPageLinkCommand
        {
            get
            {
                return _commands.Get(
                    () =>
                    {
                        // Assigning this property also creates the paired edit-link source chooser
                        // in its setter.
                        LinkCreationChooserViewModel = new LinkCreationChooserViewModel(OnLinkCreationChooserModalEnded);
                    }
                    , () => HasNonConflictedLink
                    , "EditPageLinkCommand");
            }
        }

        public string GoToPageLabel
        {
            get { return _goToPageLabel; }
            private set
            {
                if (!string.Equals(_goToPageLabel, value, StringComparison.Ordinal))
                {
                    _goToPageLabel = value;
                    RaisePropertyChanged(() => GoToPageLabel);
                }
            }
        }

        public IMvxCommand GoToPageCommand
        {
            get
            {
                return _commands.Get(
                    () =>
                    {
                        if (_currentLinkCommand != null)
                        {
                            // Navigates by the linked page's unique id; nothing happens when the
                            // editor or its page set is null.
                            _editor?.PageSet?.Navigator.GotoPageUniqueId(_currentLinkCommand.LinkedPageId, false);
                        }
                    }
                    , () => HasNonConflictedLink
                    , "GoToPageCommand");
            }
        }

        public string DeleteLinkTitleLabel
        {
            get
            {
                // The plural title is used in the conflicted case, because deleting then removes
                // links from several differing buttons.
                return HasConflictedLinks ? Strings.DeleteLinksTitle : Strings.DeleteLinkTitle;
            }
        }

        public bool CanDeleteLink
        {
            // Deleting is allowed when a link exists or when links conflict, even though adding is
            // blocked in the conflicted case.
            get { return _currentLinkCommand != null || HasConflictedLinks; }
        }

        public IMvxCommand DeleteLinkCommand
        {
            get
            {
                return _commands.Get(
                    () =>
                    {
                        // With a single agreed link only that link is removed; when the links
                        // conflict, RemoveLinkCommands clears links across the whole selection.
                        if (!HasConflictedLinks && _currentLinkCommand != null)
                        {
                            ButtonSelections.RemoveCommand(_currentLinkCommand, 0);
                        }
                        else
                        {
                            ButtonSelections.RemoveLinkCommands();
                        }
                    }
                    , () => CanDeleteLink
                    , "DeleteLinkCommand");
            }
        }

        public LinkCreationChooserViewModel LinkCreationChooserViewModel
        {
            get { return _linkCreationChooserViewModel; }
            private set
            {
                // The edit-link source chooser is created or cleared before the field changes, so
                // both choosers are paired: setting null clears both.
                if (!Equals(_linkCreationChooserViewModel, value))
                {
                    ImportPagesSourceChooserViewModel_EditLink = value != null ? new ImportPagesSourceChooserViewModel(OnPackageSourceChooserModalEnded) : null;
                    _linkCreationChooserViewModel = value;
                    RaisePropertyChanged(() => LinkCreationChooserViewModel);
                }
            }
        }

        public ImportPagesSourceChooserViewModel ImportPagesSourceChooserViewModel_NewLink
        {
            get { return _importPagesSourceChooserViewModel_NewLink; }
            private set
            {
                if (!Equals(_importPagesSourceChooserViewModel_NewLink, value))
                {
                    _importPagesSourceChooserViewModel_NewLink = value;
                    RaisePropertyChanged(() => ImportPagesSourceChooserViewModel_NewLink);
                }
            }
        }

        public ImportPagesSourceChooserViewModel ImportPagesSourceChooserViewModel_EditLink
        {
            get { return _importPagesSourceChooserViewModel_EditLink; }
            private set
            {
                if (!Equals(_importPagesSourceChooserViewModel_EditLink, value))
                {
                    _importPagesSourceChooserViewModel_EditLink = value;
                    RaisePropertyChanged(() => ImportPagesSourceChooserViewModel_EditLink);
                }
            }
        }

        public CommandSequence CommandSequence
        {
            get { return _commandSequence; }
            // Written by the one-way binding from ButtonSelections whenever the selection's
            // command sequence changes.
            set
            {
                if (!Equals(_commandSequence, value))
                {
                    _commandSequence = value;
                    RaisePropertyChanged(() => LinkToNewPageCommand);
                    RaisePropertyChanged(() => LinkToExistingPageCommand);
                    RaisePropertyChanged(() => LinkToCopyOfExistingPageCommand);
                    RaisePropertyChanged(() => CommandSequence);
                    // Recomputes the current link and refreshes all link-dependent flags and
                    // commands for the new sequence.
                    UpdateLinkProperties(_commandSequence);
                }
            }
        }

        static ButtonEditorLinkViewModel()
        {
            // Built once per type; each instance binds through it in its own
            // SimpleOneWayBindingContext.
            var bindingDescription = new SimpleOneWayBindingDescription<ButtonEditorLinkViewModel, ButtonSelections>();
            bindingDescription.Add(vm => vm.CommandSequence, m => m.CommandSequence);
            BindingDescription = bindingDescription;
        }

        public ButtonEditorLinkViewModel(IPageSetEditor editor, ButtonSelections buttonSelections)
            : base(editor, buttonSelections)
        {
            _dialogPresenter = CoreIoc.Provider.Resolve<IDialogPresenter>();
            _commands = new CommandDictionary();

            var resources = CoreIoc.Provider.Resolve<IResourceService>();

            EditImage = resources.GetImage("edit.emf");


            _snapViewModel = CoreIoc.Provider.Resolve<SnapViewModel>();

            // The updater and resolver are registered before the binding context is created, so
            // the first sequence pushed by the binding already has conflict handling in place.
            buttonSelections?.RegisterCommandSequenceUpdater(LinkCommandSequenceUpdateHandler);
            // The key names the ButtonSelections property whose conflicts this resolver handles.
            buttonSelections?.RegisterConflictResolver("CommandSequence", CommandSequenceConflictResolver);
            if (buttonSelections != null)
            {
                buttonSelections.CommandSequenceCollectionChanged += OnCommandSequenceCollectionChanged;
            }

            // Creating the binding context pushes the current sequence through the CommandSequence
            // setter.
            _bindingContext = new SimpleOneWayBindingContext<ButtonEditorLinkViewModel, ButtonSelections>(this, buttonSelections, BindingDescription);

            // Localize calls OnLocalize to fill in every label.
            Localize();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Undoes each registration made in the constructor, so ButtonSelections keeps no
                // references back to this view model.
                ButtonSelections?.UnRegisterCommandSequenceUpdater(LinkCommandSequenceUpdateHandler);
                ButtonSelections?.UnRegisterConflictResolver("CommandSequence", CommandSequenceConflictResolver);
                if (ButtonSelections != null)
                {
                    ButtonSelections.CommandSequenceCollectionChanged -= OnCommandSequenceCollectionChanged;
                }
                _loginCancellationTokenSource?.Cancel();
                _loginCancellationTokenSource?.Dispose();
                _loginCancellationTokenSource = null;
                _bindingContext?.Dispose();
                _bindingContext = null;
            }

            base.Dispose(disposing);
        }

        protected override void OnLocalize()
        {
            ConflictedInfoLabel = Strings.LinkEditingConflictedDisabled;
            PageLinkLabel = Strings.PageLinkTitle;
            LinkedToLabel = Strings.LinkedTo;
            OptionsLabel = Strings.OptionsTitle;
            VisitPageLabel = Strings.VisitPageTitle;
            VisitPageDescLabel = string.Empty;
            LinkToNewPageLabel = Strings.LinkToNewPage;
            LinkToExistingPageLabel = Strings.LinkToExistingPage;
            LinkToCopyOfExistingPageLabel = Strings.LinkToCopyOfPage;
            ImportAndLinkToPageLabel = Strings.ImportAndLinkToPage;
            GoToPageLabel = Strings.GoToPageTitle;

            // DeleteLinkTitleLabel has no backing field and reads the localized strings directly,
            // so only a notification is needed.
            RaisePropertyChanged(() => DeleteLinkTitleLabel);
        }

        private void OnCommandSequenceCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // In-place edits keep the same CommandSequence reference, so the setter would not
            // fire; the link state is recomputed here instead.
            UpdateLinkProperties(CommandSequence);
        }

        private void OnNewPageDialogEnded(ModalResult result)
        {
            if (result == ModalResult.Ok)
            {
                string pageName = _newPageDialogViewModel.PageName;
                IBritezaImage pageSymbol = _newPageDialogViewModel.PageSymbol;

                // The new page is created as a grid page in the language of the current
                // selection before the link to it is added.
                var newPage = _editor.PageSet.FactoryPage(PageType.Grid, pageName, pageSymbol, GetLanguage(ButtonSelections));
                AddPageLink(newPage.UniqueId);
            }

            // The dialog is closed and the field cleared on every result, not only on Ok.
            _dialogPresenter.CloseDialog(_newPageDialogViewModel);
            _newPageDialogViewModel = null;
        }

        private void OnExistingPageModalEnded(ModalResult result)
        {
            if (result == ModalResult.Ok)
            {
                Guid selectedPageUniqueId = _pagePickerDialogViewModel.SelectedPageInfo.PageUniqueId;

                if (!_pagePickerDialogViewModel.CreateCopy)
                {
                    AddPageLink(selectedPageUniqueId);
                }
                else
                {
                    // The copy path loads the source page, deep-copies it, gives it the trimmed
                    // name from the dialog and saves it before linking. If LoadPage returns null,
                    // nothing is linked but the dialog still closes.
                    var sourcePage = _editor.PageSet.LoadPage(selectedPageUniqueId);
                    if (sourcePage != null)
                    {
                        var copiedPage = sourcePage.DeepCopy();
                        copiedPage.Title = _pagePickerDialogViewModel.PageCopyName?.Trim();
                        copiedPage.Save();
                        AddPageLink(copiedPage.UniqueId);
                    }
                }
            }

            _dialogPresenter.CloseDialog(_pagePickerDialogViewModel);
            _pagePickerDialogViewModel = null;
        }

        private void AddPageLink(Guid pageUniqueId)
        {
            // The new link inherits the current link's IsVisit flag, so replacing a link keeps the
            // visit setting.
            var linkObj = new Link()
            {
                LinkedPageId = pageUniqueId
            };
            if (_currentLinkCommand != null)
            {
                linkObj.IsVisit = _currentLinkCommand.IsVisit;
            }

            // The insert position is the sequence length, but LinkCommandSequenceUpdateHandler
            // ignores it. For example, with [Say, Link p1] the index passed is 2, yet the existing
            // link at 1 is replaced; a button with no link gets the new link at 0.
            ButtonSelections.InsertCommand(linkObj, CommandSequence.Commands.Count);
        }

        private async void OnLinkCreationChooserModalEnded(ModalResult result)
        {
            // Action is read before the property is cleared, because the setter also drops the
            // paired edit-link chooser.
            var action = LinkCreationChooserViewModel.Action;
            LinkCreationChooserViewModel = null;

            if (result == ModalResult.Ok)
            {
                // The page actions reuse the same commands the view exposes, so they open the same
                // dialogs.
                if (action == LinkCreationChooserViewModel.LinkCreationAction.NewPage)
                {
                    LinkToNewPageCommand.Execute();
                }
                else if (action == LinkCreationChooserViewModel.LinkCreationAction.ExistingPage)
                {
                    LinkToExistingPageCommand.Execute();
                }
                else if (action == LinkCreationChooserViewModel.LinkCreationAction.CopyOfExistingPage)
                {
                    LinkToCopyOfExistingPageCommand.Execute();
                }
                else if (action == LinkCreationChooserViewModel.LinkCreationAction.ImportAndLinkToQuadaDorPage)
                {
                    // This import source requires a signed-in user; if LoginUser returns false, no
                    // wizard is shown.
                    if (await LoginUser())
                    {
                        _importPagesWizardViewModel = new ImportPagesWizardViewModel(Editor, ImportSource.MyTobiiPeltemex, true, OnImportPagesModalEnded);
                        _dialogPresenter.ShowDialog(new StandardDialogInfo(_importPagesWizardViewModel));
                    }
                }
                else if (action == LinkCreationChooserViewModel.LinkCreationAction.ImportAndLinkToLocalPage)
                {
                    _importPagesWizardViewModel = new ImportPagesWizardViewModel(Editor, ImportSource.Local, true, OnImportPagesModalEnded);
                    _dialogPresenter.ShowDialog(new StandardDialogInfo(_importPagesWizardViewModel));
                }
            }

            ImportPagesSourceChooserViewModel_EditLink = null;
        }

        private async void OnPackageSourceChooserModalEnded(ModalResult result)
        {
            // The new-link chooser takes precedence when both exist. All three chooser properties
            // are cleared before any await, so the views stop showing them while the login runs.
            var packageSourceChooserViewModel = ImportPagesSourceChooserViewModel_NewLink ?? ImportPagesSourceChooserViewModel_EditLink;
            ImportPagesSourceChooserViewModel_NewLink = null;
            ImportPagesSourceChooserViewModel_EditLink = null;
            LinkCreationChooserViewModel = null;

            if (result == ModalResult.Ok)
            {
                // This source needs a login before its wizard is opened; any other source opens
                // the wizard at once.
                if (packageSourceChooserViewModel.Source == ImportSource.MyTobiiPeltemex)
                {
                    if (await LoginUser())
                    {
                        _importPagesWizardViewModel = new ImportPagesWizardViewModel(Editor, packageSourceChooserViewModel.Source, true, OnImportPagesModalEnded);
                        _dialogPresenter.ShowDialog(new StandardDialogInfo(_importPagesWizardViewModel));
                    }
                }
                else
                {
                    _importPagesWizardViewModel = new ImportPagesWizardViewModel(Editor, packageSourceChooserViewModel.Source, true, OnImportPagesModalEnded);
                    _dialogPresenter.ShowDialog(new StandardDialogInfo(_importPagesWizardViewModel));
                }
            }
        }

        private void OnImportPagesModalEnded(ModalResult result)
        {
            if (result == ModalResult.Ok)
            {
                // The wizard's LinkedPage is the imported page that the button will link to.
                AddPageLink(_importPagesWizardViewModel.LinkedPage.PageUniqueId);
            }

            _dialogPresenter.CloseDialog(_importPagesWizardViewModel);
            _importPagesWizardViewModel = null;
        }

        private void UpdateLinkProperties(CommandSequence commandSeq)
        {
            // When several links exist the last one counts. For example, [Link p1, Say, Link p2]
            // gives p2. A null sequence gives null and an empty page name.
            _currentLinkCommand = commandSeq?.Commands.OfType<Link>().LastOrDefault();
            UpdatePageName();

            RaisePropertyChanged(() => CanAddLink);
            RaisePropertyChanged(() => HasNonConflictedLink);
            RaisePropertyChanged(() => IsVisit);
            RaisePropertyChanged(() => CanDeleteLink);

            // Enabled states are recomputed for every command, because each depends on
            // _currentLinkCommand or HasConflictedLinks.
            LinkToNewPageCommand.RaiseCanExecuteChanged();
            LinkToExistingPageCommand.RaiseCanExecuteChanged();
            LinkToCopyOfExistingPageCommand.RaiseCanExecuteChanged();
            ImportAndLinkToPageCommand.RaiseCanExecuteChanged();
            EditPageLinkCommand.RaiseCanExecuteChanged();
            GoToPageCommand.RaiseCanExecuteChanged();
            DeleteLinkCommand.RaiseCanExecuteChanged();
        }

        private void UpdatePageName()
        {
            // The name is looked up through the editor's page set by the linked page id.
            LinkedPageName = _currentLinkCommand != null ? _editor?.PageSet?.GetPageName(_currentLinkCommand.LinkedPageId) : string.Empty;
        }

        private bool CommandSequenceConflictResolver(object currentValue, object newValue, System.Reflection.PropertyInfo property, out object resolvedValue)
        {
            // The flag is reset on each call, so a previous conflict clears once the values agree
            // again.
            HasConflictedLinks = false;
            resolvedValue = null;

            // Any value that is not a CommandSequence, including null, counts as a conflict and
            // returns true.
            if (currentValue is not CommandSequence currentSequence || newValue is not CommandSequence newSequence)
            {
                HasConflictedLinks = true;
                return true;
            }

            // Only Link commands are compared, position by position. Other commands are ignored,
            // so [Link p1] and [Say, Link p1] do not conflict.
            var currentLinks = currentSequence.Commands.OfType<Link>().ToList();
            var newLinks = newSequence.Commands.OfType<Link>().ToList();

            if (currentLinks.Count != newLinks.Count)
            {
                HasConflictedLinks = true;
                return HasConflictedLinks;
            }

            for (int i = 0; i < currentLinks.Count; i++)
            {
                Link currentLink = currentLinks[i];
                Link newLink = newLinks[i];

                // The first link that fails Equals marks a conflict and ends the scan.
                if (!currentLink.Equals(newLink))
                {
                    HasConflictedLinks = true;
                    break;
                }
            }

            // The return value always matches HasConflictedLinks, and resolvedValue stays null.
            return HasConflictedLinks;
        }

        private void LinkCommandSequenceUpdateHandler(List<ButtonSelections.ButtonSelection> source, CommandEditOperation editOperation, CommandHandler command, int oldIndex, int newIndex)
        {
            if (source == null || source.Count == 0)
            {
                return;
            }

            // Selections without a button are skipped. The rest are grouped by page layout, so
            // each page gets one batched operation.
            var groupedByPageLayout = source
                .Where(buttonSelection => buttonSelection.Button != null)
                .GroupBy(buttonSelection => buttonSelection.ElementPlacement.PageLayout);

            foreach (var group in groupedByPageLayout)
            {
                // Make changes to one PageLayout
                PageLayout pageLayout = group.Key;
                var operations = new List<IEditOperation>();
                foreach (var buttonSelection in group)
                {
                    // Each button's edit is built from its own command sequence, with positions
                    // worked out in FactoryEditOperation.
                    operations.Add(FactoryEditOperation(buttonSelection.Button.CommandSequence, editOperation, command, "ChangeActionsOperationDescription"));

                    // Editing the command may also auto-populate the button's other properties;
                    // that edit joins the same batch.
                    IEditOperation autoPopulateEditOperation = ButtonAutoPopulateHelper.AutoPopulateButtonIfNecessary(buttonSelection.Button, command as IButtonAutoPopulator, pageLayout.Page, ButtonPropertyOwnership.Command);
                    if (autoPopulateEditOperation != null)
                    {
                        operations.Add(autoPopulateEditOperation);
                    }
                }

                var batchEditOperation = pageLayout.Page.FactoryBatchEditOperation(operations, "ChangeActionsOperationDescription");
                // The grid positions are passed as a lambda, so they are read when the operation
                // runs; MakeGridPositionsVisible is handed in as a callback.
                var viewModelEditElementPlacementsOperation = new ViewModelEditElementPlacementsOperation(
                    batchEditOperation, pageLayout, () => group.Select(bs => bs.ElementPlacement.GridPosition), _editor, _snapViewModel.MakeGridPositionsVisible);

                // Each page's operation goes to the editing context separately; with no editing
                // context nothing is recorded.
                _editingContext?.AddOperation(viewModelEditElementPlacementsOperation, pageLayout.Page);

            }
        }

        private IEditOperation FactoryEditOperation(CommandSequence targetSequence, CommandEditOperation editOperation, CommandHandler command, string descKey)
        {
            int index;
            Link existingLink = null;
            // The scan runs from the end to find the last Link. If none is found, the loop leaves
            // index at -1 and existingLink null.
            for (index = targetSequence.Commands.Count - 1; index >= 0; index--)
            {
                existingLink = targetSequence.Commands[index] as Link;
                if (existingLink != null)
                {
                    break;
                }
            }

            // On Insert, a button without a link gets the new command inserted at position 0. A
            // button that already has a link gets that last link replaced in place. The oldIndex
            // and newIndex passed to the handler are never used here; positions come from each
            // button's own sequence.
            if (editOperation == CommandEditOperation.Insert)
            {
                return existingLink == null 
                    ? targetSequence.FactoryCommandSequenceEditOperation(editOperation, command, 0, 0, descKey) 
                    : targetSequence.FactoryCommandSequenceEditOperation(CommandEditOperation.Replace, command, index, index, descKey);
            }

            // Remove and Move always use the found index. Replace applies only when the button
            // already has a link; otherwise the method returns null.
            if (editOperation == CommandEditOperation.Remove || editOperation == CommandEditOperation.Move
                || (editOperation == CommandEditOperation.Replace && existingLink != null))
            {
                return targetSequence.FactoryCommandSequenceEditOperation(editOperation, command, index, index, descKey);
            }

            return null;
        }

        private async Task<bool> LoginUser()
        {
            // Before importing a page we need to make sure the user is logged in.
            IUser user = Editor.PageSet.User;
            _loginCancellationTokenSource = new CancellationTokenSource();
            // The login gets a cancellation token so Dispose can cancel it; the result's Value is
            // the returned answer.
            var loginResult = await QuadaDor.TryOperation(() => user.EnsureUserLoggedIn(_loginCancellationTokenSource.Token));
            return loginResult.Value;
        }

        private static string GetLanguage(ButtonSelections buttonSelections)
        {
            // A neutral language model is identified by its fixed neutral name; any other model
            // uses its own Name.
            if (buttonSelections.LanguageModel is NeutralLanguageModel)
            {
                return NeutralLanguageModel.NeutralLanguageModelName;
            }

            return buttonSelections.LanguageModel.Name;
        }
    }
}
