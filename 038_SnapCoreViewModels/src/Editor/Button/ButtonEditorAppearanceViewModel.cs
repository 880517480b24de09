/*
 * Backs the Style (appearance) section of a button editor. It copies values one way from the
 * current button selections and from the page set's defaults into its own properties, through two
 * binding descriptions built once per type. Per-selection values are nullable and fall back to the
 * page-set defaults, and read-only "LiveLabel" strings turn the effective values into display
 * text. The class also opens one sub-editor at a time for each style aspect. It routes border
 * colour edits through a handler that can add a thin border in the same undoable step. Handlers
 * registered in the constructor are removed again in Dispose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using MvvmCross.Converters;
using MvvmCross.ViewModels;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.DataModel.Impl;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Converters;

namespace Snap.Core.ViewModels.Editor.Button
{
    public class ButtonEditorAppearanceViewModel :
        BaseButtonEditorViewModel,
        IParentEditorViewModel
    {
        /// <summary>
        /// Shared by all instances and used only by the BorderThickness setter to turn a recognised
        /// thickness type into display text.
        /// </summary>
        private static readonly BorderThicknessTypeValueConverter BorderThicknessTypeValueConverter;
        
        /// <summary>
        /// Maps each Default* property to the page-set property it is copied from. It is built in
        /// the static constructor, so every instance reuses the same description.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<ButtonEditorAppearanceViewModel, IPageSet> PageSetSettingsBindingDescription;
        /// <summary>
        /// Maps the per-selection view model properties to their ButtonSelections counterparts.
        /// BorderThickness appears here even though its property is private.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<ButtonEditorAppearanceViewModel, ButtonSelections> ButtonSelectionsBindingDescription;

        /// <summary>
        /// Created directly in the constructor, so it is set for every instance that finishes
        /// construction.
        /// </summary>
        private readonly IMvxValueConverter _buttonLinkIndicatorStyeConverter;
        /// <summary>
        /// Found by the enum's type name in the converter lookup. The `as` cast leaves it null when
        /// the lookup returns nothing or something that is not an IMvxValueConverter, and
        /// LiveLabelSmartSymLayout then falls back to ToString.
        /// </summary>
        private readonly IMvxValueConverter _smartSymLayoutConverter;
        
        /// <summary>
        /// Localized captions. Each is assigned in OnLocalize and exposed through a property with a
        /// private setter.
        /// </summary>
        private string _titleLabel;
        private string _defaultLabel;
        private string _backgroundTitleLabel;
        private string _borderTitleLabel;
        private string _labelTitleLabel;
        private string _layoutHeadingLabel;
        private string _linkVisualizationHeadingLabel;
        private string _colorTitleLabel;
        private string _fontTitleLabel;
        private string _sizeTitleLabel;
        private string _boldTitleLabel;
        private string _thicknessTitleLabel;
        private string _backgroundColorTitleLabel;
        private string _borderColorTitleLabel;
        private string _borderThicknessTitleLabel;
        private string _labelColorTitleLabel;
        private string _labelSizeTitleLabel;
        private string _labelFontTitleLabel;
        private string _layoutTitleLabel;
        private string _linkVisualizationTitle;
        private string _borderThicknessValueLabel;
        /// <summary>
        /// Page-set defaults written by the page-set binding. The nullable per-selection getters
        /// read them whenever the selection supplies no value of its own.
        /// </summary>
        private string _defaultFontFamily;
        private float _defaultFontSize;
        private BritezaFontStyle _defaultFontStyle;
        private SmartSymLayout _defaultSmartSymLayout;
        private LinkIndicatorStyle _defaultLinkIndicatorStyle;

        /// <summary>
        /// Each colour field is paired with a display-name field. The name is recomputed only
        /// inside the colour setter, after the colour actually changes.
        /// </summary>
        private BritezaColor _backgroundColor;
        private string _backgroundColorName;

        private BritezaColor _borderColor;
        private string _borderColorName;

        private float _borderThickness;

        private BritezaColor _labelColor;
        private string _labelColorName;
        
        /// <summary>
        /// Per-selection overrides. A null value means the selection supplies none, and most
        /// getters then substitute the matching Default* value.
        /// </summary>
        private string _fontFamily;
        private float? _fontSize;
        private BritezaFontStyle? _fontStyle;
        private SmartSymLayout? _smartSymLayout;
        private LinkIndicatorStyle? _linkIndicatorStyle;
        
        /// <summary>
        /// Both contexts are disposed and set to null in Dispose, before the handlers are
        /// unregistered.
        /// </summary>
        private SimpleOneWayBindingContext<ButtonEditorAppearanceViewModel, ButtonSelections> _buttonSelectionsBinding;
        private SimpleOneWayBindingContext<ButtonEditorAppearanceViewModel, IPageSet> _pageSetSettingsBinding;

        /// <summary>
        /// The sub-editor currently open. ShowSubEditor replaces it, and OnLocalize forwards
        /// culture changes to it.
        /// </summary>
        private IMvxViewModel _subEditorViewModel;

        /// <summary>
        /// Runs once per type. Each Add pairs a view model property (left lambda) with the model
        /// property whose value is copied into it.
        /// </summary>
        static ButtonEditorAppearanceViewModel()
        {
            BorderThicknessTypeValueConverter = new BorderThicknessTypeValueConverter();
            
            var pageSetSettingsBindingDescription = new SimpleOneWayBindingDescription<ButtonEditorAppearanceViewModel, IPageSet>();
            pageSetSettingsBindingDescription.Add(vm => vm.DefaultFontFamily, m => m.FontFamily);
            pageSetSettingsBindingDescription.Add(vm => vm.DefaultFontSize, m => m.FontSize);
            pageSetSettingsBindingDescription.Add(vm => vm.DefaultFontStyle, m => m.FontStyle);
            pageSetSettingsBindingDescription.Add(vm => vm.DefaultSmartSymLayout, m => m.SmartSymLayout);
            pageSetSettingsBindingDescription.Add(vm => vm.DefaultLinkIndicatorStyle, m => m.LinkIndicatorStyle);
            PageSetSettingsBindingDescription = pageSetSettingsBindingDescription;

            var buttonSelectionsBindingDescription = new SimpleOneWayBindingDescription<ButtonEditorAppearanceViewModel, ButtonSelections>();
            buttonSelectionsBindingDescription.Add(vm => vm.BackgroundColor, m => m.BackgroundColor);
            buttonSelectionsBindingDescription.Add(vm => vm.BorderColor, m => m.BorderColor);
            buttonSelectionsBindingDescription.Add(vm => vm.BorderThickness, m => m.BorderThickness);
            buttonSelectionsBindingDescription.Add(vm => vm.LabelColor, m => m.LabelColor);
            buttonSelectionsBindingDescription.Add(vm => vm.FontSize, m => m.FontSize);
            buttonSelectionsBindingDescription.Add(vm => vm.FontFamily, m => m.FontFamily);
            buttonSelectionsBindingDescription.Add(vm => vm.FontStyle, m => m.FontStyle);
            buttonSelectionsBindingDescription.Add(vm => vm.SmartSymLayout, m => m.SmartSymLayout);
            buttonSelectionsBindingDescription.Add(vm => vm.LinkIndicatorStyle, m => m.LinkIndicatorStyle);
            ButtonSelectionsBindingDescription = buttonSelectionsBindingDescription;
        }

        /// <summary>
        /// The updaters are registered first, then the colours are seeded, then the bindings are
        /// created. A null buttonSelections skips the registration but is still handed to the
        /// selections binding.
        /// </summary>
        public ButtonEditorAppearanceViewModel(IPageSetEditor editor,
                                               ButtonSelections buttonSelections)
            : base(editor, buttonSelections)
        {
            // Resolved per instance from the IoC container at construction time.
            _smartSymLayoutConverter = CoreIoc.Provider.Resolve<IValueConverterLookup>().Find(typeof(SmartSymLayout).Name) as IMvxValueConverter;

            _buttonLinkIndicatorStyeConverter = new ButtonLinkIndicatorStyleValueConverter();
            
            // Register some things
            if (buttonSelections != null)
            {
                // OnModelUpdate is registered as a general updater. A second updater is registered
                // under the BorderColor property name so that border colour writes reach
                // OnUpdateModelBorderColor below. Dispose unregisters both, along with the
                // conflict resolver.
                buttonSelections.RegisterModelUpdater(OnModelUpdate);
                buttonSelections.RegisterModelUpdater(nameof(BorderColor), OnUpdateModelBorderColor);
                buttonSelections.RegisterConflictResolver(OnPropertyConflictResolution);
            }

            // The three colours start non-null. Because the setters compare with Equals, a bound
            // value equal to this starting colour raises no change, and the matching *Name
            // property stays null.
            _borderColor = new BritezaColor(255, 0, 0, 0);
            _backgroundColor = new BritezaColor(255, 0, 0, 0);
            _labelColor = new BritezaColor(255, 0, 0, 0);

            // The bindings are created after the updaters are registered and the fields are set, so
            // values pushed during construction meet a fully prepared instance.
            _pageSetSettingsBinding = new SimpleOneWayBindingContext<ButtonEditorAppearanceViewModel, IPageSet>(this, editor?.PageSet, PageSetSettingsBindingDescription, true);
            // Created after the page-set binding, so the Default* fallbacks are already in place
            // when the per-selection values arrive.
            _buttonSelectionsBinding = new SimpleOneWayBindingContext<ButtonEditorAppearanceViewModel, ButtonSelections>(this, buttonSelections, ButtonSelectionsBindingDescription, true);
            
            Localize();
        }

        /// <summary>
        /// Every caption property follows one pattern. A string.Equals guard returns early on an
        /// unchanged value, so re-running OnLocalize in the same culture raises no notifications.
        /// </summary>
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

        public string DefaultLabel
        {
            get => _defaultLabel;
            private set
            {
                if (string.Equals(_defaultLabel, value))
                {
                    return;
                }

                _defaultLabel = value;
                RaisePropertyChanged(() => DefaultLabel);
            }
        }

        public string BackgroundTitleLabel
        {
            get => _backgroundTitleLabel;
            private set
            {
                if (string.Equals(_backgroundTitleLabel, value))
                {
                    return;
                }

                _backgroundTitleLabel = value;
                RaisePropertyChanged(() => BackgroundTitleLabel);
            }
        }

        public string BorderTitleLabel
        {
            get => _borderTitleLabel;
            private set
            {
                if (string.Equals(_borderTitleLabel, value))
                {
                    return;
                }

                _borderTitleLabel = value;
                RaisePropertyChanged(() => BorderTitleLabel);
            }
        }

        public string LabelTitleLabel
        {
            get => _labelTitleLabel;
            private set
            {
                if (string.Equals(_labelTitleLabel, value))
                {
                    return;
                }

                _labelTitleLabel = value;
                RaisePropertyChanged(() => LabelTitleLabel);
            }
        }

        public string LayoutHeadingLabel
        {
            get => _layoutHeadingLabel;
            private set
            {
                if (string.Equals(_layoutHeadingLabel, value))
                {
                    return;
                }

                _layoutHeadingLabel = value;
                RaisePropertyChanged(() => LayoutHeadingLabel);
            }
        }

        public string LinkVisualizationHeadingLabel
        {
            get => _linkVisualizationHeadingLabel;
            private set
            {
                if (string.Equals(_linkVisualizationHeadingLabel, value))
                {
                    return;
                }

                _linkVisualizationHeadingLabel = value;
                RaisePropertyChanged(() => LinkVisualizationHeadingLabel);
            }
        }

        public string ColorTitleLabel
        {
            get => _colorTitleLabel;
            private set
            {
                if (string.Equals(_colorTitleLabel, value))
                {
                    return;
                }

                _colorTitleLabel = value;
                RaisePropertyChanged(() => ColorTitleLabel);
            }
        }

        public string FontTitleLabel
        {
            get => _fontTitleLabel;
            private set
            {
                if (string.Equals(_fontTitleLabel, value))
                {
                    return;
                }

                _fontTitleLabel = value;
                RaisePropertyChanged(() => FontTitleLabel);
            }
        }

        public string SizeTitleLabel
        {
            get => _sizeTitleLabel;
            private set
            {
                if (string.Equals(_sizeTitleLabel, value))
                {
                    return;
                }

                _sizeTitleLabel = value;
                RaisePropertyChanged(() => SizeTitleLabel);
            }
        }

        public string BoldTitleLabel
        {
            get => _boldTitleLabel;
            private set
            {
                if (string.Equals(_boldTitleLabel, value))
                {
                    return;
                }

                _boldTitleLabel = value;
                RaisePropertyChanged(() => BoldTitleLabel);
            }
        }

        public string ThicknessTitleLabel
        {
            get => _thicknessTitleLabel;
            private set
            {
                if (string.Equals(_thicknessTitleLabel, value))
                {
                    return;
                }

                _thicknessTitleLabel = value;
                RaisePropertyChanged(() => ThicknessTitleLabel);
            }
        }

        public string BackgroundColorTitleLabel
        {
            get => _backgroundColorTitleLabel;
            private set
            {
                if (string.Equals(_backgroundColorTitleLabel, value))
                {
                    return;
                }

                _backgroundColorTitleLabel = value;
                RaisePropertyChanged(() => BackgroundColorTitleLabel);
            }
        }

        public string BorderColorTitleLabel
        {
            get => _borderColorTitleLabel;
            private set
            {
                if (string.Equals(_borderColorTitleLabel, value))
                {
                    return;
                }

                _borderColorTitleLabel = value;
                RaisePropertyChanged(() => BorderColorTitleLabel);
            }
        }

        public string BorderThicknessTitleLabel
        {
            get => _borderThicknessTitleLabel;
            private set
            {
                if (string.Equals(_borderThicknessTitleLabel, value))
                {
                    return;
                }

                _borderThicknessTitleLabel = value;
                RaisePropertyChanged(() => BorderThicknessTitleLabel);
            }
        }

        public string LabelColorTitleLabel
        {
            get => _labelColorTitleLabel;
            private set
            {
                if (string.Equals(_labelColorTitleLabel, value))
                {
                    return;
                }

                _labelColorTitleLabel = value;
                RaisePropertyChanged(() => LabelColorTitleLabel);
            }
        }

        public string LabelSizeTitleLabel
        {
            get => _labelSizeTitleLabel;
            private set
            {
                if (string.Equals(_labelSizeTitleLabel, value))
                {
                    return;
                }

                _labelSizeTitleLabel = value;
                RaisePropertyChanged(() => LabelSizeTitleLabel);
            }
        }

        public string LabelFontTitleLabel
        {
            get => _labelFontTitleLabel;
            private set
            {
                if (string.Equals(_labelFontTitleLabel, value))
                {
                    return;
                }

                _labelFontTitleLabel = value;
                RaisePropertyChanged(() => LabelFontTitleLabel);
            }
        }

        public string LayoutTitleLabel
        {
            get => _layoutTitleLabel;
            private set
            {
                if (string.Equals(_layoutTitleLabel, value))
                {
                    return;
                }

                _layoutTitleLabel = value;
                RaisePropertyChanged(() => LayoutTitleLabel);
            }
        }

        public string LinkVisualizationTitle
        {
            get => _linkVisualizationTitle;
            private set
            {
                if (string.Equals(_linkVisualizationTitle, value))
                {
                    return;
                }

                _linkVisualizationTitle = value;
                RaisePropertyChanged(() => LinkVisualizationTitle);
            }
        }

        /// <summary>
        /// Unlike the other captions, this one is not set in OnLocalize. The BorderThickness setter
        /// sets it each time a thickness value is written.
        /// </summary>
        public string BorderThicknessValueLabel
        {
            get => _borderThicknessValueLabel;
            private set
            {
                if (string.Equals(_borderThicknessValueLabel, value))
                {
                    return;
                }

                _borderThicknessValueLabel = value;
                RaisePropertyChanged(() => BorderThicknessValueLabel);
            }
        }

        /// <summary>
        /// Also raises FontFamily, because the FontFamily getter returns this default whenever no
        /// per-selection family is set.
        /// </summary>
        public string DefaultFontFamily
        {
            get => _defaultFontFamily;
            set
            {
                if (string.Equals(_defaultFontFamily, value))
                {
                    return;
                }

                _defaultFontFamily = value;
                RaisePropertyChanged(() => FontFamily);
                RaisePropertyChanged(() => DefaultFontFamily);
            }
        }

        /// <summary>
        /// Also raises FontSize and LiveLabelSizeName, which read this value when _fontSize is
        /// null. For example, with no override and a default moving from 12 to 14, FontSize now
        /// reads 14 and the size name is looked up for 14.
        /// </summary>
        public float DefaultFontSize
        {
            get => _defaultFontSize;
            set
            {
                // Exact float comparison, so only a bit-for-bit equal value is skipped.
                if (_defaultFontSize == value)
                {
                    return;
                }

                _defaultFontSize = value;
                RaisePropertyChanged(() => FontSize);
                RaisePropertyChanged(() => LiveLabelSizeName);
                RaisePropertyChanged(() => DefaultFontSize);
            }
        }

        /// <summary>
        /// Raises IsFontBold and LiveLabelFontBold but not FontStyle, because the FontStyle getter
        /// returns the raw override without falling back to this default.
        /// </summary>
        public BritezaFontStyle DefaultFontStyle
        {
            get => _defaultFontStyle;
            set
            {
                if (_defaultFontStyle == value)
                {
                    return;
                }

                _defaultFontStyle = value;
                RaisePropertyChanged(() => IsFontBold);
                RaisePropertyChanged(() => LiveLabelFontBold);
                RaisePropertyChanged(() => DefaultFontStyle);
            }
        }

        /// <summary>
        /// Also raises SmartSymLayout and its live label, since both read this default when no
        /// override is set.
        /// </summary>
        public SmartSymLayout DefaultSmartSymLayout
        {
            get => _defaultSmartSymLayout;
            set
            {
                if (_defaultSmartSymLayout == value)
                {
                    return;
                }

                _defaultSmartSymLayout = value;
                RaisePropertyChanged(() => SmartSymLayout);
                RaisePropertyChanged(() => LiveLabelSmartSymLayout);
                RaisePropertyChanged(() => DefaultSmartSymLayout);
            }
        }

        /// <summary>
        /// Also raises LinkIndicatorStyle and its live label, since both read this default when no
        /// override is set.
        /// </summary>
        public LinkIndicatorStyle DefaultLinkIndicatorStyle
        {
            get => _defaultLinkIndicatorStyle;
            set
            {
                if (_defaultLinkIndicatorStyle == value)
                {
                    return;
                }

                _defaultLinkIndicatorStyle = value;
                RaisePropertyChanged(() => LinkIndicatorStyle);
                RaisePropertyChanged(() => LiveLabelLinkIndicatorStyle);
                RaisePropertyChanged(() => DefaultLinkIndicatorStyle);
            }
        }

        public string BackgroundColorName
        {
            get => _backgroundColorName;
            set
            {
                if (string.Equals(_backgroundColorName, value))
                {
                    return;
                }

                _backgroundColorName = value;
                RaisePropertyChanged(() => BackgroundColorName);
            }
        }

        /// <summary>
        /// Set through the selections binding and, through ShowSubEditor, edited by a colour picker
        /// that writes to ButtonSelections directly rather than to this property.
        /// </summary>
        public BritezaColor BackgroundColor
        {
            get => _backgroundColor;
            set
            {
                // The static object.Equals handles null on either side, so assigning null twice
                // raises only one change.
                if (Equals(_backgroundColor, value))
                {
                    return;
                }

                _backgroundColor = value;
                RaisePropertyChanged(() => BackgroundColor);

                // A null colour is shown under the name of BritezaColors.Clear, so the name is
                // never produced from null here.
                BackgroundColorName = BritezaColorToStringValueConverter.Convert(_backgroundColor ?? BritezaColors.Clear);
            }
        }

        public string BorderColorName
        {
            get => _borderColorName;
            set
            {
                if (string.Equals(_borderColorName, value))
                {
                    return;
                }

                _borderColorName = value;
                RaisePropertyChanged(() => BorderColorName);
            }
        }

        /// <summary>
        /// The border colour picker is given this view model rather than ButtonSelections, so a
        /// pick lands here first and is then forwarded to the selections below.
        /// </summary>
        public BritezaColor BorderColor
        {
            get => _borderColor;
            set
            {
                if (Equals(_borderColor, value))
                {
                    return;
                }

                _borderColor = value;
                RaisePropertyChanged(() => BorderColor);
                BorderColorName = BritezaColorToStringValueConverter.Convert(_borderColor ?? BritezaColors.Clear);

                // The equality check stops a loop. The selections binding copies
                // ButtonSelections.BorderColor back into this property, and without the check that
                // copy would write the same value back into the selections again.
                if (!Equals(ButtonSelections.BorderColor, _borderColor))
                {
                    ButtonSelections.BorderColor = _borderColor;
                }
            }
        }

        /// <summary>
        /// Has no equality guard and is written by the selections binding. Each write therefore
        /// re-raises the notification and recomputes BorderThicknessValueLabel, even when the
        /// number is unchanged.
        /// </summary>
        [PropertyChanged.DoNotCheckEquality]
        private float BorderThickness
        {
            get => _borderThickness;
            set
            {
                _borderThickness = value;
                RaisePropertyChanged(() => BorderThickness);

                // When the helper recognises the thickness, the label is the converter's text for
                // that type in Strings.Culture. Any thickness it does not recognise is shown as
                // Strings.Custom.
                if (BorderThicknessHelper.TryGetBorderThicknessType(_borderThickness, out var type))
                {
                    BorderThicknessValueLabel = (string)BorderThicknessTypeValueConverter.Convert(type, typeof(string), null, Strings.Culture);
                }
                else
                {
                    BorderThicknessValueLabel = Strings.Custom;
                }
            }
        }

        public string LabelColorName
        {
            get => _labelColorName;
            set
            {
                if (string.Equals(_labelColorName, value))
                {
                    return;
                }

                _labelColorName = value;
                RaisePropertyChanged(() => LabelColorName);
            }
        }

        /// <summary>
        /// Follows the same pattern as BackgroundColor. The name is rebuilt from the stored colour
        /// each time it changes.
        /// </summary>
        public BritezaColor LabelColor
        {
            get => _labelColor;
            set
            {
                if (Equals(_labelColor, value))
                {
                    return;
                }

                _labelColor = value;
                RaisePropertyChanged(() => LabelColor);
                LabelColorName = BritezaColorToStringValueConverter.Convert(_labelColor);
            }
        }

        /// <summary>
        /// The getter never returns null, because DefaultFontSize is a non-nullable float. When no
        /// override exists, the default is returned.
        /// </summary>
        public float? FontSize
        {
            get => _fontSize ?? DefaultFontSize;
            set
            {
                // The comparison is against the raw field, not the getter. Setting a value that
                // equals the default while no override exists still stores it as an override.
                if (Equals(_fontSize, value))
                {
                    return;
                }

                _fontSize = value;
                RaisePropertyChanged(() => LiveLabelSizeName);
                RaisePropertyChanged(() => FontSize);
            }
        }

        /// <summary>
        /// Relies on FontSize never being null. It looks up the size-info entry for the effective
        /// size and shows that entry's Name.
        /// </summary>
        public string LiveLabelSizeName => FontSizeInfo.FindFontSizeInfo(FontSize.Value).Name;

        /// <summary>
        /// Falls back to DefaultFontFamily. It can still read null when neither the selection nor
        /// the page set supplies a family.
        /// </summary>
        public string FontFamily
        {
            get => _fontFamily ?? DefaultFontFamily;
            set
            {
                if (string.Equals(_fontFamily, value))
                {
                    return;
                }

                _fontFamily = value;
                RaisePropertyChanged(() => FontFamily);
            }
        }

        /// <summary>
        /// Returns the raw override without any fallback, so it is null when the selection has no
        /// style. The effective bold state comes from IsFontBold.
        /// </summary>
        public BritezaFontStyle? FontStyle
        {
            get => _fontStyle;
            set
            {
                if (Equals(_fontStyle, value))
                {
                    return;
                }

                _fontStyle = value;
                RaisePropertyChanged(() => IsFontBold);
                RaisePropertyChanged(() => LiveLabelFontBold);
                RaisePropertyChanged(() => FontStyle);
            }
        }

        /// <summary>
        /// Uses the override if present, otherwise the page-set default. For example, with
        /// FontStyle null and a DefaultFontStyle that includes Bold, this is true.
        /// </summary>
        public bool IsFontBold => (FontStyle ?? DefaultFontStyle).HasFlag(BritezaFontStyle.Bold);

        /// <summary>
        /// Turns the effective bold state into the localized on/off text.
        /// </summary>
        public string LiveLabelFontBold => IsFontBold ? Strings.GenericOn : Strings.GenericOff;

        /// <summary>
        /// Falls back to DefaultSmartSymLayout, so the getter never returns null.
        /// </summary>
        public SmartSymLayout? SmartSymLayout
        {
            get => _smartSymLayout ?? DefaultSmartSymLayout;
            set
            {
                if (Equals(_smartSymLayout, value))
                {
                    return;
                }

                _smartSymLayout = value;
                RaisePropertyChanged(() => LiveLabelSmartSymLayout);
                RaisePropertyChanged(() => SmartSymLayout);
            }
        }

        /// <summary>
        /// Shows the converter's name text for the effective layout, or the enum's ToString when no
        /// converter was resolved.
        /// </summary>
        public string LiveLabelSmartSymLayout => _smartSymLayoutConverter == null
            ? SmartSymLayout.ToString()
            : _smartSymLayoutConverter.Convert(SmartSymLayout, typeof(string), ValueConverterOption.Name, Strings.Culture) as string;

        /// <summary>
        /// Falls back to DefaultLinkIndicatorStyle, so the getter never returns null.
        /// </summary>
        public LinkIndicatorStyle? LinkIndicatorStyle
        {
            get => _linkIndicatorStyle ?? DefaultLinkIndicatorStyle;
            set
            {
                if (Equals(_linkIndicatorStyle, value))
                {
                    return;
                }

                _linkIndicatorStyle = value;
                RaisePropertyChanged(() => LiveLabelLinkIndicatorStyle);
                RaisePropertyChanged(() => LinkIndicatorStyle);
            }
        }

        /// <summary>
        /// Follows the same scheme as LiveLabelSmartSymLayout, using the link indicator style
        /// converter.
        /// </summary>
        public string LiveLabelLinkIndicatorStyle => _buttonLinkIndicatorStyeConverter == null
            ? LinkIndicatorStyle.ToString()
            : _buttonLinkIndicatorStyeConverter.Convert(LinkIndicatorStyle, typeof(string), ValueConverterOption.Name, Strings.Culture) as string;

        /// <summary>
        /// Only forwards to the base implementation.
        /// </summary>
        public override IPageSetEditor Editor => base.Editor;

        /// <summary>
        /// Replaced wholesale by ShowSubEditor. The Equals guard raises a notification only when a
        /// different instance is assigned.
        /// </summary>
        public MvvmCross.ViewModels.IMvxViewModel SubEditorViewModel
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
        /// The bindings are torn down first so no more values are pushed into this instance while
        /// it unregisters. Nulling them makes a second call harmless, because of the
        /// null-conditional calls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Dispose bindings
                _pageSetSettingsBinding?.Dispose();
                _pageSetSettingsBinding = null;

                _buttonSelectionsBinding?.Dispose();
                _buttonSelectionsBinding = null;
                
                // Unregister some stuff
                ButtonSelections?.UnRegisterModelUpdater(OnModelUpdate);
                ButtonSelections?.UnRegisterModelUpdater(nameof(BorderColor), OnUpdateModelBorderColor);
                // Undoes the RegisterConflictResolver call made in the constructor. The meaning of
                // the argument is defined by ButtonSelections.
                ButtonSelections?.UnRegisterConflictResolver(true);
            }

            // The base class is disposed last, after this class has released what it registered.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Opens the sub-editor for one style aspect by building a new view model and assigning it
        /// to SubEditorViewModel. Titles are passed as resource names via nameof, not as localized
        /// text. A value not listed in the switch leaves the current sub-editor in place.
        /// </summary>
        public void ShowSubEditor(ButtonEditorAppearanceSubEditorType subEditor)
        {
            switch (subEditor)
            {
                case ButtonEditorAppearanceSubEditorType.BackgroundColor:
                    SubEditorViewModel = new ColorPickerViewModel(ButtonSelections, nameof(EntityModel.Button.BackgroundColor), nameof(Strings.ButtonBackgroundColorTitle), nameof(Strings.StyleTitle));
                    break;
                case ButtonEditorAppearanceSubEditorType.BorderColor:
                    // Bound to this view model, not ButtonSelections, so picks go through the
                    // BorderColor setter and its write-back to the selections.
                    SubEditorViewModel = new ColorPickerViewModel(this, nameof(EntityModel.Button.BorderColor), nameof(Strings.BorderColorTitle), nameof(Strings.StyleTitle));
                    break;
                case ButtonEditorAppearanceSubEditorType.BorderThickness:
                    SubEditorViewModel = new ButtonEditorBorderThicknessViewModel(ButtonSelections);
                    break;
                case ButtonEditorAppearanceSubEditorType.LabelColor:
                    SubEditorViewModel = new ColorPickerViewModel(ButtonSelections, nameof(EntityModel.Button.LabelColor), nameof(Strings.LabelColorTitle), nameof(Strings.StyleTitle));
                    break;
                case ButtonEditorAppearanceSubEditorType.LabelSize:
                    SubEditorViewModel = new FontSizePickerViewModel(Editor, ButtonSelections, nameof(Strings.StyleTitle));
                    break;
                case ButtonEditorAppearanceSubEditorType.LabelFontName:
                    SubEditorViewModel = new FontPickerViewModel(Editor, ButtonSelections, nameof(Strings.StyleTitle));
                    break;
                case ButtonEditorAppearanceSubEditorType.LabelBold:
                    SubEditorViewModel = new ButtonEditorBoldFontViewModel(Editor, ButtonSelections, nameof(Strings.StyleTitle));
                    break;
                case ButtonEditorAppearanceSubEditorType.SmartSymLayout:
                    SubEditorViewModel = new SmartSymLayoutPickerViewModel(Editor, ButtonSelections);
                    break;
                case ButtonEditorAppearanceSubEditorType.LinkIndicatorStyle:
                    SubEditorViewModel = new LinkIndicatorStylePickerViewModel(Editor, ButtonSelections);
                    break;
            }
        }

        /// <summary>
        /// Assigns every caption for the current culture, then localizes the FontSizeInfo table
        /// that LiveLabelSizeName reads, then passes the call on to any open sub-editor.
        /// </summary>
        protected override void OnLocalize()
        {
            TitleLabel = Strings.StyleTitle;
            DefaultLabel = Strings.DefaultWithParens;

            BackgroundTitleLabel = Strings.ButtonBackgroundTitle;
            BorderTitleLabel = Strings.ButtonBorderTitle;
            LabelTitleLabel = Strings.ButtonLabelTitle;
            LayoutHeadingLabel = Strings.ButtonLayoutTitle;
            LinkVisualizationHeadingLabel = Strings.ButtonLinkVisualization;

            ColorTitleLabel = Strings.ColorTitle;
            ThicknessTitleLabel = Strings.ThicknessTitle;
            FontTitleLabel = Strings.FontTitle;
            SizeTitleLabel = Strings.SizeTitle;
            BoldTitleLabel = Strings.BoldTitle;

            BackgroundColorTitleLabel = Strings.ButtonBackgroundColorTitle;
            BorderColorTitleLabel = Strings.BorderColorTitle;
            BorderThicknessTitleLabel = Strings.BorderThicknessTitle;

            LabelColorTitleLabel = Strings.LabelColorTitle;
            LabelSizeTitleLabel = Strings.LabelSizeTitle;
            LabelFontTitleLabel = Strings.LabelFontTitle;

            LayoutTitleLabel = Strings.Layout;
            LinkVisualizationTitle = Strings.LinkVisualization;
            
            FontSizeInfo.Localize();
            
            SubEditorViewModel?.TryLocalize();
        }

        /// <summary>
        /// Turns a border colour change into undoable edit operations. For a visible colour, it
        /// also sets a thin border when the current thickness is None. Buttons are grouped by page
        /// layout, and each group is handed to HandleMultiSelectEditingOperations with its grid
        /// positions. For example, three buttons (two on layout A, one on B) with thickness None
        /// and a non-clear colour give two calls, with four and two operations.
        /// </summary>
        protected void OnUpdateModelBorderColor(List<ButtonSelections.ButtonSelection> source, PropertyChangedEventArgs propertyChangedEventArgs, object newValue, bool isElementPlacement)
        {
            // Looked up by reflection because PropertyEditOperation takes the target property as a
            // PropertyInfo.
            var borderColorPropertyInfo = typeof(EntityModel.Button).GetRuntimeProperty(nameof(EntityModel.Button.BorderColor));
            var borderThicknessPropertyInfo = typeof(EntityModel.Button).GetRuntimeProperty(nameof(EntityModel.Button.BorderThickness));

            var v = newValue as BritezaColor;
            // True only when the selections' current thickness is recognised and is None. An
            // unrecognised custom thickness is never replaced.
            var isOutsideBorderThicknessOff = BorderThicknessHelper.TryGetBorderThicknessType(ButtonSelections.BorderThickness, out var borderThicknessType) && borderThicknessType == BorderThicknessType.None;
            // A null or Clear colour changes only the colour, since adding a border would have
            // nothing visible to draw.
            var isBorderThicknessDesired = v != null && !v.Equals(BritezaColors.Clear) && isOutsideBorderThicknessOff;
            // Passed as a resource name, so the undo entry describes either the colour alone or
            // the colour plus thickness.
            var undoPropertyChangeDescription = !isBorderThicknessDesired ? nameof(Strings.ButtonBorderColorChangeDescription) : nameof(Strings.ButtonBorderColorAndThicknessChangeDescription);

            // Selections without a Button are skipped. The rest are grouped so that each page
            // layout gets its own operation list and its own call.
            foreach (var group in source.Where(buttonSelection => buttonSelection.Button != null)
                                        .GroupBy(buttonSelection => buttonSelection.ElementPlacement.PageLayout))
            {
                var editOperations = new List<IEditOperation>();
                var pageLayout = group.Key;

                foreach (var buttonSelection in group)
                {
                    editOperations.Add(new PropertyEditOperation<EntityModel.Button>(buttonSelection.Button, borderColorPropertyInfo, newValue, ""));
                    if (isBorderThicknessDesired)
                    {
                        // Uses the thickness value the helper defines for Thin. It is added right
                        // after the same button's colour operation.
                        editOperations.Add(new PropertyEditOperation<EntityModel.Button>(buttonSelection.Button, borderThicknessPropertyInfo, BorderThicknessHelper.GetBorderThickness(BorderThicknessType.Thin), ""));
                    }
                }

                // Called once per layout, with that layout's operations and the grid positions of
                // its selected buttons.
                HandleMultiSelectEditingOperations(editOperations, undoPropertyChangeDescription, pageLayout, group.Select(bs => bs.ElementPlacement.GridPosition));
            }
        }
    }
}
