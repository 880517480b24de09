/*
 * Edits the access-method highlight settings (type, colour and thickness) of the user who owns the
 * editor's page set, and supplies the localized labels for that screen. The three highlight
 * properties read and write through a HighlightPropertyHelper made from the user's settings. A
 * binding context links the helper to this view model using the static BindingDescription, and
 * both are rebuilt each time Editor changes. With no user, the getters fall back to the
 * UserSettings defaults. ShowSubEditor opens a colour or thickness picker as SubEditorViewModel,
 * and Dispose releases the current binding context.
 */
using System;
using System.Linq;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Converters;
using MvvmCross.Converters;
using MvvmCross.ViewModels;

namespace Snap.Core.ViewModels.Editor.UserSettings.Access
{
    /// <summary>
    /// Enum value converter for highlight thickness, used by UpdateHighlightThicknessLabel to turn
    /// the current thickness into display text.
    /// </summary>
    public class AccessMethodHighlightThicknessValueConverter : MvxEnumValueConverter<AccessMethodHighlightThickness>
    {
        public AccessMethodHighlightThicknessValueConverter()
        {
        }
    }

    /// <summary>
    /// A view model for choosing an access method highlight type
    /// </summary>
    public class AccessMethodSettingHighlightViewModel : SnapViewModelBase, IParentEditorViewModel, IDisposable
    {
        /// <summary>
        /// Shared by every instance and built once in the static constructor; it pairs
        /// HighlightType, HighlightColor and HighlightThickness with the helper properties of the
        /// same names.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<AccessMethodSettingHighlightViewModel, AccessMethodHelper.HighlightPropertyHelper> BindingDescription;
        /// <summary>
        /// One converter per instance, read only by UpdateHighlightThicknessLabel.
        /// </summary>
        private IMvxValueConverter ThicknessConverter { get; } = new AccessMethodHighlightThicknessValueConverter();

        /// <summary>
        /// Localization key for Title, also passed on to each picker that ShowSubEditor creates.
        /// </summary>
        private readonly string _titleKey;
        /// <summary>
        /// Built together with _highlightPropertyHelper in the Editor setter, and disposed either
        /// there or in Dispose.
        /// </summary>
        private SimpleOneWayBindingContext<AccessMethodSettingHighlightViewModel, AccessMethodHelper.HighlightPropertyHelper> _bindingContext;

        private IPageSetEditor _editor;
        private string _noneLabel;
        /// <summary>
        /// Null whenever the editor has no page set user; every highlight getter and setter checks
        /// for that.
        /// </summary>
        private AccessMethodHelper.HighlightPropertyHelper _highlightPropertyHelper;
        private string _outlineLabel;
        private string _overlayLabel;
        private string _invertLabel;
        private string _colorLabel;
        private string _colorValueLabel;
        private string _thicknessLabel;
        private string _thicknessValueLabel;
        private string _title;
        private string _accessMethodLabel;
        private IMvxViewModel _subEditorViewModel;

        /// <summary>
        /// The Editor assignment runs before _titleKey is stored, so the helper, binding and value
        /// labels exist before Localize fills in the static labels and the title.
        /// </summary>
        public AccessMethodSettingHighlightViewModel(IPageSetEditor editor, bool allowNone, string titleKey)
        {
            AllowNone = allowNone;
            Editor = editor;
            _titleKey = titleKey;
            Localize();
        }

        /// <summary>
        /// Gets whether to allow none
        /// </summary>
        public bool AllowNone { get; }

        public AccessMethodHighlightType HighlightType
        {
            // With no helper this returns UserSettings.DefaultAccessMethodHighlightType, so the
            // view still shows a valid choice.
            get => _highlightPropertyHelper?.HighlightType ?? Snap.Core.EntityModel.UserSettings.DefaultAccessMethodHighlightType;
            set
            {
                // Compares against the getter, which may be the default; setting the default while
                // there is no helper therefore does nothing.
                if (HighlightType == value)
                {
                    return;
                }

                // Without a helper the value is not stored anywhere, so the getter keeps returning
                // the default even though a change is raised.
                if (_highlightPropertyHelper != null)
                {
                    _highlightPropertyHelper.HighlightType = value;
                }
                RaisePropertyChanged(() => HighlightType);
            }
        }

        public BritezaColor HighlightColor
        {
            get => _highlightPropertyHelper?.HighlightColor ?? Snap.Core.EntityModel.UserSettings.DefaultAccessMethodHighlightColor;
            set
            {
                // Uses object Equals because BritezaColor is compared by value here, not with ==.
                if (Equals(HighlightColor, value))
                {
                    return;
                }

                if (_highlightPropertyHelper != null)
                {
                    _highlightPropertyHelper.HighlightColor = value;
                }
                // Refreshes ColorValueLabel from the incoming value before notifying, so both
                // properties are current when listeners react.
                UpdateHighlightColorLabel(value);
                RaisePropertyChanged(() => HighlightColor);
            }
        }

        public AccessMethodHighlightThickness HighlightThickness
        {
            get => _highlightPropertyHelper?.HighlightThickness ?? Snap.Core.EntityModel.UserSettings.DefaultAccessMethodHighlightThickness;
            set
            {
                if (HighlightThickness == value)
                {
                    return;
                }

                if (_highlightPropertyHelper != null)
                {
                    _highlightPropertyHelper.HighlightThickness = value;
                }
                // The thickness label is rebuilt from the getter, which by now returns the new
                // value if a helper exists.
                UpdateHighlightThicknessLabel();
                RaisePropertyChanged(() => HighlightThickness);
            }
        }

        /// <summary>
        /// gets or sets the string used to label the None option in the radio options.
        /// </summary>
        public string NoneLabel
        {
            get => _noneLabel;
            private set
            {
                if (string.Equals(_noneLabel, value, StringComparison.Ordinal))
                {
                    return;
                }
                _noneLabel = value;
                RaisePropertyChanged(() => NoneLabel);
            }
        }
        /// <summary>
        /// gets or sets the string used to label the outline mode option in the radio options.
        /// </summary>
        public string OutlineLabel
        {
            get => _outlineLabel;
            private set
            {
                if (string.Equals(_outlineLabel, value, StringComparison.Ordinal))
                {
                    return;
                }
                _outlineLabel = value;
                RaisePropertyChanged(() => OutlineLabel);
            }
        }

        /// <summary>
        /// gets or sets the string used to label the Overlay mode option in the radio options.
        /// </summary>
        public string OverlayLabel
        {
            get => _overlayLabel;
            private set
            {
                if (string.Equals(_overlayLabel, value, StringComparison.Ordinal))
                {
                    return;
                }
                _overlayLabel = value;
                RaisePropertyChanged(() => OverlayLabel);
            }
        }

        /// <summary>
        /// gets or sets the string used to label the Invert mode option in the radio options.
        /// </summary>
        public string InvertLabel
        {
            get => _invertLabel;
            private set
            {
                if (string.Equals(_invertLabel, value, StringComparison.Ordinal))
                {
                    return;
                }
                _invertLabel = value;
                RaisePropertyChanged(() => InvertLabel);
            }
        }
        public string ColorLabel
        {
            get => _colorLabel;
            private set
            {
                if (string.Equals(_colorLabel, value, StringComparison.Ordinal))
                {
                    return;
                }
                _colorLabel = value;
                RaisePropertyChanged(() => ColorLabel);
            }
        }
        public string ColorValueLabel
        {
            get => _colorValueLabel;
            private set
            {
                if (string.Equals(_colorValueLabel, value, StringComparison.Ordinal))
                {
                    return;
                }
                _colorValueLabel = value;
                RaisePropertyChanged(() => ColorValueLabel);
            }
        }
        /// <summary>
        /// gets or sets the label for the Thickness item.
        /// </summary>
        public string ThicknessLabel
        {
            get => _thicknessLabel;
            private set
            {
                if (string.Equals(_thicknessLabel, value, StringComparison.Ordinal))
                {
                    return;
                }
                _thicknessLabel = value;
                RaisePropertyChanged(() => ThicknessLabel);
            }
        }
        /// <summary>
        /// gets or sets the label for the Thickness item's value.
        /// </summary>
        public string ThicknessValueLabel
        {
            get => _thicknessValueLabel;
            private set
            {
                if (string.Equals(_thicknessValueLabel, value, StringComparison.Ordinal))
                {
                    return;
                }
                _thicknessValueLabel = value;
                RaisePropertyChanged(() => ThicknessValueLabel);
            }
        }

        /// <summary>
        /// gets or sets the title string for this editor.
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
        /// <summary>
        /// gets or sets the string to use as the Access Method label.
        /// </summary>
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

        /// <summary>
        /// Builds the shared binding description once, before any instance is created.
        /// </summary>
        static AccessMethodSettingHighlightViewModel()
        {
            var bindingDescription = new SimpleOneWayBindingDescription<AccessMethodSettingHighlightViewModel, AccessMethodHelper.HighlightPropertyHelper>();
            bindingDescription.Add(vm => vm.HighlightType, hph => hph.HighlightType);
            bindingDescription.Add(vm => vm.HighlightColor, hph => hph.HighlightColor);
            bindingDescription.Add(vm => vm.HighlightThickness, hph => hph.HighlightThickness);
            BindingDescription = bindingDescription;
        }

        public void Dispose()
        {
            // Releasing the binding context ends its link to the helper; the helper itself stays
            // referenced.
            _bindingContext?.Dispose();
            _bindingContext = null;
            GC.SuppressFinalize(this);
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
                RaisePropertyChanged(() => Editor);
                // Passes the new editor on to any open colour or thickness picker.
                SubEditorViewModel?.TrySetPageSetEditor(value);

                // Tears down the previous user's binding before a new one is built, so no binding
                // is left on the old settings; if the new editor has no user, the view model drops
                // back to the defaults.
                _bindingContext?.Dispose();
                _bindingContext = null;
                _highlightPropertyHelper = null;

                // A helper and binding are created only when the page set has an IUser; otherwise
                // both stay null.
                if (_editor?.PageSet?.User is IUser user)
                {
                    _highlightPropertyHelper = new AccessMethodHelper.HighlightPropertyHelper(user.Settings);
                    _bindingContext = new SimpleOneWayBindingContext<AccessMethodSettingHighlightViewModel, AccessMethodHelper.HighlightPropertyHelper>(this, _highlightPropertyHelper, BindingDescription, true);

                    // The getter now reads from the new user's settings, so the displayed colour
                    // and thickness texts are rebuilt from it.
                    UpdateHighlightColorLabel(HighlightColor);
                    UpdateHighlightThicknessLabel();
                }

                // Raised whether or not a user was found, so views re-read either the new user's
                // values or the defaults.
                RaisePropertyChanged(() => HighlightType);
                RaisePropertyChanged(() => HighlightColor);
                RaisePropertyChanged(() => HighlightThickness);
            }
        }

        public void Localize()
        {
            // Fills the fixed option and section labels from the current Strings resources.
            NoneLabel = Strings.AccessMethodHighlightType_None;
            OutlineLabel = Strings.AccessMethodHighlightType_Outline;
            OverlayLabel = Strings.AccessMethodHighlightType_Overlay;
            InvertLabel = Strings.AccessMethodHighlightType_Invert;
            ColorLabel = Strings.ColorTitle;
            AccessMethodLabel = Strings.AccessMethod;
            ThicknessLabel = Strings.HighlightThicknessTitle;

            // The value labels depend on culture as well as on the value, so they are rebuilt on
            // each Localize call.
            UpdateHighlightColorLabel(HighlightColor);
            UpdateHighlightThicknessLabel();

            // Without a key, Title keeps its previous value, which is null if it was never set.
            if (!string.IsNullOrEmpty(_titleKey))
            {
                Title = Localizer.Instance.Localize(_titleKey, Strings.Culture);
            }
        }

        public void ShowSubEditor(AmsHighlightSubEditorType subEditor)
        {
            // Any other sub-editor type leaves SubEditorViewModel unchanged.
            switch (subEditor)
            {
                case AmsHighlightSubEditorType.HighlightColor:
                    // When None is not allowed, the picker is given the palette without
                    // BritezaColors.Clear, so a transparent highlight cannot be chosen.
                    if (!AllowNone)
                    {
                        var colors = ColorPalette.Colors.Except(new[] { BritezaColors.Clear });
                        // The picker targets this view model's HighlightColor property by name, so
                        // a picked colour goes through the HighlightColor setter.
                        SubEditorViewModel = new ColorPickerViewModel(this, nameof(HighlightColor), nameof(HighlightColor), _titleKey, colors, null);
                    }
                    else
                    {
                        SubEditorViewModel = new ColorPickerViewModel(this, nameof(HighlightColor), nameof(HighlightColor), _titleKey, null, null);
                    }
                    break;
                case AmsHighlightSubEditorType.HighlightThickness:
                    // The picker edits HighlightThickness by name and uses the
                    // HighlightThicknessTitle string name as its title key.
                    SubEditorViewModel = new EnumPickerViewModel(this, nameof(HighlightThickness), nameof(Strings.HighlightThicknessTitle), _titleKey, null, null, true);
                    break;
            }
        }

        private void UpdateHighlightColorLabel(BritezaColor color)
        {
            // Produces the colour's display text for the colour row.
            ColorValueLabel = BritezaColorToStringValueConverter.Convert(color);
        }

        private void UpdateHighlightThicknessLabel()
        {
            // Falls back to the enum member name when the converter does not return a string.
            var converted = ThicknessConverter.Convert(HighlightThickness, typeof(string), null, null) as string;
            ThicknessValueLabel = converted ?? HighlightThickness.ToString();
        }

    }
}
