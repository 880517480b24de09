/*
 * A WinUI Grid for the login step of the new-user wizard that copies the view model's Mode into
 * this view through a one-way binding. After Mode changes, the next arrange pass moves keyboard
 * focus to the email box for that mode. Enter in the password box runs the login command and hides
 * the on-screen keyboard, and a pointer release on it requests the input pane.
 * HandleNewDataContext rebuilds the binding for the current DataContext, and Dispose detaches the
 * password box handlers and the binding.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Snap.Core.Common;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.UserSettings.NewUser;
using Snap.Windows.WinUI.Common.Views.Common;

namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings.NewUser;

public sealed partial class NewUserWizardLoginSubView :
    Grid,
    IDisposable,
    IFocusHandler
{
    private static readonly SimpleOneWayBindingDescription<NewUserWizardLoginSubView, NewUserWizardLoginSubViewModel> BindingDescription =
        new()
        {
            {
                v => v.Mode,
                vm => vm.Mode
            },
        };

    /// <summary>
    /// Kept in a field so Dispose can pass the same delegate instance to RemoveHandler.
    /// </summary>
    private readonly PointerEventHandler _passwordBoxPointerReleasedHandler;

    private SimpleOneWayBindingContext<NewUserWizardLoginSubView, NewUserWizardLoginSubViewModel> _bindingContext;

    private LoginMode _mode;

    /// <summary>
    /// Set by the Mode setter and cleared in ArrangeOverride, so focus moves once per change rather
    /// than on every layout pass.
    /// </summary>
    private bool _modeChanged;

    public NewUserWizardLoginSubView()
    {
        InitializeComponent();
        _passwordBoxPointerReleasedHandler = OnPasswordBoxPointerReleased;
        PasswordBox.KeyUp += OnPasswordTextBoxKeyUp;
        // Passing true makes the handler run even when the password box has already marked the
        // pointer event handled.
        PasswordBox.AddHandler(PointerReleasedEvent, _passwordBoxPointerReleasedHandler, true);
    }

    public NewUserWizardLoginSubViewModel ViewModel
    {
        get => (NewUserWizardLoginSubViewModel)DataContext;
        set => DataContext = value;
    }

    public LoginMode Mode
    {
        get => _mode;
        set
        {
            _mode = value;
            _modeChanged = true;
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Any mode other than Login or ForgotPassword leaves focus where it is.
    /// </summary>
    public void HandleFocus(FocusState focusState)
    {
        if (_mode == LoginMode.Login)
        {
            EmailTextBox.SafeFocus(focusState);
        }
        else if (_mode == LoginMode.ForgotPassword)
        {
            NewPasswordEmailTextBox.SafeFocus(focusState);
        }
    }

    public void HandleNewDataContext()
    {
        // The previous context is disposed first, so only one binding context is held at a time.
        _bindingContext?.Dispose();
        _bindingContext = null;
        _bindingContext = new SimpleOneWayBindingContext<NewUserWizardLoginSubView, NewUserWizardLoginSubViewModel>(
            this,
            ViewModel,
            BindingDescription,
            true);
    }

    protected override global::Windows.Foundation.Size ArrangeOverride(global::Windows.Foundation.Size finalSize)
    {
        var value = base.ArrangeOverride(finalSize);
        if (!_modeChanged)
        {
            return value;
        }

        // Focus is set only after the base arrange has run for this pass.
        HandleFocus(FocusState.Programmatic);
        _modeChanged = false;

        return value;
    }

    private void OnPasswordTextBoxKeyUp(object sender,
        KeyRoutedEventArgs e)
    {
        TextControlHelper.HandleEnterKey(
            sender,
            e,
            ((UserLoginViewModel)ViewModel).LoginCommand,
            EnterKeyBehavior.HideOsk);
    }

    private void OnPasswordBoxPointerReleased(
        object sender,
        PointerRoutedEventArgs e)
    {
        TextControlHelper
            .TryShowInputPaneAsync(sender as FrameworkElement, 750)
            .FireAndForget(null);
    }

    private void Dispose(bool disposing)
    {
        if (disposing)
        {
            PasswordBox.KeyUp -= OnPasswordTextBoxKeyUp;
            PasswordBox.RemoveHandler(PointerReleasedEvent, _passwordBoxPointerReleasedHandler);

            _bindingContext?.Dispose();
            _bindingContext = null;
        }
    }
}
