/*
 * Presents and edits a user's gaze-selection activation settings: the chosen method (dwell, blink
 * or switch) and its timing and switch values. Each setting property reads through Editor to the
 * page set's user settings and falls back to a UserSettings default when there are none. Each
 * setter writes the settings, saves them and raises change notifications for the value and for any
 * label derived from it. Assigning Editor re-announces every setting and rebuilds a binding
 * context between this view model and the new user's settings. ShowSubEditor opens a child view
 * model that edits one of these properties by name, and Localize refills the display labels and
 * the title.
 */
#nullable enable
using System;
using System.Linq.Expressions;
using MvvmCross.ViewModels;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Briteza.Access.BasicAccess;

namespace Snap.Core.ViewModels.Editor.UserSettings.Access;

/// <summary>
/// VM for managing activation methods when GazeSelection is chosen as mouse
/// emulation mode. Selection can be activated by dwelling (staring
/// at a location), blinking or pressing a switch.
/// </summary>
public class GazeSelectionActivationTypeViewModel : SnapViewModelBase, IParentEditorViewModel, IDisposable
{
    /// <summary>
    /// Shared by all instances, this pairs setting properties of this view model with the
    /// UserSettings properties of the same name; the Editor setter hands it to a new binding
    /// context whenever the user changes.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<
        GazeSelectionActivationTypeViewModel,
        Snap.Core.EntityModel.UserSettings
    > UserSettingsBindingDescription;
    static GazeSelectionActivationTypeViewModel()
    {
        // The seven pairs cover the method and timing settings; GazeSelectionSwitchInput has no
        // entry here and is announced only by its own setter and the Editor setter.
        UserSettingsBindingDescription = new()
        {
            { vm => vm.GazeSelectionActivationMethod, m => m.GazeSelectionActivationMethod },
            { vm => vm.GazeSelectionDwellTime, m => m.GazeSelectionDwellTime },
            { vm => vm.GazeSelectionPreventReselection, m => m.GazeSelectionPreventReselection },
            { vm => vm.GazeSelectionMinBlinkTime, m => m.GazeSelectionMinBlinkTime },
            { vm => vm.GazeSelectionMaxBlinkTime, m => m.GazeSelectionMaxBlinkTime },
            { vm => vm.GazeSelectionSwitchPressDuration, m => m.GazeSelectionSwitchPressDuration },
            { vm => vm.GazeSelectionSwitchRepeatDuration, m => m.GazeSelectionSwitchRepeatDuration },
        };
    }

    /// <summary>
    /// Resolved once from the container in the constructor and used here only to ask whether blink
    /// activation is supported.
    /// </summary>
    private readonly IEyeControlWrapper _eyeTracker;
    /// <summary>
    /// Backing field for Editor; every setting getter reaches the user through it, so it should be
    /// assigned through the property to keep notifications and the binding context in step.
    /// </summary>
    private IPageSetEditor? _editor;
    /// <summary>
    /// Localization key for Title, also passed on to the time sub-editors; a null or empty key
    /// leaves Title unset.
    /// </summary>
    private string? _titleKey;
    private string? _title;
    /// <summary>
    /// Created per user in the Editor setter and disposed when the editor changes or this object is
    /// disposed; it stays null while there is no current user.
    /// </summary>
    private SimpleOneWayBindingContext<GazeSelectionActivationTypeViewModel, Snap.Core.EntityModel.UserSettings>?
        _userSettingsBindingContext;
    private string? _dwellLabel;
    private string? _switchLabel;
    private string? _blinkLabel;
    private string? _dwellTimeLabel;
    private string? _minBlinkTimeLabel;
    private string? _maxBlinkTimeLabel;
    private string? _gazeLookAwayLabel;
    private string? _switchPressDurationLabel;
    private string? _switchRepeatDurationLabel;
    private string? _switchInputLabel;
    private string? _activationOptionsLabel;
    private string? _accessMethodLabel;
    private IMvxViewModel? _subEditorViewModel;

    /// <summary>
    /// The title key is stored before Editor is assigned and Localize runs, because Localize reads
    /// it. A null editor equals the initial null field, so the Editor setter returns early and no
    /// binding context is built.
    /// </summary>
    public GazeSelectionActivationTypeViewModel(IPageSetEditor? editor, string? titleKey)
    {
        _titleKey = titleKey;
        // Resolved before Editor is assigned so the eye tracker is available as soon as any
        // property is read.
        _eyeTracker = CoreIoc.Provider.Resolve<IEyeControlWrapper>();
        Editor = editor;
        Localize();
    }

    /// <summary>
    /// Null whenever the editor, its page set or its user is missing; every setting getter then
    /// returns its default.
    /// </summary>
    public IUser? CurrentUser => Editor?.PageSet?.User;

    public string? Title
    {
        get => _title;
        private set
        {
            // Ordinal comparison skips the notification when the text is unchanged; each label
            // property below follows the same pattern.
            if (string.Equals(_title, value, StringComparison.Ordinal))
            {
                return;
            }

            _title = value;

            RaisePropertyChanged(() => Title);
        }
    }

    /// <summary>
    /// Check if the current eye tracker supports Blink control interface.
    /// </summary>
    public bool IsBlinkActivationMethodAvailable => _eyeTracker.IsBlinkActivationSupported();

    /// <summary>
    /// Property for selecting the gaze activation method.
    /// </summary>
    public GazeSelectionActivationMethod GazeSelectionActivationMethod
    {
        // Without a user or settings the getter reports UserSettings.DefaultActivationMethod.
        get => CurrentUser?.Settings?.GazeSelectionActivationMethod ?? Snap.Core.EntityModel.UserSettings.DefaultActivationMethod;

        set
        {
            // Compares against the getter rather than a stored field, so with no settings,
            // assigning the default value does nothing.
            if (GazeSelectionActivationMethod == value)
            {
                return;
            }

            // When settings are missing the value is not stored, and the getter keeps returning
            // the default.
            if (CurrentUser?.Settings is not null)
            {
                CurrentUser.Settings.GazeSelectionActivationMethod = value;
                // Each distinct change is saved at once, so setting several values in a row saves
                // once per value that differs from the current one.
                CurrentUser.Settings.Save(true);
            }

            // ShowSwitchInputSelection is derived from the method, so it is announced too; for
            // example, changing from Dwell to Switch turns it from false to true.
            RaisePropertyChanged(() => ShowSwitchInputSelection);
            RaisePropertyChanged(() => GazeSelectionActivationMethod);
        }
    }

    /// <summary>
    /// Property for editing the dwell time
    /// </summary>
    public int GazeSelectionDwellTime
    {
        // The value is in milliseconds, as GetTimeString treats it when DwellTimeValueLabel
        // formats it.
        get => CurrentUser?.Settings?.GazeSelectionDwellTime ?? Snap.Core.EntityModel.UserSettings.DefaultDwellTime;

        set
        {
            if (GazeSelectionDwellTime == value)
            {
                return;
            }

            if (CurrentUser?.Settings is not null)
            {
                CurrentUser.Settings.GazeSelectionDwellTime = value;
                CurrentUser.Settings.Save(true);
            }

            // DwellTimeValueLabel formats this value, so it is re-announced or the displayed text
            // would stay stale.
            RaisePropertyChanged(() => DwellTimeValueLabel);
            RaisePropertyChanged(() => GazeSelectionDwellTime);
        }
    }

    /// <summary>
    /// Property for disabling reselection of the same button.
    /// </summary>
    public bool GazeSelectionPreventReselection
    {
        get => CurrentUser?.Settings?.GazeSelectionPreventReselection ?? Snap.Core.EntityModel.UserSettings.DefaultPreventReselection;

        set
        {
            if (GazeSelectionPreventReselection == value)
            {
                return;
            }

            if (CurrentUser?.Settings is not null)
            {
                CurrentUser.Settings.GazeSelectionPreventReselection = value;
                CurrentUser.Settings.Save(true);
            }

            // This flag has no value label, so its setter announces only itself.
            RaisePropertyChanged(() => GazeSelectionPreventReselection);
        }
    }

    /// <summary>
    /// Property for editing the minimum blink duration.
    /// </summary>
    public int GazeSelectionMinBlinkTime
    {
        get => CurrentUser?.Settings?.GazeSelectionMinBlinkTime ?? Snap.Core.EntityModel.UserSettings.DefaultMinBlinkTime;

        set
        {
            if (GazeSelectionMinBlinkTime == value)
            {
                return;
            }

            if (CurrentUser?.Settings is not null)
            {
                CurrentUser.Settings.GazeSelectionMinBlinkTime = value;
                CurrentUser.Settings.Save(true);
            }

            // MinBlinkTimeValueLabel is derived from this value and is re-announced with it.
            RaisePropertyChanged(() => MinBlinkTimeValueLabel);
            RaisePropertyChanged(() => GazeSelectionMinBlinkTime);
        }
    }

    /// <summary>
    /// Property for editing the maximum blink duration.
    /// </summary>
    public int GazeSelectionMaxBlinkTime
    {
        get => CurrentUser?.Settings?.GazeSelectionMaxBlinkTime ?? Snap.Core.EntityModel.UserSettings.DefaultMaxBlinkTime;

        set
        {
            if (GazeSelectionMaxBlinkTime == value)
            {
                return;
            }

            if (CurrentUser?.Settings is not null)
            {
                CurrentUser.Settings.GazeSelectionMaxBlinkTime = value;
                CurrentUser.Settings.Save(true);
            }

            // MaxBlinkTimeValueLabel is derived from this value and is re-announced with it.
            RaisePropertyChanged(() => MaxBlinkTimeValueLabel);
            RaisePropertyChanged(() => GazeSelectionMaxBlinkTime);
        }
    }

    /// <summary>
    /// Property for editing the switch hold duration.
    /// </summary>
    public int GazeSelectionSwitchPressDuration
    {
        get => CurrentUser?.Settings?.GazeSelectionSwitchPressDuration ?? Snap.Core.EntityModel.UserSettings.DefaultSwitchPressDuration;

        set
        {
            if (GazeSelectionSwitchPressDuration == value)
            {
                return;
            }

            if (CurrentUser?.Settings is not null)
            {
                CurrentUser.Settings.GazeSelectionSwitchPressDuration = value;
                CurrentUser.Settings.Save(true);
            }

            // SwitchPressDurationValueLabel is derived from this value and is re-announced with
            // it.
            RaisePropertyChanged(() => SwitchPressDurationValueLabel);
            RaisePropertyChanged(() => GazeSelectionSwitchPressDuration);
        }
    }

    /// <summary>
    /// Property for editing the switch repeat duration.
    /// </summary>
    public int GazeSelectionSwitchRepeatDuration
    {
        get => CurrentUser?.Settings?.GazeSelectionSwitchRepeatDuration ?? Snap.Core.EntityModel.UserSettings.DefaultSwitchRepeatDuration;

        set
        {
            if (GazeSelectionSwitchRepeatDuration == value)
            {
                return;
            }

            if (CurrentUser?.Settings is not null)
            {
                CurrentUser.Settings.GazeSelectionSwitchRepeatDuration = value;
                CurrentUser.Settings.Save(true);
            }

            // SwitchRepeatDurationValueLabel is derived from this value and is re-announced with
            // it.
            RaisePropertyChanged(() => SwitchRepeatDurationValueLabel);
            RaisePropertyChanged(() => GazeSelectionSwitchRepeatDuration);
        }
    }

    /// <summary>
    /// Property for selecting the switch to use for the switch activation method.
    /// </summary>
    public SwitchHotKey GazeSelectionSwitchInput
    {
        // The fallback is DefaultSwitch1Input; the choices offered for this property come from
        // AccessMethodHelper.GetEyeGazeSwitchHotKeys in ShowSubEditor.
        get => CurrentUser?.Settings?.GazeSelectionSwitchInput ?? Snap.Core.EntityModel.UserSettings.DefaultSwitch1Input;

        set
        {
            if (GazeSelectionSwitchInput == value)
            {
                return;
            }

            if (CurrentUser?.Settings is not null)
            {
                CurrentUser.Settings.GazeSelectionSwitchInput = value;
                CurrentUser.Settings.Save(true);
            }

            // No value label depends on the switch, so only the property itself is announced.
            RaisePropertyChanged(() => GazeSelectionSwitchInput);
        }
    }

    /// <summary>
    /// Property for selecting the value to display for the dwell time setting.
    /// </summary>
    public string DwellTimeValueLabel => GetTimeString(GazeSelectionDwellTime);

    /// <summary>
    /// Property for selecting the value to display for the minimum blink duration setting.
    /// </summary>
    public string MinBlinkTimeValueLabel => GetTimeString(GazeSelectionMinBlinkTime);

    /// <summary>
    /// Property for selecting the value to display for the maximum blink duration setting.
    /// </summary>
    public string MaxBlinkTimeValueLabel => GetTimeString(GazeSelectionMaxBlinkTime);

    /// <summary>
    /// Property for selecting the value to display for the switch press duration setting.
    /// </summary>
    public string SwitchPressDurationValueLabel => GetTimeString(GazeSelectionSwitchPressDuration);

    /// <summary>
    /// Property for selecting the value to display for the switch repeat duration setting.
    /// </summary>
    public string SwitchRepeatDurationValueLabel => GetTimeString(GazeSelectionSwitchRepeatDuration);

    /// <summary>
    /// Shows/hides the switch input selection.
    /// </summary>
    public bool ShowSwitchInputSelection =>
        GazeSelectionActivationMethod == GazeSelectionActivationMethod.Switch;

    public string? DwellLabel
    {
        get => _dwellLabel;
        private set
        {
            if (string.Equals(_dwellLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _dwellLabel = value;

            RaisePropertyChanged(() => DwellLabel);
        }
    }

    public string? SwitchLabel
    {
        get => _switchLabel;
        private set
        {
            if (string.Equals(_switchLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _switchLabel = value;

            RaisePropertyChanged(() => SwitchLabel);
        }
    }

    public string? BlinkLabel
    {
        get => _blinkLabel;
        private set
        {
            if (string.Equals(_blinkLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _blinkLabel = value;

            RaisePropertyChanged(() => BlinkLabel);
        }
    }

    public string? DwellTimeLabel
    {
        get => _dwellTimeLabel;
        private set
        {
            if (string.Equals(_dwellTimeLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _dwellTimeLabel = value;

            RaisePropertyChanged(() => DwellTimeLabel);
        }
    }

    public string? MinBlinkTimeLabel
    {
        get => _minBlinkTimeLabel;
        private set
        {
            if (string.Equals(_minBlinkTimeLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _minBlinkTimeLabel = value;

            RaisePropertyChanged(() => MinBlinkTimeLabel);
        }
    }

    public string? MaxBlinkTimeLabel
    {
        get => _maxBlinkTimeLabel;
        private set
        {
            if (string.Equals(_maxBlinkTimeLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _maxBlinkTimeLabel = value;

            RaisePropertyChanged(() => MaxBlinkTimeLabel);
        }
    }

    public string? GazeLookAwayLabel
    {
        get => _gazeLookAwayLabel;
        private set
        {
            if (string.Equals(_gazeLookAwayLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _gazeLookAwayLabel = value;

            RaisePropertyChanged(() => GazeLookAwayLabel);
        }
    }

    public string? SwitchPressDurationLabel
    {
        get => _switchPressDurationLabel;
        private set
        {
            if (string.Equals(_switchPressDurationLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _switchPressDurationLabel = value;

            RaisePropertyChanged(() => SwitchPressDurationLabel);
        }
    }

    public string? SwitchRepeatDurationLabel
    {
        get => _switchRepeatDurationLabel;
        private set
        {
            if (string.Equals(_switchRepeatDurationLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _switchRepeatDurationLabel = value;

            RaisePropertyChanged(() => SwitchRepeatDurationLabel);
        }
    }

    public string? SwitchInputLabel
    {
        get => _switchInputLabel;
        private set
        {
            if (string.Equals(_switchInputLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _switchInputLabel = value;

            RaisePropertyChanged(() => SwitchInputLabel);
        }
    }

    public string? ActivationOptionsLabel
    {
        get => _activationOptionsLabel;
        private set
        {
            if (string.Equals(_activationOptionsLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _activationOptionsLabel = value;

            RaisePropertyChanged(() => ActivationOptionsLabel);
        }
    }

    /// <summary>
    /// Unlike the other labels this setter is public, so the text can be replaced from outside
    /// until the next Localize call sets it again.
    /// </summary>
    public string? AccessMethodLabel
    {
        get => _accessMethodLabel;
        set
        {
            if (string.Equals(_accessMethodLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _accessMethodLabel = value;

            RaisePropertyChanged(() => AccessMethodLabel);
        }
    }

    /// <summary>
    /// Releases the user-settings binding context through Dispose(bool) and suppresses
    /// finalization.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Holds the child editor built by ShowSubEditor; the Editor setter and Localize forward to it
    /// when it is set.
    /// </summary>
    public IMvxViewModel? SubEditorViewModel
    {
        get => _subEditorViewModel;
        set
        {
            // Reassigning the same child editor raises no notification.
            if (Equals(_subEditorViewModel, value))
            {
                return;
            }

            _subEditorViewModel = value;
            RaisePropertyChanged(() => SubEditorViewModel);
        }
    }

    public IPageSetEditor? Editor
    {
        get => _editor;

        set
        {
            // Reassigning the same editor returns early, so the binding context is not rebuilt and
            // nothing is re-announced.
            if (Equals(_editor, value))
            {
                return;
            }


            _editor = value;

            // Every setting and value label reads through Editor, so each is re-announced after
            // the field changes; CurrentUser goes first because the others are read through it.
            RaisePropertyChanged(() => CurrentUser);

            RaisePropertyChanged(() => GazeSelectionActivationMethod);
            RaisePropertyChanged(() => ShowSwitchInputSelection);
            RaisePropertyChanged(() => GazeSelectionDwellTime);
            RaisePropertyChanged(() => DwellTimeValueLabel);
            RaisePropertyChanged(() => GazeSelectionPreventReselection);
            RaisePropertyChanged(() => GazeSelectionMinBlinkTime);
            RaisePropertyChanged(() => MinBlinkTimeValueLabel);
            RaisePropertyChanged(() => GazeSelectionMaxBlinkTime);
            RaisePropertyChanged(() => MaxBlinkTimeValueLabel);
            RaisePropertyChanged(() => GazeSelectionSwitchPressDuration);
            RaisePropertyChanged(() => SwitchPressDurationValueLabel);
            RaisePropertyChanged(() => GazeSelectionSwitchRepeatDuration);
            RaisePropertyChanged(() => SwitchRepeatDurationValueLabel);
            RaisePropertyChanged(() => GazeSelectionSwitchInput);

            RaisePropertyChanged(() => Editor);

            // An open child editor is given the new editor as well.
            SubEditorViewModel?.TrySetPageSetEditor(value);

            // The old context was built on the previous user's settings and is disposed before a
            // new one is made; with no user the field stays null.
            _userSettingsBindingContext?.Dispose();
            _userSettingsBindingContext = null;

            if (CurrentUser is not null)
            {
                // The new context ties this view model to the current user's settings using the
                // shared description.
                _userSettingsBindingContext = new(
                    this, CurrentUser.Settings, UserSettingsBindingDescription, true
                );
            }
        }
    }

    /// <summary>
    /// Refills every label from Strings; calling it again only notifies labels whose text changed.
    /// </summary>
    public void Localize()
    {
        DwellLabel = Strings.GazeSelectionActivationMethod_Dwell;
        SwitchLabel = Strings.GazeSelectionActivationMethod_Switch;
        BlinkLabel = Strings.GazeSelectionActivationMethod_Blink;

        DwellTimeLabel = Strings.DwellTime;
        MinBlinkTimeLabel = Strings.MinimumBlinkDuration;
        MaxBlinkTimeLabel = Strings.MaximumBlinkDuration;
        GazeLookAwayLabel = Strings.GazeLookAway;
        SwitchPressDurationLabel = Strings.SwitchPressDurationTitle;
        SwitchRepeatDurationLabel = Strings.SwitchRepeatDurationTitle;
        SwitchInputLabel = Strings.SwitchInput;
        ActivationOptionsLabel = Strings.ActivationOptionsTitle;
        AccessMethodLabel = Strings.AccessMethod;

        // Without a title key Title keeps its previous value, which starts as null.
        if (!string.IsNullOrEmpty(_titleKey))
        {
            // The key is looked up with Strings.Culture so the title matches the culture of the
            // other labels.
            Title = Localizer.Instance.Localize(_titleKey, Strings.Culture);
        }

        // Forwarded so an open child editor relabels itself too.
        SubEditorViewModel?.TryLocalize();
    }

    /// <summary>
    /// With disposing false nothing is released, following the standard dispose pattern that leaves
    /// managed objects alone on finalizer calls.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Disposing twice is harmless because the field is cleared after the first call.
            _userSettingsBindingContext?.Dispose();
            _userSettingsBindingContext = null;
        }
    }

    /// <summary>
    /// Prepares a sub vm for the selected method.
    /// </summary>
    public void ShowSubEditor(GazeActivationSubEditorType subEditor)
    {
        // Each case names the property to edit with nameof, so renaming a property keeps the child
        // editor pointed at it; the quoted string is the child's title key. Values not listed
        // leave SubEditorViewModel unchanged.
        switch (subEditor)
        {
            case GazeActivationSubEditorType.DwellTime:
                // Time editors receive Editor, this view model as the owner of the property, and
                // _titleKey alongside their own title key.
                SubEditorViewModel = new GenericAccessTimeViewModel(
                    Editor,
                    this,
                    nameof(GazeSelectionDwellTime),
                    "DwellTimeTitle",
                    _titleKey,
                    AccessMethodTimePresets.GazeDwellTime
                );
                break;
            case GazeActivationSubEditorType.MinBlinkTime:
                SubEditorViewModel = new GenericAccessTimeViewModel(
                    Editor,
                    this,
                    nameof(GazeSelectionMinBlinkTime),
                    "MinimumBlinkDurationTitle",
                    _titleKey,
                    AccessMethodTimePresets.GazeMinBlinkTime
                );
                break;
            case GazeActivationSubEditorType.MaxBlinkTime:
                SubEditorViewModel = new GenericAccessTimeViewModel(
                    Editor,
                    this,
                    nameof(GazeSelectionMaxBlinkTime),
                    "MaximumBlinkDurationTitle",
                    _titleKey,
                    AccessMethodTimePresets.GazeMaxBlinkTime
                );
                break;
            case GazeActivationSubEditorType.SwitchInput:
                // The switch picker takes its choices from the eye-gaze switch hot keys and,
                // unlike the time editors, is not given Editor.
                var enumSource = AccessMethodHelper.GetEyeGazeSwitchHotKeys();
                SubEditorViewModel = new EnumPickerViewModel(
                    this,
                    nameof(GazeSelectionSwitchInput),
                    "SwitchInputTitle",
                    "AccessMethod",
                    enumSource,
                    null,
                    true
                );
                break;
            case GazeActivationSubEditorType.SwitchPressDuration:
                SubEditorViewModel = new GenericAccessTimeViewModel(
                    Editor,
                    this,
                    nameof(GazeSelectionSwitchPressDuration),
                    "SwitchPressDurationTitle",
                    _titleKey,
                    AccessMethodTimePresets.GazeSwitchPressTime
                );
                break;
            case GazeActivationSubEditorType.SwitchRepeatDuration:
                SubEditorViewModel = new GenericAccessTimeViewModel(
                    Editor,
                    this,
                    nameof(GazeSelectionSwitchRepeatDuration),
                    "SwitchRepeatDurationTitle",
                    _titleKey,
                    AccessMethodTimePresets.GazeSwitchRepeatTime
                );
                break;
        }
    }


    /// <summary>
    /// Formats the time in ms to a string representation in seconds with one decimal place.
    /// </summary>
    /// <param name="timeMs">The time in milliseconds.</param>
    /// <returns>A string showing the value in seconds.</returns>
    private string GetTimeString(int timeMs)
    {
        // Zero is shown as the localized off text rather than as a time.
        if (timeMs == 0)
        {
            return Strings.GenericOff;
        }

        // Milliseconds become seconds with one decimal under the current culture: 1500 gives
        // "1.5s", 800 gives "0.8s", and in a culture with a decimal comma 1500 gives "1,5s".
        return $"{timeMs / 1000f:F1}s";
    }
}
