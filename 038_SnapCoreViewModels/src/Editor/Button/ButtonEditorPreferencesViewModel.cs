/*
 * Keeps a button editor's preferences panel, covering content type and language, in step with the
 * selected buttons and with the languages of the page set and its current page. A static one-way
 * binding description copies the selections' ContentType and Language into this view model.
 * Setting ButtonLanguage writes back to ButtonSelections.Language, and OnUpdateModelLanguage is
 * registered as the updater for that property. Weak subscriptions on the page set, its navigator
 * and the current page feed PageSetLanguage and PageLanguage, and each language setter refreshes
 * the label. ShowSubEditor opens a language picker bound to EffectiveButtonLanguage, and Dispose
 * releases the bindings and registrations.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Utilities;
using MvvmCross.ViewModels;

namespace Snap.Core.ViewModels.Editor.Button
{
    /// <summary>
    /// The editor for a button
    /// </summary>
    /// <seealso cref="Button.BaseButtonEditorViewModel" />
    public class ButtonEditorPreferencesViewModel : BaseButtonEditorViewModel
    {
        private readonly ILanguageService _languageService;

        /// <summary>
        /// Built once in the static constructor and shared by every instance; it maps
        /// ButtonContentType and ButtonLanguage to the model's ContentType and Language.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<ButtonEditorPreferencesViewModel, ButtonSelections>
            ButtonSelectionsBindingDescription;

        private ButtonContentType _buttonContentType;
        private string _buttonLanguage;
        private SimpleOneWayBindingContext<ButtonEditorPreferencesViewModel, ButtonSelections> _buttonSelectionsBinding;
        private IDisposable _currentPageBinding;
        private string _languageLabel;
        private string _pageLanguage;
        /// <summary>
        /// Tied to whichever page was current when it was created; OnCurrentPageChanged disposes
        /// and replaces it on each page switch.
        /// </summary>
        private IDisposable _pageLanguageBinding;
        private string _pageSetLanguage;
        private IDisposable _pageSetLanguageBinding;
        private string _title;
        private string _defaultButtonLanguageTag;
        private string _languageTitle;
        private IMvxViewModel _subEditorViewModel;

        static ButtonEditorPreferencesViewModel()
        {
            var description = new SimpleOneWayBindingDescription<ButtonEditorPreferencesViewModel, ButtonSelections>();
            description.Add(vm => vm.ButtonContentType, m => m.ContentType);
            description.Add(vm => vm.ButtonLanguage, m => m.Language);
            ButtonSelectionsBindingDescription = description;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ButtonEditorPreferencesViewModel"/> class.
        /// </summary>
        /// <param name="editor">The data model for this editor.</param>
        /// <param name="buttonSelections"></param>
        public ButtonEditorPreferencesViewModel(IPageSetEditor editor, ButtonSelections buttonSelections)
            : base(editor, buttonSelections)
        {
            // Resolved from the container and used only by ShowSubEditor to list languages.
            _languageService = CoreIoc.Provider.Resolve<ILanguageService>();

            // A null buttonSelections is tolerated: the null-conditional calls skip registration,
            // and the ButtonLanguage setter checks for null before writing back.
            buttonSelections?.RegisterModelUpdater(OnModelUpdate);
            buttonSelections?.RegisterModelUpdater(nameof(ButtonSelections.Language), OnUpdateModelLanguage);
            buttonSelections?.RegisterConflictResolver(OnPropertyConflictResolution);
            buttonSelections?.RegisterCommandSequenceUpdater(CommandSequenceUpdateHandler);

            // With updateImmediately the current model values are pushed into the properties at once, so
            // their setters run during construction.
            _buttonSelectionsBinding = new SimpleOneWayBindingContext<ButtonEditorPreferencesViewModel, ButtonSelections>(this,
                    buttonSelections, ButtonSelectionsBindingDescription, updateImmediately: true);
            // Runs after the binding has filled ButtonLanguage, so the first label refresh from
            // OnLanguageChanged already sees the button's own language.
            UpdateLanguageBindings();

            Localize();
        }

        public ButtonContentType ButtonContentType
        {
            get { return _buttonContentType; }
            set
            {
                if (_buttonContentType == value) return;
                _buttonContentType = value;
                RaisePropertyChanged(nameof(ButtonContentType));
            }
        }

        public string ButtonLanguage
        {
            get { return _buttonLanguage; }
            set
            {
                // The comparison is ordinal, so a case-only change such as "en-us" to "en-US"
                // still counts as a change and is written to the model.
                if (string.Equals(_buttonLanguage, value, StringComparison.Ordinal)) return;
                _buttonLanguage = value;
                // EffectiveButtonLanguage derives from this value, so its change is raised too. If
                // the one-way binding echoes the written value back, the equality check above
                // stops the loop.
                RaisePropertyChanged(nameof(EffectiveButtonLanguage));
                RaisePropertyChanged(nameof(ButtonLanguage));
                if (ButtonSelections != null) ButtonSelections.Language = value;
                UpdateLanguageLabel();
            }
        }

        public string PageSetLanguage
        {
            get { return _pageSetLanguage; }
            set
            {
                // Both derived values, the default and the effective button language, depend on
                // the page set language, so both are raised.
                if (string.Equals(_pageSetLanguage, value, StringComparison.Ordinal)) return;
                _pageSetLanguage = value;
                RaisePropertyChanged(nameof(EffectiveDefaultLanguage));
                RaisePropertyChanged(nameof(EffectiveButtonLanguage));
                RaisePropertyChanged(nameof(PageSetLanguage));
                UpdateLanguageLabel();
            }
        }

        public string PageLanguage
        {
            get { return _pageLanguage; }
            set
            {
                if (string.Equals(_pageLanguage, value, StringComparison.Ordinal)) return;
                _pageLanguage = value;
                RaisePropertyChanged(nameof(EffectiveDefaultLanguage));
                RaisePropertyChanged(nameof(EffectiveButtonLanguage));
                RaisePropertyChanged(nameof(PageLanguage));
                UpdateLanguageLabel();
            }
        }

        /// <summary>
        /// A page language overrides the page set language. For example, page null and page set
        /// "fr" gives "fr".
        /// </summary>
        private string EffectiveDefaultLanguage => PageLanguage ?? PageSetLanguage;

        public string LanguageLabel
        {
            get { return _languageLabel; }
            private set
            {
                if (string.Equals(_languageLabel, value, StringComparison.Ordinal)) return;
                _languageLabel = value;
                RaisePropertyChanged(nameof(LanguageLabel));
            }
        }

        public string DefaultButtonLanguageTag
        {
            get { return _defaultButtonLanguageTag; }
            private set
            {
                if (string.Equals(_defaultButtonLanguageTag, value, StringComparison.Ordinal)) return;
                _defaultButtonLanguageTag = value;
                RaisePropertyChanged(nameof(DefaultButtonLanguageTag));
            }
        }

        public string EffectiveButtonLanguage
        {
            // Resolution order is button, then page, then page set. For example, button null, page
            // "de" and page set "en" gives "de".
            get { return ButtonLanguage ?? PageLanguage ?? PageSetLanguage; }
            set
            {
                // Compares against the resolved value rather than ButtonLanguage, so picking the
                // language already shown does nothing.
                if (string.Equals(EffectiveButtonLanguage, value, StringComparison.Ordinal)) return;

                if (ButtonContentType != ButtonContentType.Inflector)
                {
                    // For non-Inflector buttons, choosing the inherited default (compared
                    // case-insensitively) stores null so the button keeps following the page or
                    // page set. With a default of "en-US", picking "en-us" stores null. Inflector
                    // buttons always store an explicit value.
                    ButtonLanguage = string.Equals(value, EffectiveDefaultLanguage, StringComparison.OrdinalIgnoreCase)
                        ? null
                        : value;
                }
                else
                {
                    ButtonLanguage = value;
                }
                // Needed because the ButtonLanguage setter may raise nothing. For example, with
                // ButtonLanguage already null and "en-US" effective, picking "en-us" passes the
                // ordinal check but stores null again, so only this line notifies.
                RaisePropertyChanged(nameof(EffectiveButtonLanguage));
            }
        }

        public string Title
        {
            get => _title;
            private set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal)) return;
                _title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }
        public string LanguageTitle
        {
            get => _languageTitle;
            private set
            {
                if (string.Equals(_languageTitle, value, StringComparison.Ordinal)) return;
                _languageTitle = value;
                RaisePropertyChanged(nameof(LanguageTitle));
            }
        }

        public override IPageSetEditor Editor => base.Editor;

        public IMvxViewModel SubEditorViewModel
        {
            get => _subEditorViewModel;
            set
            {
                if (Equals(_subEditorViewModel, value)) return;
                _subEditorViewModel = value;
                RaisePropertyChanged(nameof(SubEditorViewModel));
            }
        }

        public void ShowSubEditor(ButtonEditorPreferencesSubEditorType subEditor)
        {
            switch (subEditor)
            {
                case ButtonEditorPreferencesSubEditorType.Language:
                    // The neutral language is appended after all the others so the picker offers
                    // it as well.
                    var languageInfos = _languageService.GetAllLanguages()
                        .Concat(new[] { _languageService.GetNeutralLanguageInfo() });
                    // The picker writes its choice back through the EffectiveButtonLanguage
                    // property of this instance, so the default-to-null rule above applies. The
                    // default language is passed as it stands when the picker opens.
                    SubEditorViewModel = new LanguagePickerViewModel(this,
                        nameof(EffectiveButtonLanguage),
                        languageInfos,
                        nameof(Strings.ButtonLanguageSettingTitle),
                        nameof(Strings.ButtonEditorCategory_Preferences),
                        EffectiveDefaultLanguage);
                    break;
            }
        }

        #region Localizable
        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Each handle is disposed and nulled so a repeated Dispose call does nothing
                // further.
                _buttonSelectionsBinding?.Dispose();
                _buttonSelectionsBinding = null;

                _pageSetLanguageBinding?.Dispose();
                _pageSetLanguageBinding = null;

                _currentPageBinding?.Dispose();
                _currentPageBinding = null;

                _pageLanguageBinding?.Dispose();
                _pageLanguageBinding = null;

                ButtonSelections?.UnRegisterModelUpdater(OnUpdateModelLanguage);
                ButtonSelections?.UnRegisterModelUpdater(OnModelUpdate);
                ButtonSelections?.UnRegisterConflictResolver(true);
                ButtonSelections?.UnRegisterCommandSequenceUpdater(CommandSequenceUpdateHandler);
            }

            base.Dispose(disposing);
        }

        /// <inheritdoc />
        protected override void OnLocalize()
        {
            Title = Strings.ButtonEditorCategory_Preferences;
            LanguageTitle = Strings.LanguageSettingTitle;
        }
        #endregion Localizable

        #region Selections
        protected void OnUpdateModelLanguage(List<ButtonSelections.ButtonSelection> source,
            PropertyChangedEventArgs propertyChangedEventArgs, object newValue, bool isElementPlacement)
        {
            // Builds one language-change operation per selected button, each given the new value
            // cast to string and the ChangeButtonLanguageDescription key.
            AddOperationForEachButton(source, (button, opDescKey) =>
            {
                return button.FactoryChangeButtonLanguageOperation((string)newValue, nameof(Strings.ChangeButtonLanguageDescription));
            }, nameof(Strings.ChangeButtonLanguageDescription));
        }
        #endregion

        #region PageSet Watching
        private void UpdateLanguageLabel()
        {
            // The "default" tag shows only while the button has no language of its own and so
            // inherits one.
            DefaultButtonLanguageTag = ButtonLanguage == null ? Strings.DefaultWithParens : null;

            // Shows the display name of the resolved language; every language setter calls this,
            // so the label tracks button, page and page set changes.
            LanguageLabel = new LanguageInfo(EffectiveButtonLanguage, LanguageSupport.LanguageModel).GetDisplayNameForTargetLanguage();
        }

        private void UpdateLanguageBindings()
        {
            // Old subscriptions are dropped first so that calling this again does not leave
            // duplicate handlers.
            _pageSetLanguageBinding?.Dispose();
            _pageSetLanguageBinding = null;

            _currentPageBinding?.Dispose();
            _currentPageBinding = null;

            _pageLanguageBinding?.Dispose();
            _pageLanguageBinding = null;

            if (Editor != null)
            {
                // Pulls the current page set and page languages before subscribing, so the
                // properties are correct even if no change event ever fires.
                OnLanguageChanged(null, EventArgs.Empty);
                //Listen for changes to the page set language and for changes to the current page.
                //We also need to listen to changes to the page's language directly as we need to be able to un-subscribe when we switch between pages
                _pageSetLanguageBinding = Editor.PageSet.SafeWeakSubscribe<string>(nameof(IPageSet.Language), OnLanguageChanged);
                _currentPageBinding = Editor.PageSet.Navigator.SafeWeakSubscribe<EntityModel.Page>(nameof(IPageSetNavigator.CurrentPage), OnCurrentPageChanged);
                _pageLanguageBinding = Editor.PageSet.Navigator.CurrentPage.SafeWeakSubscribe<string>(nameof(EntityModel.Page.Language), OnLanguageChanged);
            }
        }
        private void OnLanguageChanged(object sender, EventArgs e)
        {
            // With no editor or page set there is nothing to read, and the properties keep their
            // last values.
            if (Editor?.PageSet == null)
            {
                return;
            }
            PageSetLanguage = Editor.PageSet.Language;
            PageLanguage = Editor.PageSet.Navigator.CurrentPage.Language;
        }
        private void OnCurrentPageChanged(object sender, EventArgs e)
        {
            // The old page's subscription is dropped before the null check, so the previous page
            // stops being watched even when the page set is gone.
            _pageLanguageBinding?.Dispose();
            _pageLanguageBinding = null;

            if (Editor?.PageSet == null)
            {
                return;
            }
            PageLanguage = Editor.PageSet.Navigator.CurrentPage.Language;
            // Resubscribes to the newly current page so that later edits to its language reach
            // OnLanguageChanged.
            _pageLanguageBinding = Editor.PageSet.Navigator.CurrentPage.SafeWeakSubscribe<string>(nameof(EntityModel.Page.Language), OnLanguageChanged);
        }
        #endregion
    }
}
