/*
 * Backs the preferences page of system settings: passcode state, full-screen mode and the editor
 * language, plus localized labels and an optional sub-editor. The constructor builds two binding
 * contexts from static descriptions. One pairs IsPasscodeEnabled with the global settings'
 * PasscodeEnabled. The other pairs FullScreenEnabled with the full-screen service, and is built
 * only when that service resolves. Setting CurrentEditorLanguage saves it to the global settings,
 * switches the Localizer's locale and clears cached URIs, while Localize rereads every label.
 * ShowSubEditor swaps in a language picker that is handed this view model, or a passcode view
 * model.
 */
using System;
using System.Globalization;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using MvvmCross.ViewModels;

namespace Snap.Core.ViewModels.Editor.SystemSettings
{
    public class SystemSettingsPreferencesViewModel : SnapViewModelBase, IParentEditorViewModel
    {
        /// <summary>
        /// Shared by all instances: pairs the view model's FullScreenEnabled with the service's
        /// FullScreenEnabled, and each instance supplies its own service through a binding context.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<SystemSettingsPreferencesViewModel, IFullScreenService>
            FullScreenBindingDescription = new SimpleOneWayBindingDescription<SystemSettingsPreferencesViewModel, IFullScreenService>().
                Add(vm => vm.FullScreenEnabled, m => m.FullScreenEnabled);

        /// <summary>
        /// Pairs IsPasscodeEnabled with the settings' PasscodeEnabled; nothing else in this class
        /// assigns IsPasscodeEnabled, since its setter is private.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<SystemSettingsPreferencesViewModel, IGlobalSettings> SettingsBindingDescription =
            new SimpleOneWayBindingDescription<SystemSettingsPreferencesViewModel, IGlobalSettings>()
                .Add(vm => vm.IsPasscodeEnabled, m => m.PasscodeEnabled);

        /// <summary>
        /// Resolved in the field initializer, so it is already set when the constructor body builds
        /// the settings binding context.
        /// </summary>
        private readonly IGlobalSettings _globalSettings = CoreIoc.Provider.Resolve<IGlobalSettings>();
        /// <summary>
        /// Stays null when no IFullScreenService is registered; the constructor and the
        /// FullScreenEnabled setter both check for that.
        /// </summary>
        private readonly IFullScreenService _fullScreenService;
        private string _currentEditorLanguage;
        /// <summary>
        /// Null when the full-screen service is missing, and again after Dispose.
        /// </summary>
        private SimpleOneWayBindingContext<SystemSettingsPreferencesViewModel, IFullScreenService> _fullScreenBindingContext;
        private bool _fullScreenEnabled;
        private SimpleOneWayBindingContext<SystemSettingsPreferencesViewModel, IGlobalSettings> _settingsBindingContext;

        public SystemSettingsPreferencesViewModel(IPageSetEditor editor)
        {
            // TryResolve leaves the field null instead of failing when nothing is registered, so
            // the full-screen binding is optional while the settings binding is always created.
            CoreIoc.Provider.TryResolve(out _fullScreenService);
            if (_fullScreenService != null)
            {
                _fullScreenBindingContext = new SimpleOneWayBindingContext<SystemSettingsPreferencesViewModel,
                    IFullScreenService>(this,
                    _fullScreenService,
                    FullScreenBindingDescription, true);
            }

            _settingsBindingContext = new SimpleOneWayBindingContext<SystemSettingsPreferencesViewModel,
                IGlobalSettings>(this,
                _globalSettings,
                SettingsBindingDescription, true);

            Editor = editor;
            // Assigning the property rather than the field runs its setter. The field starts null,
            // so any non-null locale name changes it, and the setter then saves it, applies it to
            // the Localizer and clears cached URIs during construction. For example, a current
            // locale of "de-DE" writes "de-DE" to EditorLanguage and saves.
            CurrentEditorLanguage = Localizer.Instance.CurrentLocale.Name;
            // Runs after the language is applied, so the labels are read once the locale has been
            // set.
            Localize();
        }

        public bool FullScreenEnabled
        {
            get => _fullScreenEnabled;

            set
            {
                // The equality guard stops repeated notifications and service writes when the same
                // value is assigned again.
                if (_fullScreenEnabled == value) return;
                _fullScreenEnabled = value;
                RaisePropertyChanged(() => FullScreenEnabled);
                // Only pushes to the service when the value differs from the service's own, so a
                // value that already matches the service is not written back to it.
                if (_fullScreenService != null && _fullScreenService.FullScreenEnabled != _fullScreenEnabled)
                {
                    _fullScreenService.FullScreenEnabled = value;
                }
            }
        }


        public bool IsPasscodeEnabled
        {
            get => isPasscodeEnabled;
            private set
            {
                if (isPasscodeEnabled == value) return;
                isPasscodeEnabled = value;
                // PasscodeOptionValueLabel is computed from this flag, so it is notified alongside
                // it.
                RaisePropertyChanged(() => PasscodeOptionValueLabel);
                RaisePropertyChanged(() => IsPasscodeEnabled);
            }
        }

        public string TitleLabel
        {
            get => titleLabel;
            private set
            {
                if (string.Equals(titleLabel, value, StringComparison.Ordinal)) return;
                titleLabel = value;
                RaisePropertyChanged(() => TitleLabel);
            }
        }

        public string PasscodeHeaderLabel
        {
            get => passcodeHeaderLabel;
            private set
            {
                if (string.Equals(passcodeHeaderLabel, value, StringComparison.Ordinal)) return;
                passcodeHeaderLabel = value;
                RaisePropertyChanged(() => PasscodeHeaderLabel);
            }
        }

        public string PasscodeOptionTitleLabel
        {
            get => passcodeOptionTitleLabel;
            private set
            {
                if (string.Equals(passcodeOptionTitleLabel, value, StringComparison.Ordinal)) return;
                passcodeOptionTitleLabel = value;
                RaisePropertyChanged(() => PasscodeOptionTitleLabel);
            }
        }

        public string PasscodeOptionValueLabel
        {
            // Computed on every read, with no backing field: true gives the On string and false
            // the Off string. Localize raises its change so the text follows a language switch.
            get => IsPasscodeEnabled ? Core.Locale.Strings.GenericOn : Core.Locale.Strings.GenericOff;
        }

        public string FullScreenHeaderLabel
        {
            get => fullScreenHeaderLabel;
            private set
            {
                if (string.Equals(fullScreenHeaderLabel, value, StringComparison.Ordinal)) return;
                fullScreenHeaderLabel = value;
                RaisePropertyChanged(() => FullScreenHeaderLabel);
            }
        }

        public string FullScreenEnabledTitle
        {
            get => fullScreenEnabledTitle;
            private set
            {
                if (string.Equals(fullScreenEnabledTitle, value, StringComparison.Ordinal)) return;
                fullScreenEnabledTitle = value;
                RaisePropertyChanged(() => FullScreenEnabledTitle);
            }
        }

        public string FullScreenDescLabel
        {
            get => fullScreenDescLabel;
            private set
            {
                if (string.Equals(fullScreenDescLabel, value, StringComparison.Ordinal)) return;
                fullScreenDescLabel = value;
                RaisePropertyChanged(() => FullScreenDescLabel);
            }
        }

        public string EditorLanguageTitle
        {
            get => editorLanguageTitle;
            private set
            {
                if (string.Equals(editorLanguageTitle, value, StringComparison.Ordinal)) return;
                editorLanguageTitle = value;
                RaisePropertyChanged(() => EditorLanguageTitle);
            }
        }

        public string EditorLanguageLabel
        {
            get => editorLanguageLabel;
            private set
            {
                if (string.Equals(editorLanguageLabel, value, StringComparison.Ordinal)) return;
                editorLanguageLabel = value;
                RaisePropertyChanged(() => EditorLanguageLabel);
            }
        }

        public string CurrentEditorLanguageFriendlyName
        {
            // Built from the stored culture name on each read, so "fr-FR" yields "français
            // (France)". A null or unknown name makes the CultureInfo constructor throw, so this
            // relies on CurrentEditorLanguage holding a valid name; the constructor assigns it
            // from the current locale.
            get => new CultureInfo(CurrentEditorLanguage).NativeName;
        }

        public string CurrentEditorLanguage
        {
            get => _currentEditorLanguage;
            set
            {
                // Ordinal comparison: names that differ only in case count as a change and lead to
                // a save.
                if (string.Equals(_currentEditorLanguage, value, StringComparison.Ordinal)) return;
                _currentEditorLanguage = value;
                // The friendly name derives from this value, so both are notified.
                RaisePropertyChanged(() => CurrentEditorLanguageFriendlyName);
                RaisePropertyChanged(() => CurrentEditorLanguage);

                // Resolves the settings again here instead of using _globalSettings, then saves at
                // once so the chosen language persists.
                var settings = CoreIoc.Provider.Resolve<IGlobalSettings>();
                settings.EditorLanguage = _currentEditorLanguage;
                settings.Save(true);

                // A null language is still saved, but the Localizer's locale is left as it was,
                // because a CultureInfo cannot be built from null.
                if (_currentEditorLanguage != null)
                {
                    Localizer.Instance.CurrentLocale = new CultureInfo(_currentEditorLanguage);
                }

                // The null-conditional covers a null result from Resolve, in which case no cache
                // is cleared.
                CoreIoc.Provider.Resolve<SnapApplication>()?.ClearCachedUris();
            }
        }


        /// <summary>
        /// Releases both binding contexts and nulls them, so a second call finds nothing left to
        /// dispose.
        /// </summary>
        public void Dispose()
        {
            _fullScreenBindingContext?.Dispose();
            _fullScreenBindingContext = null;
            _settingsBindingContext?.Dispose();
            _settingsBindingContext = null;

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Backing fields for the properties above; the label fields stay null until the
        /// constructor calls Localize.
        /// </summary>
        private bool isPasscodeEnabled;

        private string titleLabel;

        private string passcodeHeaderLabel;

        private string passcodeOptionTitleLabel;

        private string fullScreenHeaderLabel;

        private string fullScreenEnabledTitle;

        private string fullScreenDescLabel;

        private string editorLanguageTitle;

        private string editorLanguageLabel;

        public IPageSetEditor Editor
        {
            get => editor;
            set
            {
                if (Equals(editor, value)) return;
                editor = value;
                RaisePropertyChanged(() => Editor);
            }
        }

        private IPageSetEditor editor;

        /// <summary>
        /// Rereads every label from the locale strings. Each setter ignores an identical string, so
        /// calling this again in the same locale raises no change for those labels.
        /// </summary>
        public void Localize()
        {
            TitleLabel = Core.Locale.Strings.SystemSettingsCategory_Preferences;
            PasscodeHeaderLabel = Core.Locale.Strings.PasscodeContentHeader;
            PasscodeOptionTitleLabel = Core.Locale.Strings.PasscodeTitle;
            FullScreenHeaderLabel = Core.Locale.Strings.FullScreenTitle;
            FullScreenEnabledTitle = Core.Locale.Strings.FullScreenEnabledTitle;
            FullScreenDescLabel = Core.Locale.Strings.FullScreenDescLabel;
            EditorLanguageTitle = Core.Locale.Strings.SystemSettingsLanguageSettingTitle;
            EditorLanguageLabel = Core.Locale.Strings.SystemSettingsLanguageSettingLabel;

            // The two computed properties have no setter to raise their change, so they are
            // notified here.
            RaisePropertyChanged(() => PasscodeOptionValueLabel);
            RaisePropertyChanged(() => CurrentEditorLanguageFriendlyName);
            // Passes the refresh on to the open sub-editor, if there is one.
            SubEditorViewModel?.TryLocalize();
        }

        /// <summary>
        /// Assigned by ShowSubEditor; null means no sub-editor is shown.
        /// </summary>
        public IMvxViewModel SubEditorViewModel
        {
            get => subEditorViewModel;
            set
            {
                if (Equals(subEditorViewModel, value)) return;
                subEditorViewModel = value;
                RaisePropertyChanged(() => SubEditorViewModel);
            }
        }

        private IMvxViewModel subEditorViewModel;


        /// <summary>
        /// An enum value with no matching case leaves the current sub-editor in place.
        /// </summary>
        public void ShowSubEditor(SystemSettingsPreferencesSubEditorType subEditor)
        {
            switch (subEditor)
            {
                case SystemSettingsPreferencesSubEditorType.None:
                    SubEditorViewModel = null;
                    return;
                case SystemSettingsPreferencesSubEditorType.Language:
                    var localeOptions = Localizer.Instance.GetAppLocales();
                    var currentLocale = Localizer.Instance.DefaultLocaleName;
                    // The target property is given as the literal string "CurrentEditorLanguage"
                    // rather than through nameof, so renaming that property means updating this
                    // string too. The title keys are passed as resource key names, not as
                    // localized text, along with the Localizer's default locale name.
                    SubEditorViewModel = new SimpleLanguagePickerViewModel(this,
                        "CurrentEditorLanguage",
                        localeOptions,
                        nameof(Core.Locale.Strings.SystemSettingsLanguageSettingTitle),
                        nameof(Core.Locale.Strings.SystemSettingsCategory_Preferences),
                        currentLocale);
                    break;
                case SystemSettingsPreferencesSubEditorType.Passcode:
                    // Receives the category's resource key name, as the language picker does.
                    SubEditorViewModel = new SystemSettingsPasscodeViewModel(nameof(Core.Locale.Strings.SystemSettingsCategory_Preferences));
                    break;
            }
        }
    }
}
