/*
 * Connects stored account credentials to the WelderiaMov service and its login dialog.
 * GetCredentialsState checks existing credentials by attempting a login. PresentCredentials shows
 * a WelderiaMovAccountLoginDialogViewModel, waits for it to close through a TaskCompletionSource,
 * and then turns the dialog's ModalResult and Result into a CredentialsState.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Snap.Core.Ioc;
using Snap.Core.Tts;
using Snap.Core.ViewModels.Common;
using Snap.Services.TobiiCloud;

namespace Snap.Core.ViewModels.Editor.UserSettings.VoiceDownload;

public class WelderiaMovVoiceAccountCredentialsDelegate : ICredentialsDelegate
{
    private readonly IWelderiaMovClient _welderiaMovClient;
    private readonly Func<bool> _canLinkToWelderiaFunc;
    private readonly IDialogPresenter _dialogPresenter;

    public bool LogoutOnError => false;

    public WelderiaMovVoiceAccountCredentialsDelegate(Func<bool> canLinkToWelderiaFunc)
    {
        _canLinkToWelderiaFunc = canLinkToWelderiaFunc;

        _welderiaMovClient = CoreIoc.Provider.Resolve<IWelderiaMovClient>();
        _dialogPresenter = CoreIoc.Provider.Resolve<IDialogPresenter>();
    }

    public async Task<CredentialsState> GetCredentialsState(Credentials? value, CancellationToken ct)
    {
        // Null credentials report LoggedOut with no credentials and no message.
        var state = new CredentialsState { Status = CredentialsStatus.LoggedOut };

        if(value is not null)
        {
            var loginResult = await _welderiaMovClient.TryLoginAsync(value.Username, value.Password);

            if(loginResult.Success)
            {
                state.Credentials = value;
                state.Status = CredentialsStatus.LoggedIn;
                state.ErrorMessage = "";
            }
            else
            {
                state.Credentials = null;
                state.Status = CredentialsStatus.Error;
                // Failure clears the credentials and takes the error text from the login result's
                // exception.
                state.ErrorMessage = loginResult.Exception!.Message;
            }
        }

        return state;
    }

    public async Task<CredentialsState> PresentCredentials(Credentials? seed, CancellationToken ct)
    {
        var tcs = new TaskCompletionSource<ModalResult>();

        // TrySetResult lets only the first close complete the task and ignores any later one; a
        // null link predicate counts as false.
        var loginDialogViewModel = new WelderiaMovAccountLoginDialogViewModel(result => tcs.TrySetResult(result), _canLinkToWelderiaFunc?.Invoke() ?? false, seed, ct);

        _dialogPresenter.ShowDialog(new StandardDialogInfo(loginDialogViewModel));

        var result = await tcs.Task;

        _dialogPresenter.CloseDialog(loginDialogViewModel);

        // On cancel the seed is kept, so seeded credentials still report LoggedIn, unless the
        // dialog recorded a logout.
        if(result == ModalResult.Cancel)
        {
            if(loginDialogViewModel.Result is { } res && res == WelderiaMovAccountLoginResult.LoggedOut)
            {
                seed = null;
            }

            return new CredentialsState { Status = (seed is null) ? CredentialsStatus.LoggedOut : CredentialsStatus.LoggedIn, Credentials = seed };
        }
        
        if(loginDialogViewModel.Result == WelderiaMovAccountLoginResult.LoggedIn)
        {
            // Credentials are rebuilt from the dialog's fields, which DoLogin leaves filled after
            // a successful login.
            return new CredentialsState { Status = CredentialsStatus.LoggedIn, Credentials = new Credentials { Username = loginDialogViewModel.Username, Password = loginDialogViewModel.Password } };
        }
        
        // Any other close, including a logout, reports LoggedOut with no credentials.
        return new CredentialsState { Status = CredentialsStatus.LoggedOut, Credentials = null };
    }
}
