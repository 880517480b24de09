/*
 * Backs a settings page that lets the user clear the word predictions learned for the user of the
 * edited page set. The constructor stores the editor, resolves the dialog presenter from the
 * container, wires the reset command and fills the display strings through Localize. Running the
 * command builds a confirmation alert and shows it. The alert's callback resets the predictions
 * only on an Ok result, then closes the dialog. The alert view model is kept in a field between
 * showing and closing, so that the same instance can be handed to CloseDialog.
 */
using System;
using MvvmCross.Commands;
using Snap.Core.DataModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Editor.UserSettings;

public class UserSettingsResetPredictionsViewModel : SnapViewModelBase
{
    private readonly IDialogPresenter _dialogPresenter;
    private readonly string           _parentTitleKey;

    /// <summary>
    /// Set by ShowResetConfirmation and cleared in OnClearConfirmationEnded, so it is null whenever
    /// no confirmation is open.
    /// </summary>
    private AlertDialogViewModel _confirmResetWordPredictorDialogViewModel;
    private IPageSetEditor       _editor;
    private string _parentTitle;
    private string _title;
    private string _descriptionLabel;

    private string _resetButtonLabel;

    public UserSettingsResetPredictionsViewModel(IPageSetEditor editor,
                                                 string parentTitleKey)
    {
        Editor = editor;

        _dialogPresenter = CoreIoc.Provider.Resolve<IDialogPresenter>();
        _parentTitleKey  = parentTitleKey;

        ResetWordPredictorCommand = new MvxCommand(ShowResetConfirmation);
        
        Localize();
    }

    /// <summary>
    /// Null when there is no editor or the editor has no page set.
    /// </summary>
    public IUser CurrentUser => Editor?.PageSet?.User;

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
            // CurrentUser is derived from Editor, so bindings to it are told to refresh whenever
            // the editor changes.
            RaisePropertyChanged(nameof(CurrentUser));
            RaisePropertyChanged(nameof(Editor));
        }
    }

    public IMvxCommand ResetWordPredictorCommand { get; }

    public string ParentTitle
    {
        get => _parentTitle;
        set
        {
            if (string.Equals(_parentTitle, value, StringComparison.Ordinal))
            {
                return;
            }

            _parentTitle = value;
            RaisePropertyChanged(nameof(ParentTitle));
        }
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

    public string DescriptionLabel
    {
        get => _descriptionLabel;
        private set
        {
            if (string.Equals(_descriptionLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _descriptionLabel = value;
            RaisePropertyChanged(nameof(DescriptionLabel));
        }
    }

    public string ResetButtonLabel
    {
        get => _resetButtonLabel;
        private set
        {
            if (string.Equals(_resetButtonLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _resetButtonLabel = value;
            RaisePropertyChanged(nameof(ResetButtonLabel));
        }
    }

    /// <summary>
    /// Can be called again to refresh the labels. The parent title is resolved from its stored key
    /// on each call, and each setter skips notification when the text is unchanged.
    /// </summary>
    public void Localize()
    {
        ParentTitle      = _parentTitleKey.Localize();
        Title            = Strings.ResetPredictorButtonsTitle;
        DescriptionLabel = Strings.ResetPredictorsDescriptionLabel;
        ResetButtonLabel = Strings.Reset;
    }

    private void ShowResetConfirmation()
    {
        // The alert takes resource key names rather than localized text, so nameof supplies the
        // keys and the cancel key is passed as a literal.
        _confirmResetWordPredictorDialogViewModel = new AlertDialogViewModel(nameof(Strings.ResetPredictorButtonsTitle),
                                                                             nameof(Strings.ResetPredictionConfirmationLabel),
                                                                             nameof(Strings.Reset),
                                                                             "GenericCancel",
                                                                             result =>
                                                                             {
                                                                                 OnClearConfirmationEnded(result);
                                                                             });
    
        _dialogPresenter.ShowDialog(new StandardDialogInfo(_confirmResetWordPredictorDialogViewModel));
    }

    private void OnClearConfirmationEnded(ModalResult modalResult)
    {
        if (modalResult == ModalResult.Ok)
        {
            // CurrentUser is dereferenced without a check, so an editor with a page set and user
            // must be present when Ok is chosen.
            CurrentUser.ResetLearnedPredictions();
        }

        // Runs for every result, not only Ok, so cancelling also closes the dialog and clears the
        // field.
        _dialogPresenter.CloseDialog(_confirmResetWordPredictorDialogViewModel);
        _confirmResetWordPredictorDialogViewModel = null;
    }
}
