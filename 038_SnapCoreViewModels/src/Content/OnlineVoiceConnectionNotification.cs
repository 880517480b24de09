using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Content;

/// <inheritdoc/>
public class OnlineVoiceConnectionNotification : IOnlineVoiceConnectionNotification
{
    /// <summary>
    /// The alert is kept so the close callback can dismiss the same instance it showed.
    /// </summary>
    private readonly IDialogPresenter _dialogPresenter;
    private AlertDialogViewModel _alertDialogViewModel;
    /// <summary>
    /// Initializes a new instance of the <see cref="OnlineVoiceConnectionNotification"/> class.
    /// </summary>
    public OnlineVoiceConnectionNotification(IDialogPresenter dialogPresenter)
    {
        _dialogPresenter = dialogPresenter;
    }

    /// <inheritdoc/>
    public void ShowContent()
    {
        // Each call replaces the stored alert. The callback closes the alert it was created with,
        // then clears the field if it still holds that alert.
        AlertDialogViewModel alertDialogViewModel = null;
        alertDialogViewModel = _alertDialogViewModel = new AlertDialogViewModel(
            new DefaultLocalizedTextProvider("OnlineVoiceProviderOfflineError"),
            new StoreProductViewModel.PassthroughLocalizedTextProvider(Strings.OnlineVoiceProviderOfflineErrorDescription),
            "GenericOK",
            null,
            obj =>
            {
                _dialogPresenter.CloseDialog(alertDialogViewModel);
                if (ReferenceEquals(_alertDialogViewModel, alertDialogViewModel))
                {
                    _alertDialogViewModel = null;
                }
            },
            null);

        _dialogPresenter.ShowDialog(new StandardDialogInfo(_alertDialogViewModel));
    }
}
