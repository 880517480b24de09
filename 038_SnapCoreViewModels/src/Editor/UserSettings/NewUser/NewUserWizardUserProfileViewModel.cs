/*
 * Runs the profile page of the new-user wizard, where the user enters a name and may pick a
 * primary language. Typed text goes into RawName, whose setter trims it and validates it through
 * the user service. Name holds only a name that passed, and NextEnabled follows the validation
 * result. Languages come from the bundled page sets, and choosing one opens a language sub view
 * model that hides the page's navigation until it reports a choice or closes. The wizard's
 * selection callback hears about a new language only while the name is valid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Services.Impl;
using Snap.Core.ViewModels.Common;
using Briteza.LanguageModel.Core;
using Strings = Snap.Core.Locale.Strings;

namespace Snap.Core.ViewModels.Editor.UserSettings.NewUser
{
    public sealed class NewUserWizardUserProfileViewModel : NewUserWizardPageViewModelBase
    {
        /// <summary>
        /// Resolved at construction and used only to validate names.
        /// </summary>
        private readonly IUserService _userService = CoreIoc.Provider.Resolve<IUserService>();

        public NewUserWizardUserProfileViewModel(NewUserWizardViewModel parentWizard,  bool showLanguageOption, IMvxCommand nextCommand, Action onSelectionChanged, string name = null) : base(parentWizard)
        {
            // With a null name the setter sees no change and skips validation; the Localize call
            // at the end of the constructor validates in that case, so both paths end with
            // ErrorMessage and NextEnabled set.
            RawName = name;
            NextCommand = nextCommand;
            _onSelectionChanged = onSelectionChanged;
            ShowLanguage = showLanguageOption;
            // OrderBy is deferred: the bundled page sets are read once here, but the sort by
            // language key reruns whenever the options are enumerated, using a comparer for the
            // culture current at construction.
            _languageOptions = GetAvailableLanguages().OrderBy(g => g.LanguageKey, new CultureNameComparer(Strings.Culture));
            // The first option in sorted order is the default; First throws if no bundled page set
            // supplies a language code.
            _selectedLanguageItem = _languageOptions.First();

            EditLanguageCommand = new MvxCommand(OpenLanguageEditor);
            var resourceService = CoreIoc.Provider.Resolve<IResourceService>();
            EditImage = resourceService.GetImage("edit.emf");

            Localize();
        }

        public override NewUserWizardPageType PageType => NewUserWizardPageType.Profile;

        private string prompt;
        public string PromptText
        {
            get => this.prompt;
            private set
            {
                if (string.Equals(this.prompt, value, StringComparison.Ordinal))
                    return;

                this.prompt = value;
                RaisePropertyChanged(nameof(PromptText));
            }
        }

        private string nameLabel;
        public string NameLabel
        {
            get => this.nameLabel;
            private set
            {
                if (string.Equals(this.nameLabel, value, StringComparison.Ordinal))
                    return;

                this.nameLabel = value;
                RaisePropertyChanged(nameof(NameLabel));
            }
        }

        private string errorMessage;
        public string ErrorMessage
        {
            get => this.errorMessage;
            private set
            {
                if (string.Equals(this.errorMessage, value, StringComparison.Ordinal))
                    return;

                this.errorMessage = value;
                RaisePropertyChanged(nameof(ErrorMessage));
            }
        }

        public IMvxCommand NextCommand { get; }

        /// <summary>
        /// Trimmed, validated name, or null when the input is empty or invalid.
        /// </summary>
        private string name;
        public string Name
        {
            get => this.name;
            set
            {
                if (string.Equals(this.name, value, StringComparison.Ordinal))
                    return;

                this.name = value;
                RaisePropertyChanged(nameof(Name));
            }
        }

        private string _rawName;

        /// <summary>
        /// Text as typed; every change revalidates it through UpdateName.
        /// </summary>
        public string RawName
        {
            get => _rawName;
            set
            {
                if (string.Equals(_rawName, value, StringComparison.Ordinal))
                    return;

                _rawName = value;
                RaisePropertyChanged(nameof(RawName));

                UpdateName(_rawName);
            }
        }

        private string languageLabel;
        public string LanguageLabel
        {
            get => this.languageLabel;
            private set
            {
                if (string.Equals(this.languageLabel, value, StringComparison.Ordinal))
                    return;

                this.languageLabel = value;
                RaisePropertyChanged(nameof(LanguageLabel));
            }
        }

        /// <summary>
        /// Both read the current selection and are raised by OnLanguageChanged.
        /// </summary>
        public string LanguageText => _selectedLanguageItem?.TargetLanguageName;
        public string SelectedLanguageKey => _selectedLanguageItem?.LanguageKey;

        public IMvxCommand EditLanguageCommand { get; }
        public IBritezaImage EditImage { get; }

        public NewUserWizardLanguageViewModel LanguageViewModel
        {
            get => languageViewModel;
            private set
            {
                if (Equals(languageViewModel, value))
                {
                    return;
                }

                languageViewModel = value;
                RaisePropertyChanged(nameof(LanguageViewModel));
            }
        }

        public bool ShowLanguage { get; }

        public bool ShowLanguagePicker
        {
            get => showLanguagePicker;
            private set
            {
                if (showLanguagePicker == value)
                    return;

                showLanguagePicker = value;
                RaisePropertyChanged(nameof(ShowLanguagePicker));
            }
        }

        public override void Localize()
        {
            base.Localize();

            PromptText = Strings.UserProfilePrompt;
            NameLabel = Strings.Name;
            LanguageLabel = Strings.PrimaryLanguageTitle;

            // Validating again refreshes the error message in the new language.
            UpdateName(_rawName);

            LanguageViewModel?.Localize();
        }

        /// <summary>
        /// Example: "  Ana " is trimmed to "Ana", and if the service returns Success, Name becomes
        /// "Ana", the error clears and Next is enabled. NullOrEmpty clears Name with no error, so
        /// an empty field shows no message. The four failure results clear Name and show the
        /// validator's text. A result not listed leaves Name and ErrorMessage as they were, but
        /// Next is still disabled.
        /// </summary>
        private void UpdateName(string name)
        {
            name = name?.Trim();
            NameValidationResult validationResult = _userService.ValidateNewUserName(name);

            switch (validationResult)
            {
                case NameValidationResult.Success:
                    Name = name;
                    ErrorMessage = null;
                    break;
                case NameValidationResult.NullOrEmpty:
                    Name = null;
                    ErrorMessage = null;
                    break;
                case NameValidationResult.InvalidCharacters:
                case NameValidationResult.MaxLengthExceeded:
                case NameValidationResult.SystemReserved:
                case NameValidationResult.AlreadyExists:
                    Name = null;
                    ErrorMessage = NameValidator.ResultToString(validationResult, NameValidationType.User);
                    break;
            }

            NextEnabled = validationResult == NameValidationResult.Success;
        }     

        private void OpenLanguageEditor()
        {
            // Created on first use and reused, so later openings keep its state.
            if (LanguageViewModel == null)
                LanguageViewModel = new NewUserWizardLanguageViewModel(_languageOptions, _selectedLanguageItem, OnLanguageChanged, CloseLanguagePicker);

            // While the picker is open, the page's back, next and progress controls are hidden;
            // CloseLanguagePicker restores them.
            ShowLanguagePicker = true;
            ShowBackButton = false;
            ShowNextButton = false;
            ShowPageProgress = false;
        }

        /// <summary>
        /// Updates the selection and closes the picker, then reports the change to the wizard only
        /// while the name is valid.
        /// </summary>
        private void OnLanguageChanged(LanguageInfoItem selectedLanguage)
        {
            _selectedLanguageItem = selectedLanguage;

            RaisePropertyChanged(nameof(LanguageText));
            RaisePropertyChanged(nameof(SelectedLanguageKey));

            CloseLanguagePicker();

            if (NextEnabled)
                _onSelectionChanged();
        }

        /// <summary>
        /// Also given to the language view model as its close callback, so closing without a choice
        /// restores the same controls.
        /// </summary>
        private void CloseLanguagePicker()
        {
            ShowLanguagePicker = false;
            ShowBackButton = true;
            ShowNextButton = true;
            ShowPageProgress = true;
        }

        /// <summary>
        /// Collects one item per language code across all bundled page sets except developer ones.
        /// </summary>
        private static IEnumerable<LanguageInfoItem> GetAvailableLanguages()
        {
            var uniqueLanguages = new Dictionary<string, LanguageInfoItem>();

            // We want to display a language as soon as a page set in the language is available (we no longer
            // require the whole pageset bundle to be supported).
            // Hence we only check what each page set supports, and do not do some check of the whole pageset
            // bundle.
            var bundledPageSetService = CoreIoc.Provider.Resolve<IBundledPageSetService>();
            IEnumerable<PageSetInfo> packagesAvailable = bundledPageSetService.GetBundledPageSets().Where(ps => ps.Metadata.Category != PageSetCategory.Developer);
            foreach (PageSetInfo packageSetInfo in packagesAvailable)
            {
                foreach (string key in packageSetInfo.Metadata.OrderedLanguageCodes)
                {
                    string iso = key.ConformToIso();
                    // Keyed by the result of ConformToIso, so the first page set to list a code
                    // supplies its item and later duplicates are skipped.
                    if (!uniqueLanguages.ContainsKey(iso))
                        uniqueLanguages.Add(iso, new LanguageInfoItem(new LanguageInfo(iso, LanguageSupport.All), false));
                }
            }

            // The dictionary is filled eagerly; only this projection is lazy.
            return uniqueLanguages.Select(pair => pair.Value);
        }

        /// <summary>
        /// Sorted options shared with the language view model; _selectedLanguageItem starts at the
        /// first of them.
        /// </summary>
        private readonly IEnumerable<LanguageInfoItem> _languageOptions;
        private LanguageInfoItem _selectedLanguageItem;

        private readonly Action _onSelectionChanged;

        private NewUserWizardLanguageViewModel languageViewModel;

        private bool showLanguagePicker;
    }
}
