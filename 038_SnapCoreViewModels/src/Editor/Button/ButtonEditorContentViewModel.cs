/*
 * Lets the user edit the content type of the selected buttons and opens a type-specific editor for
 * that type. The ContentType and ButtonLanguage properties are bound one way to the
 * ButtonSelections model. The constructor registers updaters that turn model changes into edit
 * operations on every selected button, plus a resolver that flags differing command sequences as
 * conflicted. Setting ContentType writes the new type to the model when it differs. The matching
 * updater then adds the change operations before the editor for the new type is built.
 * ShowSubEditor opens a type picker filtered by language, and Dispose removes every registration
 * the constructor made.
 */
using Snap.Core.Commands;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.Locale;
using Snap.Core.ViewModels.Converters;
using Snap.Core.ViewModels.Editor.Button.Content;
using Snap.Core.ViewModels.Editor.UserSettings.Access;
using Snap.Core.ViewModels.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using MvvmCross.ViewModels;
using SkiaSharp;

namespace Snap.Core.ViewModels.Editor.Button
{
    public class ButtonEditorContentViewModel : BaseButtonEditorViewModel, IParentEditorViewModel
    {
        #region Private Members

        /// <summary>
        /// Content types listed here are offered only when the first two letters of
        /// EffectiveButtonLanguage match one of the codes, ignoring case; types not listed are
        /// never filtered.
        /// </summary>
        private static readonly Dictionary<ButtonContentType, IEnumerable<string>> ButtonTypeLanguageFilterDictionary =
            new Dictionary<ButtonContentType, IEnumerable<string>>
            {
                { ButtonContentType.ImpliedSubject, new List<string>{ "es", "it" } }
            };

        /// <summary>
        /// Pairs each view-model property with a model property; the constructor builds the live
        /// binding context from this shared description.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<ButtonEditorContentViewModel, ButtonSelections>
            ButtonSelectionsBindingDescription =
                new SimpleOneWayBindingDescription<ButtonEditorContentViewModel, ButtonSelections>
                {
                    {vm => vm.ContentType, m => m.ContentType},
                    {vm => vm.ButtonLanguage, m => m.Language}
                };

        /// <summary>
        /// Created in the constructor; Dispose disposes it and sets it to null.
        /// </summary>
        private SimpleOneWayBindingContext<ButtonEditorContentViewModel, ButtonSelections>
            _buttonSelectionsBinding;

        private ButtonContentType _contentType;

        private string _titleLabel;

        private string _contentTypeHeadingLabel;

        private string _conflictedButtonTypesLabel;

        private IMvxViewModel _subEditorViewModel;

        private BaseButtonEditorControlViewModel _contentTypeEditorViewModel;

        private string _buttonLanguage;

        /// <summary>
        /// Set by the ContentType setter when it writes a new type to the model.
        /// OnUpdateModelContentType clears it and builds the type editor only after the change
        /// operations are added, so the editor is not built while the model still holds the old
        /// type.
        /// </summary>
        private bool _waitContentTypeEditorOnModelUpdate;

        #endregion Private Members

        #region Constructors

        /// <summary>
        /// Each registration is null-conditional, so a null selection object skips all of them.
        /// Localize runs last so the labels are filled once the bindings exist.
        /// </summary>
        public ButtonEditorContentViewModel(IPageSetEditor editor, ButtonSelections buttonSelections)
            : base(editor, buttonSelections)
        {
            buttonSelections
                ?.RegisterModelUpdater(OnModelUpdate);

            buttonSelections
                ?.RegisterModelUpdater(
                    nameof(ButtonSelections.ContentType),
                    OnUpdateModelContentType);

            buttonSelections
                ?.RegisterModelUpdater(
                    nameof(ButtonSelections.ActiveContentType),
                    OnUpdateModelActiveContentType);

            buttonSelections?.RegisterConflictResolver(nameof(ButtonSelections.CommandSequence),
                CommandSequenceConflictResolver);
            buttonSelections?.RegisterConflictResolver(OnPropertyConflictResolution);

            buttonSelections?.RegisterCommandSequenceUpdater(CommandSequenceUpdateHandler);

            _buttonSelectionsBinding = new SimpleOneWayBindingContext<ButtonEditorContentViewModel, ButtonSelections>(
                this,
                buttonSelections,
                ButtonSelectionsBindingDescription,
                true);

            Localize();
        }

        /// <summary>
        /// Reports a conflict and substitutes a ConflictedCommandSequence when the two values are
        /// not both CommandSequence, have different command counts, or differ at any position,
        /// including a null command. Example: two sequences of three commands that differ only at
        /// index 2 give true. Equal-length sequences with every pair equal, including two empty
        /// ones, give false and keep newValue.
        /// </summary>
        private static bool CommandSequenceConflictResolver(
            object currentValue,
            object newValue,
            System.Reflection.PropertyInfo property,
            out object resolvedValue)
        {
            // This default stands when no conflict is found; each conflicting branch replaces it.
            resolvedValue = newValue;
            var hasConflict = false;

            if (currentValue is CommandSequence currentSequence &&
                newValue is CommandSequence newCommandSequence &&
                currentSequence.Commands.Count == newCommandSequence.Commands.Count)
            {
                for (var i = 0; i < currentSequence.Commands.Count; i++)
                {
                    var currentCommand = currentSequence.Commands[i];
                    var newCommand = newCommandSequence.Commands[i];
                    if (currentCommand == null || newCommand == null || !currentCommand.Equals(newCommand))
                    {
                        hasConflict = true;
                        resolvedValue = new ConflictedCommandSequence();
                        break;
                    }
                }
            }
            else
            {
                hasConflict = true;
                resolvedValue = new ConflictedCommandSequence();
            }

            return hasConflict;
        }

        #endregion Constructors

        #region Private Methods

        /// <summary>
        /// Close the sub editor if needed.
        /// </summary>
        private void CloseSubEditorIfNecessary()
        {
                // Clearing goes through the SubEditorViewModel setter, which also tells the type
                // editor that its sub-editor was dismissed, if one was open.
                SubEditorViewModel = null;
        }

        private void OnContentTypeSelected()
        {
            // Passed to the type picker as its completion callback, so choosing a type closes the
            // picker.
            SubEditorViewModel = null;
        }

        /// <summary>
        /// An empty source does nothing. Otherwise one content-type change operation is queued for
        /// each selected button under a single description key. If the ContentType setter is
        /// waiting for this update, the type editor is rebuilt afterwards.
        /// </summary>
        protected void OnUpdateModelContentType(System.Collections.Generic.List<ButtonSelections.ButtonSelection> source,
            PropertyChangedEventArgs propertyChangedEventArgs, object newValue, bool isElementPlacement)
        {
            var count = source.Count;
            if (count <= 0)
            {
                return;
            }

            AddOperationForEachButton(source,
                (button, opDescKey) => button.FactoryChangeButtonContentTypeOperation((ButtonContentType)newValue, opDescKey),
                "PageContentTypeChangeDescription");

            if (_waitContentTypeEditorOnModelUpdate)
            {
                _waitContentTypeEditorOnModelUpdate = false;
                UpdateContentTypeEditorViewModel();
            }
        }

        /// <summary>
        /// Builds one active-content-type operation per selection and submits them as one batch.
        /// The page layout comes from the first selection only, along with the grid positions of
        /// all selections.
        /// </summary>
        private void OnUpdateModelActiveContentType(System.Collections.Generic.List<ButtonSelections.ButtonSelection> source,
            PropertyChangedEventArgs propertyChangedEventArgs, object newValue, bool isElementPlacement)
        {
            var count = source.Count;
            if (count <= 0)
            {
                return;
            }

            PageLayout pageLayout = source[0].ElementPlacement.PageLayout;

            var operations = new List<IEditOperation>(source.Count);
            foreach (var buttonSelection in source)
            {
                operations.Add(buttonSelection.Button.FactoryChangeButtonActiveContentTypeOperation((ActiveContentType)newValue, "PageActiveContentTypeChangeDescription", true));
            }

            HandleEditingOperations(operations,
                "PageActiveContentTypeChangeDescription",
                pageLayout, source.Select(bs => bs.ElementPlacement.GridPosition));
        }

        /// <summary>
        /// Update the buttons content type editor view-model.
        /// </summary>
        private void UpdateContentTypeEditorViewModel()
        {
            // Grammar and ImpliedSubject share one message editor configured for labels. None,
            // which stands for mixed types, and any other unlisted type leave no editor, which
            // also makes ContentEditingVisible false.
            switch (_contentType)
            {
                case ButtonContentType.Regular:
                    ContentTypeEditorViewModel = new ActionButtonEditorViewModel(Editor, ButtonSelections, this);
                    break;
                case ButtonContentType.Grammar:
                case ButtonContentType.ImpliedSubject:
                    ContentTypeEditorViewModel = new CommonMessageButtonEditorViewModel(Editor, ButtonSelections,
                        ContentEditorConfiguration.Label);
                    break;
                case ButtonContentType.Inflector:
                    ContentTypeEditorViewModel = new InflectorButtonEditorViewModel(Editor, ButtonSelections, this);
                    break;
                case ButtonContentType.Predictor:
                    ContentTypeEditorViewModel = new PredictorButtonEditorViewModel(Editor, ButtonSelections, this);
                    break;
                case ButtonContentType.Keyboard:
                    ContentTypeEditorViewModel = new KeyboardButtonEditorViewModel(Editor, ButtonSelections, this);
                    break;
                default:
                    ContentTypeEditorViewModel = null;
                    break;
            }
        }

        #endregion Private Methods

        #region Overrides

        /// <summary>
        /// Removes each updater, resolver and sequence handler registered in the constructor. Event
        /// subscribers are dropped so that outside handlers are no longer referenced.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _buttonSelectionsBinding?.Dispose();
                _buttonSelectionsBinding = null;

                this.ButtonSelections
                    ?.UnRegisterModelUpdater(OnUpdateModelContentType);
                this.ButtonSelections
                    ?.UnRegisterModelUpdater(OnUpdateModelActiveContentType);
                this.ButtonSelections
                    ?.UnRegisterModelUpdater(OnModelUpdate);
                this.ButtonSelections?.UnRegisterConflictResolver(nameof(ButtonSelections.CommandSequence), CommandSequenceConflictResolver);
                this.ButtonSelections?.UnRegisterConflictResolver(true);
                this.ButtonSelections?.UnRegisterCommandSequenceUpdater(CommandSequenceUpdateHandler);

                ButtonSelectionsChanged = null;
            }

            base.Dispose(disposing);
        }

        protected override void OnLocalize()
        {
            TitleLabel = Strings.ButtonContentTitleLabel;
            ContentTypeHeadingLabel = Strings.ButtonType;
            ConflictedButtonTypesLabel = Strings.ButtonTypeConflictedInfo;
        }

        /// <summary>
        /// Any change to the selection closes an open sub-editor. It then raises
        /// ButtonSelectionsChanged with null event data.
        /// </summary>
        protected override void OnSelectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs propertyChangedEventArgs)
        {
            CloseSubEditorIfNecessary();
            ButtonSelectionsChanged?.Invoke(this, null);
        }

        #endregion Overrides

        #region Public Members

        public string TitleLabel
        {
            get { return _titleLabel; }
            private set
            {
                if (string.Equals(_titleLabel, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                _titleLabel = value;
                RaisePropertyChanged(() => TitleLabel);
            }
        }

        public string ContentTypeHeadingLabel
        {
            get { return _contentTypeHeadingLabel; }
            private set
            {
                if (string.Equals(_contentTypeHeadingLabel, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                _contentTypeHeadingLabel = value;
                RaisePropertyChanged(() => ContentTypeHeadingLabel);
            }
        }

        /// <summary>
        /// Recomputed on each read: the converter's text for ContentType, or the shared
        /// conflicted-value text when the selection is mixed.
        /// </summary>
        public string ButtonTypeLabel
        {
            get
            {
                var buttonType = new ButtonContentTypeValueConverter().Convert(ContentType, typeof(string), null, null) as string;

                return ContentTypeConflicted
                    ? Strings.ConflictedValue
                    : buttonType;
            }
        }

        public string ConflictedButtonTypesLabel
        {
            get { return _conflictedButtonTypesLabel; }
            private set
            {
                if (string.Equals(_conflictedButtonTypesLabel, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                _conflictedButtonTypesLabel = value;
                RaisePropertyChanged(() => ConflictedButtonTypesLabel);
            }
        }

        /// <summary>
        /// A content type of None means the selected buttons do not share one type.
        /// </summary>
        public bool ContentTypeConflicted
        {
            get { return _contentType == ButtonContentType.None; }
        }

        public bool ContentEditingVisible
        {
            get { return !ContentTypeConflicted && ContentTypeEditorViewModel != null; }
        }

        /// <summary>
        /// An equal value does nothing. Otherwise the current type editor is dropped first, so it
        /// never outlives its type.
        /// </summary>
        public ButtonContentType ContentType 
        {
            get { return _contentType; }
            set
            {
                if (_contentType == value)
                {
                    return;
                }

                ContentTypeEditorViewModel = null;
                // With no buttons selected, the setter returns without storing the value, so
                // ContentType keeps its old value.
                if (!ButtonSelections.Selections.Any())
                {
                    return;
                }

                _contentType = value;
                RaisePropertyChanged(() => ButtonTypeLabel);
                RaisePropertyChanged(() => ContentTypeConflicted);
                RaisePropertyChanged(() => ContentEditingVisible);
                RaisePropertyChanged(() => ContentType);

                // When the model differs, the model is written and editor creation is deferred to
                // OnUpdateModelContentType. When it already matches, the editor is built at once.
                if (ButtonSelections.ContentType != _contentType)
                {
                    // We could get a different content type to what we are trying to set when
                    // elements with mixed content type are selected.
                    _waitContentTypeEditorOnModelUpdate = true;
                    ButtonSelections.ContentType = _contentType;
                }
                else
                {
                    UpdateContentTypeEditorViewModel();
                }
            }
        }

        public BaseButtonEditorControlViewModel ContentTypeEditorViewModel
        {
            get { return _contentTypeEditorViewModel; }
            private set
            {
                if (Equals(_contentTypeEditorViewModel, value))
                {
                    return;
                }
                _contentTypeEditorViewModel = value;
                RaisePropertyChanged(() => ContentEditingVisible);
                RaisePropertyChanged(() => ContentTypeEditorViewModel);
            }
        }

        public string ButtonLanguage
        {
            get { return _buttonLanguage; }
            set
            {
                if (string.Equals(_buttonLanguage, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                _buttonLanguage = value;
                RaisePropertyChanged(() => EffectiveButtonLanguage);
                RaisePropertyChanged(() => ButtonLanguage);
            }
        }

        /// <summary>
        /// Falls back in order: the button's own language, then the current page's language, then
        /// the page set's language.
        /// </summary>
        public string EffectiveButtonLanguage
        {
            get { return ButtonLanguage ?? Editor.PageSet.Navigator.CurrentPage.Language ?? Editor.PageSet.Language; }
        }

        /// <summary>
        /// Setting null, whether from the picker callback or a selection change, notifies the
        /// current type editor through OnSubEditorViewModelDismissed.
        /// </summary>
        public IMvxViewModel SubEditorViewModel
        {
            get { return _subEditorViewModel; }
            set
            {
                if (Equals(_subEditorViewModel, value))
                {
                    return;
                }
                _subEditorViewModel = value;
                RaisePropertyChanged(() => SubEditorViewModel);
                if (value == null)
                {
                    // Dismiss the current sub-editor.
                    ContentTypeEditorViewModel?.OnSubEditorViewModelDismissed();
                }
            }
        }

        /// <summary>
        /// Event that signals that the button selections (and therefore this view-model) have changed.
        /// </summary>
        public event System.EventHandler ButtonSelectionsChanged;

        #endregion Public Members

        #region Public Methods

        /// <summary>
        /// Only the ContentType sub-editor is handled. The list holds every enum value except None,
        /// with Regular moved to the front. Language-restricted types whose codes do not match are
        /// then removed. Example: an effective language of "es-ES" keeps ImpliedSubject, while
        /// "en-GB" removes it.
        /// </summary>
        public void ShowSubEditor(ButtonEditorContentSubEditorType subEditor)
        {
            if (subEditor == ButtonEditorContentSubEditorType.ContentType)
            {
                var enabledButtonTypes = new List<ButtonContentType>(Enum.GetValues(typeof(ButtonContentType)).Cast<ButtonContentType>());
                enabledButtonTypes.Remove(ButtonContentType.None);

                enabledButtonTypes.Remove(ButtonContentType.Regular);
                enabledButtonTypes.Insert(0, ButtonContentType.Regular);

                foreach (var buttonContentType in Enum.GetValues(typeof(ButtonContentType)).Cast<ButtonContentType>())
                {
                    if (ButtonTypeLanguageFilterDictionary.ContainsKey(buttonContentType) &&
                        ButtonTypeLanguageFilterDictionary.TryGetValue(buttonContentType, out var buttonLanguages) &&
                        !buttonLanguages.Any(sl => EffectiveButtonLanguage.Substring(0, 2).Equals(sl, System.StringComparison.OrdinalIgnoreCase)))
                    {
                        enabledButtonTypes.Remove(buttonContentType);
                    }
                }

                // The picker receives this view-model and the ContentType property name, together
                // with a title key and the callback that closes it.
                SubEditorViewModel = new ButtonEditorTypePickerViewModel(enabledButtonTypes, this,
                    nameof(ContentType), nameof(Strings.ButtonContentTitleLabel),
                    OnContentTypeSelected);
            }
        }

        #endregion Public Methods
    }
}
