/*
 * Wraps a UserLoginViewModel in a modal dialog that closes with Ok once a login token arrives, or
 * with Cancel through CancelCommand or the cancellation token. A one-way binding context copies
 * the inner model's primary command and its text into ActionCommand and ActionText. The
 * constructor first builds the inner model, then the binding, then the labels, then registers
 * cancellation. Dispose releases the binding context.
 */
using System;
using System.Linq.Expressions;
using System.Threading;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.Locale;
using Snap.Core.Services;


namespace Snap.Core.ViewModels.Common;

/// <summary>
///     Describes login flow to solrofen as a modal view model
/// </summary>
public class UserLoginDialogViewModel : ModalViewModel, ILocalizable, IDisposable
{
    /// <summary>
    /// Each entry pairs a dialog property with the inner model property it follows, so
    /// ActionCommand tracks PrimaryCommand and ActionText tracks PrimaryCommandText.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<UserLoginDialogViewModel, UserLoginViewModel> BindingDescription = new()
    {
        { dvm => dvm.ActionCommand, vm => vm.PrimaryCommand },
        { dvm => dvm.ActionText, vm => vm.PrimaryCommandText }
    };
    private SimpleOneWayBindingContext<UserLoginDialogViewModel, UserLoginViewModel>? _bindingContext;

    #region "Constructors"

    /// <summary>
    ///     Default constructor
    /// </summary>
    /// <param name="resultAction"> The action to call when a result is determined</param>
    /// <param name="allowInAppRegistration">
    ///     If true, allow user to register from inside the app instead of showing the 'Download
    ///     SolroFen to register' message
    /// </param>
    /// <param name="ct"> Cancellation token</param>
    public UserLoginDialogViewModel(
        IUser userToLogin,
        Action<ModalResult> resultAction,
        bool allowInAppRegistration,
        CancellationToken ct = default
    ) : base(resultAction)
    {
        UserLoginViewModel = new UserLoginViewModel(
            user: userToLogin,
            onLoginChanged: token =>
            {
                // A null token, such as after a logout, leaves the dialog open; only a non-null
                // token ends it with Ok.
                if (token is not null)
                {
                    Close(ModalResult.Ok);
                }
            },
            allowInAppRegistration: allowInAppRegistration
        );
        // This has to run after UserLoginViewModel is assigned, because the binding context reads
        // from that instance.
        InitializeBindings();

        Localize();

        // If the token is already cancelled, Register runs the callback at once, so the dialog
        // closes with Cancel while it is still being built.
        ct.Register(
            () =>
            {
                Close(ModalResult.Cancel);
            }
        );
    }
    #endregion


    #region "Properties"

    /// <summary>
    ///     Returns the login token for callers. May not be provided
    /// </summary>
    public QuadaDorLoginToken? LoginToken => UserLoginViewModel.LoginToken;

    private string titleLabel;

    public string TitleLabel
    {
        get => titleLabel;
        private set
        {
            // Returning early on an equal value keeps PropertyChanged from firing when nothing
            // changed; the other setters follow the same pattern.
            if (string.Equals(titleLabel, value))
            {
                return;
            }

            titleLabel = value;
            RaisePropertyChanged(() => TitleLabel);
        }
    }

    private string cancelButtonLabel;

    public string CancelButtonLabel
    {
        get => cancelButtonLabel;
        private set
        {
            if (string.Equals(cancelButtonLabel, value))
            {
                return;
            }

            cancelButtonLabel = value;
            RaisePropertyChanged(() => CancelButtonLabel);
        }
    }

    private string actionText;

    public string ActionText
    {
        get => actionText;
        set
        {
            if (string.Equals(actionText, value))
            {
                return;
            }

            actionText = value;
            RaisePropertyChanged(() => ActionText);
        }
    }

    private IMvxCommand actionCommand;

    public IMvxCommand ActionCommand
    {
        get => actionCommand;
        set
        {
            // Equals lets the command's own equality decide, so assigning the same command again
            // raises no notification.
            if (Equals(actionCommand, value))
            {
                return;
            }

            actionCommand = value;
            RaisePropertyChanged(() => ActionCommand);
        }
    }

    public IMvxCommand CancelCommand => Commands.Get(() =>
        {
            Close(ModalResult.Cancel);
        }
    );

    public UserLoginViewModel UserLoginViewModel { get; }

    #endregion

    public void Dispose()
    {
        // Setting the field to null lets Dispose be called more than once without error.
        _bindingContext?.Dispose();
        _bindingContext = null;
        GC.SuppressFinalize(this);
    }

    public void Localize()
    {
        // This can be called again after a culture change to refresh both labels from Strings.
        TitleLabel = Strings.MyTbdLogin;
        CancelButtonLabel = Strings.GenericCancel;
    }

    private void InitializeBindings()
    {
        // Any earlier context is disposed first, so only one binding forwards values at a time.
        _bindingContext?.Dispose();
        _bindingContext = null;
        _bindingContext = new SimpleOneWayBindingContext<UserLoginDialogViewModel, UserLoginViewModel>(this, UserLoginViewModel, BindingDescription, true);
    }
}
