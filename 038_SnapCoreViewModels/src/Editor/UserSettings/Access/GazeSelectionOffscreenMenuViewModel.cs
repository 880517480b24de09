/*
 * Presents three offscreen gaze behaviours from the current user's settings (pause, native access
 * and sleep) as bindable booleans, with localized labels, a title and a parent title. Getters read
 * through Editor, PageSet, User and Settings and fall back to UserSettings defaults when any link
 * is null. Setters assign the value, save the settings at once, then raise a change. Setting
 * Editor raises changes for the dependent properties and replaces the single binding context over
 * the new user's settings. Dispose releases that context.
 */
#nullable disable
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using Snap.Core.Services;

namespace Snap.Core.ViewModels.Editor.UserSettings.Access;

using UserSettings = Snap.Core.EntityModel.UserSettings;

public class GazeSelectionOffscreenMenuViewModel : SnapViewModelBase, ILocalizable, IDisposable
{
    #region Fields

    /// <summary>
    /// Pairs OffscreenPause, OffscreenNativeAccess and OffscreenSleep with their GazeSelection
    /// counterparts on UserSettings; built once and shared by every instance.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<GazeSelectionOffscreenMenuViewModel, UserSettings>
        UserSettingsBindingDescription;

    /// <summary>
    ///     The parent title key.
    /// </summary>
    private readonly string _parentTitleKey;

    /// <summary>
    /// Localization key for Title; when it is null or empty, Localize leaves Title unchanged.
    /// </summary>
    public string _titleKey;
    private IPageSetEditor _editor;
    /// <summary>
    /// Present only while the current user has settings; replaced on every Editor change.
    /// </summary>
    private SimpleOneWayBindingContext<GazeSelectionOffscreenMenuViewModel, UserSettings> _userSettingsBinding;
    private string _title;
    private string _parentTitle;
    private string _expandLabel;
    private string _offscreenNativeAccessLabel;
    private string _offscreenSleepLabel;

    #endregion Fields

    static GazeSelectionOffscreenMenuViewModel()
    {
        var bindingDescription =
            new SimpleOneWayBindingDescription<GazeSelectionOffscreenMenuViewModel, UserSettings>();
        bindingDescription.Add(vm => vm.OffscreenPause, m => m.GazeSelectionOffscreenPause);
        bindingDescription.Add(vm => vm.OffscreenNativeAccess, m => m.GazeSelectionOffscreenNativeAccess);
        bindingDescription.Add(vm => vm.OffscreenSleep, m => m.GazeSelectionOffscreenSleep);
        UserSettingsBindingDescription = bindingDescription;
    }

    #region Properties

    public IPageSetEditor Editor
    {
        get => _editor;
        set
        {
            // Reassigning the same editor returns here, so the binding is not rebuilt.
            if (Equals(_editor, value))
            {
                return;
            }

            _editor = value;
            // The getters read through _editor directly, so these changes already report the new
            // user's values before the binding is rebuilt.
            RaisePropertyChanged(() => CurrentUser);
            RaisePropertyChanged(() => OffscreenPause);
            RaisePropertyChanged(() => OffscreenNativeAccess);
            RaisePropertyChanged(() => OffscreenSleep);
            RaisePropertyChanged(() => Editor);

            // The old binding is released before the settings check, so an editor without settings
            // leaves nothing bound to the previous user.
            _userSettingsBinding?.Dispose();
            _userSettingsBinding = null;
            var user = _editor?.PageSet?.User;
            // Returns when the user or their settings is missing, leaving the binding null.
            if (user?.Settings == null)
            {
                return;
            }

            _userSettingsBinding = new SimpleOneWayBindingContext<GazeSelectionOffscreenMenuViewModel, UserSettings>(
                this,
                user.Settings, UserSettingsBindingDescription, true);
        }
    }

    /// <summary>
    /// Null when Editor, its PageSet or its User is null.
    /// </summary>
    public IUser CurrentUser => Editor?.PageSet?.User;

    public bool OffscreenPause
    {
        get => CurrentUser?.Settings?.GazeSelectionOffscreenPause ?? UserSettings.DefaultOffscreenPause;

        set
        {
            // The comparison uses the getter, so without settings the value is compared to the
            // default. A different value still raises a change but is not stored.
            if (OffscreenPause == value)
            {
                return;
            }

            if (CurrentUser?.Settings != null)
            {
                CurrentUser.Settings.GazeSelectionOffscreenPause = value;
                // Saved on every accepted change, so each toggle is persisted on its own.
                CurrentUser.Settings.Save();
            }

            RaisePropertyChanged(() => OffscreenPause);
        }
    }

    public bool OffscreenNativeAccess
    {
        get => CurrentUser?.Settings?.GazeSelectionOffscreenNativeAccess ??
               UserSettings.DefaultOffscreenNativeAccess;

        set
        {
            if (OffscreenNativeAccess == value)
            {
                return;
            }

            if (CurrentUser?.Settings != null)
            {
                CurrentUser.Settings.GazeSelectionOffscreenNativeAccess = value;
                CurrentUser.Settings.Save();
            }

            RaisePropertyChanged(() => OffscreenNativeAccess);
        }
    }

    public bool OffscreenSleep
    {
        get => CurrentUser?.Settings?.GazeSelectionOffscreenSleep ?? UserSettings.DefaultOffscreenSleep;

        set
        {
            if (OffscreenSleep == value)
            {
                return;
            }

            if (CurrentUser?.Settings != null)
            {
                CurrentUser.Settings.GazeSelectionOffscreenSleep = value;
                CurrentUser.Settings.Save();
            }

            RaisePropertyChanged(() => OffscreenSleep);
        }
    }

    /// <summary>
    ///     Gets the title of the view.
    /// </summary>
    public string Title
    {
        get => _title;
        private set
        {
            if (string.Equals(_title, value, StringComparison.Ordinal))
            {
                return;
            }

            _title = value;
            RaisePropertyChanged(() => Title);
        }
    }

    public string ParentTitle
    {
        get => _parentTitle;
        private set
        {
            if (string.Equals(_parentTitle, value, StringComparison.Ordinal))
            {
                return;
            }

            _parentTitle = value;
            RaisePropertyChanged(() => ParentTitle);
        }
    }

    public string OffscreenPauseLabel
    {
        // Backed by the _expandLabel field.
        get => _expandLabel;
        private set
        {
            if (string.Equals(_expandLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _expandLabel = value;
            RaisePropertyChanged(() => OffscreenPauseLabel);
        }
    }

    public string OffscreenNativeAccessLabel
    {
        get => _offscreenNativeAccessLabel;
        private set
        {
            if (string.Equals(_offscreenNativeAccessLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _offscreenNativeAccessLabel = value;
            RaisePropertyChanged(() => OffscreenNativeAccessLabel);
        }
    }

    public string OffscreenSleepLabel
    {
        get => _offscreenSleepLabel;
        private set
        {
            if (string.Equals(_offscreenSleepLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _offscreenSleepLabel = value;
            RaisePropertyChanged(() => OffscreenSleepLabel);
        }
    }

    #endregion Properties

    #region Constructors

    /// <summary>
    /// Both keys are stored before Localize runs, which needs them to fill Title and ParentTitle.
    /// Editor is set first so that the binding exists before the view model is used.
    /// </summary>
    public GazeSelectionOffscreenMenuViewModel(IPageSetEditor editor, string titleKey, string parentTitleKey)
    {
        _titleKey = titleKey;
        _parentTitleKey = parentTitleKey;
        Editor = editor;
        Localize();
    }

    #endregion Constructors

    #region Methods

    /// <summary>
    ///     Releases resources used by this class.
    /// </summary>
    public void Dispose()
    {
        // Releases the binding and clears it, so a repeated Dispose or a later Editor change has
        // nothing left to dispose.
        _userSettingsBinding?.Dispose();
        _userSettingsBinding = null;
        GC.SuppressFinalize(this);
    }

    /// <summary>
    ///     Sets the initial values for the localized labels.
    /// </summary>
    public void Localize()
    {
        // Each label is reread from Strings, so calling Localize again after a culture change
        // refreshes the text.
        OffscreenPauseLabel = Strings.PauseTitle;
        OffscreenNativeAccessLabel = Strings.WhitelistApplication_ComputerControl;
        OffscreenSleepLabel = Strings.SleepDeviceBtnLabel;
        // Title is set only when a title key was given.
        if (!string.IsNullOrEmpty(_titleKey))
        {
            Title = Localizer.Instance.Localize(_titleKey, Strings.Culture);
        }

        // The parent title is localized with the same culture as Title; with no parent key it
        // stays unchanged.
        if (!string.IsNullOrEmpty(_parentTitleKey))
        {
            ParentTitle = Localizer.Instance.Localize(_parentTitleKey, Strings.Culture);
        }
    }

    #endregion Methods
}
