/*
 * Presents the current user's gaze-selection feedback settings (activation method, dwell and
 * static feedback types, feedback color and radius) and an outline-highlight switch as bindable
 * properties, alongside localized labels and a title. Each settings getter reads through Editor,
 * PageSet, User and Settings and falls back to a UserSettings default when any link is null. Each
 * setter writes the value, saves the settings, then raises a change. Setting Editor rebuilds a
 * HighlightPropertyHelper and two one-way binding contexts over the new user, then raises changes
 * for the dependent properties. ShowSubEditor can open a color picker, which later receives the
 * editor and localization calls.
 */
#nullable disable
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using MvvmCross.ViewModels;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.Editor.UserSettings.Access;

using UserSettings = Snap.Core.EntityModel.UserSettings;

public class GazeSelectionFeedbackViewModel : SnapViewModelBase, IParentEditorViewModel, IEditorViewModel, ILocalizable, IDisposable
{
    #region Fields

    /// <summary>
    /// Pairs this view model's HighlightType with the helper's HighlightType; built once in the
    /// static constructor and shared by every instance.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<GazeSelectionFeedbackViewModel, AccessMethodHelper.HighlightPropertyHelper> BindingDescription;

    /// <summary>
    /// Pairs the five gaze settings properties with the UserSettings properties of the same name;
    /// shared by every instance.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<GazeSelectionFeedbackViewModel, UserSettings>
        UserSettingsBindingDescription;

    /// <summary>
    /// Exists only while Editor has a user; it is disposed and rebuilt on every Editor change and
    /// released in Dispose.
    /// </summary>
    private SimpleOneWayBindingContext<GazeSelectionFeedbackViewModel, AccessMethodHelper.HighlightPropertyHelper>
        _bindingContext;

    private IPageSetEditor _editor;
    /// <summary>
    /// Created from the current user's settings in the Editor setter. While it is null,
    /// HighlightType reads the default and its setter stores nothing.
    /// </summary>
    private AccessMethodHelper.HighlightPropertyHelper _highlightPropertyHelper;
    /// <summary>
    /// Localization key for Title; when it is null or empty, Localize leaves Title unchanged.
    /// </summary>
    private string _titleKey;
    private SimpleOneWayBindingContext<GazeSelectionFeedbackViewModel, UserSettings> _userSettingsBindingContext;
    private string _title;
    private string _shrinkingDotLabel;
    private string _clockLabel;
    private string _pulsatingDotLabel;
    private string _invisibleLabel;
    private string _feedbackColorLabel;
    private string _feedbackSizeLabel;
    private string _feedbackSizeSmallLabel;
    private string _feedbackSizeMediumLabel;
    private string _feedbackSizeLargeLabel;
    private string _highlightingLabel;
    private string _showOutlineFeedbackLabel;
    private string _accessMethodLabel;
    /// <summary>
    /// Currently open sub-editor, if any; Editor changes and Localize are forwarded to it.
    /// </summary>
    private IMvxViewModel _subEditorViewModel;

    #endregion Fields

    #region Constructors

    /// <summary>
    /// The binding descriptions are built once per type here, so instances only create binding
    /// contexts, not the pairings.
    /// </summary>
    static GazeSelectionFeedbackViewModel()
    {
        var bindingDescription =
            new SimpleOneWayBindingDescription<GazeSelectionFeedbackViewModel,
                AccessMethodHelper.HighlightPropertyHelper>();
        bindingDescription.Add(vm => vm.HighlightType, hph => hph.HighlightType);
        BindingDescription = bindingDescription;

        var settingsBinding = new SimpleOneWayBindingDescription<GazeSelectionFeedbackViewModel, UserSettings>();
        settingsBinding.Add(vm => vm.GazeSelectionActivationMethod, m => m.GazeSelectionActivationMethod);
        settingsBinding.Add(vm => vm.GazeSelectionDwellFeedbackType, m => m.GazeSelectionDwellFeedbackType);
        settingsBinding.Add(vm => vm.GazeSelectionStaticFeedbackType, m => m.GazeSelectionStaticFeedbackType);
        settingsBinding.Add(vm => vm.GazeSelectionFeedbackColor, m => m.GazeSelectionFeedbackColor);
        settingsBinding.Add(vm => vm.GazeSelectionFeedbackRadius, m => m.GazeSelectionFeedbackRadius);
        UserSettingsBindingDescription = settingsBinding;
    }

    /// <summary>
    /// Editor is set through the property so that the helper and binding contexts exist before
    /// Localize fills the labels. A null editor matches the initial null field, so the setter
    /// returns at once: no bindings are built and every getter returns its default.
    /// </summary>
    public GazeSelectionFeedbackViewModel(IPageSetEditor editor, string titleKey)
    {
        _titleKey = titleKey;
        Editor = editor;
        Localize();
    }

    #endregion Constructors

    #region Properties

    /// <summary>
    /// Null when Editor, its PageSet or its User is null; the settings getters then use their
    /// defaults.
    /// </summary>
    public IUser CurrentUser => Editor?.PageSet?.User;

    /// <summary>
    ///     Gets the title of the view.
    /// </summary>
    public string Title
    {
        get => _title;
        private set
        {
            // Ordinal comparison, so a change is raised only when the text actually differs.
            if (string.Equals(_title, value, StringComparison.Ordinal))
            {
                return;
            }

            _title = value;
            RaisePropertyChanged(() => Title);
        }
    }

    public Briteza.Access.BasicAccess.GazeSelectionActivationMethod GazeSelectionActivationMethod
    {
        // With no user or settings, this returns UserSettings.DefaultActivationMethod instead of
        // throwing.
        get => CurrentUser?.Settings?.GazeSelectionActivationMethod ?? UserSettings.DefaultActivationMethod;

        set
        {
            // The comparison uses the getter, so without settings the new value is compared to the
            // default. A non-default value then still raises a change, but the getter keeps
            // returning the default.
            if (GazeSelectionActivationMethod == value)
            {
                return;
            }

            if (CurrentUser?.Settings != null)
            {
                CurrentUser.Settings.GazeSelectionActivationMethod = value;
                // Saved on every accepted change, so each edit is persisted on its own rather than
                // in a batch.
                CurrentUser.Settings.Save();
            }

            RaisePropertyChanged(() => GazeSelectionActivationMethod);
        }
    }

    public DwellFeedbackType GazeSelectionDwellFeedbackType
    {
        get => CurrentUser?.Settings?.GazeSelectionDwellFeedbackType ?? UserSettings.DefaultDwellFeedbackType;

        set
        {
            if (GazeSelectionDwellFeedbackType == value)
            {
                return;
            }

            if (CurrentUser?.Settings != null)
            {
                CurrentUser.Settings.GazeSelectionDwellFeedbackType = value;
                CurrentUser.Settings.Save();
            }

            RaisePropertyChanged(() => GazeSelectionDwellFeedbackType);
        }
    }

    public StaticFeedbackType GazeSelectionStaticFeedbackType
    {
        get => CurrentUser?.Settings?.GazeSelectionStaticFeedbackType ?? UserSettings.DefaultStaticFeedbackType;

        set
        {
            if (GazeSelectionStaticFeedbackType == value)
            {
                return;
            }

            if (CurrentUser?.Settings != null)
            {
                CurrentUser.Settings.GazeSelectionStaticFeedbackType = value;
                CurrentUser.Settings.Save();
            }

            RaisePropertyChanged(() => GazeSelectionStaticFeedbackType);
        }
    }

    public BritezaColor GazeSelectionFeedbackColor
    {
        get => CurrentUser?.Settings?.GazeSelectionFeedbackColor ?? UserSettings.DefaultAccessMethodHighlightColor;

        set
        {
            // Uses the static object.Equals, so whether two colors match depends on BritezaColor's
            // Equals.
            if (Equals(GazeSelectionFeedbackColor, value))
            {
                return;
            }

            if (CurrentUser?.Settings != null)
            {
                CurrentUser.Settings.GazeSelectionFeedbackColor = value;
                CurrentUser.Settings.Save();
            }

            RaisePropertyChanged(() => GazeSelectionFeedbackColor);
        }
    }

    public double GazeSelectionFeedbackRadius
    {
        get => CurrentUser?.Settings?.GazeSelectionFeedbackRadius ?? UserSettings.DefaultFeedbackRadius;

        set
        {
            // Exact double comparison: for example, 10.0 and 10.0000001 count as different and
            // trigger a save.
            if (GazeSelectionFeedbackRadius == value)
            {
                return;
            }

            if (CurrentUser?.Settings != null)
            {
                CurrentUser.Settings.GazeSelectionFeedbackRadius = value;
                CurrentUser.Settings.Save();
            }

            RaisePropertyChanged(() => GazeSelectionFeedbackRadius);
        }
    }

    /// <summary>
    ///     Gets or sets the type of access method highlight.
    /// </summary>
    public AccessMethodHighlightType HighlightType
    {
        // Reads from the helper rather than from the settings directly; the helper is replaced
        // whenever Editor changes.
        get => _highlightPropertyHelper?.HighlightType ?? UserSettings.DefaultAccessMethodHighlightType;
        set
        {
            if (HighlightType == value)
            {
                return;
            }

            if (_highlightPropertyHelper != null)
            {
                _highlightPropertyHelper.HighlightType = value;
            }

            // Highlight is raised as well because it is derived from HighlightType.
            RaisePropertyChanged(() => Highlight);
            RaisePropertyChanged(() => HighlightType);
        }
    }

    /// <summary>
    ///     Gets or sets if highlighting is enabled.
    /// </summary>
    public bool Highlight
    {
        // True only for Outline; None and any other highlight type read as false.
        get => HighlightType == AccessMethodHighlightType.Outline;
        set
        {
            if (Highlight == value)
            {
                return;
            }

            // true maps to Outline and false to None. If the type is some other non-Outline value,
            // setting false returns early above, so the type stays as it is.
            HighlightType = value ? AccessMethodHighlightType.Outline : AccessMethodHighlightType.None;
            RaisePropertyChanged(() => Highlight);
        }
    }

    /// <summary>
    /// The label properties below are filled only by Localize. Their private setters skip unchanged
    /// text.
    /// </summary>
    public string ShrinkingDotLabel
    {
        get => _shrinkingDotLabel;
        private set
        {
            if (string.Equals(_shrinkingDotLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _shrinkingDotLabel = value;
            RaisePropertyChanged(() => ShrinkingDotLabel);
        }
    }

    public string ClockLabel
    {
        get => _clockLabel;
        private set
        {
            if (string.Equals(_clockLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _clockLabel = value;
            RaisePropertyChanged(() => ClockLabel);
        }
    }

    public string PulsatingDotLabel
    {
        get => _pulsatingDotLabel;
        private set
        {
            if (string.Equals(_pulsatingDotLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _pulsatingDotLabel = value;
            RaisePropertyChanged(() => PulsatingDotLabel);
        }
    }

    public string InvisibleLabel
    {
        get => _invisibleLabel;
        private set
        {
            if (string.Equals(_invisibleLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _invisibleLabel = value;
            RaisePropertyChanged(() => InvisibleLabel);
        }
    }

    public string FeedbackColorLabel
    {
        get => _feedbackColorLabel;
        private set
        {
            if (string.Equals(_feedbackColorLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _feedbackColorLabel = value;
            RaisePropertyChanged(() => FeedbackColorLabel);
        }
    }

    public string FeedbackSizeLabel
    {
        get => _feedbackSizeLabel;
        private set
        {
            if (string.Equals(_feedbackSizeLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _feedbackSizeLabel = value;
            RaisePropertyChanged(() => FeedbackSizeLabel);
        }
    }

    public string FeedbackSizeSmallLabel
    {
        get => _feedbackSizeSmallLabel;
        private set
        {
            if (string.Equals(_feedbackSizeSmallLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _feedbackSizeSmallLabel = value;
            RaisePropertyChanged(() => FeedbackSizeSmallLabel);
        }
    }

    public string FeedbackSizeMediumLabel
    {
        get => _feedbackSizeMediumLabel;
        private set
        {
            if (string.Equals(_feedbackSizeMediumLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _feedbackSizeMediumLabel = value;
            RaisePropertyChanged(() => FeedbackSizeMediumLabel);
        }
    }

    public string FeedbackSizeLargeLabel
    {
        get => _feedbackSizeLargeLabel;
        private set
        {
            if (string.Equals(_feedbackSizeLargeLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _feedbackSizeLargeLabel = value;
            RaisePropertyChanged(() => FeedbackSizeLargeLabel);
        }
    }

    public string HighlightingLabel
    {
        get => _highlightingLabel;
        private set
        {
            if (string.Equals(_highlightingLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _highlightingLabel = value;
            RaisePropertyChanged(() => HighlightingLabel);
        }
    }

    public string ShowOutlineFeedbackLabel
    {
        get => _showOutlineFeedbackLabel;
        private set
        {
            if (string.Equals(_showOutlineFeedbackLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _showOutlineFeedbackLabel = value;
            RaisePropertyChanged(() => ShowOutlineFeedbackLabel);
        }
    }

    public string AccessMethodLabel
    {
        get => _accessMethodLabel;
        private set
        {
            if (string.Equals(_accessMethodLabel, value, StringComparison.Ordinal))
            {
                return;
            }

            _accessMethodLabel = value;
            RaisePropertyChanged(() => AccessMethodLabel);
        }
    }

    #endregion Properties

    /// <summary>
    ///     Releases resources used by this class.
    /// </summary>
    public void Dispose()
    {
        // Follows the standard dispose pattern, so subclasses can override Dispose(bool) to
        // release more.
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public IPageSetEditor Editor
    {
        get => _editor;
        set
        {
            // Reassigning the same editor does nothing, so the bindings are not rebuilt
            // needlessly.
            if (Equals(_editor, value))
            {
                return;
            }

            _editor = value;
            // These getters read through _editor directly, so they already return the new user's
            // values even though the bindings are rebuilt later.
            RaisePropertyChanged(() => CurrentUser);
            RaisePropertyChanged(() => GazeSelectionActivationMethod);
            RaisePropertyChanged(() => GazeSelectionDwellFeedbackType);
            RaisePropertyChanged(() => GazeSelectionStaticFeedbackType);
            RaisePropertyChanged(() => GazeSelectionFeedbackColor);
            RaisePropertyChanged(() => GazeSelectionFeedbackRadius);
            RaisePropertyChanged(() => Editor);
            // The open sub-editor receives the new editor too.
            SubEditorViewModel?.TrySetPageSetEditor(value);

            // The old contexts are released before new ones are made, so nothing stays bound to
            // the previous user's settings. If the new editor has no user, they stay null.
            _bindingContext?.Dispose();
            _bindingContext = null;
            _userSettingsBindingContext?.Dispose();
            _userSettingsBindingContext = null;
            _highlightPropertyHelper = null;
            var user = _editor?.PageSet?.User;
            if (user != null)
            {
                // The helper is created before the binding context that refers to it.
                _highlightPropertyHelper = new AccessMethodHelper.HighlightPropertyHelper(user.Settings);
                _bindingContext =
                    new SimpleOneWayBindingContext<GazeSelectionFeedbackViewModel,
                        AccessMethodHelper.HighlightPropertyHelper>(this, _highlightPropertyHelper, BindingDescription,
                        true);

                // CurrentUser.Settings here is the same object as user.Settings, since both come
                // from _editor.PageSet.User.
                _userSettingsBindingContext =
                    new SimpleOneWayBindingContext<GazeSelectionFeedbackViewModel, UserSettings>(this,
                        CurrentUser.Settings, UserSettingsBindingDescription, true);
            }

            // Raised last because HighlightType and Highlight read from the helper, which is only
            // replaced just above.
            RaisePropertyChanged(() => HighlightType);
            RaisePropertyChanged(() => Highlight);
        }
    }

    public IMvxViewModel SubEditorViewModel
    {
        get => _subEditorViewModel;
        set
        {
            if (Equals(_subEditorViewModel, value))
            {
                return;
            }

            _subEditorViewModel = value;
            RaisePropertyChanged(() => SubEditorViewModel);
        }
    }

    /// <summary>
    ///     Sets the initial values for the localized labels.
    /// </summary>
    public void Localize()
    {
        // Rereads every label from Strings, so calling this again after a culture change refreshes
        // them. The setters raise a change only for text that differs.
        ShrinkingDotLabel = Strings.DwellFeedbackType_ShrinkingDot;
        ClockLabel = Strings.DwellFeedbackType_Clock;
        InvisibleLabel = Strings.DwellFeedbackType_Invisible;
        PulsatingDotLabel = Strings.PulsatingDot;
        FeedbackColorLabel = Strings.FeedbackColorTitle;
        FeedbackSizeLabel = Strings.FeedbackSizeTitle;
        FeedbackSizeSmallLabel = Strings.SmallTitle;
        FeedbackSizeMediumLabel = Strings.MediumTitle;
        FeedbackSizeLargeLabel = Strings.LargeTitle;
        HighlightingLabel = Strings.Highlighting;
        ShowOutlineFeedbackLabel = Strings.ShowOutlineFeedback;
        AccessMethodLabel = Strings.AccessMethod;
        // Title is localized with Strings.Culture, the same culture the labels use.
        if (!string.IsNullOrEmpty(_titleKey))
        {
            Title = Localizer.Instance.Localize(_titleKey, Strings.Culture);
        }

        // Lets the open sub-editor relabel itself as well.
        SubEditorViewModel?.TryLocalize();
    }

    protected virtual void Dispose(bool disposing)
    {
        // When called with false, nothing is released, because the binding contexts are managed
        // objects.
        if (!disposing)
        {
            return;
        }

        // Both contexts are cleared to null, so a later Editor change or a repeated Dispose has
        // nothing left to dispose.
        _bindingContext?.Dispose();
        _bindingContext = null;
        _userSettingsBindingContext?.Dispose();
        _userSettingsBindingContext = null;
    }

    public void ShowSubEditor(GazeFeedbackSubEditorType subEditor)
    {
        // Only FeedbackColor opens a sub-editor; any other value leaves SubEditorViewModel as it
        // was.
        if (subEditor == GazeFeedbackSubEditorType.FeedbackColor)
        {
            // The picker is given this view model and the name of GazeSelectionFeedbackColor, so
            // it targets that property by name. It also receives the key of its own label and this
            // view's title key.
            SubEditorViewModel = new ColorPickerViewModel(this, nameof(GazeSelectionFeedbackColor),
                nameof(Strings.FeedbackColorTitle), _titleKey);
        }
    }
}
