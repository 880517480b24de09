/*
 * Hosts a modal wizard that owns a WizardNavigationStackViewModel and mirrors the current page's
 * title, button visibility, enablement and Next label onto its own properties. It does this
 * through a one-way binding that is rebuilt after every page change. The Back and Next commands
 * drive the stack: Next closes with Ok on a last page, reuses a forward page when one exists, and
 * otherwise asks the subclass's FactoryNextPage for a new page to push. Subclasses must call
 * Initialize with the first page before the navigation members are used, because CurrentPage,
 * ShowBackButton and the Back command read the stack without a null check. The editor is passed to
 * the stack and from there to its pages.
 */
using System;
using System.Linq.Expressions;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Editor;

namespace Snap.Core.ViewModels.Common;

public abstract class WizardViewModelBase : ModalViewModel, IEditorViewModel
{
    protected IPageSetEditor _editor;
    protected WizardNavigationStackViewModel _navigationStack;
    private string _nextButtonLabel;
    private bool _nextEnabled;
    private string _title;
    private string _backButtonLabel;
    private string _cancelButtonLabel;
    private bool _showCancelButton = true;
    private bool _showNextButton = true;

    /// <summary>
    /// Built once in the static constructor and shared by every instance; each entry maps a wizard
    /// property to the page property it copies.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<WizardViewModelBase, WizardPageViewModelBase> PageViewModelBindingDescription;

    private SimpleOneWayBindingContext<WizardViewModelBase, WizardPageViewModelBase> _pageViewModelBindingContext;

    protected readonly CommandDictionary _commands = new();
    private bool _showBackButton;

    protected WizardViewModelBase(IPageSetEditor editor, Action<ModalResult> resultAction)
        : base(resultAction)
    {
        // The stack does not exist yet at construction, so the editor is only stored here and
        // Initialize later passes it on.
        Editor = editor;
    }

    public string Title
    {
        get => _title;
        set
        {
            if (string.Equals(_title, value, StringComparison.Ordinal))
            {
                return;
            }

            _title = value;
            RaisePropertyChanged(nameof(Title));
        }
    }

    public string BackButtonLabel
    {
        get => _backButtonLabel;
        private set
        {
            if (string.Equals(_backButtonLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _backButtonLabel = value;
            RaisePropertyChanged(nameof(BackButtonLabel));
        }
    }

    /// <summary>
    /// The setter always raises its notification, and a null value falls back to the default label,
    /// so a page whose label is null still shows the default Next label.
    /// </summary>
    [PropertyChanged.DoNotCheckEquality]
    public string NextButtonLabel
    {
        get => _nextButtonLabel;
        set
        {
            _nextButtonLabel = value ?? GetDefaultNextButtonLabel();
            RaisePropertyChanged(nameof(NextButtonLabel));
        }
    }

    public string CancelButtonLabel
    {
        get => _cancelButtonLabel;
        private set
        {
            if (string.Equals(_cancelButtonLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _cancelButtonLabel = value;
            RaisePropertyChanged(nameof(CancelButtonLabel));
        }
    }

    public bool NextEnabled
    {
        get => _nextEnabled;
        set
        {
            if (_nextEnabled == value)
            {
                return;
            }

            _nextEnabled = value;
            // Notifies for the command itself and raises its can-execute change, because the
            // command's can-execute reads NextEnabled.
            RaisePropertyChanged(nameof(NextCommand));
            RaisePropertyChanged(nameof(NextEnabled));
            NextCommand.RaiseCanExecuteChanged();
        }
    }

    public IMvxCommand BackCommand => _commands.Get(
        GoBack,
        () => _navigationStack.CanNavigateBack);

    public IMvxCommand NextCommand => _commands.Get(
        GoNext,
        () => NextEnabled);

    public bool ShowBackButton
    {
        // The Back button is visible only when the page asks for it, the stack has back history
        // and ShowCancelButton is true, so it is always hidden on the first page.
        get => _showBackButton && _navigationStack.CanNavigateBack && ShowCancelButton;

        set
        {
            if (_showBackButton == value)
            {
                return;
            }

            _showBackButton = value;
            RaisePropertyChanged(nameof(ShowBackButton));
        }
    }

    public bool ShowCancelButton
    {
        get => _showCancelButton;
        set
        {
            if (_showCancelButton == value)
            {
                return;
            }

            _showCancelButton = value;
            // ShowBackButton is notified too because its getter depends on this flag.
            RaisePropertyChanged(nameof(ShowBackButton));
            RaisePropertyChanged(nameof(ShowCancelButton));
        }
    }

    public virtual bool ShowNextButton
    {
        get => _showNextButton;
        set
        {
            if (_showNextButton == value)
            {
                return;
            }

            _showNextButton = value;
            RaisePropertyChanged(nameof(ShowNextButton));
        }
    }

    public IMvxCommand CancelCommand => _commands.Get(
        () => Close(ModalResult.Cancel));

    public WizardNavigationItem CurrentPage => _navigationStack.CurrentPage;

    public WizardNavigationStackViewModel NavigationStack => _navigationStack;

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public IPageSetEditor Editor
    {
        get => _editor;
        set
        {
            if (Equals(_editor, value))
            {
                return;
            }

            _editor = value;
            RaisePropertyChanged(nameof(Editor));

            // Before Initialize runs there is no stack yet, so the editor is only stored.
            if (_navigationStack != null)
            {
                _navigationStack.Editor = value;
            }
        }
    }

    public virtual void Localize()
    {
        // The Next label is filled only while unset, but the Back and Cancel labels are recomputed
        // on every call.
        if (NextButtonLabel == null)
        {
            NextButtonLabel = GetDefaultNextButtonLabel();
        }

        BackButtonLabel = GetBackButtonLabel();
        CancelButtonLabel = GetCancelButtonLabel();

        _navigationStack?.Localize();
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            // The binding is released before the stack so that disposing the pages cannot push
            // values into this wizard.
            _pageViewModelBindingContext?.Dispose();
            _pageViewModelBindingContext = null;

            _navigationStack?.Dispose();
            _navigationStack = null;
        }
    }

    protected abstract WizardPageViewModelBase FactoryNextPage();

    /// <summary>
    /// Creates the stack, passes it the editor, then binds to the first page. This must run before
    /// any command or CurrentPage access.
    /// </summary>
    protected void Initialize(WizardPageViewModelBase firstPage, Action<WizardPageViewModelBase> onPageDisposed = null)
    {
        _navigationStack = new WizardNavigationStackViewModel(firstPage, onPageDisposed);
        _navigationStack.Editor = _editor;
        OnPageChanged();
    }

    protected virtual void GoBack()
    {
        _navigationStack.NavigateBack();
        OnPageChanged();
    }

    protected virtual void GoNext()
    {
        // A last page ends the wizard with Ok instead of moving forward.
        if (CurrentPage.ViewModel.IsLastPage)
        {
            Close(ModalResult.Ok);
            return;
        }

        if (NewPageRequired())
        {
            var nextPage = FactoryNextPage();

            // A null page from the factory keeps the wizard on the current page, and no
            // page-change handling runs.
            if (nextPage == null)
            {
                return;
            }

            _navigationStack.Push(nextPage);
        }
        else
        {
            _navigationStack.NavigateForward();
        }

        OnPageChanged();
    }

    protected virtual bool NewPageRequired()
    {
        // If we are on a page where we can navigate forward, do not create a new page,
        // use the forward stack instead

        return !_navigationStack.CanNavigateForward;
    }

    protected virtual void OnPageChanged()
    {
        // The old binding is released first so the previous page stops writing to this wizard
        // before the new page is bound.
        _pageViewModelBindingContext?.Dispose();
        _pageViewModelBindingContext = null;

        _pageViewModelBindingContext = new SimpleOneWayBindingContext<WizardViewModelBase, WizardPageViewModelBase>
        (
            this,
            CurrentPage.ViewModel,
            PageViewModelBindingDescription,
            true
        );

        // Both commands read state that depends on the current page, so their can-execute is
        // refreshed.
        BackCommand.RaiseCanExecuteChanged();
        NextCommand.RaiseCanExecuteChanged();

        // CanNavigateBack may have changed, and ShowBackButton's getter depends on it, so the
        // property is notified.
        RaisePropertyChanged("ShowBackButton");
    }

    protected virtual string GetDefaultNextButtonLabel() => Strings.Next;

    protected virtual string GetBackButtonLabel() => Strings.BackTitle;

    protected virtual string GetCancelButtonLabel() => Strings.GenericCancel;

    static WizardViewModelBase()
    {
        PageViewModelBindingDescription = new SimpleOneWayBindingDescription<WizardViewModelBase, WizardPageViewModelBase>();

        PageViewModelBindingDescription.Add(vm => vm.Title, p => p.Title);
        PageViewModelBindingDescription.Add(vm => vm.ShowNextButton, p => p.ShowNextButton);
        PageViewModelBindingDescription.Add(vm => vm.ShowBackButton, p => p.ShowBackButton);
        PageViewModelBindingDescription.Add(vm => vm.NextEnabled, p => p.NextEnabled);
        PageViewModelBindingDescription.Add(vm => vm.NextButtonLabel, p => p.NextButtonLabel);
        // The page's CancelEnabled drives ShowCancelButton, which in turn also hides the Back
        // button when false.
        PageViewModelBindingDescription.Add(vm => vm.ShowCancelButton, p => p.CancelEnabled);
    }
}
