/*
 * Shows login, registration and forgot-password forms over a UserLoginViewModel, wiring Enter keys
 * and pointer releases on the three password boxes and moving keyboard focus when the mode
 * changes. A one-way binding copies the view model's Mode into this view's Mode setter, which only
 * stores the value and raises a flag. The next ArrangeOverride pass reads that flag and sets
 * focus, so focus moves after layout rather than inside the setter. Dispose and
 * UnconventionalDispose detach every handler added in the constructor, then release the binding
 * and the data context handler.
 */
#nullable disable
namespace Snap.Windows.WinUI.Common.Views.Editor.UserSettings;

using System.ComponentModel;
using Snap.Core.Common;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Common;
using Snap.Windows.WinUI.Common.Views.Common;

public sealed partial class UserLoginView : IUnconventionalDisposable, IDataContextHandlerOwner
{
    /// <summary>
    /// Static and shared by all instances; its single entry feeds the view model's Mode into this
    /// view's Mode property.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<UserLoginView, UserLoginViewModel>
        BindingDescription =
            new()
            {
                { v => v.Mode, vm => vm.Mode }
            };

    private SimpleOneWayBindingContext<UserLoginView, UserLoginViewModel> _bindingContext;

    /// <summary>
    /// Kept in a field so the same delegate can be passed to RemoveHandler in Dispose. It is added
    /// with handledEventsToo true, so it still runs when a password box has already handled the
    /// release.
    /// </summary>
    private readonly PointerEventHandler _passwordBoxPointerReleasedHandler;
    private LoginMode _mode;
    /// <summary>
    /// Set on every Mode assignment, even to the same value, and cleared by ArrangeOverride, so
    /// focus moves once per assignment instead of on every layout pass.
    /// </summary>
    private bool _modeChanged;

    public UserLoginView()
    {
        InitializeComponent();

        _passwordBoxPointerReleasedHandler = OnPasswordBoxPointerReleased;
        PasswordBox.KeyUp += OnPasswordTextBoxKeyUp;
        PasswordBox.AddHandler(UIElement.PointerReleasedEvent, _passwordBoxPointerReleasedHandler, true);
        RegisterPasswordBox.KeyUp += OnRegisterPasswordTextBoxKeyUp;
        RegisterPasswordBox.AddHandler(UIElement.PointerReleasedEvent, _passwordBoxPointerReleasedHandler, true);
        RegisterConfirmPasswordBox.KeyUp += OnConfirmPasswordTextBoxKeyUp;
        RegisterConfirmPasswordBox.AddHandler(UIElement.PointerReleasedEvent, _passwordBoxPointerReleasedHandler, true);

        DataContextHandler = new(this);
    }

    public UserLoginViewModel ViewModel
    {
        get => (UserLoginViewModel) DataContextHandler.DataContext;
        set => DataContextHandler.DataContext = value;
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

    public DataContextHandler DataContextHandler { get; }

    public void HandleNewDataContext()
    {
        // Disposing the old binding first stops the previous view model from still pushing Mode
        // into this view.
        _bindingContext?.Dispose();
        _bindingContext = null;
        _bindingContext = new(this, ViewModel, BindingDescription, true);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public void UnconventionalDispose()
    {
        Dispose(true, true);
    }

    /// <summary>
    /// When disposing is false nothing is released; unconventionalDispose only changes how
    /// DataContextHandler is disposed.
    /// </summary>
    private void Dispose(bool disposing, bool unconventionalDispose = false)
    {
        if (disposing)
        {
            PasswordBox.KeyUp -= OnPasswordTextBoxKeyUp;
            PasswordBox.RemoveHandler(UIElement.PointerReleasedEvent, _passwordBoxPointerReleasedHandler);
            RegisterPasswordBox.KeyUp -= OnRegisterPasswordTextBoxKeyUp;
            RegisterPasswordBox.RemoveHandler(UIElement.PointerReleasedEvent, _passwordBoxPointerReleasedHandler);
            RegisterConfirmPasswordBox.KeyUp -= OnConfirmPasswordTextBoxKeyUp;
            RegisterConfirmPasswordBox.RemoveHandler(UIElement.PointerReleasedEvent, _passwordBoxPointerReleasedHandler);

            _bindingContext?.Dispose();
            _bindingContext = null;
            DataContextHandler?.MaybeUnconventionalDispose(unconventionalDispose);
        }
    }

    protected override global::Windows.Foundation.Size ArrangeOverride(global::Windows.Foundation.Size finalSize)
    {
        var result = base.ArrangeOverride(finalSize);
        if (!_modeChanged)
        {
            return result;
        }

        // Example: in Login mode with an empty email, focus goes to EmailTextBox; once an email is
        // present, to PasswordBox. A mode matching none of the three branches sets no focus but
        // still clears the flag.
        if (_mode == LoginMode.Login)
        {
            if (string.IsNullOrEmpty(ViewModel.EmailAddress))
            {
                EmailTextBox.SafeFocus(FocusState.Programmatic);
            }
            else
            {
                PasswordBox.SafeFocus(FocusState.Programmatic);
            }
        }
        else if (_mode == LoginMode.Register)
        {
            RegisterEmailTextBox.SafeFocus(FocusState.Programmatic);
        }
        else if (_mode == LoginMode.ForgotPassword)
        {
            NewPasswordEmailTextBox.SafeFocus(FocusState.Programmatic);
        }
        _modeChanged = false;

        return result;
    }

    private void OnPasswordTextBoxKeyUp(object sender, KeyRoutedEventArgs e)
    {
        TextControlHelper.HandleEnterKey(sender, e, ViewModel.LoginCommand, EnterKeyBehavior.HideOsk);
    }

    private void OnRegisterPasswordTextBoxKeyUp(object sender, KeyRoutedEventArgs e)
    {
        // No command here: Enter moves on to the confirm box, whose handler runs RegisterCommand.
        TextControlHelper.HandleEnterKey(sender, e, null, EnterKeyBehavior.MoveNext);
    }
    
    private void OnConfirmPasswordTextBoxKeyUp(object sender, KeyRoutedEventArgs e)
    {
        TextControlHelper.HandleEnterKey(sender, e, ViewModel.RegisterCommand, EnterKeyBehavior.HideOsk);
    }

    private void OnPasswordBoxPointerReleased(object sender, PointerRoutedEventArgs e)
    {
        // The returned task is not awaited, so the pointer handler returns at once.
        TextControlHelper.TryShowInputPaneAsync(sender as FrameworkElement, 750).FireAndForget();
    }
}
