/*
 * A modal dialog that shows a registered activation key with localized title, description and done
 * labels. The constructor calls Localize, which fills the labels. The done command closes the
 * dialog with a Cancel result and is enabled only while Processing is false.
 */
using System;
using MvvmCross.Commands;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;
using Snap.Core.ProductManagement.Snap;

namespace Snap.Core.ViewModels.Content;

public class RegisteredActivationKeyDialogViewModel : ModalViewModel, ILocalizable
{
    public RegisteredActivationKeyDialogViewModel(Action<ModalResult> resultAction, string activationKey)
        : base(resultAction)
    {
        ActivationKey = activationKey;
        // Called here so the labels are filled as soon as the dialog exists, not only when
        // localization is refreshed later.
        Localize();
    }

    public string ActivationKey { get; }

    private string _titleLabel;

    public string TitleLabel
    {
        get => _titleLabel;
        private set
        {
            if (string.Equals(_titleLabel, value))
            {
                return;
            }

            _titleLabel = value;
            RaisePropertyChanged(() => TitleLabel);
        }
    }

    private string _descriptionLabel;

    public string DescriptionLabel
    {
        get => _descriptionLabel;
        private set
        {
            if (string.Equals(_descriptionLabel, value))
            {
                return;
            }

            _descriptionLabel = value;
            RaisePropertyChanged(() => DescriptionLabel);
        }
    }

    private string _doneLabel;

    public string DoneLabel
    {
        get => _doneLabel;
        private set
        {
            if (string.Equals(_doneLabel, value))
            {
                return;
            }

            _doneLabel = value;
            RaisePropertyChanged(() => DoneLabel);
        }
    }

    /// <summary>
    /// Done always closes with ModalResult.Cancel, and its can-execute check reads Processing.
    /// </summary>
    public IMvxCommand DoneCommand => Commands.Get(() => Close(ModalResult.Cancel), () => !Processing, nameof(DoneCommand));

    private bool _processing;

    private bool Processing
    {
        get => _processing;
        set
        {
            if (_processing == value)
            {
                return;
            }

            _processing = value;
            // Raising both the property and CanExecuteChanged lets bound controls re-evaluate
            // whether Done is enabled.
            RaisePropertyChanged(() => DoneCommand);
            RaisePropertyChanged(() => Processing);
            DoneCommand.RaiseCanExecuteChanged();
        }
    }

    public void Localize()
    {
        TitleLabel = Strings.ActivationKey;
        DescriptionLabel = Strings.ActivationKeyDescription;
        DoneLabel = Strings.GenericDone;
    }
}
