/*
 * Backs the passcode page of system settings, where six toggles choose which areas need a passcode
 * and a master switch turns the passcode on or off. A binding context pairs the master switch and
 * each toggle with a flag of IGlobalSettings. The setters write those flags back and call Save
 * themselves. Turning the master switch on, either directly or from a toggle through
 * TryEnablePasscode, opens a PasscodeViewModel in generation mode. OnPasscodeModalEnded then runs
 * a stored callback with the outcome and, on Cancel outside a passcode change, turns the switch
 * off again. The flags _suppressPasscodeChange, _suppressTryEnablePasscode and _changing steer
 * these reentrant setter calls.
 */
using System;
using System.Linq.Expressions;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Editor.SystemSettings;

/// <summary>
/// The system settings passcode view model.
/// </summary>
public class SystemSettingsPasscodeViewModel : SnapViewModelBase, ILocalizable, IDisposable
{
    /// <summary>
    /// Shared by every instance and built once in the static constructor; it pairs
    /// IsPasscodeEnabled and the six UsePasscodeFor properties with the matching IGlobalSettings
    /// flags.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<SystemSettingsPasscodeViewModel, IGlobalSettings>
        SettingsBindingDescription;

    /// <summary>
    /// The command dictionary.
    /// </summary>
    private readonly CommandDictionary _commands;

    /// <summary>
    /// Shows and closes the PasscodeViewModel dialog opened by IsPasscodeEnabled and by
    /// ChangePasscodeCommand.
    /// </summary>
    private readonly IDialogPresenter _dialogPresenter;

    /// <summary>
    /// Resolved in the field initializer, so it is already set when the constructor builds the
    /// binding context; the setters write these settings and call Save on it directly.
    /// </summary>
    private readonly IGlobalSettings _globalSettings = CoreIoc.Provider.Resolve<IGlobalSettings>();
    private readonly string             _parentTitleKey;

    /// <summary>
    /// Indicates whether changing passcode.
    /// </summary>
    private bool _changing;

    /// <summary>
    /// Backing field of the master switch; TryEnablePasscode and the can-execute check of
    /// ChangePasscodeCommand both read it through IsPasscodeEnabled.
    /// </summary>
    private bool _isPasscodeEnabled;
    /// <summary>
    /// The passcode dialog currently shown; assigned when a dialog opens, then closed and cleared
    /// in OnPasscodeModalEnded.
    /// </summary>
    private ModalViewModel? _modalEditorViewModel;
    /// <summary>
    /// One-shot callback that OnPasscodeModalEnded runs with true for ModalResult.Ok; it is cleared
    /// after each dialog so it never runs twice.
    /// </summary>
    private Action<bool>? _passcodeModalEndedAction;
    /// <summary>
    /// Nulled by Dispose, so a second Dispose call skips it.
    /// </summary>
    private SimpleOneWayBindingContext<SystemSettingsPasscodeViewModel, IGlobalSettings>? _settingsBindingContext;

    /// <summary>
    /// A value indicating whether suppressing passcode changed.
    /// </summary>
    private bool _suppressPasscodeChange;

    /// <summary>
    /// While set, a toggle switched on writes its settings flag at once instead of going through
    /// TryEnablePasscode; IsPasscodeEnabled sets it around switching all six on, so that no toggle
    /// starts its own dialog.
    /// </summary>
    private bool _suppressTryEnablePasscode;
    /// <summary>
    /// Toggle fields, each mirrored by a flag in IGlobalSettings; UpdatePasscodeOption and
    /// IsPasscodeEnabled read all six through their properties to tell whether any area is still
    /// selected.
    /// </summary>
    private bool _usePasscodeForDataTracking;
    private bool _usePasscodeForEditing;
    private bool _usePasscodeForLightbulb;
    private bool _usePasscodeForSearch;
    private bool _usePasscodeForSync;
    private bool _usePasscodeForTopBarNavigation;

    /// <summary>
    /// Display text, written only by Localize.
    /// </summary>
    private string? _parentTitle;
    private string? _title;
    private string? _passcodeOptionTitleLabel;
    private string? _passcodeForEditingLabel;
    private string? _passcodeForSyncLabel;
    private string? _passcodeForDataTrackingLabel;
    private string? _passcodeForSearchLabel;
    private string? _passcodeForLightbulbLabel;
    private string? _passcodeForTopBarNavigationLabel;
    private string? _changeLabel;

    /// <summary>
    /// Initializes a new instance of the <see cref="SystemSettingsPasscodeViewModel" /> class.
    /// </summary>
    /// <param name="parentTitleKey">The parent title translation key.</param>
    public SystemSettingsPasscodeViewModel(string parentTitleKey)
    {
        _commands = new();
        _dialogPresenter = CoreIoc.Provider.Resolve<IDialogPresenter>();

        _parentTitleKey       = parentTitleKey;
        // The flag is held only while the binding context is created. Any value the context pushes
        // into IsPasscodeEnabled during construction then sets the field and raises notifications,
        // but it neither opens the passcode dialog nor clears the saved passcode.
        _suppressPasscodeChange = true;
        _settingsBindingContext = new(this, _globalSettings, SettingsBindingDescription, updateImmediately: true);
        _suppressPasscodeChange = false;
        IResourceService resourceService = CoreIoc.Provider.Resolve<IResourceService>();
        // Image for the change control, loaded once from the resource service.
        EditImage = resourceService.GetImage("edit.emf");

        // Fills every title and label for the current language; Localize can be called again later
        // to refresh them.
        Localize();
    }

    /// <summary>
    ///     Gets or sets the title of the parent page.
    /// </summary>
    public string? ParentTitle
    {
        get => _parentTitle;
        set
        {
            // The comparison is ordinal, so a value differing only in case counts as a change and
            // raises PropertyChanged, while an equal value raises nothing; the label setters below
            // follow the same rule.
            if (string.Equals(_parentTitle, value, StringComparison.Ordinal))
            {
                return;
            }

            _parentTitle = value;
            RaisePropertyChanged(nameof(ParentTitle));
        }
    }

    /// <summary>
    ///     Gets or sets the title.
    /// </summary>
    public string? Title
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

    /// <summary>
    ///     Gets or sets PasscodeOptionTitleLabel.
    /// </summary>
    public string? PasscodeOptionTitleLabel
    {
        get => _passcodeOptionTitleLabel;
        // The setter is private because only Localize assigns these labels.
        private set
        {
            if (string.Equals(_passcodeOptionTitleLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _passcodeOptionTitleLabel = value;
            RaisePropertyChanged(nameof(PasscodeOptionTitleLabel));
        }
    }

    /// <summary>
    ///     Gets or sets PasscodeForEditingLabel.
    /// </summary>
    public string? PasscodeForEditingLabel
    {
        get => _passcodeForEditingLabel;
        private set
        {
            if (string.Equals(_passcodeForEditingLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _passcodeForEditingLabel = value;
            RaisePropertyChanged(nameof(PasscodeForEditingLabel));
        }
    }

    /// <summary>
    ///     Gets or sets PasscodeForSyncLabel.
    /// </summary>
    public string? PasscodeForSyncLabel
    {
        get => _passcodeForSyncLabel;
        private set
        {
            if (string.Equals(_passcodeForSyncLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _passcodeForSyncLabel = value;
            RaisePropertyChanged(nameof(PasscodeForSyncLabel));
        }
    }

    /// <summary>
    ///     Gets or sets PasscodeForDataTrackingLabel.
    /// </summary>
    public string? PasscodeForDataTrackingLabel
    {
        get => _passcodeForDataTrackingLabel;
        private set
        {
            if (string.Equals(_passcodeForDataTrackingLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _passcodeForDataTrackingLabel = value;
            RaisePropertyChanged(nameof(PasscodeForDataTrackingLabel));
        }
    }

    /// <summary>
    ///     Gets or sets PasscodeForSearchLabel.
    /// </summary>
    public string? PasscodeForSearchLabel
    {
        get => _passcodeForSearchLabel;
        private set
        {
            if (string.Equals(_passcodeForSearchLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _passcodeForSearchLabel = value;
            RaisePropertyChanged(nameof(PasscodeForSearchLabel));
        }
    }

    /// <summary>
    ///     Gets or sets PasscodeForLightbulbLabel.
    /// </summary>
    public string? PasscodeForLightbulbLabel
    {
        get => _passcodeForLightbulbLabel;
        private set
        {
            if (string.Equals(_passcodeForLightbulbLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _passcodeForLightbulbLabel = value;
            RaisePropertyChanged(nameof(PasscodeForLightbulbLabel));
        }
    }

    /// <summary>
    ///     Gets or sets PasscodeForTopBarNavigationLabel.
    /// </summary>
    public string? PasscodeForTopBarNavigationLabel
    {
        get => _passcodeForTopBarNavigationLabel;
        private set
        {
            if (string.Equals(_passcodeForTopBarNavigationLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _passcodeForTopBarNavigationLabel = value;
            RaisePropertyChanged(nameof(PasscodeForTopBarNavigationLabel));
        }
    }

    /// <summary>
    ///     Gets or sets ChangeLabel.
    /// </summary>
    public string? ChangeLabel
    {
        get => _changeLabel;
        private set
        {
            if (string.Equals(_changeLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _changeLabel = value;
            RaisePropertyChanged(nameof(ChangeLabel));
        }
    }

    /// <summary>
    ///     Gets EditImage (it cannot be set).
    /// </summary>
    public IBritezaImage EditImage { get; }


    /// <summary>
    /// Gets or sets a value indicating whether the IsPasscodeEnabled is on.
    /// </summary>
    public bool IsPasscodeEnabled
    {
        get => _isPasscodeEnabled;
        set
        {
            // The equality guard also absorbs reentrant assignments of the current value, for
            // example when OnPasscodeModalEnded sets false after a toggle callback has already
            // switched the passcode off.
            if (_isPasscodeEnabled == value)
            {
                return;
            }

            _isPasscodeEnabled = value;
            // The command's can-execute reads IsPasscodeEnabled, so each change raises both the
            // command's property notification and CanExecuteChanged.
            RaisePropertyChanged(nameof(ChangePasscodeCommand));
            RaisePropertyChanged(nameof(IsPasscodeEnabled));

            ChangePasscodeCommand.RaiseCanExecuteChanged();

            // Everything below has side effects (a dialog, or a reset of the settings), so it is
            // skipped while the constructor sets up the binding.
            if (_suppressPasscodeChange)
            {
                return;
            }

            if (_isPasscodeEnabled)
            {
                // Switching on with no area selected selects all six. When at least one area is
                // already selected, as when a toggle called TryEnablePasscode, that selection and
                // the callback stored by TryEnablePasscode are kept.
                if (!UsePasscodeForEditing && !UsePasscodeForSync
                                           && !UsePasscodeForSearch
                                           && !UsePasscodeForDataTracking
                                           && !UsePasscodeForLightbulb
                                           && !UsePasscodeForTopBarNavigation)
                {
                    // With suppression on, each setter writes its IGlobalSettings flag without
                    // calling Save or TryEnablePasscode.
                    _suppressTryEnablePasscode = true;
                    UsePasscodeForEditing = true;
                    UsePasscodeForSync = true;
                    UsePasscodeForDataTracking = true;
                    UsePasscodeForSearch = true;
                    UsePasscodeForLightbulb = true;
                    UsePasscodeForTopBarNavigation = true;
                    _suppressTryEnablePasscode = false;

                    // If the dialog ends without Ok, all six toggles are switched back off. Each
                    // of those setters finds its settings flag on and calls UpdatePasscodeOption,
                    // and clearing the last one sets IsPasscodeEnabled to false.
                    _passcodeModalEndedAction = success =>
                    {
                        if (!success)
                        {
                            UsePasscodeForEditing = false;
                            UsePasscodeForSync = false;
                            UsePasscodeForDataTracking = false;
                            UsePasscodeForSearch = false;
                            UsePasscodeForLightbulb = false;
                            UsePasscodeForTopBarNavigation = false;
                        }
                    };
                }

                // Generation mode is used both here and by ChangePasscodeCommand;
                // OnPasscodeModalEnded receives the result.
                _modalEditorViewModel = new PasscodeViewModel(OnPasscodeModalEnded, PasscodeMode.Generation);
                _dialogPresenter.ShowDialog(new StandardDialogInfo(_modalEditorViewModel));
            }
            else if (_globalSettings.PasscodeEnabled)
            {
                // Settings are touched only when they still mark the passcode enabled. The
                // passcode is then reset to 0, every area flag is cleared and everything is
                // written in a single Save; the view-model toggles themselves are not changed
                // here.
                _globalSettings.Passcode = 0;
                _globalSettings.PasscodeEnabled = false;

                _globalSettings.PasscodeForEditing = false;
                _globalSettings.PasscodeForSync = false;
                _globalSettings.PasscodeForDataTracking = false;
                _globalSettings.PasscodeForSearch = false;
                _globalSettings.PasscodeForLightbulb = false;
                _globalSettings.PasscodeForTopBarNavigation = false;
                _globalSettings.Save();
            }
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the UsePasscodeForEditing is on.
    /// </summary>
    public bool UsePasscodeForEditing
    {
        get => _usePasscodeForEditing;
        set
        {
            if (_usePasscodeForEditing == value)
            {
                return;
            }

            // The field is set before TryEnablePasscode runs, so IsPasscodeEnabled sees one area
            // selected and keeps the callback stored below instead of selecting all six.
            _usePasscodeForEditing = value;
            RaisePropertyChanged(nameof(UsePasscodeForEditing));

            if (_usePasscodeForEditing)
            {
                // This flag is set only while IsPasscodeEnabled selects all areas; in that case
                // the settings flag is written directly, without Save.
                if (_suppressTryEnablePasscode)
                {
                    _globalSettings.PasscodeForEditing = true;
                }
                else
                {
                    // The callback runs at once when the passcode is already on, and otherwise
                    // after the generation dialog closes. Example: with the passcode off,
                    // switching this on opens the dialog. Ok then sets and saves
                    // PasscodeForEditing, while Cancel switches the toggle back off and
                    // OnPasscodeModalEnded turns the master switch off.
                    TryEnablePasscode(success =>
                    {
                        if (success)
                        {
                            _globalSettings.PasscodeForEditing = true;
                            _globalSettings.Save();
                        }
                        else
                        {
                            // During a passcode change the toggle keeps its current value;
                            // otherwise it is switched back off.
                            if (_changing)
                            {
                                UsePasscodeForEditing = _usePasscodeForEditing;
                            }
                            else
                            {
                                UsePasscodeForEditing = false;
                            }
                        }
                    });
                }
            }
            else if (_globalSettings.PasscodeForEditing)
            {
                // This runs only while the stored flag is still on. Clearing it may leave no area
                // selected, in which case UpdatePasscodeOption turns the whole passcode off.
                UpdatePasscodeOption(() => { _globalSettings.PasscodeForEditing = false; });
            }
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the UsePasscodeForSync is on.
    /// </summary>
    public bool UsePasscodeForSync
    {
        get => _usePasscodeForSync;
        set
        {
            if (_usePasscodeForSync == value)
            {
                return;
            }

            // Same flow as UsePasscodeForEditing, applied to the PasscodeForSync flag.
            _usePasscodeForSync = value;
            RaisePropertyChanged(nameof(UsePasscodeForSync));

            if (_usePasscodeForSync)
            {
                if (_suppressTryEnablePasscode)
                {
                    _globalSettings.PasscodeForSync = true;
                }
                else
                {
                    TryEnablePasscode(success =>
                    {
                        if (success)
                        {
                            _globalSettings.PasscodeForSync = true;
                            _globalSettings.Save();
                        }
                        else
                        {
                            if (_changing)
                            {
                                UsePasscodeForSync = _usePasscodeForSync;
                            }
                            else
                            {
                                UsePasscodeForSync = false;
                            }
                        }
                    });
                }
            }
            else if (_globalSettings.PasscodeForSync)
            {
                UpdatePasscodeOption(() => { _globalSettings.PasscodeForSync = false; });
            }
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the UsePasscodeForDataTracking is on.
    /// </summary>
    public bool UsePasscodeForDataTracking
    {
        get => _usePasscodeForDataTracking;
        set
        {
            if (_usePasscodeForDataTracking == value)
            {
                return;
            }

            // Same flow as UsePasscodeForEditing, applied to the PasscodeForDataTracking flag.
            _usePasscodeForDataTracking = value;
            RaisePropertyChanged(nameof(UsePasscodeForDataTracking));

            if (_usePasscodeForDataTracking)
            {
                if (_suppressTryEnablePasscode)
                {
                    _globalSettings.PasscodeForDataTracking = true;
                }
                else
                {
                    TryEnablePasscode(success =>
                    {
                        if (success)
                        {
                            _globalSettings.PasscodeForDataTracking = true;
                            _globalSettings.Save();
                        }
                        else
                        {
                            if (_changing)
                            {
                                UsePasscodeForDataTracking = _usePasscodeForDataTracking;
                            }
                            else
                            {
                                UsePasscodeForDataTracking = false;
                            }
                        }
                    });
                }
            }
            else if (_globalSettings.PasscodeForDataTracking)
            {
                UpdatePasscodeOption(() => { _globalSettings.PasscodeForDataTracking = false; });
            }
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the UsePasscodeForSearch is on.
    /// </summary>
    public bool UsePasscodeForSearch
    {
        get => _usePasscodeForSearch;
        set
        {
            if (_usePasscodeForSearch == value)
            {
                return;
            }

            // Same flow as UsePasscodeForEditing, applied to the PasscodeForSearch flag.
            _usePasscodeForSearch = value;
            RaisePropertyChanged(nameof(UsePasscodeForSearch));

            if (_usePasscodeForSearch)
            {
                if (_suppressTryEnablePasscode)
                {
                    _globalSettings.PasscodeForSearch = true;
                }
                else
                {
                    TryEnablePasscode(success =>
                    {
                        if (success)
                        {
                            _globalSettings.PasscodeForSearch = true;
                            _globalSettings.Save();
                        }
                        else
                        {
                            if (_changing)
                            {
                                UsePasscodeForSearch = _usePasscodeForSearch;
                            }
                            else
                            {
                                UsePasscodeForSearch = false;
                            }
                        }
                    });
                }
            }
            else if (_globalSettings.PasscodeForSearch)
            {
                UpdatePasscodeOption(() => { _globalSettings.PasscodeForSearch = false; });
            }
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the UsePasscodeForLightbulb is on.
    /// </summary>
    public bool UsePasscodeForLightbulb
    {
        get => _usePasscodeForLightbulb;
        set
        {
            if (_usePasscodeForLightbulb == value)
            {
                return;
            }

            // Same flow as UsePasscodeForEditing, applied to the PasscodeForLightbulb flag.
            _usePasscodeForLightbulb = value;
            RaisePropertyChanged(nameof(UsePasscodeForLightbulb));

            if (_usePasscodeForLightbulb)
            {
                if (_suppressTryEnablePasscode)
                {
                    _globalSettings.PasscodeForLightbulb = true;
                }
                else
                {
                    TryEnablePasscode(success =>
                    {
                        if (success)
                        {
                            _globalSettings.PasscodeForLightbulb = true;
                            _globalSettings.Save();
                        }
                        else
                        {
                            if (_changing)
                            {
                                UsePasscodeForLightbulb = _usePasscodeForLightbulb;
                            }
                            else
                            {
                                UsePasscodeForLightbulb = false;
                            }
                        }
                    });
                }
            }
            else if (_globalSettings.PasscodeForLightbulb)
            {
                UpdatePasscodeOption(() => { _globalSettings.PasscodeForLightbulb = false; });
            }
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the UsePasscodeForTopBarNavigation is on.
    /// </summary>
    public bool UsePasscodeForTopBarNavigation
    {
        get => _usePasscodeForTopBarNavigation;
        set
        {
            if (_usePasscodeForTopBarNavigation == value)
            {
                return;
            }

            // Same flow as UsePasscodeForEditing, applied to the PasscodeForTopBarNavigation flag.
            _usePasscodeForTopBarNavigation = value;
            RaisePropertyChanged(nameof(UsePasscodeForTopBarNavigation));

            if (_usePasscodeForTopBarNavigation)
            {
                if (_suppressTryEnablePasscode)
                {
                    _globalSettings.PasscodeForTopBarNavigation = true;
                }
                else
                {
                    TryEnablePasscode(success =>
                    {
                        if (success)
                        {
                            _globalSettings.PasscodeForTopBarNavigation = true;
                            _globalSettings.Save();
                        }
                        else
                        {
                            if (_changing)
                            {
                                UsePasscodeForTopBarNavigation = _usePasscodeForTopBarNavigation;
                            }
                            else
                            {
                                UsePasscodeForTopBarNavigation = false;
                            }
                        }
                    });
                }
            }
            else if (_globalSettings.PasscodeForTopBarNavigation)
            {
                UpdatePasscodeOption(() => { _globalSettings.PasscodeForTopBarNavigation = false; });
            }
        }
    }

    /// <summary>
    /// Gets the ChangePasscode Command.
    /// </summary>
    /// <value>
    /// The change passcode command.
    /// </value>
    public IMvxCommand ChangePasscodeCommand =>
        _commands.Get(() =>
            {
                // Marks a change in progress, so that when this dialog is cancelled
                // OnPasscodeModalEnded keeps the passcode enabled and only resets the flag.
                _changing = true;
                _modalEditorViewModel = new PasscodeViewModel(OnPasscodeModalEnded, PasscodeMode.Generation);
                _dialogPresenter.ShowDialog(new StandardDialogInfo(_modalEditorViewModel));
            },
            () => IsPasscodeEnabled, nameof(ChangePasscodeCommand));

    #region IDisposable

    /// <summary>
    /// Disposes.
    /// </summary>
    public void Dispose()
    {
        // Releases the binding context; nulling it means a repeated Dispose call skips it.
        _settingsBindingContext?.Dispose();
        _settingsBindingContext = null;
        GC.SuppressFinalize(this);
    }

    #endregion

    /// <inheritdoc />
    public void Localize()
    {
        // The parent title is looked up from the key given to the constructor; every other text
        // comes from Strings.
        ParentTitle = _parentTitleKey.Localize();
        Title = Strings.PasscodeTitle;
        PasscodeOptionTitleLabel = Strings.PasscodeOption;
        // Area labels get four leading spaces so they read as indented under
        // PasscodeOptionTitleLabel.
        PasscodeForEditingLabel = "    " + Strings.PasscodeForEditing;
        PasscodeForSyncLabel = "    " + Strings.PasscodeForSync;
        PasscodeForDataTrackingLabel = "    " + Strings.PasscodeForDataTracking;
        PasscodeForSearchLabel = "    " + Strings.PasscodeForSearch;
        PasscodeForLightbulbLabel = "    " + Strings.PasscodeForLighbulb;
        PasscodeForTopBarNavigationLabel = "    " + Strings.PasscodeForTopBarNavigation;
        ChangeLabel = Strings.ChangeTitle;
    }

    private void OnPasscodeModalEnded(ModalResult modalResult)
    {
        // The stored callback runs first, with true only for ModalResult.Ok, and is cleared before
        // any later step can start a new dialog.
        _passcodeModalEndedAction?.Invoke(modalResult == ModalResult.Ok);
        _passcodeModalEndedAction = null;
        // Closes the dialog that IsPasscodeEnabled or ChangePasscodeCommand opened, since this
        // method is the callback passed to that dialog.
        _dialogPresenter.CloseDialog(_modalEditorViewModel!);
        _modalEditorViewModel = null;
        // Ok or any other non-Cancel result, and any result during a change, keeps the passcode
        // state and just ends the change. Only a Cancel outside a change turns IsPasscodeEnabled
        // off, which also clears the saved passcode if settings already had it enabled.
        if (modalResult != ModalResult.Cancel || _changing)
        {
            _changing = false;
            return;
        }

        IsPasscodeEnabled = false;
    }

    private void TryEnablePasscode(Action<bool> finishedAction)
    {
        // The callback is stored before IsPasscodeEnabled is set, because that setter opens the
        // dialog whose end invokes it.
        _passcodeModalEndedAction = finishedAction;
        // When the passcode is already enabled no dialog is needed, so the stored callback is
        // dropped and run at once with success.
        if (IsPasscodeEnabled)
        {
            _passcodeModalEndedAction = null;
            finishedAction(true);
        }
        else
        {
            IsPasscodeEnabled = true;
        }
    }

    private void UpdatePasscodeOption(Action? updater)
    {
        // The updater clears one settings flag; the caller has already switched the matching
        // toggle field off.
        updater?.Invoke();

        // With no area left, the whole passcode is switched off, and that setter resets and saves
        // the settings when they mark the passcode enabled; otherwise only this flag change is
        // saved here.
        if (!UsePasscodeForEditing && !UsePasscodeForSync
                                   && !UsePasscodeForSearch
                                   && !UsePasscodeForDataTracking
                                   && !UsePasscodeForLightbulb
                                   && !UsePasscodeForTopBarNavigation)
        {
            IsPasscodeEnabled = false;
            return;
        }

        _globalSettings.Save();
    }

    static SystemSettingsPasscodeViewModel()
    {
        // Runs before the first instance is created, so the instance constructor can rely on
        // SettingsBindingDescription being complete.
        SimpleOneWayBindingDescription<SystemSettingsPasscodeViewModel, IGlobalSettings> settingsBindingDescription = new();
        settingsBindingDescription.Add(vm => vm.IsPasscodeEnabled, m => m.PasscodeEnabled);
        settingsBindingDescription.Add(vm => vm.UsePasscodeForEditing, m => m.PasscodeForEditing);
        settingsBindingDescription.Add(vm => vm.UsePasscodeForSync, m => m.PasscodeForSync);
        settingsBindingDescription.Add(vm => vm.UsePasscodeForDataTracking, m => m.PasscodeForDataTracking);
        settingsBindingDescription.Add(vm => vm.UsePasscodeForSearch, m => m.PasscodeForSearch);
        settingsBindingDescription.Add(vm => vm.UsePasscodeForLightbulb, m => m.PasscodeForLightbulb);
        settingsBindingDescription.Add(vm => vm.UsePasscodeForTopBarNavigation, m => m.PasscodeForTopBarNavigation);

        SettingsBindingDescription = settingsBindingDescription;
    }
}
