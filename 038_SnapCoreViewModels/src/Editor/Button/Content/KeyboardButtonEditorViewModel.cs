/*
 * Provides the editors for keyboard and predictor buttons, plus wrappers that give grammar
 * inflectors localized display names. KeyboardButtonEditorViewModel gets label, image, message
 * text and recording, and ownership flags from ButtonSelections through a one-way binding. It
 * writes user edits back to ButtonSelections, and the model updaters it registers there turn those
 * changes into edit operations on every selected button. Key type and predictor type live on the
 * selection's content type handler: reading falls back to a default when the handler value is
 * null, and writing installs a modified handler. Enum sub-editors are built on demand by
 * ShowSubEditor, and Dispose undoes the registrations made in the constructor.
 */
namespace Snap.Core.ViewModels.Editor.Button.Content;

using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using static Snap.Core.EntityModel.Button;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Converters;
using Snap.Core.ViewModels.Editor;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Briteza.DataStructures;
using Briteza.LanguageModel.Core;

/// <summary>
/// Groups inflector wrappers under a localized group name; Key returns Name, so anything grouping
/// by key sees the localized label rather than the raw group name.
/// </summary>
public class LocalizedInflectorGroupWrapper : IGrouping<string, LocalizedInflectorWrapper> {
    public LocalizedInflectorGroupWrapper(IInflectorGroup inflectorGroup, CultureInfo locale) {
        var twoLetterLocaleName = locale.TwoLetterISOLanguageName;
        // The group's language model is taken from its first inflector, so an empty group makes
        // First throw InvalidOperationException; groups must hold at least one inflector.
        var languageModel = inflectorGroup.First().LanguageModel;
        this.Name = languageModel.GetLocalizedInflectorString(twoLetterLocaleName, inflectorGroup.Name);

        // Materialized once with ToList, so repeated enumeration returns the same wrapper
        // instances instead of building new ones each time.
        this.InflectorWrappers = inflectorGroup.Select(inflector => new LocalizedInflectorWrapper(inflector, twoLetterLocaleName)).ToList();
    }

    public string Name { get; set; }

    public IReadOnlyList<LocalizedInflectorWrapper> InflectorWrappers { get; set; }

    public IEnumerator<LocalizedInflectorWrapper> GetEnumerator() {
        return this.InflectorWrappers.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
        return this.GetEnumerator();
    }

    public string Key { get { return this.Name; } }
}

public class LocalizedInflectorWrapper {
    public LocalizedInflectorWrapper(IInflector inflector, String locale) {
        this.Inflector = inflector;
        // The power-user setting is read once, here, so toggling it later does not relabel
        // wrappers that already exist.
        this.Name = GlobalSettings.PowerUser.UseInflectorKeysAsLabels ? inflector.Name : inflector.LanguageModel.GetLocalizedInflectorString(locale, inflector.Name);
        // The description is always localized, whatever the power-user setting says about the
        // label.
        this.Description = inflector.LanguageModel.GetLocalizedInflectorString(locale, inflector.Description);
    }

    /// <summary>
    /// Resolved from the container on every access rather than cached.
    /// </summary>
    private static IGlobalSettings GlobalSettings { get { return CoreIoc.Provider.Resolve<IGlobalSettings>(); } }

    public IInflector Inflector { get; }
    public String Name { get; }
    public String Description { get; }
}

/// <summary>
/// For editing characteristics of a keyboard button
/// </summary>
public class KeyboardButtonEditorViewModel : ContentTypeEditorViewModelBase, ISymbolPickerViewModelDelegate, IImageTarget {
    #region Static Methods

    /// <summary>
    /// Shared by all instances; the converter is handed to the key-type enum picker in
    /// ShowSubEditor.
    /// </summary>
    static private readonly KeyTypeValueConverter KeyTypeValueConverter = new();
    /// <summary>
    /// Reflection handle for KeyboardButtonHandler.Key, used both to read the key type from the
    /// current handler and to build a modified handler when it changes.
    /// </summary>
    static private readonly PropertyInfo KeyTypePropertyInfo = typeof(KeyboardButtonHandler).GetRuntimeProperty(nameof(KeyboardButtonHandler.Key));
    /// <summary>
    /// Each entry copies a ButtonSelections property into the matching view model property; note
    /// MessageSound is fed from MessageRecording. Data flows only from model to view model here,
    /// and the setters carry edits the other way.
    /// </summary>
    private static readonly SimpleOneWayBindingDescription<KeyboardButtonEditorViewModel, ButtonSelections> ButtonSelectionsBindingDescription = new() {
        { vm => vm.LanguageModel, m => m.LanguageModel },

        { vm => vm.Label, m => m.Label },
        { vm => vm.LabelOwnership, m => m.LabelOwnership },

        { vm => vm.Image, m => m.Image },
        { vm => vm.ImageOwnership, m => m.ImageOwnership },

        { vm => vm.Message, m => m.Message },
        { vm => vm.MessageSound, m => m.MessageRecording },
        { vm => vm.UseMessageRecording, m => m.UseMessageRecording },
    };
    /// <summary>
    /// Despite its region, this is an instance field resolved once per view model at construction.
    /// </summary>
    private readonly IResourceService _resourceService = CoreIoc.Provider.Resolve<IResourceService>();
    #endregion

    #region Fields

    private SimpleOneWayBindingContext<KeyboardButtonEditorViewModel, ButtonSelections> _buttonSelectionsBinding;
    private IBritezaImage _image;
    private ButtonPropertyOwnership _imageOwnership;
    private string _label;
    private ButtonPropertyOwnership _labelOwnership;
    private string _message;
    private TextOrSoundMode _messageMode;
    private IBritezaSound _messageSound;
    /// <summary>
    /// Created lazily by RecordingStateConverter on first use.
    /// </summary>
    private UseRecordingNullableBoolToTextOrSoundModeConverter _recordingStateConverter;
    /// <summary>
    /// Decides in OnUpdateModelImage whether an image change also carries the current label.
    /// </summary>
    private bool _symbolAutoSetBySearch;
    private bool? _useMessageRecording;
    private ContentEditorVMAudioHelper _messageDelegate;
    private bool _unconventionalDisposing;
    private string _conflictedKeyTypesLabel;
    private string _keyTitle;
    private string _keyTypeTitle;

    /// <summary>
    /// Fixed at 10; nothing in this class checks a value against it.
    /// </summary>
    public int MaxCharacters { get; } = 10;

    #endregion

    #region Constructors/Destructors	

    /// <summary>
    /// Order matters: updaters, message helpers and the symbol picker must all exist before the
    /// binding is created, and Localize runs last because OnLocalize touches SymbolPickerViewModel
    /// and MessageDelegate.
    /// </summary>
    public KeyboardButtonEditorViewModel(IPageSetEditor editor, ButtonSelections buttonSelections, IParentEditorViewModel parentEditorViewModel) : base(editor, buttonSelections, parentEditorViewModel) {
        this.KeyImage = this._resourceService.GetImage("label.emf");
        this.KeyTypeImage = this._resourceService.GetImage("key_type.emf");

        // With a null selection no updaters are registered; each handler receives the affected
        // selections and the new value and queues edit operations for those buttons.
        buttonSelections?.RegisterModelUpdater("Label", this.OnUpdateModelLabel);
        buttonSelections?.RegisterModelUpdater(nameof(ButtonSelections.Image), this.OnUpdateModelImage);
        buttonSelections?.RegisterModelUpdater(nameof(ButtonSelections.MessageRecording), this.OnUpdateModelMessageRecording);

        // The helper works on this view model through the names of Message, MessageSound and
        // MessageMode; the playback device is looked up each time through GetSpeechOutputDeviceId.
        this.MessageDelegate = new ContentEditorVMAudioHelper(this, nameof(this.Message), nameof(this.MessageSound), nameof(this.MessageMode), false) {
            GetAudioPlaybackDeviceId = GetSpeechOutputDeviceId
        };
        this.MessageViewModel = new TextOrSoundViewModel(this.MessageDelegate, false) {
            TextImage = this._resourceService.GetImage("message.emf"),
        };

        // Provisional value; the binding built below with updateImmediately overwrites it from
        // ButtonSelections.LanguageModel.
        this.LanguageModel = editor.PageSet.LanguageModel;

        this.SymbolPickerViewModel = new SymbolPickerViewModel("KeyboardButtonEditorViewModel", this, true);
        // Unsubscribed in Dispose.
        this.SymbolPickerViewModel.ImageReselectedEvent += this.OnImageReselected;

        // Visit options
        this.VisitOptionsViewModel = new VisitOptionsViewModel(this);

        // Built last because with updateImmediately the selections' current values
        // can be pushed into this view model's setters, and those setters use MessageViewModel,
        // SymbolPickerViewModel and ButtonSelections.
        this._buttonSelectionsBinding = new SimpleOneWayBindingContext<KeyboardButtonEditorViewModel, ButtonSelections>(this, buttonSelections, ButtonSelectionsBindingDescription, updateImmediately: true);

        // Runs OnLocalize, which fills the title strings and the message text title.
        this.Localize();
    }
    #endregion

    #region Public Properties

    /// <summary>
    /// Setting this also converts the value to MessageMode, and that setter may push the converted
    /// mode back to ButtonSelections.UseMessageRecording; the remaining converter arguments are
    /// passed as null.
    /// </summary>
    public bool? UseMessageRecording {
        get => this._useMessageRecording;
        set {
            if (Nullable.Equals(this._useMessageRecording, value)) {
                return;
            }

            this._useMessageRecording = value;
            this.RaisePropertyChanged(nameof(this.UseMessageRecording));

            this.MessageMode = (TextOrSoundMode)this.RecordingStateConverter.Convert(value, null, null, null);
        }
    }

    /// <summary>
    /// Provides validation and voice selection for <see cref="ButtonBase.TextOrSoundViewModel"/>.
    /// </summary>
    public ContentEditorVMAudioHelper MessageDelegate {
        get => this._messageDelegate;
        private set {
            if (Equals(this.MessageDelegate, value)) {
                return;
            }

            this._messageDelegate = value;
            this.RaisePropertyChanged(nameof(this.MessageDelegate));
        }
    }

    /// <summary>
    /// Every accepted change is written straight to ButtonSelections.Message, including values that
    /// arrive from the binding.
    /// </summary>
    public string Message {
        get => this._message;
        set {
            if (string.Equals(this._message, value, StringComparison.Ordinal)) {
                return;
            }

            this._message = value;
            this.RaisePropertyChanged(nameof(this.Message));
            this.ButtonSelections.Message = this._message;
        }
    }

    /// <summary>
    /// The recording reaches the model only once MessageViewModel exists and its playing state is
    /// not BadData, so an unreadable recording is kept locally but not stored.
    /// </summary>
    public IBritezaSound MessageSound {
        get => this._messageSound;
        set {
            if (Equals(value, this._messageSound)) {
                return;
            }

            this._messageSound = value;
            this.RaisePropertyChanged(nameof(this.MessageSound));
            if (CanUpdateModelRecording(this.MessageViewModel)) {
                this.ButtonSelections.MessageRecording = this._messageSound;
            }
        }
    }

    /// <summary>
    /// The model flag is updated only for modes that CanUpdateModelRecordingMode accepts, converted
    /// back through the same converter that UseMessageRecording uses.
    /// </summary>
    public TextOrSoundMode MessageMode {
        get => this._messageMode;
        set {
            if (this._messageMode == value) {
                return;
            }

            this._messageMode = value;
            this.RaisePropertyChanged(nameof(this.MessageMode));
            if (CanUpdateModelRecordingMode(this._messageMode, this.MessageViewModel)) {
                this.ButtonSelections.UseMessageRecording = this.RecordingStateConverter.ConvertBack(this._messageMode);
            }
        }
    }

    private UseRecordingNullableBoolToTextOrSoundModeConverter RecordingStateConverter => this._recordingStateConverter ?? (this._recordingStateConverter = new UseRecordingNullableBoolToTextOrSoundModeConverter());

    /// <summary>
    /// True only for RegularKey; a null handler value also reads as RegularKey, so the row shows in
    /// that case.
    /// </summary>
    public bool ShowMessageRow => this.KeyType == KeyType.RegularKey;

    /// <summary>
    /// The branch depends on whether ButtonSelections already holds the value. When it does
    /// (binding or undo/redo), only local state and notifications change. Otherwise the value
    /// counts as a user edit: it is written to the model and ownership is updated. Empty strings
    /// are stored as null. For example, "" while the model label is null fails the equality test,
    /// so the else branch stores null, writes null to the model and sets LabelSetByUser to false.
    /// </summary>
    public string Label {
        get => this._label;
        set {
            if (string.Equals(this._label, value, StringComparison.Ordinal)) {
                return;
            }

            if (this.ButtonSelections.Label == value) {
                this._label = string.IsNullOrEmpty(value) ? null : value;
                // SymbolSearchTerm reads through to Label, so it must be re-announced whenever
                // Label changes.
                this.RaisePropertyChanged(nameof(this.SymbolSearchTerm));
                this.RaisePropertyChanged(nameof(this.Message));
                this.RaisePropertyChanged(nameof(this.Label));
            } else {
                // NOTE: if the label changed by an external operation (undo/redo) we don't want to
                // force-reset to user-set label
                this.SymbolPickerViewModel.IsUpdatingSearchTermFromUser = true;
                this._label = string.IsNullOrEmpty(value) ? null : value;
                this.RaisePropertyChanged(nameof(this.SymbolSearchTerm));
                this.RaisePropertyChanged(nameof(this.Message));
                this.RaisePropertyChanged(nameof(this.Label));
                this.ButtonSelections.Label = this._label;
                // A non-empty label marks ownership User; clearing it resets ownership to NotSet.
                this.LabelSetByUser = !string.IsNullOrEmpty(this._label);
            }
        }
    }

    /// <summary>
    /// Derived entirely from LabelOwnership. Setting false always yields NotSet, even if the
    /// ownership was previously some value other than User.
    /// </summary>
    public bool LabelSetByUser {
        get => this.LabelOwnership == ButtonPropertyOwnership.User;
        set {
            if (this.LabelSetByUser == value) {
                return;
            }

            this.LabelOwnership = value ? ButtonPropertyOwnership.User : ButtonPropertyOwnership.NotSet;
            this.RaisePropertyChanged(nameof(this.LabelSetByUser));
        }
    }

    /// <summary>
    /// Also announces LabelSetByUser, since that property is computed from this one, and forwards
    /// the ownership to ButtonSelections.
    /// </summary>
    public ButtonPropertyOwnership LabelOwnership {
        get => this._labelOwnership;
        set {
            if (this._labelOwnership == value) {
                return;
            }

            this._labelOwnership = value;
            this.RaisePropertyChanged(nameof(this.LabelSetByUser));
            this.RaisePropertyChanged(nameof(this.LabelOwnership));
            this.ButtonSelections.LabelOwnership = this._labelOwnership;
        }
    }

    /// <summary>
    /// Announces SymbolFollowsSearchTerm, which is computed from this value, before forwarding it
    /// to the model.
    /// </summary>
    public ButtonPropertyOwnership ImageOwnership {
        get => this._imageOwnership;
        set {
            if (this._imageOwnership == value) {
                return;
            }

            this._imageOwnership = value;
            this.RaisePropertyChanged(nameof(this.SymbolFollowsSearchTerm));
            this.RaisePropertyChanged(nameof(this.ImageOwnership));
            this.ButtonSelections.ImageOwnership = this._imageOwnership;
        }
    }

    public override ContentTypeHandlerBase ContentTypeHandler => base.ContentTypeHandler;

    /// <summary>
    /// No local field: the value is read from the handler through reflection, and a change installs
    /// a handler built by MakeModifiedContentTypeHandler on ButtonSelections. ShowMessageRow and
    /// LabelIsEnabled depend on it and are announced with it.
    /// </summary>
    public KeyType KeyType {
        // A null handler value reads as KeyType.RegularKey.
        get => (KeyType?)this.GetContentTypeHandlerValue(KeyTypePropertyInfo) ?? KeyType.RegularKey;
        set {
            if (this.KeyType == value) {
                return;
            }

            this.ButtonSelections.ContentTypeHandler = this.MakeModifiedContentTypeHandler(KeyTypePropertyInfo, value);
            this.RaisePropertyChanged(nameof(this.ShowMessageRow));
            this.RaisePropertyChanged(nameof(this.LabelIsEnabled));
            this.RaisePropertyChanged(nameof(this.KeyType));
        }
    }

    /// <summary>
    /// True exactly when ContentTypeHandler is null.
    /// </summary>
    public bool KeyTypeConflicted => this.ContentTypeHandler == null;

    public bool UnconventionalDisposing {
        get => this._unconventionalDisposing;
        private set {
            if (this._unconventionalDisposing == value) {
                return;
            }

            this._unconventionalDisposing = value;
            this.RaisePropertyChanged(nameof(this.UnconventionalDisposing));
        }
    }

    public TextOrSoundViewModel MessageViewModel { get; }

    public SymbolPickerViewModel SymbolPickerViewModel { get; }

    public VisitOptionsViewModel VisitOptionsViewModel { get; }

    public string ConflictedKeyTypesLabel {
        get => this._conflictedKeyTypesLabel;
        private set {
            if (string.Equals(this.ConflictedKeyTypesLabel, value, StringComparison.Ordinal)) {
                return;
            }

            this._conflictedKeyTypesLabel = value;
            this.RaisePropertyChanged(nameof(this.ConflictedKeyTypesLabel));
        }
    }

    public string KeyTitle {
        get => this._keyTitle;
        private set {
            if (string.Equals(this.KeyTitle, value, StringComparison.Ordinal)) {
                return;
            }

            this._keyTitle = value;
            this.RaisePropertyChanged(nameof(this.KeyTitle));
        }
    }

    public string KeyTypeTitle {
        get => this._keyTypeTitle;
        private set {
            if (string.Equals(this.KeyTypeTitle, value, StringComparison.Ordinal)) {
                return;
            }

            this._keyTypeTitle = value;
            this.RaisePropertyChanged(nameof(this.KeyTypeTitle));
        }
    }

    public IBritezaImage KeyImage { get; }

    public IBritezaImage KeyTypeImage { get; }

    /// <summary>
    /// Same rule as ShowMessageRow: only regular keys accept a label.
    /// </summary>
    public bool LabelIsEnabled => this.KeyType == KeyType.RegularKey;

    /// <summary>
    /// Writing to ButtonSelections.Image is what triggers OnUpdateModelImage through the registered
    /// updater.
    /// </summary>
    public IBritezaImage Image {
        get => this._image;
        set {
            if (Equals(this._image, value)) { return; }

            this._image = value;
            this.RaisePropertyChanged(nameof(this.Image));
            this.ButtonSelections.Image = this._image;
        }
    }

    /// <summary>
    /// Reads through to Label; it has no storage of its own.
    /// </summary>
    public string SymbolSearchTerm {
        get => this.Label;
        set {
            if (string.Equals(this.SymbolSearchTerm, value, StringComparison.Ordinal)) {
                return;
            }
            this.RaisePropertyChanged(nameof(this.SymbolSearchTerm));
        }
    }

    /// <summary>
    /// True for every ownership except User, so both NotSet and SymbolSearch count as following the
    /// search term. Setting true resets ownership to NotSet.
    /// </summary>
    public bool SymbolFollowsSearchTerm {
        get => !(this.ImageOwnership == ButtonPropertyOwnership.User);
        set {
            if (this.SymbolFollowsSearchTerm == value) {
                return;
            }

            this.ImageOwnership = value ? ButtonPropertyOwnership.NotSet : ButtonPropertyOwnership.User;
            this.RaisePropertyChanged(nameof(this.SymbolFollowsSearchTerm));
        }
    }

    /// <summary>
    /// Setting true claims the image for symbol search; setting false leaves ImageOwnership
    /// unchanged. The getter is private because only OnUpdateModelImage reads it.
    /// </summary>
    public bool SymbolAutoSetBySearch {
        private get => this._symbolAutoSetBySearch;
        set {
            if (this._symbolAutoSetBySearch == value) {
                return;
            }

            this._symbolAutoSetBySearch = value;

            this.RaisePropertyChanged(nameof(this.SymbolAutoSetBySearch));
            if (value) {
                this.ImageOwnership = ButtonPropertyOwnership.SymbolSearch;
            }
        }
    }

    /// <summary>
    /// The symbol picker may always edit the symbol here.
    /// </summary>
    bool ISymbolPickerViewModelDelegate.CanEditSymbol => true;

    // Not set: choosing a symbol here does not confirm the editor.
    System.Windows.Input.ICommand ISymbolPickerViewModelDelegate.SelectSymbolAndConfirm => null;

    /// <summary>
    /// The size is computed only from the ElementPlacement entries among the current selections.
    /// </summary>
    public BritezaSize GetTargetSize() => CustomImageSizeHelper.GetTargetSize(this.ButtonSelections.Selections.OfType<ElementPlacement>());

    /// <summary>
    /// First set from the page set in the constructor, then replaced from the selection by the
    /// binding.
    /// </summary>
    private ILanguageModel _languageModel;
    public ILanguageModel LanguageModel {
        get => this._languageModel;
        set {
            if (Equals(this._languageModel, value)) { return; }

            this._languageModel = value;
            this.RaisePropertyChanged(nameof(this.LanguageModel));
        }
    }
    #endregion

    #region Private Methods

    #region Update Model Handlers
    /// <summary>
    /// False while no view model exists or while its playing state is BadData, which keeps an
    /// unplayable recording out of the model.
    /// </summary>
    private static bool CanUpdateModelRecording(TextOrSoundViewModel viewModel) {
        if (viewModel == null) {
            return false;
        }

        return viewModel.PlayingState != PlayingState.BadData;
    }

    /// <summary>
    /// Blocks writes for a null view model and for NoSoundNoText or EditingDisabled; every other
    /// mode lets the flag reach the model.
    /// </summary>
    private static bool CanUpdateModelRecordingMode(TextOrSoundMode mode, TextOrSoundViewModel viewModel) {
        if (viewModel == null) {
            return false;
        }

        if (mode == TextOrSoundMode.NoSoundNoText || mode == TextOrSoundMode.EditingDisabled) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Resolved on each call, so playback uses the current user's setting at that moment.
    /// </summary>
    private static string GetSpeechOutputDeviceId() {
        return CoreIoc.Provider.Resolve<IUserService>().CurrentUser.Settings.SpeechOutputDeviceId;
    }

    /// <summary>
    /// Forwards message recording changes to the shared helper, tagged as Message audio with its
    /// own undo description key.
    /// </summary>
    private void OnUpdateModelMessageRecording(List<ButtonSelections.ButtonSelection> source, PropertyChangedEventArgs propertyChangedEventArgs, Object newValue, bool isElementPlacement) {
        this.UpdateModelRecording(source, "MessageRecordingChangeDescription", (IBritezaSound)newValue, ButtonAudioType.Message);
    }
    #endregion

    #region Audio Recording Helpers
    /// <summary>
    /// Builds one batch per button. The batch always holds the audio change, and adds a property
    /// edit when the matching use-recording flag differs from the new state.
    /// </summary>
    private void UpdateModelRecording(List<ButtonSelections.ButtonSelection> source, string descriptionKey, IBritezaSound recording, ButtonAudioType type) {
        this.AddOperationForEachButton(
            source,
            (button, opDesc) => {
                var ops = new List<IEditOperation> {
                    button.FactoryChangeButtonAudioOperation(recording, type, opDesc)
                };

                // The flag is true with a recording and null without one; this path never produces
                // false.
                bool? useAudioRecording = recording != null ? true : null;

                // Only the clause for the given audio type can fail. For example, removing a
                // Message recording from a button whose UseMessageRecording is true gives null !=
                // true, so the flag edit is added.
                if ((type != ButtonAudioType.Message || button.UseMessageRecording == useAudioRecording)
                    && (type != ButtonAudioType.AudioCue || button.UseAudioCueRecording == useAudioRecording)
                ) {
                    return button.Page.FactoryBatchEditOperation(ops, "");
                }

                // Any type other than Message targets UseAudioCueRecording.
                var usePropertyName = type == ButtonAudioType.Message ? nameof(Snap.Core.EntityModel.Button.UseMessageRecording) : nameof(Snap.Core.EntityModel.Button.UseAudioCueRecording);
                var usePropertyInfo = typeof(Snap.Core.EntityModel.Button).GetRuntimeProperty(usePropertyName);

                ops.Add(new DataModel.Impl.PropertyEditOperation<Snap.Core.EntityModel.Button>(button, usePropertyInfo, useAudioRecording, string.Empty));

                return button.Page.FactoryBatchEditOperation(ops, "");
            },
            descriptionKey);

    }
    #endregion

    /// <summary>
    /// Only KeyType builds a picker; other values leave SubEditorViewModel unchanged. The picker
    /// binds to the KeyType property of this view model and converts values with
    /// KeyTypeValueConverter.
    /// </summary>
    public void ShowSubEditor(KeyboardButtonEditorSubEditorType subEditor) {
        if (subEditor == KeyboardButtonEditorSubEditorType.KeyType) {
            this.SubEditorViewModel = new EnumPickerViewModel(this, nameof(KeyType), nameof(KeyType), nameof(Strings.ButtonContentTitleLabel), converter: KeyTypeValueConverter);
        }
    }

    /// <summary>
    /// MessageDelegate is used without a null check, so this relies on the constructor creating it
    /// before Localize is called.
    /// </summary>
    protected override void OnLocalize() {
        this.ConflictedKeyTypesLabel = Strings.KeyboardHandlerConflicted2;
        this.KeyTitle = Strings.KeyTitle;
        this.KeyTypeTitle = Strings.KeyType;

        this.SymbolPickerViewModel?.Localize();
        this.MessageDelegate.TextTitle = Strings.ContentLabel_Message;
        base.OnLocalize();
    }

    /// <summary>
    /// Managed cleanup happens only when disposing is true. It removes the same delegates the
    /// constructor registered, and nulls the binding so a later call skips disposing it again.
    /// </summary>
    protected override void Dispose(bool disposing) {
        if (disposing) {
            this.ButtonSelections?.UnRegisterModelUpdater(this.OnUpdateModelLabel);
            this.ButtonSelections?.UnRegisterModelUpdater(this.OnUpdateModelImage);
            this.ButtonSelections?.UnRegisterModelUpdater(this.OnUpdateModelMessageRecording);
            this.SymbolPickerViewModel.ImageReselectedEvent -= this.OnImageReselected;

            this._buttonSelectionsBinding?.Dispose();
            this._buttonSelectionsBinding = null;
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// When the image follows the search term, each button gets one combined operation that
    /// re-applies the current Image along with the new label; otherwise only the label changes.
    /// </summary>
    protected void OnUpdateModelLabel(List<ButtonSelections.ButtonSelection> source, PropertyChangedEventArgs propertyChangedEventArgs, Object newValue, bool isElementPlacement) {
        BaseButtonEditorViewModel.ButtonEditingOperation op;

        if (this.SymbolFollowsSearchTerm) {
            op = (button, opDescKey) => button.FactoryChangeLabelAndImageOperation((String)newValue, this.Image, opDescKey);
        } else {
            op = (button, opDescKey) => button.FactoryChangeLabelOperation((string)newValue, opDescKey);
        }

        this.AddOperationForEachButton(source, op, "PageContentLabelChangeDescription");
    }

    /// <summary>
    /// When the image came from a symbol search, the current Label is bundled with it so both
    /// change in one operation per button.
    /// </summary>
    protected void OnUpdateModelImage(List<ButtonSelections.ButtonSelection> source, PropertyChangedEventArgs propertyChangedEventArgs, Object newValue, bool isElementPlacement) {
        BaseButtonEditorViewModel.ButtonEditingOperation op;

        if (this.SymbolAutoSetBySearch) {
            op = (button, opDescKey) => button.FactoryChangeLabelAndImageOperation(this.Label, (IBritezaImage)newValue, opDescKey);
        } else {
            op = (button, opDescKey) => button.FactoryChangeImageOperation((IBritezaImage)newValue, opDescKey);
        }

        this.AddOperationForEachButton(source, op, "PageContentImageChangeDescription");
    }

    private void OnImageReselected(IBritezaImage image) {
        // Only a non-null image on a TextOnly layout clears the layout. A null layout
        // also fails the pattern and returns early.
        if (image is null ||
            (this.ButtonSelections.SmartSymLayout is SmartSymLayout.TextOnly) is false) {
            return;
        }
        this.ButtonSelections.SmartSymLayout = null;
    }

    #endregion
}

/// <summary>
/// A smaller editor for predictor buttons: one enum stored on the content type handler, plus three
/// localized strings set in OnLocalize.
/// </summary>
public class PredictorButtonEditorViewModel : ContentTypeEditorViewModelBase {
    /// <summary>
    /// Reflection handle for PersistedPredictorButtonType, used to read the type and to build a
    /// modified handler when it changes.
    /// </summary>
    static private readonly PropertyInfo PredictorTypePropertyInfo = typeof(PredictorButtonHandler).GetRuntimeProperty(nameof(PredictorButtonHandler.PersistedPredictorButtonType));
    static private readonly PredictorButtonTypeValueConverter PredictorTypeValueConverter = new();

    private string _predictorTypeHeadingLabel;
    private string _predictorTypeTitle;
    private string _conflictedPredictorTypesLabel;

    public PredictorButtonEditorViewModel(IPageSetEditor editor, ButtonSelections buttonSelections, IParentEditorViewModel parentEditorViewModel) : base(editor, buttonSelections, parentEditorViewModel) {
        this.Localize();
    }

    public string PredictorTypeHeadingLabel {
        get => this._predictorTypeHeadingLabel;
        private set {
            if (string.Equals(this.PredictorTypeHeadingLabel, value, StringComparison.Ordinal)) {
                return;
            }

            this._predictorTypeHeadingLabel = value;
            this.RaisePropertyChanged(nameof(this.PredictorTypeHeadingLabel));
        }
    }

    public string PredictorTypeTitle {
        get => this._predictorTypeTitle;
        private set {
            if (string.Equals(this.PredictorTypeTitle, value, StringComparison.Ordinal)) {
                return;
            }

            this._predictorTypeTitle = value;
            this.RaisePropertyChanged(nameof(this.PredictorTypeTitle));
        }
    }

    public string ConflictedPredictorTypesLabel {
        get => this._conflictedPredictorTypesLabel;
        private set {
            if (string.Equals(this.ConflictedPredictorTypesLabel, value, StringComparison.Ordinal)) {
                return;
            }

            this._conflictedPredictorTypesLabel = value;
            this.RaisePropertyChanged(nameof(this.ConflictedPredictorTypesLabel));
        }
    }

    public PredictorButtonType PredictorType {
        // A null handler value reads as PredictorButtonType.Normal.
        get => (PredictorButtonType?)this.GetContentTypeHandlerValue(PredictorTypePropertyInfo) ?? PredictorButtonType.Normal;
        // As with the key type, a change installs a new handler on ButtonSelections instead of
        // storing a local value.
        set {
            if (this.PredictorType == value) {
                return;
            }

            this.ButtonSelections.ContentTypeHandler = this.MakeModifiedContentTypeHandler(PredictorTypePropertyInfo, value);
            this.RaisePropertyChanged(nameof(this.PredictorType));

        }
    }

    /// <summary>
    /// True exactly when ContentTypeHandler is null.
    /// </summary>
    public bool PredictorTypeConflicted => this.ContentTypeHandler == null;

    public override ContentTypeHandlerBase ContentTypeHandler => base.ContentTypeHandler;

    /// <summary>
    /// Only the PredictorType value builds a picker; it binds to PredictorType and names
    /// PredictorTypeTitle as its title property.
    /// </summary>
    public void ShowSubEditor(PredictorButtonEditorSubEditorType subEditor) {
        if (subEditor == PredictorButtonEditorSubEditorType.PredictorType) {
            this.SubEditorViewModel = new EnumPickerViewModel(this, nameof(PredictorType), nameof(PredictorTypeTitle), nameof(Strings.ButtonContentTitleLabel), converter: PredictorTypeValueConverter);
        }
    }

    protected override void OnLocalize() {
        this.PredictorTypeHeadingLabel = Strings.PredictorTypeTitle;
        this.PredictorTypeTitle = Strings.PredictorTypeLabel;
        this.ConflictedPredictorTypesLabel = Strings.PredictorHandlerConflicted;
    }
}
