/*
 * Backs a button's content editor: it exposes the label, symbol picker, message, audio cue and
 * action-type picker state for binding, and keeps this state in step with a sub-editor delegate. A
 * static description pairs this view model's properties with delegate properties, and the binding
 * context built in the constructor uses it. Label and ActiveContentType also write back to the
 * delegate from their setters. Changing ActiveContentType rebuilds the picker list and makes the
 * message and audio cue sub-editors read-only unless the type is None. Dispose detaches the image
 * handler and the binding; UnconventionalDispose also tears down the child view models.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using JetBrains.Annotations;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.DataModel;
using Snap.Core.EntityModel;
using Snap.Core.ViewModels.Common;
using Snap.Core.ViewModels.Editor.Button.Content;
using Snap.Core.ViewModels.Converters;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;

namespace Snap.Core.ViewModels
{
    public class ContentEditorViewModel : SnapViewModelBase, IUnconventionalDisposableViewModel, ILocalizable
    {
        /// <summary>
        /// Built once for the type and shared by every instance; it pairs eight view model
        /// properties with delegate properties, as listed in InitBcBindingDescription.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<ContentEditorViewModel, IButtonContentSubEditorViewModelDelegate> _bcSubEditorDelegateBindingDescription = InitBcBindingDescription();

        /// <summary>
        /// AudioCueCollapsed has no backing field; it reads and saves through these settings.
        /// </summary>
        private readonly IGlobalSettings _globalSettings = CoreIoc.Provider.Resolve<IGlobalSettings>();
        private readonly ActiveContentTypeValueConverter _activeContentTypeConverter;

        private readonly IButtonContentSubEditorViewModelDelegate _bcSubEditorDelegate;
        private readonly IPageSetEditor _editor;
        /// <summary>
        /// Kept so that Dispose can unsubscribe exactly the handler subscribed in the constructor.
        /// </summary>
        private readonly SymbolPickerViewModel.OnImageReselectedHandler? _imageReselectedHandler;

        private readonly IResourceService _resourceService = CoreIoc.Provider.Resolve<IResourceService>();
        private ActiveContentType _activeContentType;
        /// <summary>
        /// Nullable so that Dispose can release it and then clear it; a second Dispose finds
        /// nothing left to release.
        /// </summary>
        private SimpleOneWayBindingContext<ContentEditorViewModel, IButtonContentSubEditorViewModelDelegate>? _bcSubEditorDelegateBinding;

        private string? _label;
        private ActiveContentTypeInfo? _selectedActiveContentTypeInfo;

        private string? _activeContentTitle;
        /// <summary>
        /// Null until the constructor's first call to UpdateActiveContentInfo, which creates it.
        /// </summary>
        private ObservableCollection<ActiveContentTypeInfo> _activeContentTypeInfos;
        private bool _activeTypePickerVisible;
        private string? _audioCueTitle;
        private TextOrSoundViewModel? _audioCueViewModel;
        private bool _audioCueVisible;
        private bool _autoCapitalizeLabel;
        private string? _labelPlaceholder;
        private string? _labelTitle;
        private bool _labelVisible;
        private TextOrSoundViewModel? _messageViewModel;
        private bool _messageVisible;
        private bool _showActiveContentPicker;
        private SymbolPickerViewModel? _symbolPickerViewModel;
        private bool _symbolPickerVisible;
        private bool _unconventionalDisposing;

        /// <summary>
        /// Order matters: the converter must exist before UpdateActiveContentInfo sorts with it,
        /// and UpdateActiveContentInfo must run before Localize, because Localize iterates
        /// ActiveContentTypeInfos, which is null until that first rebuild.
        /// </summary>
        public ContentEditorViewModel(IPageSetEditor editor, IButtonContentSubEditorViewModelDelegate dDelegate,
            SymbolPickerViewModel.OnImageReselectedHandler? imageReselectedHandler = null)
        {
            LabelImage = _resourceService.GetImage("label.emf");
            AudioCueImage = _resourceService.GetImage("audio_cue.emf");
            ExpandImage = _resourceService.GetImage("expand.emf");
            CollapseImage = _resourceService.GetImage("collapse.emf");
            ActiveContentImage = _resourceService.GetImage("lightning.emf");
            DownChevronImage = _resourceService.GetImage("grey_chevron_down.emf");
            CheckmarkImage = _resourceService.GetImage("checkmark_teal.emf");

            _editor = editor;
            _bcSubEditorDelegate = dDelegate;
            _imageReselectedHandler = imageReselectedHandler;

            // Each child view model exists only when the delegate supplies the matching
            // sub-delegate; otherwise it stays null, and the rest of the class null-checks it.
            SymbolPickerViewModel = _bcSubEditorDelegate.SymbolPickerDelegate != null
                ? new SymbolPickerViewModel("ContentEditorViewModel",
                    dDelegate.SymbolPickerDelegate, true)
                : null;

            // Subscribes only when both the picker and the handler exist; Dispose makes the same
            // check before unsubscribing.
            if (SymbolPickerViewModel != null && _imageReselectedHandler != null)
                SymbolPickerViewModel.ImageReselectedEvent += _imageReselectedHandler;

            MessageViewModel = _bcSubEditorDelegate.MessageDelegate != null
                ? new TextOrSoundViewModel(dDelegate.MessageDelegate, false)
                {
                    TextImage = _resourceService.GetImage("message.emf")
                }
                : null;

            AudioCueViewModel = _bcSubEditorDelegate.AudioCueDelegate != null
                ? new TextOrSoundViewModel(dDelegate.AudioCueDelegate, true)
                {
                    TextImage = AudioCueImage
                }
                : null;

            // UpdateActiveContentInfo uses this converter to sort the types by display name, so it
            // is assigned before the first rebuild.
            _activeContentTypeConverter = new ActiveContentTypeValueConverter();

            _bcSubEditorDelegateBinding =
                new SimpleOneWayBindingContext<ContentEditorViewModel, IButtonContentSubEditorViewModelDelegate>(this,
                    _bcSubEditorDelegate, _bcSubEditorDelegateBindingDescription, true);

            // The canExecute of each command is the opposite state, so only one of show and hide
            // is enabled at a time; the ShowActiveContentPicker setter tells both commands to
            // re-query.
            ShowActiveContentPickerCommand = new MvxCommand(() => ShowActiveContentPicker = true,
                () => !ShowActiveContentPicker);

            HideActiveContentPickerCommand = new MvxCommand(() => ShowActiveContentPicker = false,
                () => ShowActiveContentPicker);

            // These commands have no canExecute; repeating the current value does nothing, because
            // the AudioCueCollapsed setter returns early.
            ExpandAudioCueCommand = new MvxCommand(() => AudioCueCollapsed = false);
            CollapseAudioCueCommand = new MvxCommand(() => AudioCueCollapsed = true);

            UpdateActiveContentInfo();

            Localize();
        }

        public IBritezaImage ActiveContentImage { get; }

        public string? ActiveContentTitle
        {
            get => _activeContentTitle;
            private set
            {
                if (string.Equals(_activeContentTitle, value, StringComparison.Ordinal))
                    return;
                _activeContentTitle = value;
                RaisePropertyChanged(() => ActiveContentTitle);
            }
        }

        public ActiveContentType ActiveContentType
        {
            get => _activeContentType;
            set
            {
                if (_activeContentType == value) return;
                _activeContentType = value;

                // ContentIsEditable is derived from this value, so its change is raised as well.
                RaisePropertyChanged(() => ContentIsEditable);
                RaisePropertyChanged(() => ActiveContentType);

                // The rebuild selects the entry for the new type, and the sub-editor modes follow
                // the new editability.
                UpdateActiveContentInfo();
                MaybeUpdateTextOrSoundModes();

                // When the delegate already holds this value, nothing is written back. Otherwise
                // the delegate takes the new type and the modes are computed once more after it
                // has done so.
                if (_bcSubEditorDelegate.ActiveContentType == value) return;
                _bcSubEditorDelegate.ActiveContentType = value;
                MaybeUpdateTextOrSoundModes();
            }
        }

        public ObservableCollection<ActiveContentTypeInfo> ActiveContentTypeInfos
        {
            get => _activeContentTypeInfos;
            private set
            {
                if (Equals(_activeContentTypeInfos, value)) return;
                _activeContentTypeInfos = value;
                RaisePropertyChanged(() => ActiveContentTypeInfos);
            }
        }

        public bool ActiveTypePickerVisible
        {
            get => _activeTypePickerVisible;
            set
            {
                if (_activeTypePickerVisible == value) return;
                _activeTypePickerVisible = value;
                RaisePropertyChanged(() => ActiveTypePickerVisible);
            }
        }

        public bool AudioCueCollapsed
        {
            // Stored in the resolved global settings rather than in this object, and saved on each
            // change.
            get { return _globalSettings.AudioCueEditorCollapsed; }
            set
            {
                if (AudioCueCollapsed == value) return;
                _globalSettings.AudioCueEditorCollapsed = value;
                _globalSettings.Save(true);
                // ShowCollapsedAudioCue and ShowExpandedAudioCue both read this value, so their
                // changes are raised with it.
                RaisePropertyChanged(() => ShowCollapsedAudioCue);
                RaisePropertyChanged(() => ShowExpandedAudioCue);
                RaisePropertyChanged(() => AudioCueCollapsed);
            }
        }

        public IBritezaImage AudioCueImage { get; }
        public string? AudioCueTitle
        {
            get => _audioCueTitle;
            private set
            {
                if (string.Equals(_audioCueTitle, value, StringComparison.Ordinal)) return;
                _audioCueTitle = value;
                RaisePropertyChanged(() => AudioCueTitle);
            }
        }

        public TextOrSoundViewModel? AudioCueViewModel
        {
            get => _audioCueViewModel;
            private set
            {
                if (Equals(_audioCueViewModel, value)) return;
                _audioCueViewModel = value;
                RaisePropertyChanged(() => AudioCueViewModel);
            }
        }

        public bool AudioCueVisible
        {
            get => _audioCueVisible;
            set
            {
                if (_audioCueVisible == value) return;
                _audioCueVisible = value;

                // The three layout flags and the two audio cue display flags all read this value,
                // so each is re-raised before AudioCueVisible itself.
                RaisePropertyChanged(() => HasAudioCueButNoMessage);
                RaisePropertyChanged(() => HasLabelOnly);
                RaisePropertyChanged(() => HasMessageButNoAudioCue);
                RaisePropertyChanged(() => ShowCollapsedAudioCue);
                RaisePropertyChanged(() => ShowExpandedAudioCue);

                RaisePropertyChanged(() => AudioCueVisible);
            }
        }

        public bool AutoCapitalizeText
        {
            get => _autoCapitalizeLabel;
            set
            {
                if (_autoCapitalizeLabel == value)
                {
                    return;
                }

                _autoCapitalizeLabel = value;
                RaisePropertyChanged(() => AutoCapitalizeText);
            }
        }

        public IBritezaImage CheckmarkImage { get; }

        public IMvxCommand? CollapseAudioCueCommand { get; }

        public IBritezaImage CollapseImage { get; }

        /// <summary>
        /// Editable only when no action type is set; any other type switches the message and audio
        /// cue sub-editors to EditingDisabled.
        /// </summary>
        public bool ContentIsEditable => ActiveContentType == ActiveContentType.None;

        public IBritezaImage DownChevronImage { get; }

        public IMvxCommand? ExpandAudioCueCommand { get; }

        public IBritezaImage ExpandImage { get; }

        /// <summary>
        /// At most one of these three layout flags is true, and all are false when the label is
        /// hidden or when all three parts are visible. Example: label and message visible with the
        /// audio cue hidden gives only HasMessageButNoAudioCue.
        /// </summary>
        public bool HasAudioCueButNoMessage => LabelVisible && !MessageVisible && AudioCueVisible;
        public bool HasLabelOnly => LabelVisible && !MessageVisible && !AudioCueVisible;
        public bool HasMessageButNoAudioCue => LabelVisible && MessageVisible && !AudioCueVisible;

        public string? Label
        {
            get => _label;
            set
            {
                if (string.Equals(_label, value, StringComparison.Ordinal)) return;
                // An empty string is stored as null, so to the delegate a cleared text box looks
                // the same as no label.
                _label = string.IsNullOrEmpty(value) ? null : value;
                RaisePropertyChanged(() => Label);

                // No write back when the delegate already has this label. Before writing, the
                // symbol picker is told that the search term change comes from the user, and
                // LabelSetByUser is true only for a non-empty label.
                if (_bcSubEditorDelegate.Label == Label) return;
                if (SymbolPickerViewModel != null)
                    SymbolPickerViewModel.IsUpdatingSearchTermFromUser = true;
                _bcSubEditorDelegate.LabelSetByUser = !string.IsNullOrEmpty(_label);
                _bcSubEditorDelegate.Label = _label;
            }
        }

        public string? LabelPlaceholder
        {
            get => _labelPlaceholder;
            set
            {
                if (string.Equals(_labelPlaceholder, value, StringComparison.Ordinal)) return;
                _labelPlaceholder = value;
                RaisePropertyChanged(() => LabelPlaceholder);
            }
        }

        public IBritezaImage LabelImage { get; }
        public string? LabelTitle
        {
            get => _labelTitle;
            private set
            {
                if (string.Equals(_labelTitle, value, StringComparison.Ordinal)) return;
                _labelTitle = value;
                RaisePropertyChanged(() => LabelTitle);
            }
        }

        public bool LabelVisible
        {
            get => _labelVisible;
            set
            {
                if (_labelVisible == value) return;
                _labelVisible = value;

                RaisePropertyChanged(() => HasAudioCueButNoMessage);
                RaisePropertyChanged(() => HasLabelOnly);
                RaisePropertyChanged(() => HasMessageButNoAudioCue);

                RaisePropertyChanged(() => LabelVisible);
            }
        }

        public TextOrSoundViewModel? MessageViewModel
        {
            get => _messageViewModel;
            private set
            {
                if (Equals(_messageViewModel, value)) return;
                _messageViewModel = value;
                RaisePropertyChanged(() => MessageViewModel);
            }
        }

        public bool MessageVisible
        {
            get => _messageVisible;
            set
            {
                if (_messageVisible == value) return;
                _messageVisible = value;

                RaisePropertyChanged(() => HasAudioCueButNoMessage);
                RaisePropertyChanged(() => HasLabelOnly);
                RaisePropertyChanged(() => HasMessageButNoAudioCue);

                RaisePropertyChanged(() => MessageVisible);
            }
        }

        public ActiveContentTypeInfo? SelectedActiveContentTypeInfo
        {
            get => _selectedActiveContentTypeInfo;
            set
            {
                if (Equals(_selectedActiveContentTypeInfo, value)) return;
                // A null selection is ignored, so the picker cannot clear the action type. A new
                // type is applied through ActiveContentType, whose rebuild selects the new entry.
                if (value == null) return;
                if (value.Type != ActiveContentType)
                {
                    ActiveContentType = value.Type;
                    return;
                }
                // Example: picking the entry for VocabularyPlannerState while None is active goes
                // through ActiveContentType. The rebuild then calls this setter with the new
                // entry, whose Type now matches, so it is stored here.
                _selectedActiveContentTypeInfo = value;

                RaisePropertyChanged(() => SelectedActiveContentTypeInfo);
            }
        }

        public bool ShowActiveContentPicker
        {
            get => _showActiveContentPicker;
            set
            {
                if (_showActiveContentPicker == value) return;
                _showActiveContentPicker = value;
                RaisePropertyChanged(() => ShowActiveContentPicker);
                // The canExecute of both commands reads this flag, so both are told to re-query.
                ShowActiveContentPickerCommand?.RaiseCanExecuteChanged();
                HideActiveContentPickerCommand?.RaiseCanExecuteChanged();
            }
        }

        public IMvxCommand? ShowActiveContentPickerCommand { get; }

        public IMvxCommand? HideActiveContentPickerCommand { get; }

        public bool ShowCollapsedAudioCue => AudioCueVisible && AudioCueCollapsed;
        public bool ShowExpandedAudioCue => AudioCueVisible && !AudioCueCollapsed;

        public SymbolPickerViewModel? SymbolPickerViewModel
        {
            get => _symbolPickerViewModel;
            private set
            {
                if (Equals(_symbolPickerViewModel, value)) return;
                _symbolPickerViewModel = value;
                RaisePropertyChanged(() => SymbolPickerViewModel);
            }
        }

        public bool SymbolPickerVisible
        {
            get => _symbolPickerVisible;
            set
            {
                if (_symbolPickerVisible == value) return;
                _symbolPickerVisible = value;
                RaisePropertyChanged(() => SymbolPickerVisible);
            }
        }

        /// <summary>
        /// Refreshes the three titles, then each child. The picker entries re-read their names but
        /// keep their order, which was sorted by the names at the last rebuild.
        /// </summary>
        public void Localize()
        {
            LabelTitle = Strings.LabelTitle;
            ActiveContentTitle = Strings.ActiveContent;
            AudioCueTitle = Strings.ContentLabel_AudioCue;

            foreach (var activeContentTypeInfo in ActiveContentTypeInfos)
                activeContentTypeInfo.Localize();
            SymbolPickerViewModel?.Localize();
            MessageViewModel?.TryLocalize();
            AudioCueViewModel?.TryLocalize();
        }

        public bool UnconventionalDisposing
        {
            get => _unconventionalDisposing;
            private set
            {
                if (_unconventionalDisposing == value) return;
                _unconventionalDisposing = value;
                RaisePropertyChanged(() => UnconventionalDisposing);
            }
        }

        /// <summary>
        /// Releases the image handler and the binding but keeps the child view models; only
        /// UnconventionalDispose also disposes them.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void UnconventionalDispose()
        {
            Dispose(true, true);
        }

        private void Dispose(bool disposing, bool unconventionalDispose = false)
        {
            // Nothing is released when disposing is false.
            if (!disposing) return;

            if (SymbolPickerViewModel != null && _imageReselectedHandler != null)
                SymbolPickerViewModel.ImageReselectedEvent -= _imageReselectedHandler;

            _bcSubEditorDelegateBinding?.Dispose();
            _bcSubEditorDelegateBinding = null;

            // UnconventionalDisposing is true while the children are disposed and nulled, so bound
            // views can see the teardown through its change events. Each child is set to null
            // after disposal, so later null-checks skip it.
            if (unconventionalDispose)
            {
                UnconventionalDisposing = true;
                SymbolPickerViewModel?.Dispose();
                SymbolPickerViewModel = null;
                MessageViewModel?.UnconventionalDispose();
                MessageViewModel = null;
                AudioCueViewModel?.UnconventionalDispose();
                AudioCueViewModel = null;
                UnconventionalDisposing = false;
            }
        }

        /// <summary>
        /// A null view model means that sub-editor was never created, and it is skipped. Otherwise
        /// any type other than None gives EditingDisabled; with None, the mode is Sound when a
        /// sound is set and NoSound when it is not.
        /// </summary>
        private void MaybeUpdateTextOrSoundMode([CanBeNull] TextOrSoundViewModel viewModel)
        {
            if (viewModel == null) return;
            if (!ContentIsEditable)
            {
                viewModel.Mode = TextOrSoundMode.EditingDisabled;
                return;
            }

            viewModel.Mode = viewModel.Sound != null ? TextOrSoundMode.Sound : TextOrSoundMode.NoSound;
        }

        private void MaybeUpdateTextOrSoundModes()
        {
            MaybeUpdateTextOrSoundMode(MessageViewModel);
            MaybeUpdateTextOrSoundMode(AudioCueViewModel);
        }

        /// <summary>
        /// Refills the same collection instance in place, so a bound view sees Clear and Add
        /// changes; the collection is replaced only the first time, while it is still null.
        /// </summary>
        private void UpdateActiveContentInfo()
        {
            if (ActiveContentTypeInfos == null)
                ActiveContentTypeInfos = new ObservableCollection<ActiveContentTypeInfo>();
            ActiveContentTypeInfos.Clear();

            // Every enum value is sorted by its display name, then None is moved to the front.
            // Example: values whose names sort as Z, None, A end up as None, A, Z.
            var activeContentTypes = Enum.GetValues(typeof(ActiveContentType))
                .Cast<ActiveContentType>()
                .OrderBy(type => (string)_activeContentTypeConverter.Convert(type, null!, ValueConverterOption.Name, null))
                .ToList();

            activeContentTypes.Remove(ActiveContentType.None);
            activeContentTypes.Insert(0, ActiveContentType.None);

            // The VocabularyPlannerState option is offered only when the page set has that capability.
            if (!_editor.PageSet.HasVocabPlannerCapability)
            {
                activeContentTypes.Remove(ActiveContentType.VocabularyPlannerState);
            }

            foreach (var activeContentType in activeContentTypes)
            {
                // The entry matching the current type is selected through the setter. If the
                // current type was removed above, no entry matches, and
                // SelectedActiveContentTypeInfo keeps its earlier value.
                var isSelected = ActiveContentType == activeContentType;
                var activeContentTypeInfo = new ActiveContentTypeInfo(activeContentType, isSelected);
                ActiveContentTypeInfos.Add(activeContentTypeInfo);
                if (isSelected)
                    SelectedActiveContentTypeInfo = activeContentTypeInfo;
            }
        }

        /// <summary>
        /// Each Add pairs a view model property with a delegate property; Label and
        /// ActiveContentType are the two that this class also writes back to the delegate from its
        /// own setters.
        /// </summary>
        private static SimpleOneWayBindingDescription<ContentEditorViewModel, IButtonContentSubEditorViewModelDelegate> InitBcBindingDescription()
        {
            var result = new SimpleOneWayBindingDescription<ContentEditorViewModel, IButtonContentSubEditorViewModelDelegate>();
            result.Add(vm => vm.Label, d => d.Label);
            result.Add(vm => vm.LabelPlaceholder, d => d.LabelPlaceholder);
            result.Add(vm => vm.LabelVisible, d => d.ContentEditorLabelVisible);
            result.Add(vm => vm.SymbolPickerVisible, d => d.ContentEditorSymbolPickerVisible);
            result.Add(vm => vm.MessageVisible, d => d.ContentEditorMessageVisible);
            result.Add(vm => vm.AudioCueVisible, d => d.ContentEditorAudioCueVisible);
            result.Add(vm => vm.ActiveTypePickerVisible, d => d.ContentEditorActiveTypePickerVisible);
            result.Add(vm => vm.ActiveContentType, d => d.ActiveContentType);
            return result;
        }
    }
}
