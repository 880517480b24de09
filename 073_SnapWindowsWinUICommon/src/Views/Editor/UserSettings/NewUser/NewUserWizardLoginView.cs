/*
 * A WinUI page for the login step of the new-user wizard. It binds the wizard view model's sub
 * view model to this view, and then binds that sub view model's Mode to the view's Mode. Each Mode
 * change is flagged so the next arrange pass focuses the email box for that mode. The three
 * password boxes route Enter to the login or register commands, or onward to the next field, and
 * ask for the input pane on pointer release. Disposal detaches every handler and both binding
 * contexts.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using Snap.Core.Common;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.UserSettings.NewUser;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser;

public sealed partial class NewUserWizardLoginView : WizardPageBase
{
    /// <summary>
    /// First stage: its target is the view's NewUserWizardLoginSubViewModel property, so that
    /// property's setter is where the second binding context gets rebuilt.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<NewUserWizardLoginView, NewUserWizardLoginViewModel> BindingDescription
        = new SimpleOneWayBindingDescription<NewUserWizardLoginView, NewUserWizardLoginViewModel>()
            .Add(
                v => v.NewUserWizardLoginSubViewModel,
                vm => vm.NewUserWizardLoginSubViewModel
            )
        ;

    /// <summary>
    /// Second stage: it only exists while a sub view model is set.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<NewUserWizardLoginView, NewUserWizardLoginSubViewModel> SubViewModelBindingDescription
        = new SimpleOneWayBindingDescription<NewUserWizardLoginView, NewUserWizardLoginSubViewModel>()
            .Add(
                v => v.Mode,
                vm => vm.Mode
            )
        ;

    /// <summary>
    /// One delegate is shared by all three password boxes and kept in a field so the same instance
    /// registered with AddHandler is passed to RemoveHandler on dispose.
    /// </summary>
    private readonly PointerEventHandler _passwordBoxPointerReleasedHandler;
    private SimpleOneWayBindingContext<NewUserWizardLoginView, NewUserWizardLoginViewModel>? _bindingContext;

    private LoginMode _mode;
    /// <summary>
    /// Set by the Mode setter and cleared after the next arrange pass, so focus moves once per
    /// change rather than on every layout.
    /// </summary>
    private bool _modeChanged;
    private NewUserWizardLoginSubViewModel? _newUserWizardLoginSubViewModel;
    private SimpleOneWayBindingContext<NewUserWizardLoginView, NewUserWizardLoginSubViewModel>? _subViewModelBindingContext;

    public NewUserWizardLoginView()
    {
        InitializeComponent();

        _passwordBoxPointerReleasedHandler = OnPasswordBoxPointerReleased;
        PasswordBox.KeyUp += OnPasswordTextBoxKeyUp;
        // Passing true as the last argument runs the handler even when the password box has
        // already marked the pointer event handled.
        PasswordBox.AddHandler(UIElement.PointerReleasedEvent, _passwordBoxPointerReleasedHandler, true);

        RegisterPasswordBox.KeyUp += OnRegisterPasswordTextBoxKeyUp;
        RegisterPasswordBox.AddHandler(UIElement.PointerReleasedEvent, _passwordBoxPointerReleasedHandler, true);

        RegisterConfirmPasswordBox.KeyUp += OnConfirmPasswordTextBoxKeyUp;
        RegisterConfirmPasswordBox.AddHandler(UIElement.PointerReleasedEvent, _passwordBoxPointerReleasedHandler, true);
    }

    /// <summary>
    /// The cast throws if DataContext is another type, and it yields null despite the annotation
    /// when DataContext is null.
    /// </summary>
    public NewUserWizardLoginViewModel ViewModel => (NewUserWizardLoginViewModel) DataContext!;

    public NewUserWizardLoginSubViewModel? NewUserWizardLoginSubViewModel
    {
        get => _newUserWizardLoginSubViewModel;
        set
        {
            // The old context is disposed first so the previous sub view model stops driving Mode;
            // a null value leaves no context at all.
            _subViewModelBindingContext?.Dispose();
            _subViewModelBindingContext = null;
            _newUserWizardLoginSubViewModel = value;
            if (_newUserWizardLoginSubViewModel is null)
            {
                return;
            }

            _subViewModelBindingContext = new SimpleOneWayBindingContext<NewUserWizardLoginView, NewUserWizardLoginSubViewModel>(this, _newUserWizardLoginSubViewModel, SubViewModelBindingDescription);
        }
    }

    public LoginMode Mode
    {
        get => _mode;
        set
        {
            _mode = value;
            // Assigning the same value still raises the flag, so focus is applied again.
            _modeChanged = true;
        }
    }

    public void HandleNewDataContext()
    {
        // This must be called after DataContext changes, because ViewModel reads DataContext at
        // this moment; disposing first keeps only one live context.
        _bindingContext?.Dispose();
        _bindingContext = null;
        _bindingContext = new SimpleOneWayBindingContext<NewUserWizardLoginView, NewUserWizardLoginViewModel>(this, ViewModel, BindingDescription);
    }

    protected override global::Windows.Foundation.Size ArrangeOverride(global::Windows.Foundation.Size finalSize)
    {
        var result = base.ArrangeOverride(finalSize);

        // Focus is applied after the base arrange. Modes other than Login and ForgotPassword move
        // no focus but still clear the flag.
        if (!_modeChanged)
        {
            return result;
        }

        if (_mode == LoginMode.Login)
        {
            FrameworkElementExtensions.SafeFocus(EmailTextBox, FocusState.Programmatic);
        }
        else if (_mode == LoginMode.ForgotPassword)
        {
            FrameworkElementExtensions.SafeFocus(NewPasswordEmailTextBox, FocusState.Programmatic);
        }

        _modeChanged = false;
        return result;
    }

    protected override void UnconventionalDispose(bool disposing)
    {
        if (disposing)
        {
            // Each handler removed here matches one attached in the constructor.
            PasswordBox.KeyUp -= OnPasswordTextBoxKeyUp;
            PasswordBox.RemoveHandler(UIElement.PointerReleasedEvent, _passwordBoxPointerReleasedHandler);

            RegisterPasswordBox.KeyUp -= OnRegisterPasswordTextBoxKeyUp;
            RegisterPasswordBox.RemoveHandler(UIElement.PointerReleasedEvent, _passwordBoxPointerReleasedHandler);

            RegisterConfirmPasswordBox.KeyUp -= OnConfirmPasswordTextBoxKeyUp;
            RegisterConfirmPasswordBox.RemoveHandler(UIElement.PointerReleasedEvent, _passwordBoxPointerReleasedHandler);

            _bindingContext?.Dispose();
            _bindingContext = null;

            _subViewModelBindingContext?.Dispose();
            _subViewModelBindingContext = null;
        }

        base.UnconventionalDispose(disposing);
    }

    private void OnPasswordTextBoxKeyUp(object sender, KeyRoutedEventArgs e)
    {
        // Enter passes LoginCommand with HideOsk. The sub view model is read through ViewModel,
        // not from the cached field.
        TextControlHelper.HandleEnterKey(sender, e, ViewModel.NewUserWizardLoginSubViewModel.LoginCommand, EnterKeyBehavior.HideOsk);
    }
    
    private void OnRegisterPasswordTextBoxKeyUp(object sender, KeyRoutedEventArgs e)
    {
        // No command is passed here, so Enter only moves on to the next field.
        TextControlHelper.HandleEnterKey(sender, e, null, EnterKeyBehavior.MoveNext);
    }

    private void OnConfirmPasswordTextBoxKeyUp(object sender, KeyRoutedEventArgs e)
    {
        TextControlHelper.HandleEnterKey(sender, e, ViewModel.NewUserWizardLoginSubViewModel.RegisterCommand, EnterKeyBehavior.HideOsk);
    }

    private void OnPasswordBoxPointerReleased(object sender, PointerRoutedEventArgs e)
    {
        // The task is not awaited, so the handler returns at once.
        TextControlHelper.TryShowInputPaneAsync(sender as FrameworkElement).FireAndForget();
    }
}
