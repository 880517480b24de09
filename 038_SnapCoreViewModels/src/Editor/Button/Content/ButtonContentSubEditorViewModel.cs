/*
 * Edits the label, symbol image, spoken message, audio cue and their recordings for the buttons
 * currently held in a ButtonSelections object. A static one-way binding description copies the
 * selection's values into this view model's properties, and each property setter pushes user
 * changes back into ButtonSelections. Model updaters registered in the constructor turn label,
 * image and recording changes into editing operations applied to every selected button. A conflict
 * resolver flags string properties whose values differ across the selection, and those flags drive
 * the label placeholder and the fallback text of the two audio helpers. The constructor registers
 * updaters, the interceptor and the resolver, then builds the binding, and Dispose unregisters
 * them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.DataModel.Impl;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;

using Briteza.DataStructures;
using Briteza.LanguageModel.Core;

namespace Snap.Core.ViewModels.Editor.Button.Content
{
    /// <summary>
    /// Acts as the content sub-editor's delegate, the symbol picker's delegate, an image target and
    /// the selection's property-change interceptor, so ButtonSelections and the nested editors call
    /// back into this one instance.
    /// </summary>
    public class ButtonContentSubEditorViewModel : BaseButtonEditorControlViewModel, IButtonContentSubEditorViewModelDelegate, ISymbolPickerViewModelDelegate, IImageTarget, IButtonPropertyChangeInterceptor
    {
        #region Static and Const
        /// <summary>
        /// Built once in the static constructor and shared by all instances; each pair maps a view
        /// model property to the ButtonSelections property whose value flows into it.
        /// </summary>
        static readonly SimpleOneWayBindingDescription<ButtonContentSubEditorViewModel, ButtonSelections> ButtonSelectionsBindingDescription;

        static ButtonContentSubEditorViewModel()
        {
            var bd = new SimpleOneWayBindingDescription<ButtonContentSubEditorViewModel, ButtonSelections>();
            bd.Add(vm => vm.LanguageModel, m => m.LanguageModel);
            bd.Add(vm => vm.Label, m => m.Label);
            bd.Add(vm => vm.LabelOwnership, m => m.LabelOwnership);
            bd.Add(vm => vm.Image, m => m.Image);
            bd.Add(vm => vm.ImageOwnership, m => m.ImageOwnership);
            bd.Add(vm => vm.Message, m => m.Message);
            bd.Add(vm => vm.AudioCue, m => m.AudioCue);
            bd.Add(vm => vm.MessageRecording, m => m.MessageRecording);
            bd.Add(vm => vm.AudioCueRecording, m => m.AudioCueRecording);
            bd.Add(vm => vm.UseMessageRecording, m => m.UseMessageRecording);
            bd.Add(vm => vm.UseAudioCueRecording, m => m.UseAudioCueRecording);
            // The view model property and the selection property have different names here
            // (ButtonContentType and ContentType), unlike the other pairs.
            bd.Add(vm => vm.ButtonContentType, m => m.ContentType);
            bd.Add(vm => vm.ActiveContentType, m => m.ActiveContentType);
            ButtonSelectionsBindingDescription = bd;
        }
        #endregion Statics and Const

        #region Locals
        ActiveContentType _activeContentType;
        string _audioCue;
        TextOrSoundMode _audioCueMode;
        IBritezaSound _audioCueRecording;
        /// <summary>
        /// Per-instance binding created from the shared description; disposed and set to null in
        /// Dispose.
        /// </summary>
        SimpleOneWayBindingContext<ButtonContentSubEditorViewModel, ButtonSelections> _buttonSelectionsBinding;
        ButtonPropertyOwnership _imageOwnership;
        bool _isAudioCueConflicted;
        bool _isLabelConflicted;
        bool _isMessageConflicted;
        ButtonPropertyOwnership _labelOwnership;
        string _message;
        TextOrSoundMode _messageMode;
        IBritezaSound _messageRecording;
        /// <summary>
        /// Created lazily by RecordingStateConverter on first use and then reused.
        /// </summary>
        UseRecordingNullableBoolToTextOrSoundModeConverter _recordingStateConverter;
        bool? _useAudioCueRecording;
        bool? _useMessageRecording;
        string _labelAndImageHeadingLabel;
        string _textHeadingLabel;
        string _labelLabel;
        ButtonContentType _buttonContentType;
        ILanguageModel _languageModel;
        ContentEditorVMAudioHelper _messageDelegate;
        ContentEditorVMAudioHelper _audioCueDelegate;
        string _labelPlaceholder;
        string _label;
        IBritezaImage _image;
        bool _symbolAutoSetBySearch;

        #endregion Locals

        #region Constructors, Destructor
        /// <summary>
        /// By default only the Label and AudioCue flags are set, so the message editor is hidden
        /// unless the caller passes the Message flag.
        /// </summary>
        public ButtonContentSubEditorViewModel(IPageSetEditor editor, ButtonSelections buttonSelections, ContentEditorConfiguration contentEditorConfiguration = ContentEditorConfiguration.Label | ContentEditorConfiguration.AudioCue) : base(editor, buttonSelections)
        {
            // The null-conditional calls skip registration when no selection is given; each
            // updater turns a change of the named selection property into per-button edit
            // operations.
            buttonSelections?.RegisterModelUpdater(nameof(ButtonSelections.Label), OnUpdateModelLabel);
            buttonSelections?.RegisterModelUpdater(nameof(ButtonSelections.Image), OnUpdateModelImage);
            buttonSelections?.RegisterModelUpdater(nameof(ButtonSelections.MessageRecording), OnUpdateModelMessageRecording);
            buttonSelections?.RegisterModelUpdater(nameof(ButtonSelections.AudioCueRecording), OnUpdateModelAudioCueRecording);
            if (buttonSelections is not null)
            {
                // Makes ButtonSelections consult AllowModelPropertyUpdate, which blocks label and
                // image updates while the active content type is Mixed.
                buttonSelections.ButtonPropertyChangeInterceptor = this;
            }

            buttonSelections?.RegisterConflictResolver(OnPropertyConflictResolution);
            // The helpers are created before the binding so that setters reached during binding
            // (Label, the conflict flags) find non-null delegates to update.
            MessageDelegate = new ContentEditorVMAudioHelper(this, nameof(Message), nameof(MessageRecording), nameof(MessageMode));
            AudioCueDelegate = new ContentEditorVMAudioHelper(this, nameof(AudioCue), nameof(AudioCueRecording), nameof(AudioCueMode));
            // The message plays on the speech output device and the audio cue on the audio
            // feedback device; each delegate looks the id up when called.
            MessageDelegate.GetAudioPlaybackDeviceId = GetSpeechOutputDeviceId;
            AudioCueDelegate.GetAudioPlaybackDeviceId = GetAudioFeedbackOutputDeviceId;
            _buttonSelectionsBinding = new SimpleOneWayBindingContext<ButtonContentSubEditorViewModel, ButtonSelections>(this, buttonSelections, ButtonSelectionsBindingDescription, true);
            // Visibility is fixed at construction; these properties have no setter, so changing
            // the configuration requires a new instance.
            ContentEditorLabelVisible = contentEditorConfiguration.HasFlag(ContentEditorConfiguration.Label);
            ContentEditorMessageVisible = contentEditorConfiguration.HasFlag(ContentEditorConfiguration.Message);
            ContentEditorAudioCueVisible = contentEditorConfiguration.HasFlag(ContentEditorConfiguration.AudioCue);
            // Assigned after the binding, so recording and mode setters reached while binding see
            // a null editor and do not write back to the selection.
            ContentEditorViewModel = new ContentEditorViewModel(editor, this, OnImageReselected) { AutoCapitalizeText = false };
            // Must run after the helpers exist, because OnLocalize dereferences MessageDelegate
            // and AudioCueDelegate without a null check.
            Localize();
        }
        #endregion Constructors, Destructor

        #region Properties (public)

        public string LabelAndImageHeadingLabel
        {
            get { return _labelAndImageHeadingLabel; }
            private set
            {
                if (string.Equals(_labelAndImageHeadingLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _labelAndImageHeadingLabel = value;
                this.RaisePropertyChanged(nameof(LabelAndImageHeadingLabel));
            }
        }

        public string TextHeadingLabel
        {
            get { return _textHeadingLabel; }
            private set
            {
                if (string.Equals(_textHeadingLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _textHeadingLabel = value;
                this.RaisePropertyChanged(nameof(TextHeadingLabel));
            }
        }

        public string LabelLabel
        {
            get { return _labelLabel; }
            private set
            {
                if (string.Equals(_labelLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _labelLabel = value;
                this.RaisePropertyChanged(nameof(LabelLabel));
            }
        }

        public bool IsLabelConflicted
        {
            get { return _isLabelConflicted; }
            set
            {
                if (_isLabelConflicted == value)
                {
                    return;
                }

                _isLabelConflicted = value;
                this.RaisePropertyChanged(nameof(IsLabelConflicted));
                // While the label is conflicted the editor shows the conflicted-value text as a
                // placeholder; clearing the conflict removes it.
                LabelPlaceholder = _isLabelConflicted ? Strings.ConflictedValue : null;
            }
        }

        public bool IsMessageConflicted
        {
            get { return _isMessageConflicted; }
            set
            {
                if (_isMessageConflicted == value)
                {
                    return;
                }

                _isMessageConflicted = value;
                this.RaisePropertyChanged(nameof(IsMessageConflicted));
                if (MessageDelegate != null)
                {
                    // When not conflicted, the message falls back to the current label text, so an
                    // empty message shows what the label says.
                    MessageDelegate.FallbackTextValue = _isMessageConflicted ? Strings.ConflictedValue : _label;
                }
            }
        }

        public bool IsAudioCueConflicted
        {
            get { return _isAudioCueConflicted; }
            set
            {
                if (_isAudioCueConflicted == value)
                {
                    return;
                }

                _isAudioCueConflicted = value;
                this.RaisePropertyChanged(nameof(IsAudioCueConflicted));
                if (AudioCueDelegate != null)
                {
                    // Same rule as the message: conflicted text while conflicted, otherwise the
                    // label.
                    AudioCueDelegate.FallbackTextValue = _isAudioCueConflicted ? Strings.ConflictedValue : _label;
                }
            }
        }

        public ContentEditorViewModel ContentEditorViewModel { get; }

        /// <summary>
        /// Only Regular buttons show the combined label-and-image heading.
        /// </summary>
        public bool ShowLabelAndImageHeading => ButtonContentType == ButtonContentType.Regular;

        public ButtonPropertyOwnership LabelOwnership
        {
            get
            {
                return _labelOwnership;
            }
            set
            {
                if (_labelOwnership == value)
                {
                    return;
                }

                _labelOwnership = value;

                // LabelSetByUser is derived from ownership, so it is raised together with the
                // ownership change.
                this.RaisePropertyChanged(nameof(LabelSetByUser));
                this.RaisePropertyChanged(nameof(LabelOwnership));
                // Writes straight through to the selection; ButtonSelections is dereferenced
                // without a null check here.
                ButtonSelections.LabelOwnership = _labelOwnership;
            }
        }

        public ButtonPropertyOwnership ImageOwnership
        {
            get
            {
                return _imageOwnership;
            }
            set
            {
                if (_imageOwnership == value)
                {
                    return;
                }

                _imageOwnership = value;

                // SymbolFollowsSearchTerm is derived from image ownership and is raised along with
                // it.
                this.RaisePropertyChanged(nameof(SymbolFollowsSearchTerm));
                this.RaisePropertyChanged(nameof(ImageOwnership));
                ButtonSelections.ImageOwnership = _imageOwnership;
            }
        }

        public bool? UseMessageRecording
        {
            get => _useMessageRecording;
            set
            {
                if (_useMessageRecording == value)
                {
                    return;
                }

                _useMessageRecording = value;
                RaisePropertyChanged(nameof(UseMessageRecording));

                // The converter maps the nullable flag to a mode; the cast assumes it always
                // returns a TextOrSoundMode. Setting the mode may then write the flag back through
                // MessageMode.
                MessageMode = (TextOrSoundMode)RecordingStateConverter.Convert(value, null, null, null)!;
            }
        }

        public TextOrSoundMode MessageMode
        {
            get => _messageMode;
            set
            {
                if (_messageMode == value)
                {
                    return;
                }

                _messageMode = value;

                RaisePropertyChanged(nameof(MessageMode));

                // Writes the converted flag back only when the message editor exists and the mode
                // is a real text or sound choice.
                if (CanUpdateModelRecordingMode(_messageMode, ContentEditorViewModel?.MessageViewModel))
                {
                    ButtonSelections.UseMessageRecording = RecordingStateConverter.ConvertBack(_messageMode);
                }
            }
        }

        public bool? UseAudioCueRecording
        {
            get => _useAudioCueRecording;
            set
            {
                if (_useAudioCueRecording == value)
                {
                    return;
                }
                _useAudioCueRecording = value;

                RaisePropertyChanged(nameof(UseAudioCueRecording));
                // Mirrors UseMessageRecording for the audio cue side.
                AudioCueMode = (TextOrSoundMode)RecordingStateConverter.Convert(value, null, null, null)!;
            }
        }

        public TextOrSoundMode AudioCueMode
        {
            get => _audioCueMode;
            set
            {
                if (_audioCueMode == value)
                {
                    return;
                }

                _audioCueMode = value;

                RaisePropertyChanged(nameof(AudioCueMode));

                // Same guard as MessageMode, checked against the audio cue editor.
                if (CanUpdateModelRecordingMode(_audioCueMode, ContentEditorViewModel?.AudioCueViewModel))
                {
                    ButtonSelections.UseAudioCueRecording = RecordingStateConverter.ConvertBack(_audioCueMode);
                }
            }
        }

        public string Message
        {
            get { return _message; }
            set
            {
                if (string.Equals(_message, value, StringComparison.Ordinal))
                {
                    return;
                }

                _message = value;
                RaisePropertyChanged(nameof(Message));
                // Pushed to the selection on every distinct change; equality is ordinal, so a
                // case-only change still counts.
                ButtonSelections.Message = _message;
            }
        }

        public string AudioCue
        {
            get { return _audioCue; }
            set
            {
                if (string.Equals(_audioCue, value, StringComparison.Ordinal))
                {
                    return;
                }

                _audioCue = value;
                RaisePropertyChanged(nameof(AudioCue));
                ButtonSelections.AudioCue = _audioCue;
            }
        }

        public IBritezaSound? MessageRecording
        {
            get => _messageRecording;
            set
            {
                if (Equals(_messageRecording, value))
                {
                    return;
                }

                _messageRecording = value;

                RaisePropertyChanged(nameof(MessageRecording));

                // A recording is written back only when the message editor exists and its playback
                // state is not BadData.
                if (CanUpdateModelRecording(ContentEditorViewModel?.MessageViewModel))
                {
                    ButtonSelections.MessageRecording = _messageRecording;
                }
            }
        }

        public IBritezaSound? AudioCueRecording
        {
            get => _audioCueRecording;
            set
            {
                if (Equals(_audioCueRecording, value))
                {
                    return;
                }

                _audioCueRecording = value;

                RaisePropertyChanged(nameof(AudioCueRecording));

                // Same guard as MessageRecording, checked against the audio cue editor.
                if (CanUpdateModelRecording(ContentEditorViewModel?.AudioCueViewModel))
                {
                    ButtonSelections.AudioCueRecording = _audioCueRecording;
                }
            }
        }

        /// <summary>
        /// Changing the type refreshes both derived visibility flags that depend on it being
        /// Regular.
        /// </summary>
        public ButtonContentType ButtonContentType
        {
            get => _buttonContentType;
            set
            {
                if (_buttonContentType == value)
                {
                    return;
                }

                _buttonContentType = value;

                RaisePropertyChanged(nameof(ShowLabelAndImageHeading));
                RaisePropertyChanged(nameof(ContentEditorActiveTypePickerVisible));
                RaisePropertyChanged(nameof(ButtonContentType));
            }
        }

        private UseRecordingNullableBoolToTextOrSoundModeConverter RecordingStateConverter
        {
            get
            {
                // Created on first access and reused by all mode and flag conversions.
                return _recordingStateConverter ??= new UseRecordingNullableBoolToTextOrSoundModeConverter();
            }
        }

        public ActiveContentType ActiveContentType
        {
            get => _activeContentType;
            set
            {
                if (_activeContentType == value)
                {
                    return;
                }

                _activeContentType = value;

                // CanEditSymbol is true only for ActiveContentType.None, so it is raised with
                // every change.
                RaisePropertyChanged(nameof(CanEditSymbol));
                RaisePropertyChanged(nameof(ActiveContentType));
                ButtonSelections.ActiveContentType = _activeContentType;
            }
        }

        /// <summary>
        /// Interceptor callback from ButtonSelections: while the active content type is Mixed,
        /// updates to the Label and Image properties are refused; every other property, and every
        /// property in any other active type, is allowed. Example: Mixed with Label gives false,
        /// Mixed with Message gives true.
        /// </summary>
        public bool AllowModelPropertyUpdate(PropertyInfo propertyInfo)
        {
            if (ActiveContentType == ActiveContentType.Mixed && IsActiveContentControlledProperty(propertyInfo))
            {
                return false;
            }

            return true;
        }

        public ILanguageModel LanguageModel
        {
            get => _languageModel;
            set
            {
                if (Equals(_languageModel, value))
                {
                    return;
                }
                _languageModel = value;
                this.RaisePropertyChanged(nameof(LanguageModel));
            }
        }


        #endregion  Properties

        #region Overrides of BaseViewModel

        /// <summary>
        /// Refreshes headings and helper titles for the current culture; the conflicted fallback is
        /// reapplied so it picks up the new language.
        /// </summary>
        protected override void OnLocalize()
        {
            TextHeadingLabel = Strings.ContentHeader_Text;
            LabelLabel = Strings.ContentLabel_Label;
            LabelAndImageHeadingLabel = Strings.ContentLabel_LabelAndImage;
            ContentEditorViewModel?.TryLocalize();

            MessageDelegate.TextTitle = Strings.ContentLabel_Message;

            // When not conflicted the fallback is left as the label text that the Label setter
            // assigned.
            if (IsMessageConflicted)
            {
                MessageDelegate.FallbackTextValue = Strings.ConflictedValue;
            }

            AudioCueDelegate.TextTitle = Strings.ContentLabel_AudioCue;

            if (IsAudioCueConflicted)
            {
                AudioCueDelegate.FallbackTextValue = Strings.ConflictedValue;
            }

            base.OnLocalize();
        }

        /// <summary>
        /// Unregisters every updater and the resolver before disposing the binding and the helpers;
        /// the helpers are set to null, which is why other members check them for null.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ButtonSelections?.UnRegisterModelUpdater(OnUpdateModelLabel);
                ButtonSelections?.UnRegisterModelUpdater(OnUpdateModelImage);
                ButtonSelections?.UnRegisterModelUpdater(OnUpdateModelMessageRecording);
                ButtonSelections?.UnRegisterModelUpdater(OnUpdateModelAudioCueRecording);
                ButtonSelections?.UnRegisterConflictResolver();
                _buttonSelectionsBinding?.Dispose();
                _buttonSelectionsBinding = null;
                MessageDelegate?.Dispose();
                MessageDelegate = null;
                AudioCueDelegate?.Dispose();
                AudioCueDelegate = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// After selections are cleared, any label or image ownership that is not User and not
        /// conflicted becomes User if a value exists, or NotSet if not. Example: a label "Hello"
        /// owned by SymbolSearch becomes User; an empty label becomes NotSet.
        /// </summary>
        protected override void OnClearingSelections(object sender, EventArgs args)
        {
            base.OnClearingSelections(sender, args);

            if (ButtonSelections.LabelOwnership != ButtonPropertyOwnership.User && !ButtonSelections.IsPropertyConflicted(nameof(ButtonSelections.Label)))
            {
                ButtonSelections.LabelOwnership = string.IsNullOrEmpty(ButtonSelections.Label) ? ButtonPropertyOwnership.NotSet : ButtonPropertyOwnership.User;
            }

            if (ButtonSelections.ImageOwnership != ButtonPropertyOwnership.User && !ButtonSelections.IsPropertyConflicted(nameof(ButtonSelections.Image)))
            {
                ButtonSelections.ImageOwnership = ButtonSelections.Image == null ? ButtonPropertyOwnership.NotSet : ButtonPropertyOwnership.User;
            }
        }

        /// <summary>
        /// Non-string properties go to the base resolver. Strings differ under ordinal comparison,
        /// so "Yes" and "yes" conflict. Label, CurrentLabel, Message and AudioCue only set a
        /// conflict flag and leave resolvedValue null; any other differing string resolves to the
        /// conflicted-value text.
        /// </summary>
        protected override bool OnPropertyConflictResolution(object currentValue, object newValue, PropertyInfo property, out object? resolvedValue)
        {
            if (property.PropertyType != typeof(string)) return base.OnPropertyConflictResolution(currentValue, newValue, property, out resolvedValue);
            resolvedValue = null;

            bool conflict = !string.Equals((string)currentValue, (string)newValue, StringComparison.Ordinal);

            switch (property.Name)
            {
                case nameof(ButtonSelections.Label):
                case nameof(ButtonSelections.CurrentLabel):
                    IsLabelConflicted = conflict;
                    break;
                case nameof(ButtonSelections.Message):
                    IsMessageConflicted = conflict;
                    break;
                case nameof(ButtonSelections.AudioCue):
                    IsAudioCueConflicted = conflict;
                    break;
                default:
                    if (conflict)
                    {
                        resolvedValue = Strings.ConflictedValue;
                        return true;
                    }
                    break;
            }

            // For the four named properties the result is whether the values differ; for other
            // strings that match it is false.
            return conflict;
        }

        /// <summary>
        /// A label change also re-derives the symbol while the image is not user-owned, by passing
        /// the current Image with the new label; otherwise only the label changes. One operation is
        /// added per selected button under the label change description.
        /// </summary>
        protected void OnUpdateModelLabel(List<ButtonSelections.ButtonSelection> source, PropertyChangedEventArgs propertyChangedEventArgs, object newValue, bool isElementPlacement)
        {
            ButtonEditingOperation op;

            if (SymbolFollowsSearchTerm)
            {
                op = (button, opDescKey) => button.FactoryChangeLabelAndImageOperation((string)newValue, Image!, opDescKey);
            }
            else
            {
                op = (button, opDescKey) => button.FactoryChangeLabelOperation((string)newValue, opDescKey);
            }

            AddOperationForEachButton(source, op, nameof(Strings.PageContentLabelChangeDescription));
        }

        // Alt Factory use existing label value for searchValue on image setter
        protected void OnUpdateModelImage(List<ButtonSelections.ButtonSelection> source, PropertyChangedEventArgs propertyChangedEventArgs, object newValue, bool isElementPlacement)
        {
            ButtonEditingOperation op;

            // The label joins the image change only when the symbol was set by search and the
            // selection's labels agree; otherwise the image is changed alone.
            if (SymbolAutoSetBySearch && !ButtonSelections.IsPropertyConflicted(nameof(ButtonSelections.Label)))
            {
                op = (button, opDescKey) => button.FactoryChangeLabelAndImageOperation(Label!, (IBritezaImage?)newValue, opDescKey);
            }
            else
            {
                op = (button, opDescKey) => button.FactoryChangeImageOperation((IBritezaImage?)newValue, opDescKey);
            }

            AddOperationForEachButton(source, op, nameof(Strings.PageContentImageChangeDescription));
        }

        /// <summary>
        /// Both recording updaters share UpdateModelRecording and differ only in description key
        /// and audio type.
        /// </summary>
        private void OnUpdateModelMessageRecording(List<ButtonSelections.ButtonSelection> source, PropertyChangedEventArgs propertyChangedEventArgs, object newValue, bool isElementPlacement)
        {
            UpdateModelRecording(source, nameof(Strings.MessageRecordingChangeDescription), (IBritezaSound?)newValue, ButtonAudioType.Message);
        }

        private void OnUpdateModelAudioCueRecording(List<ButtonSelections.ButtonSelection> source, PropertyChangedEventArgs propertyChangedEventArgs, object newValue, bool isElementPlacement)
        {
            UpdateModelRecording(source, nameof(Strings.AudioCueRecordingChangeDescription), (IBritezaSound?)newValue, ButtonAudioType.AudioCue);
        }

        /// <summary>
        /// For each button, builds a batch that sets the recording and, when needed, the matching
        /// use-recording flag. The flag becomes true for a recording and null for none. Example:
        /// removing a message recording from a button whose UseMessageRecording is true adds an
        /// edit setting it to null; if the flag already matches, only the audio change is batched.
        /// </summary>
        private void UpdateModelRecording(List<ButtonSelections.ButtonSelection> source, string descriptionKey, IBritezaSound? recording, ButtonAudioType type)
        {
            AddOperationForEachButton(source, (button, opDesc) => {
                var operations = new List<IEditOperation> { button.FactoryChangeButtonAudioOperation(recording, type, opDesc) };
                bool? useRecordingValue = recording != null ? true : null;
                var isSame =
                    type == ButtonAudioType.Message && button.UseMessageRecording == useRecordingValue ||
                    type == ButtonAudioType.AudioCue && button.UseAudioCueRecording == useRecordingValue;

                if (isSame)
                {
                    return button.Page.FactoryBatchEditOperation(operations, "");
                }

                // nameof keeps the name in step with the Button property that reflection looks up
                // on the next line.
                var propertyName = type == ButtonAudioType.Message ? nameof(EntityModel.Button.UseMessageRecording) : nameof(EntityModel.Button.UseAudioCueRecording);
                var propertyInfo = typeof(EntityModel.Button).GetRuntimeProperty(propertyName);
                operations.Add(new PropertyEditOperation<EntityModel.Button>(button, propertyInfo, useRecordingValue, ""));

                return button.Page.FactoryBatchEditOperation(operations, "");

            }, descriptionKey);
        }

        /// <summary>
        /// A mode is written back to the selection only when its editor exists and the mode is
        /// neither NoSoundNoText nor EditingDisabled. Before the constructor assigns ContentEditorViewModel, the
        /// callers pass null here, so nothing set earlier is written back.
        /// </summary>
        private static bool CanUpdateModelRecordingMode(TextOrSoundMode mode, TextOrSoundViewModel? viewModel)
        {
            if (viewModel == null)
            {
                return false;
            }

            if (mode == TextOrSoundMode.NoSoundNoText || mode == TextOrSoundMode.EditingDisabled)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Guards recording write-back: no editor, or an editor whose playback reports BadData,
        /// blocks the update.
        /// </summary>
        private static bool CanUpdateModelRecording(TextOrSoundViewModel? viewModel)
        {
            if (viewModel == null)
            {
                return false;
            }

            if (viewModel.PlayingState == PlayingState.BadData)
            {
                return false;
            }

            return true;
        }
        #endregion Overrides of BaseViewModel

        #region Private Methods

        /// <summary>
        /// Resolves the user service on each call, so the current user's setting is read at
        /// playback time rather than at construction.
        /// </summary>
        static string GetSpeechOutputDeviceId()
        {
            return CoreIoc.Provider.Resolve<IUserService>().CurrentUser.Settings.SpeechOutputDeviceId;
        }

        /// <summary>
        /// Same lookup as above, but for the audio feedback device used by the audio cue.
        /// </summary>
        static string GetAudioFeedbackOutputDeviceId()
        {
            return CoreIoc.Provider.Resolve<IUserService>().CurrentUser.Settings.GetAudioFeedbackDeviceId();
        }

        #endregion Private Methods

        #region Template DASH impl
        private void OnImageReselected(IBritezaImage? image)
        {
            if (image == null)
            {
                return;
            }

            // Picking an image removes only the TextOnly layout. Any other layout is kept, and a null
            // image changes nothing.
            if (ButtonSelections.SmartSymLayout == SmartSymLayout.TextOnly)
            {
                ButtonSelections.SmartSymLayout = null;
            }
        }

        /// <summary>
        /// Matches by name only, so any property named Label or Image counts, whatever type
        /// declares it.
        /// </summary>
        private bool IsActiveContentControlledProperty(PropertyInfo? propertyInfo)
        {
            if (propertyInfo == null)
                return false;

            var name = propertyInfo.Name;
            return name.Equals(nameof(Label)) || name.Equals(nameof(Image));
        }
        #endregion Props

        #region Template MVVM Props

        #region IButtonContentSubEditorViewModelDelegate Props
        /// <summary>
        /// The sub-editor uses this same instance as its symbol picker delegate.
        /// </summary>
        ISymbolPickerViewModelDelegate IButtonContentSubEditorViewModelDelegate.SymbolPickerDelegate => this;
        #endregion IButtonContentSubEditorViewModelDelegate Props

        #region Props privates
        /// <summary>
        /// Public getter with a private setter; only the constructor and Dispose assign it, and
        /// Dispose sets it to null.
        /// </summary>
        public ContentEditorVMAudioHelper MessageDelegate
        {
            get { return _messageDelegate; }
            private set
            {
                if (Equals(_messageDelegate, value))
                {
                    return;
                }
                _messageDelegate = value;
                this.RaisePropertyChanged(nameof(MessageDelegate));
            }
        }

        public ContentEditorVMAudioHelper AudioCueDelegate
        {
            get { return _audioCueDelegate; }
            private set
            {
                if (Equals(_audioCueDelegate, value))
                {
                    return;
                }
                _audioCueDelegate = value;
                this.RaisePropertyChanged(nameof(AudioCueDelegate));
            }
        }
        #endregion Props privates
        #endregion Template MVVM Props

        #region Template MVVM IVMs Props
        /// <summary>
        /// The explicit interface members expose the helpers under their delegate interface type.
        /// </summary>
        IContentEditorVMAudioHelperDelegate IButtonContentSubEditorViewModelDelegate.MessageDelegate => MessageDelegate;
        IContentEditorVMAudioHelperDelegate IButtonContentSubEditorViewModelDelegate.AudioCueDelegate => AudioCueDelegate;
        #endregion Template MVVM IVMs Props

        #region Template DASH - Si Props
        /// <summary>
        /// Set once in the constructor from the configuration flags.
        /// </summary>
        public bool ContentEditorLabelVisible { get; }
        /// <summary>
        /// The symbol picker is shown in every configuration.
        /// </summary>
        public bool ContentEditorSymbolPickerVisible => true;
        public bool ContentEditorMessageVisible { get; }
        public bool ContentEditorAudioCueVisible { get; }
        /// <summary>
        /// The active-type picker shows only for Regular buttons, like the label-and-image heading.
        /// </summary>
        public bool ContentEditorActiveTypePickerVisible => ButtonContentType == ButtonContentType.Regular;
        #endregion Si-props

        #region Second level props (direct map to backing fields)
        public string LabelPlaceholder
        {
            get => _labelPlaceholder;
            set
            {
                if (string.Equals(_labelPlaceholder, value, StringComparison.Ordinal))
                {
                    return;
                }

                _labelPlaceholder = value;
                this.RaisePropertyChanged(nameof(LabelPlaceholder));
            }
        }

        /// <summary>
        /// Besides Label, raises SymbolSearchTerm (whose getter returns Label) and Message and
        /// AudioCue, then pushes the value and refreshes both fallback texts. Example: setting "Hi"
        /// with no conflicts makes both helpers fall back to "Hi".
        /// </summary>
        public string? Label
        {
            get { return _label; }
            set
            {
                if (string.Equals(_label, value, StringComparison.Ordinal))
                {
                    return;
                }

                _label = value;
                RaisePropertyChanged(nameof(SymbolSearchTerm));
                RaisePropertyChanged(nameof(Message));
                RaisePropertyChanged(nameof(AudioCue));
                RaisePropertyChanged(nameof(Label));
                ButtonSelections.Label = _label;

                if (MessageDelegate != null)
                {
                    MessageDelegate.FallbackTextValue = IsMessageConflicted ? Strings.ConflictedValue : _label;
                }

                if (AudioCueDelegate != null)
                {
                    AudioCueDelegate.FallbackTextValue = IsAudioCueConflicted ? Strings.ConflictedValue : _label;
                }
            }
        }

        /// <summary>
        /// True maps to User and false to NotSet, so any other ownership, such as SymbolSearch,
        /// reads as false; setting false while it is SymbolSearch returns early and keeps it.
        /// </summary>
        public bool LabelSetByUser
        {
            get
            {
                return LabelOwnership == ButtonPropertyOwnership.User;
            }
            set
            {
                if (LabelSetByUser == value)
                {
                    return;
                }

                LabelOwnership = value ? ButtonPropertyOwnership.User : ButtonPropertyOwnership.NotSet;
                RaisePropertyChanged(nameof(LabelSetByUser));
            }
        }
        #endregion Second level props (direct map to backing fields)

        #region Template DASH ISymbolPickerViewModelDelegate Props
        /// <summary>
        /// Pushes the new image to the selection, where the image updater turns it into per-button
        /// operations.
        /// </summary>
        public IBritezaImage? Image
        {
            get { return _image; }
            set
            {
                if (Equals(_image, value))
                {
                    return;
                }

                _image = value;
                this.RaisePropertyChanged(nameof(Image));
                ButtonSelections.Image = _image;
            }
        }

        /// <summary>
        /// Reads the label, so the symbol search follows whatever the label currently says.
        /// </summary>
        public string? SymbolSearchTerm
        {
            get { return Label; }
            set
            {
                if (string.Equals(SymbolSearchTerm, value, StringComparison.Ordinal))
                {
                    return;
                }
                this.RaisePropertyChanged(nameof(SymbolSearchTerm));
            }
        }

        /// <summary>
        /// True for every ownership except User, including NotSet and SymbolSearch; setting true
        /// gives NotSet and false gives User.
        /// </summary>
        public bool SymbolFollowsSearchTerm
        {
            get
            {
                return !(ImageOwnership == ButtonPropertyOwnership.User);
            }
            set
            {
                if (SymbolFollowsSearchTerm == value)
                {
                    return;
                }

                ImageOwnership = value ? ButtonPropertyOwnership.NotSet : ButtonPropertyOwnership.User;
                RaisePropertyChanged(nameof(SymbolFollowsSearchTerm));
            }
        }

        /// <summary>
        /// The getter is private, so only this class reads the flag. Setting true marks the image
        /// as owned by symbol search; setting false leaves the ownership as it is.
        /// </summary>
        public bool SymbolAutoSetBySearch
        {
            private get { return _symbolAutoSetBySearch; }
            set
            {
                if (_symbolAutoSetBySearch == value)
                {
                    return;
                }

                _symbolAutoSetBySearch = value;
                this.RaisePropertyChanged(nameof(SymbolAutoSetBySearch));

                if (value)
                {
                    ImageOwnership = ButtonPropertyOwnership.SymbolSearch;
                }
            }
        }

        /// <summary>
        /// Symbols can be edited only when no active content type is chosen.
        /// </summary>
        public bool CanEditSymbol => ActiveContentType == ActiveContentType.None;

        // Not set: choosing a symbol here does not confirm the editor.
        System.Windows.Input.ICommand ISymbolPickerViewModelDelegate.SelectSymbolAndConfirm => null;

        /// <summary>
        /// Only selections that are element placements feed the size calculation; OfType filters
        /// out the rest.
        /// </summary>
        public BritezaSize GetTargetSize()
        {
            return CustomImageSizeHelper.GetTargetSize(ButtonSelections.Selections.OfType<EntityModel.ElementPlacement>());
        }
        #endregion  Template DASH ISymbolPickerViewModelDelegate Props
    }
}
