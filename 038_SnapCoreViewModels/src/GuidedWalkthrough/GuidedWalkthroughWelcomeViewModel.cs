using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.GuidedWalkthrough;

/// <summary>
/// Welcome page of guided walkthrough, inherits from GuidedWalkthroughPageViewModel
/// </summary>
public class GuidedWalkthroughWelcomeViewModel : GuidedWalkthroughPageViewModel
{
    #region Members

    private readonly IDialogPresenter _dialogPresenter;
    private AlertDialogViewModel _alertDialogViewModel;
    #endregion

    #region Constructors/Destructor

    /// <summary>
    /// Initializes a new instance of the <see cref="GuidedWalkthroughWelcomeViewModel" /> class.
    /// </summary>
    /// <param name="guidedWalkthroughViewModel">The parent viewmodel of this page.</param>
    public GuidedWalkthroughWelcomeViewModel(GuidedWalkthroughViewModel guidedWalkthroughViewModel) : base(guidedWalkthroughViewModel)
    {
        ShowInfo = false;
        _dialogPresenter = CoreIoc.Provider.Resolve<IDialogPresenter>();
        _alertDialogViewModel = new AlertDialogViewModel("SnapTour", "SnapTourDesc", "GenericOK", "NotNowTitle", OnAlertDialogEnded);
        // Localize is sealed here, so this virtual call from the constructor cannot reach an
        // override in a further subclass.
        Localize();
    }
    #endregion

    #region Methods

    public sealed override void Localize()
    {
        base.Localize();
    }

    public override bool IsValid()
    {
        // Welcome page uses a dialog overlay instead
        return true;
    }

    public override void OnNavigatedTo()
    {
        _dialogPresenter.ShowDialog(new StandardDialogInfo(_alertDialogViewModel));
    }

    public override void OnNavigatingFrom()
    {
        // Null means OnAlertDialogEnded has already closed it.
        if (_alertDialogViewModel != null)
        {
            // Dialog has not been touched. Close it.
            _dialogPresenter.CloseDialog(_alertDialogViewModel);
        }
    }

    private void OnAlertDialogEnded(ModalResult modalResult)
    {
        _dialogPresenter.CloseDialog(_alertDialogViewModel);
        // Cleared before running a command, so the navigation that command triggers finds no open
        // dialog in OnNavigatingFrom and does not close it twice.
        _alertDialogViewModel = null;
        // Cancel exits the tour; any other result moves on to the next page.
        if (modalResult == ModalResult.Cancel)
        {
            if (ExitCommand != null && ExitCommand.CanExecute())
            {
                ExitCommand.Execute();
            }
        }
        else
        {
            if (NextCommand != null && NextCommand.CanExecute())
            {
                NextCommand.Execute();
            }
        }
    }

    #endregion
}
