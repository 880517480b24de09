using System.Collections.Generic;
using MvvmCross.Commands;
using Snap.Core.DataModel;
using Snap.Core.Locale;

namespace Snap.Core.ViewModels.Common;

public abstract class RandomAccessWizardViewModelBase : WizardViewModelBase
{
    private bool _saveEnabled;

    private string _saveLabel;

    protected RandomAccessWizardViewModelBase(IPageSetEditor editor, System.Action<ModalResult> resultAction) : base(
        editor, resultAction)
    {
    }

    /// <summary>
    /// The text of the label displayed on the Save button. e.g., Save and Close
    /// </summary>
    public string SaveLabel
    {
        get => _saveLabel;
        private set
        {
            if (string.Equals(_saveLabel, value, System.StringComparison.Ordinal))
            {
                return;
            }
            _saveLabel = value;
            RaisePropertyChanged(nameof(SaveLabel));
        }
    }

    /// <summary>
    /// Closes the wizard with an Ok result while SaveEnabled is set.
    /// </summary>
    public IMvxCommand SaveCommand => _commands.Get(() => Close(ModalResult.Ok), () => SaveEnabled);

    /// <summary>
    /// Indicates if the controller for this view model thinks the current page has a
    /// valid controller.  This will enable the save command.
    /// </summary>
    public bool SaveEnabled
    {
        get => _saveEnabled;
        set
        {
            if (_saveEnabled == value)
            {
                return;
            }
            _saveEnabled = value;
            // Notifying SaveCommand and raising CanExecuteChanged both refresh views that re-read
            // the command and views that listen for CanExecuteChanged.
            RaisePropertyChanged(nameof(SaveCommand));
            RaisePropertyChanged(nameof(SaveEnabled));
            SaveCommand.RaiseCanExecuteChanged();
        }
    }

    public override void Localize()
    {
        base.Localize();
        // The setter is private, so SaveLabel stays unset until Localize runs.
        SaveLabel = Strings.GenericSave;
    }

    /// <summary>
    /// Replaces any existing navigation stack. OnPageChanged then brings wizard state in line with
    /// the first page; onPageDisposed may be null.
    /// </summary>
    protected void Initialize(IEnumerable<WizardPageViewModelBase> initialPages, 
        System.Action<WizardPageViewModelBase> onPageDisposed = null)
    {
        _navigationStack = new WizardNavigationStackViewModel(initialPages, onPageDisposed);
        OnPageChanged();
    }
}
