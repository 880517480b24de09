/*
 * Edits the parameters of a link command: it shows which page the command points to, toggles its
 * visit flag, and offers several ways to set or replace the target page. Each way opens a dialog
 * or exposes a chooser view model whose end callback decides what to do. Every successful path
 * ends in UpdatePageLink, which writes the page id into the command and refreshes the shown name,
 * HasLink and the edit command's enabled state. Import paths first go through a source chooser,
 * and the MyTobiiPeltemex source needs a successful LoginUser before the import wizard opens.
 * Fields holding open dialog view models are set when a dialog opens and cleared in its callback.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Commands;
using Snap.Core.Commands;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.Page;
using Briteza.LanguageModel.Core;
using Briteza.LanguageModel.Core.Impl;

namespace Snap.Core.ViewModels.Editor.Common.Command
{
    public class LinkParametersViewModel : SnapViewModelBase, IEditorViewModel, IDisposable, ICommandParametersEditorViewModel
    {
        private readonly IDialogPresenter _dialogPresenter;
        private readonly CommandDictionary _commands = new CommandDictionary();
        private readonly ILanguageModel _languageModel;
        private readonly Link _linkCommand;
        private readonly string _parentTitleKey;

        private ImportPagesWizardViewModel _importPagesWizardViewModel;
        private LinkCreationChooserViewModel _linkCreationChooserViewModel;
        /// <summary>
        /// Replaced on every LoginUser call; Dispose cancels and disposes whichever one is current,
        /// so a login still pending at disposal sees its token cancelled.
        /// </summary>
        private CancellationTokenSource _loginCancellationTokenSource;
        private NewPageDialogViewModel _newPageDialogViewModel;
        private PagePickerDialogViewModel _pagePickerDialogViewModel;
        private string _parentTitle;
        private string _pageTitleText;
        private string _linkedToLabel;
        private string _linkedPageName;
        private string _optionsLabel;
        private string _visitPageLabel;
        private string _visitPageDescLabel;
        private string _linkToNewPageLabel;
        private string _linkToExistingPageLabel;
        private string _linkToCopyOfExistingPageLabel;
        private string _importAndLinkToPageLabel;
        /// <summary>
        /// The two source choosers are kept apart: the NewLink one comes from
        /// ImportAndLinkToPageCommand, the EditLink one is created together with the link creation
        /// chooser; OnImportPagesSourceModalEnded uses whichever is set, preferring NewLink.
        /// </summary>
        private ImportPagesSourceChooserViewModel _importPagesSourceChooserViewModel_NewLink;
        private ImportPagesSourceChooserViewModel _importPagesSourceChooserViewModel_EditLink;

        /// <summary>
        /// Editor is assigned before UpdatePageName runs because UpdatePageName reads
        /// Editor.PageSet whenever the command already carries a page id.
        /// </summary>
        public LinkParametersViewModel(Link linkCommand, IPageSetEditor editor, ILanguageModel languageModel, string parentTitleKey)
        {
            _dialogPresenter = CoreIoc.Provider.Resolve<IDialogPresenter>();

            _linkCommand = linkCommand;
            Editor = editor;
            _languageModel = languageModel;
            _parentTitleKey = parentTitleKey;

            IResourceService resourceService = CoreIoc.Provider.Resolve<IResourceService>();
            EditImage = resourceService.GetImage("edit.emf");

            UpdatePageName();
            Localize();
        }

        #region Bound properties

        /// <summary>
        /// Like the other label setters below, an ordinal comparison skips the change notification
        /// when the text is unchanged, so Localize can be called again without raising events for
        /// labels that did not change.
        /// </summary>
        public string ParentTitle
        {
            get { return _parentTitle; }
            private set
            {
                if (string.Equals(_parentTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _parentTitle = value;
                RaisePropertyChanged(() => ParentTitle);
            }
        }

        public IBritezaImage EditImage { get; }

        /// <summary>
        /// Guid.Empty means the command has no target; since this is computed, UpdatePageLink
        /// raises its change notification by hand.
        /// </summary>
        public bool HasLink => _linkCommand.LinkedPageId != Guid.Empty;

        public string LinkedToLabel
        {
            get { return _linkedToLabel; }
            private set
            {
                if (string.Equals(_linkedToLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _linkedToLabel = value;
                RaisePropertyChanged(() => LinkedToLabel);
            }
        }

        public string LinkedPageName
        {
            get { return _linkedPageName; }
            private set
            {
                if (string.Equals(_linkedPageName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _linkedPageName = value;
                RaisePropertyChanged(() => LinkedPageName);
            }
        }

        public string OptionsLabel
        {
            get { return _optionsLabel; }
            private set
            {
                if (string.Equals(_optionsLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _optionsLabel = value;
                RaisePropertyChanged(() => OptionsLabel);
            }
        }

        public string VisitPageLabel
        {
            get { return _visitPageLabel; }
            private set
            {
                if (string.Equals(_visitPageLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _visitPageLabel = value;
                RaisePropertyChanged(() => VisitPageLabel);
            }
        }

        public string VisitPageDescLabel
        {
            get { return _visitPageDescLabel; }
            private set
            {
                if (string.Equals(_visitPageDescLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _visitPageDescLabel = value;
                RaisePropertyChanged(() => VisitPageDescLabel);
            }
        }

        /// <summary>
        /// Reads and writes go straight to the link command with no backing field, so toggling this
        /// changes the command at once.
        /// </summary>
        public bool IsVisit
        {
            get { return _linkCommand.IsVisit; }
            set
            {
                if (IsVisit == value)
                {
                    return;
                }

                _linkCommand.IsVisit = value;
                RaisePropertyChanged(() => IsVisit);
            }
        }

        public string LinkToNewPageLabel
        {
            get { return _linkToNewPageLabel; }
            private set
            {
                if (string.Equals(_linkToNewPageLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _linkToNewPageLabel = value;
                RaisePropertyChanged(() => LinkToNewPageLabel);
            }
        }

        /// <summary>
        /// The dialog view model is kept in a field so OnNewPageDialogEnded can read the entered
        /// name and symbol after the dialog ends.
        /// </summary>
        public IMvxCommand LinkToNewPageCommand => _commands.Get(
            () =>
            {
                _newPageDialogViewModel = new NewPageDialogViewModel(OnNewPageDialogEnded, Editor, parentTitleKey: "LinkToNewPageTitle", languageModel: _languageModel);
                _dialogPresenter.ShowDialog(new StandardDialogInfo(_newPageDialogViewModel));
            });

        public string LinkToExistingPageLabel
        {
            get { return _linkToExistingPageLabel; }
            private set
            {
                if (string.Equals(_linkToExistingPageLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _linkToExistingPageLabel = value;
                RaisePropertyChanged(() => LinkToExistingPageLabel);
            }
        }

        public IMvxCommand LinkToExistingPageCommand => _commands.Get(
            () =>
            {
                // Same picker and callback as LinkToCopyOfExistingPageCommand apart from the title
                // key and the last argument; the callback chooses between a direct link and a copy
                // from the picker's CreateCopy.
                _pagePickerDialogViewModel = new PagePickerDialogViewModel(Editor, "LinkToExistingPageTitle", OnExistingPageModalEnded, false);
                _dialogPresenter.ShowDialog(new StandardDialogInfo(_pagePickerDialogViewModel));
            });

        public string LinkToCopyOfExistingPageLabel
        {
            get { return _linkToCopyOfExistingPageLabel; }
            private set
            {
                if (string.Equals(_linkToCopyOfExistingPageLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _linkToCopyOfExistingPageLabel = value;
                RaisePropertyChanged(() => LinkToCopyOfExistingPageLabel);
            }
        }

        public IMvxCommand LinkToCopyOfExistingPageCommand => _commands.Get(
            () =>
            {
                _pagePickerDialogViewModel = new PagePickerDialogViewModel(Editor, "LinkToCopyOfPageTitle", OnExistingPageModalEnded, true);
                _dialogPresenter.ShowDialog(new StandardDialogInfo(_pagePickerDialogViewModel));
            });

        /// <summary>
        /// Enabled only while HasLink; UpdatePageLink re-evaluates this after each change. Setting
        /// the bound property, rather than calling the dialog presenter, also creates the edit-link
        /// source chooser through that property's setter.
        /// </summary>
        public IMvxCommand EditPageLinkCommand => _commands.Get(
            () => 
            {                
                LinkCreationChooserViewModel = new LinkCreationChooserViewModel(OnLinkCreationChooserModalEnded);
            },
            () => HasLink);

        public string ImportAndLinkToPageLabel
        {
            get
            {
                return _importAndLinkToPageLabel;
            }
            private set
            {
                if (string.Equals(_importAndLinkToPageLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _importAndLinkToPageLabel = value;
                RaisePropertyChanged(() => ImportAndLinkToPageLabel);
            }
        }

        public IMvxCommand ImportAndLinkToPageCommand => _commands.Get(
            () =>
            {
                // The source chooser is exposed through a bound property rather than through the
                // dialog presenter; its end callback is OnImportPagesSourceModalEnded.
                ImportPagesSourceChooserViewModel_NewLink = new ImportPagesSourceChooserViewModel(OnImportPagesSourceModalEnded);
            });

        public LinkCreationChooserViewModel LinkCreationChooserViewModel
        {
            get { return _linkCreationChooserViewModel; }
            private set
            {
                if (Equals(_linkCreationChooserViewModel, value))
                {
                    return;
                }

                // Keeps the edit source chooser paired with the link chooser: a new chooser gets a
                // fresh source chooser and null clears it.
                ImportPagesSourceChooserViewModel_EditLink = value != null ? new ImportPagesSourceChooserViewModel(OnImportPagesSourceModalEnded) : null; 
                _linkCreationChooserViewModel = value;

                RaisePropertyChanged(() => LinkCreationChooserViewModel);
            }
        }

        public ImportPagesSourceChooserViewModel ImportPagesSourceChooserViewModel_NewLink
        {
            get { return _importPagesSourceChooserViewModel_NewLink; }
            private set
            {
                if (Equals(_importPagesSourceChooserViewModel_NewLink, value))
                {
                    return;
                }

                _importPagesSourceChooserViewModel_NewLink = value;

                RaisePropertyChanged(() => ImportPagesSourceChooserViewModel_NewLink);
            }
        }

        public ImportPagesSourceChooserViewModel ImportPagesSourceChooserViewModel_EditLink
        {
            get { return _importPagesSourceChooserViewModel_EditLink; }
            private set
            {
                if (Equals(_importPagesSourceChooserViewModel_EditLink, value))
                {
                    return;
                }

                _importPagesSourceChooserViewModel_EditLink = value;

                RaisePropertyChanged(() => ImportPagesSourceChooserViewModel_EditLink);
            }
        }

        #endregion

        #region ICommandParameterEditorViewModel

        /// <summary>
        /// Exposes the same Link instance this view model edits, not a copy.
        /// </summary>
        public CommandHandler Command => _linkCommand;

        public string PageTitleText
        {
            get { return _pageTitleText; }
            private set
            {
                if (string.Equals(_pageTitleText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _pageTitleText = value;
                RaisePropertyChanged(() => PageTitleText);
            }
        }

        /// <summary>
        /// Returns the runtime type, so a subclass reports itself rather than this class.
        /// </summary>
        public Type ActualViewModelType => GetType();

        #endregion

        /// <summary>
        /// Setting the field to null after disposing makes a second Dispose call do nothing,
        /// through the null-conditional calls.
        /// </summary>
        public void Dispose()
        {
            _loginCancellationTokenSource?.Cancel();
            _loginCancellationTokenSource?.Dispose();
            _loginCancellationTokenSource = null;
            GC.SuppressFinalize(this);
        }

        #region IEditorViewModel

        private IPageSetEditor _editor;

        /// <summary>
        /// The three link commands open dialogs built from Editor, so their change notifications
        /// are raised along with Editor's.
        /// </summary>
        public IPageSetEditor Editor
        {
            get { return _editor; }
            set
            {
                if (Equals(_editor, value))
                {
                    return;
                }

                _editor = value;

                RaisePropertyChanged(() => LinkToNewPageCommand);
                RaisePropertyChanged(() => LinkToExistingPageCommand);
                RaisePropertyChanged(() => LinkToCopyOfExistingPageCommand);
                RaisePropertyChanged(() => Editor);
            }
        }

        #endregion

        #region ILocalizable

        /// <summary>
        /// ParentTitle is looked up by key through the Localizer with Strings.Culture; the other
        /// labels come straight from Strings, and the visit description is always empty.
        /// </summary>
        public void Localize()
        {
            ParentTitle = Localizer.Instance.Localize(_parentTitleKey, Strings.Culture);

            PageTitleText = Strings.LinkCmdNameKey;
            LinkedToLabel = Strings.LinkedTo;
            OptionsLabel = Strings.OptionsTitle;
            VisitPageLabel = Strings.VisitPageTitle;
            VisitPageDescLabel = string.Empty;
            LinkToNewPageLabel = Strings.LinkToNewPage;
            LinkToExistingPageLabel = Strings.LinkToExistingPage;
            LinkToCopyOfExistingPageLabel = Strings.LinkToCopyOfPage;
            ImportAndLinkToPageLabel = Strings.ImportAndLinkToPage;
        }

        #endregion

        /// <summary>
        /// On Ok, creates a grid page in the page set from the entered name and symbol, using the
        /// language name from GetLanguage, and links to its id. The dialog is closed and the field
        /// cleared whatever the result.
        /// </summary>
        private void OnNewPageDialogEnded(ModalResult result)
        {
            if (result == ModalResult.Ok)
            {
                string newPageName = _newPageDialogViewModel.PageName;
                IBritezaImage newPageSymbol = _newPageDialogViewModel.PageSymbol;
                EntityModel.Page newPage = Editor.PageSet.FactoryPage(PageType.Grid, newPageName, newPageSymbol, GetLanguage(_languageModel));
                UpdatePageLink(newPage.UniqueId);
            }

            _dialogPresenter.CloseDialog(_newPageDialogViewModel);
            _newPageDialogViewModel = null;
        }

        /// <summary>
        /// On Ok, either links to the picked page's id or, when CreateCopy is set, loads that page,
        /// deep copies it, retitles and saves the copy, and links to the copy's id instead. If
        /// LoadPage returns null nothing is linked, but the dialog still closes.
        /// </summary>
        private void OnExistingPageModalEnded(ModalResult result)
        {
            if (result == ModalResult.Ok)
            {
                Guid verbatimPageLinkId = _pagePickerDialogViewModel.SelectedPageInfo.PageUniqueId;
                if (!_pagePickerDialogViewModel.CreateCopy)
                {
                    UpdatePageLink(verbatimPageLinkId);
                }
                else
                {
                    // Load old page.
                    EntityModel.Page sourcePage = Editor.PageSet.LoadPage(verbatimPageLinkId);
                    if (sourcePage != null)
                    {
                        // Make a copy.
                        EntityModel.Page copyPage = sourcePage.DeepCopy();
                        // The null-conditional Trim leaves the title null rather than throwing
                        // when no copy name was entered.
                        copyPage.Title = _pagePickerDialogViewModel.PageCopyName?.Trim();
                        copyPage.Save();

                        // Link to the copy
                        UpdatePageLink(copyPage.UniqueId);
                    }
                }
            }

            _dialogPresenter.CloseDialog(_pagePickerDialogViewModel);
            _pagePickerDialogViewModel = null;
        }

        /// <summary>
        /// Runs as an async void callback. The chooser is captured first because the next three
        /// assignments clear every chooser property, so the chooser UI goes away whatever the
        /// result. On Ok, the MyTobiiPeltemex source must pass LoginUser before the import wizard
        /// opens with the chosen source; a failed login just returns.
        /// </summary>
        private async void OnImportPagesSourceModalEnded(ModalResult modalResult)
        {
            ImportPagesSourceChooserViewModel pagesSourceChooserViewModel = _importPagesSourceChooserViewModel_NewLink ?? _importPagesSourceChooserViewModel_EditLink;
            ImportPagesSourceChooserViewModel_NewLink = null;
            ImportPagesSourceChooserViewModel_EditLink = null;
            LinkCreationChooserViewModel = null;
            if (modalResult != ModalResult.Ok)
            {
                return;
            }

            if (pagesSourceChooserViewModel.Source == ImportSource.MyTobiiPeltemex)
            {
                bool isLoggedIn = await LoginUser();
                if (!isLoggedIn)
                {
                    return;
                }
            }

            _importPagesWizardViewModel =
                new ImportPagesWizardViewModel(
                    Editor,
                    pagesSourceChooserViewModel.Source,
                    true,
                    OnImportPackageModalEnded);

            _dialogPresenter.ShowDialog(new StandardDialogInfo(_importPagesWizardViewModel));
        }

        /// <summary>
        /// On Ok, links to the page the import wizard reports as linked; the wizard is closed and
        /// the field cleared either way.
        /// </summary>
        private void OnImportPackageModalEnded(ModalResult result)
        {
            if (result == ModalResult.Ok)
            {
                UpdatePageLink(_importPagesWizardViewModel.LinkedPage.PageUniqueId);
            }

            _dialogPresenter.CloseDialog(_importPagesWizardViewModel);
            _importPagesWizardViewModel = null;
        }

        /// <summary>
        /// The action must be read before the chooser property is cleared, since clearing it nulls
        /// the property and, through its setter, the edit source chooser. On Ok, the first three
        /// actions reuse the button commands. The QuadaDor action logs in first and then opens the
        /// wizard with the MyTobiiPeltemex source. The local action opens the wizard with the Local
        /// source and no login.
        /// </summary>
        private async void OnLinkCreationChooserModalEnded(ModalResult result)
        {
            LinkCreationChooserViewModel.LinkCreationAction linkCreationAction = LinkCreationChooserViewModel.Action;

            LinkCreationChooserViewModel = null;
            if (result == ModalResult.Ok)
            {
                if (linkCreationAction == LinkCreationChooserViewModel.LinkCreationAction.NewPage)
                {
                    LinkToNewPageCommand.Execute();
                }
                else if (linkCreationAction == LinkCreationChooserViewModel.LinkCreationAction.ExistingPage)
                {
                    LinkToExistingPageCommand.Execute();
                }
                else if (linkCreationAction == LinkCreationChooserViewModel.LinkCreationAction.CopyOfExistingPage)
                {
                    LinkToCopyOfExistingPageCommand.Execute();
                }
                else if (linkCreationAction == LinkCreationChooserViewModel.LinkCreationAction.ImportAndLinkToQuadaDorPage)
                {
                    bool isLoggedIn = await LoginUser();
                    if (isLoggedIn)
                    {
                        _importPagesWizardViewModel =
                            new ImportPagesWizardViewModel(
                                Editor,
                                ImportSource.MyTobiiPeltemex,
                                true,
                                OnImportPackageModalEnded);

                        _dialogPresenter.ShowDialog(new StandardDialogInfo(_importPagesWizardViewModel));
                    }
                }
                else if (linkCreationAction == LinkCreationChooserViewModel.LinkCreationAction.ImportAndLinkToLocalPage)
                {
                    _importPagesWizardViewModel =
                        new ImportPagesWizardViewModel(
                            Editor,
                            ImportSource.Local,
                            true,
                            OnImportPackageModalEnded);

                    _dialogPresenter.ShowDialog(new StandardDialogInfo(_importPagesWizardViewModel));
                }
            }

            // Runs after any awaited login, so the edit source chooser ends up null whichever
            // action was taken.
            ImportPagesSourceChooserViewModel_EditLink = null;
        }

        /// <summary>
        /// Every successful link path ends here. The order matters: the id is written first so
        /// UpdatePageName and HasLink read the new value, and the can-execute refresh follows
        /// because EditPageLinkCommand depends on HasLink.
        /// </summary>
        private void UpdatePageLink(Guid pageUniqueId)
        {
            _linkCommand.LinkedPageId = pageUniqueId;
            UpdatePageName();
            RaisePropertyChanged(() => HasLink);
            EditPageLinkCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// An empty id gives an empty name without asking the page set; any other id is resolved to
        /// its page name through Editor.PageSet.
        /// </summary>
        private void UpdatePageName()
        {
            LinkedPageName = _linkCommand.LinkedPageId != Guid.Empty ?
                Editor.PageSet.GetPageName(_linkCommand.LinkedPageId) :
                string.Empty;
        }

        /// <summary>
        /// Each call makes a new token source and stores it in the field so Dispose can cancel it.
        /// The result is the Value of the OperationResult from QuadaDor.TryOperation, and callers
        /// stop the import when it is false.
        /// </summary>
        private async Task<bool> LoginUser()
        {
            IUser user = Editor.PageSet.User;

            // We need a cancellation token for the login request
            _loginCancellationTokenSource = new CancellationTokenSource();

            OperationResult<bool> loginResult = await QuadaDor.TryOperation(() => user.EnsureUserLoggedIn(_loginCancellationTokenSource.Token));

            return loginResult.Value;
        }
        
        /// <summary>
        /// A neutral language model maps to its fixed neutral name; any other model gives its own
        /// Name.
        /// </summary>
        private static string GetLanguage(ILanguageModel languageModel)
        {
            return languageModel is NeutralLanguageModel
                ? NeutralLanguageModel.NeutralLanguageModelName
                : languageModel.Name;
        }
    }
}
