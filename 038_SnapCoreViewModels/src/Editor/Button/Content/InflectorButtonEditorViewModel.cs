using System;
using System.ComponentModel;
using System.Reflection;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using static Snap.Core.EntityModel.Button;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Common;
using Briteza.LanguageModel.Core;

namespace Snap.Core.ViewModels.Editor.Button.Content
{
    /// <summary>
    /// Edits InflectorButtonHandler settings. Each value is read from the shared handler through
    /// reflection and written by assigning a modified copy of that handler back to the selections.
    /// </summary>
    public class InflectorButtonEditorViewModel : ContentTypeEditorViewModelBase
    {
        /// <summary>
        /// Resolved once for the type. nameof keeps these lookups in step with renames of the
        /// handler properties.
        /// </summary>
        private static readonly PropertyInfo ShowInflectionPropertyInfo =
           typeof(InflectorButtonHandler).GetRuntimeProperty(nameof(InflectorButtonHandler.DisplayInflection));
        private static readonly PropertyInfo InflectorPropertyInfo =
                typeof(InflectorButtonHandler).GetRuntimeProperty(nameof(InflectorButtonHandler.Inflector));
        private static readonly PropertyInfo PreInflectPropertyInfo =
                typeof(InflectorButtonHandler).GetRuntimeProperty(nameof(InflectorButtonHandler.PreInflect));

        private static readonly SimpleOneWayBindingDescription<InflectorButtonEditorViewModel, ButtonSelections>
            ButtonSelectionsBindingDescription;
        private SimpleOneWayBindingContext<InflectorButtonEditorViewModel, ButtonSelections>
            _buttonSelectionsBinding;

        private string _inflectionTypeHeadingLabel;
        private string _labelOptionHeadingLabel;
        private string _showInflectedWordLabel;
        private string _inflectionTargetTitle;
        private ILanguageModel _languageModel;
        private ButtonContentSubEditorViewModel _buttonContentSubEditorViewModel;
        private ButtonSymbolSubEditorViewModel _buttonSymbolSubEditorViewModel;
        public InflectorButtonEditorViewModel(IPageSetEditor editor, ButtonSelections buttonSelections,
            IParentEditorViewModel parentEditorViewModel)
            : base(editor, buttonSelections, parentEditorViewModel)
        {
            // Only LanguageModel is bound here; the content type handler is bound by the base
            // class.
            _buttonSelectionsBinding =
                new SimpleOneWayBindingContext
                    <InflectorButtonEditorViewModel, ButtonSelections>(this, buttonSelections,
                        ButtonSelectionsBindingDescription);

            // Runs after the base constructor and the binding have been set up, so ShowInflection
            // reads the current handler. Exactly one of the two sub-editors is created.
            UpdateContentOrSymbolEditor();

            VisitOptionsViewModel = new VisitOptionsViewModel(this);

            Localize();
        }

        public string InflectionTypeHeadingLabel
        {
            get => _inflectionTypeHeadingLabel;
            private set
            {
                if (string.Equals(_inflectionTypeHeadingLabel, value, StringComparison.Ordinal)) return;
                _inflectionTypeHeadingLabel = value;
                RaisePropertyChanged(nameof(InflectionTypeHeadingLabel));
            }
        }

        /// <summary>
        /// The string for the heading above sub-editor selections dealing with whether to inflect the button content or display as is.
        /// </summary>
        public string LabelOptionHeadingLabel
        {
            get => _labelOptionHeadingLabel;
            private set
            {
                if (string.Equals(_labelOptionHeadingLabel, value, StringComparison.Ordinal)) return;
                _labelOptionHeadingLabel = value;
                RaisePropertyChanged(nameof(LabelOptionHeadingLabel));
            }
        }

        /// <summary>
        /// The string for the label of the switch that toggles whether to show the inflected word as the button label
        /// </summary>
        public string ShowInflectedWordLabel
        {
            get => _showInflectedWordLabel;
            private set
            {
                if (string.Equals(_showInflectedWordLabel, value, StringComparison.Ordinal)) return;
                _showInflectedWordLabel = value;
                RaisePropertyChanged(nameof(ShowInflectedWordLabel));
            }
        }

        /// <summary>
        /// The inflection target title for the editor (the select inflection target and the title default label of the enum picker)
        /// </summary>
        public string InflectionTargetTitle
        {
            get => _inflectionTargetTitle;
            private set
            {
                if (string.Equals(_inflectionTargetTitle, value, StringComparison.Ordinal)) return;
                _inflectionTargetTitle = value;
                RaisePropertyChanged(nameof(InflectionTargetTitle));
            }
        }

        public ILanguageModel LanguageModel
        {
            get => _languageModel;
            set
            {
                if (Equals(_languageModel, value)) return;
                _languageModel = value;
                // InflectorTypeLabel depends on LanguageModel, so it is raised too.
                RaisePropertyChanged(nameof(InflectorTypeLabel));
                RaisePropertyChanged(nameof(LanguageModel));
            }
        }

        /// <summary>
        /// A <see cref="IContentTypeHandlerOwner"/> object that presents the button label editor control.
        /// Composite with <see cref="ContentTypeEditorViewModelBase"/> versus inheritance since we need both for different scenarios within.
        /// </summary>
        public ButtonContentSubEditorViewModel ButtonContentSubEditorViewModel
        {
            get => _buttonContentSubEditorViewModel;
            private set
            {
                if (Equals(_buttonContentSubEditorViewModel, value)) return;
                _buttonContentSubEditorViewModel = value;
                RaisePropertyChanged(nameof(ButtonContentSubEditorViewModel));
            }
        }

        /// <summary>
        /// A <see cref="IContentTypeHandlerOwner"/> object that presents the symbol editor control.
        /// Composite with <see cref="ContentTypeEditorViewModelBase"/> versus inheritance since we need both for different scenarios within.
        /// </summary>
        public ButtonSymbolSubEditorViewModel ButtonSymbolSubEditorViewModel
        {
            get => _buttonSymbolSubEditorViewModel;
            private set
            {
                if (Equals(_buttonSymbolSubEditorViewModel, value)) return;
                _buttonSymbolSubEditorViewModel = value;
                RaisePropertyChanged(nameof(ButtonSymbolSubEditorViewModel));
            }
        }

        /// <summary>
        /// A view model of the "show inflection" control - provides the switch state as well
        /// Composite with <see cref="ContentTypeEditorViewModelBase"/> versus inheritance since we need both for different scenarios within.
        /// </summary>
        public VisitOptionsViewModel VisitOptionsViewModel { get; }

        private string _conflictedInflectorTypesLabel;

        /// <summary>
        /// Gets the label to display of the conflicted inflector types.
        /// </summary>
        /// <value>
        /// The label of conflicted inflector types.
        /// </value>
        public string ConflictedInflectorTypesLabel
        {
            get => _conflictedInflectorTypesLabel;
            private set
            {
                if (string.Equals(_conflictedInflectorTypesLabel, value, StringComparison.Ordinal)) return;
                _conflictedInflectorTypesLabel = value;
                RaisePropertyChanged(nameof(ConflictedInflectorTypesLabel));
            }
        }

        /// <summary>
        /// True if the button content visibility should be inflections otherwise sub-button.
        /// </summary>
        public bool ShowInflection
        {
            // The value is null when the handler is missing or is not an inflector handler, and
            // then reads as false.
            get => (bool)(GetContentTypeHandlerValue(ShowInflectionPropertyInfo) ?? false);
            set
            {
                if (ShowInflection == value) return;
                // The replacement handler goes through the selections' updater. The sub-editor is
                // then swapped to match the new value.
                ButtonSelections.ContentTypeHandler = MakeModifiedContentTypeHandler(ShowInflectionPropertyInfo, value);
                UpdateContentOrSymbolEditor();
                RaisePropertyChanged(nameof(ShowInflection));
            }
        }

        /// <summary>
        /// True if the option to show the inflection word for the label can be selected (is mutually exclusive with the <see cref="PreInflect"/> - true in that case)
        /// </summary>
        public bool EnableShowInflectedWord => !PreInflect;

        /// <summary>
        /// The <see cref="IInflector"/> that is being edited (can be null if there is a conflict in the selected buttons)
        /// </summary>
        public IInflector Inflector
        {
            get => (IInflector)GetContentTypeHandlerValue(InflectorPropertyInfo);
            set
            {
                if (Equals(Inflector, value)) return;

                ButtonSelections.ContentTypeHandler =
                    MakeModifiedContentTypeHandler(InflectorPropertyInfo, value);
                // The type and description labels are computed from Inflector, so they are raised
                // with it.
                RaisePropertyChanged(nameof(InflectorTypeLabel));
                RaisePropertyChanged(nameof(InflectorDescriptionLabel));
                RaisePropertyChanged(nameof(Inflector));
            }
        }

        /// <summary>
        /// The target for the inflections
        /// </summary>
        public InflectionTarget InflectionTarget
        {
            // PreInflect true maps to InflectGrammarButtons; false maps to InflectMessageWindow.
            get => PreInflect
                ? InflectionTarget.InflectGrammarButtons
                : InflectionTarget.InflectMessageWindow;
            set
            {
                // Any value other than InflectGrammarButtons maps to false.
                var preInflect = value == InflectionTarget.InflectGrammarButtons;
                PreInflect = preInflect;
                RaisePropertyChanged(nameof(InflectionTarget));
            }
        }

        /// <summary>
        /// True if the pre-inflected grammar buttons target is selected - must be false when the <see cref="ButtonContentSubEditorViewModel"/> if <see cref="ShowInflection"/>.
        /// </summary>
        public bool PreInflect
        {
            get => (bool)(GetContentTypeHandlerValue(PreInflectPropertyInfo) ?? false);
            set
            {
                if (PreInflect == value) return;
                ButtonSelections.ContentTypeHandler = MakeModifiedContentTypeHandler(PreInflectPropertyInfo, value);

                // EnableShowInflectedWord and InflectionTarget are both computed from PreInflect,
                // so they are raised with it.
                RaisePropertyChanged(nameof(EnableShowInflectedWord));
                RaisePropertyChanged(nameof(InflectionTarget));
                RaisePropertyChanged(nameof(PreInflect));
            }
        }

        public override ContentTypeHandlerBase ContentTypeHandler => base.ContentTypeHandler;

        /// <summary>
        /// The label string of the inflector
        /// </summary>
        public string InflectorTypeLabel
        {
            get
            {
                // With no language model the label is ConflictedLanguageModel. With no inflector
                // it is ConflictedValue. Otherwise the name is localized by the inflector's own
                // language model for the two-letter code of the current locale. A null result
                // becomes an empty string.
                var inflectorName = LanguageModel != null
                    ? Inflector != null
                        ? Inflector.LanguageModel.GetLocalizedInflectorString(Localizer.Instance.CurrentLocale.TwoLetterISOLanguageName, Inflector.Name)
                        : Strings.ConflictedValue
                    : Strings.ConflictedLanguageModel;
                return inflectorName ?? string.Empty;
            }
        }

        /// <summary>
        /// The label string of the inflector description - uses the <see cref="ILanguageModel.GetLocalizedInflectorString"/> method.
        /// </summary>
        public string InflectorDescriptionLabel => Inflector?.LanguageModel
                                                       .GetLocalizedInflectorString(
                                                           Localizer.Instance.CurrentLocale.TwoLetterISOLanguageName,
                                                           Inflector
                                                               .Description) ?? string.Empty;

        /// <summary>
        /// Determines if the inflection type is conflicted. 
        ///  i.e. <see cref="InflectorTypeLabel"/> is <see cref="Strings.ConflictedValue"/>.
        /// </summary>
        public bool InflectorTypeConflicted => ContentTypeHandler == null;

        /// <summary>
        /// Called from a binding to switch to the editing of a property of the editor.
        /// The <see cref="ContentTypeEditorViewModelBase.SubEditorViewModel"/> will be set to the selected 'sub-editor'
        /// </summary>
        /// <param name="subEditor">The sub editor (mapped to <see cref="InflectorButtonEditorSubEditorType"/>)</param>
        public void ShowSubEditor(InflectorButtonEditorSubEditorType subEditor)
        {
            // Any other sub-editor value leaves SubEditorViewModel unchanged.
            switch (subEditor)
            {
                case InflectorButtonEditorSubEditorType.InflectorType:
                    // "Inflector" names the property the picker edits on this owner and must match
                    // the Inflector property.
                    SubEditorViewModel = new InflectorTypePickerViewModel(this, "Inflector", LanguageModel, "ButtonContentTitleLabel");
                    break;

                case InflectorButtonEditorSubEditorType.InflectionTarget:
                    // The picker binds to InflectionTarget by name and takes its title from
                    // InflectionTargetTitle.
                    SubEditorViewModel = new EnumPickerViewModel(this, nameof(InflectionTarget),
                        nameof(InflectionTargetTitle), "ButtonContentTitleLabel");
                    break;
            }
        }

        protected override void OnLocalize()
        {
            // This class sets only its own heading and label strings here.
            InflectionTypeHeadingLabel = Strings.InflectionType;
            InflectionTargetTitle = Strings.InflectionTarget;
            LabelOptionHeadingLabel = Strings.LabelOption;
            ShowInflectedWordLabel = Strings.ShowInflectedWord;
            ConflictedInflectorTypesLabel = Strings.InflectorHandlerConflicted2;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _buttonSelectionsBinding?.Dispose();
                _buttonSelectionsBinding = null;
            }

            base.Dispose(disposing);
        }

        private void UpdateContentOrSymbolEditor()
        {
            // Only one sub-editor exists at a time. A sub-editor that is already of the right kind
            // is kept, so one is created only when the mode actually switches.
            if (ShowInflection)
            {
                ButtonContentSubEditorViewModel = null;

                if (ButtonSymbolSubEditorViewModel == null)
                    ButtonSymbolSubEditorViewModel = new ButtonSymbolSubEditorViewModel(Editor, ButtonSelections);
            }
            else
            {
                // Cleared before the content editor is checked, so both are never set together.
                ButtonSymbolSubEditorViewModel = null;

                if (ButtonContentSubEditorViewModel == null)
                    ButtonContentSubEditorViewModel =
                        new ButtonContentSubEditorViewModel(Editor, ButtonSelections,
                            ContentEditorConfiguration.Label);
            }
        }

        /// <summary>
        /// Built once for the type, adding the LanguageModel binding for this class.
        /// </summary>
        static InflectorButtonEditorViewModel()
        {
            var description = new SimpleOneWayBindingDescription<InflectorButtonEditorViewModel, ButtonSelections>();
            description.Add(vm => vm.LanguageModel, m => m.LanguageModel);
            ButtonSelectionsBindingDescription = description;
        }
    }
}
