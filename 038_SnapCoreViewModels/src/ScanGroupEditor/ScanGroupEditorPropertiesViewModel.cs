/*
 * Edits the properties of the scan group the editor has selected: its color, whether scanning
 * stays inside it, and its audio cue as text or a recording. Two one-way bindings feed this view
 * model. One comes from the editor and carries the group list and the selected group. The other
 * comes from the selected group and carries its properties; it is rebuilt whenever CurrentGroup
 * changes. User edits go the other way: a setter stores the value and asks IScanGroupEditor to
 * change the group only when the group differs, and the change returns through the group binding,
 * where the equality guard stops it.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.ViewModels.Common;

namespace Snap.Core.ViewModels.ScanGroupEditor
{
    public class ScanGroupEditorPropertiesViewModel : SnapViewModelBase, IContentEditorVMAudioHelperDelegate, ILocalizable, IDisposable
    {
        /// <summary>
        /// Shared mapping from ScanGroup properties to the view-model properties that mirror them,
        /// built once in the static constructor and reused for every selected group.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<ScanGroupEditorPropertiesViewModel, ScanGroup> CurrentScanGroupBindingDescription;
        /// <summary>
        /// Shared mapping from the editor's selected group and group list to CurrentGroup and
        /// ScanGroups.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<ScanGroupEditorPropertiesViewModel, IScanGroupEditor> ScanGroupEditorBindingDescription;

        private readonly CommandDictionary _commands;
        private readonly IScanGroupEditor _scanGroupEditor;

        private ScanGroup _currentGroup;
        /// <summary>
        /// Backing field for Mode, kept in step with _currentGroupUseAudioCueRecording through
        /// RecordingStateConverter.
        /// </summary>
        private TextOrSoundMode _currentGroupAudioCueMode;
        private BritezaColor _currentGroupColor;
        private bool _currentGroupStayInside;
        private bool? _currentGroupUseAudioCueRecording;
        /// <summary>
        /// Binding for the selected group; null while no group is selected and after Dispose.
        /// </summary>
        private SimpleOneWayBindingContext<ScanGroupEditorPropertiesViewModel, ScanGroup> _currentScanGroupBinding;

        private ScanGroupEditorColorPickerViewModel _internalColorPickerViewModel;
        private UseRecordingNullableBoolToTextOrSoundModeConverter _recordingStateConverter;

        private SimpleOneWayBindingContext<ScanGroupEditorPropertiesViewModel, IScanGroupEditor> _scanGroupEditorBinding;
        private string _scanGroupEditorGroupLabel;
        private IBritezaSound _scanGroupEditorGroupSound;
        private string _scanGroupEditorGroupText;
        private ReadOnlyObservableCollection<ScanGroup> _scanGroups;
        private string _scanGroupEditorStayInGroupLabel;

        static ScanGroupEditorPropertiesViewModel()
        {
            var currentScanGroupBindingDescription = new SimpleOneWayBindingDescription<ScanGroupEditorPropertiesViewModel, ScanGroup>();
            currentScanGroupBindingDescription.Add(vm => vm.CurrentGroupStayInside, m => m.StayInside);
            currentScanGroupBindingDescription.Add(vm => vm.CurrentGroupColor, m => m.Color);
            currentScanGroupBindingDescription.Add(vm => vm.CurrentGroupUseAudioCueRecording, m => m.UseAudioCueRecording);
            currentScanGroupBindingDescription.Add(vm => vm.CurrentGroupAudioCue, m => m.AudioCue);
            currentScanGroupBindingDescription.Add(vm => vm.CurrentGroupAudioCueSound, m => m.AudioCueRecording);
            CurrentScanGroupBindingDescription = currentScanGroupBindingDescription;

            var scanGroupEditorBindingDescription = new SimpleOneWayBindingDescription<ScanGroupEditorPropertiesViewModel, IScanGroupEditor>();
            scanGroupEditorBindingDescription.Add(vm => vm.CurrentGroup, m => m.CurrentGroup);
            scanGroupEditorBindingDescription.Add(vm => vm.ScanGroups, m => m.ScanGroups);
            ScanGroupEditorBindingDescription = scanGroupEditorBindingDescription;
        }

        public ScanGroupEditorPropertiesViewModel(IScanGroupEditor scanGroupEditor)
        {
            _scanGroupEditor = scanGroupEditor;

            var resourceService = CoreIoc.Provider.Resolve<IResourceService>();
            PlusImage = resourceService.GetImage("plus.emf");
            TextImage = resourceService.GetImage("audio_cue_mist.emf");

            _commands = new CommandDictionary();
            // Bound before ScanGroups is read below, because the count check and the selection of
            // item 0 rely on this binding having filled ScanGroups from the editor.
            _scanGroupEditorBinding = new SimpleOneWayBindingContext<ScanGroupEditorPropertiesViewModel, IScanGroupEditor>(this, _scanGroupEditor, ScanGroupEditorBindingDescription, true);
            // The audio cue editor gets this view model, which implements
            // IContentEditorVMAudioHelperDelegate, as its delegate.
            AudioCueViewModel = new TextOrSoundViewModel(this, true);

            Localize();

            // An editor with no groups gets one at once, so ScanGroups[0] below has an item,
            // provided CreateGroup adds to the collection this binding mirrors.
            if (ScanGroups.Count == 0)
            {
                AddGroupCommand.Execute();
            }

            // Selection goes through the editor; CurrentGroup is then set by the editor binding,
            // not here.
            SelectGroup(ScanGroups[0]);
        }

        /// <summary>
        /// Creates a group in the first default color no group uses yet; see GetNextScanGroupColor.
        /// </summary>
        public IMvxCommand AddGroupCommand => _commands.Get(() => { _scanGroupEditor.CreateGroup(GetNextScanGroupColor()); });

        public TextOrSoundViewModel AudioCueViewModel { get; }

        public ScanGroupEditorColorPickerViewModel ColorPickerViewModel
        {
            get { return _internalColorPickerViewModel; }
            private set
            {
                if (Equals(_internalColorPickerViewModel, value)) return;
                _internalColorPickerViewModel = value;
                RaisePropertyChanged(() => ColorPickerViewModel);
            }
        }

        public ScanGroup CurrentGroup
        {
            get { return _currentGroup; }
            set
            {
                if (Equals(_currentGroup, value)) return;
                // Drops the old group's binding before the swap, so the previous group can no
                // longer push its values into this view model.
                _currentScanGroupBinding?.Dispose();
                _currentScanGroupBinding = null;
                _currentGroup = value;
                // HasCurrentGroup and FallbackTextValue are derived from CurrentGroup, so they are
                // raised along with it.
                RaisePropertyChanged(() => HasCurrentGroup);
                RaisePropertyChanged(() => FallbackTextValue);
                RaisePropertyChanged(() => CurrentGroup);
                // With no group, no binding is made and the mirrored fields keep the last group's
                // values.
                if (_currentGroup == null) return;
                // Made after the field is set; the new binding fills the mirrored properties from
                // this group.
                _currentScanGroupBinding = new SimpleOneWayBindingContext<ScanGroupEditorPropertiesViewModel, ScanGroup>(this, _currentGroup, CurrentScanGroupBindingDescription, true);
            }
        }

        public string CurrentGroupAudioCue
        {
            // Only stores the text pushed from the group; user edits come in through
            // ActualTextValue, which sends them to the editor.
            get { return _scanGroupEditorGroupText; }
            set
            {
                if (string.Equals(_scanGroupEditorGroupText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _scanGroupEditorGroupText = value;
                // ActualTextValue reads this property, so it has to be raised too.
                RaisePropertyChanged(() => ActualTextValue);
                RaisePropertyChanged(() => CurrentGroupAudioCue);
            }
        }

        public IBritezaSound CurrentGroupAudioCueSound
        {
            // Set only by the group binding through the private setter; Sound reads it and is
            // raised with it.
            get { return _scanGroupEditorGroupSound; }
            private set
            {
                if (Equals(_scanGroupEditorGroupSound, value))
                {
                    return;
                }

                _scanGroupEditorGroupSound = value;
                RaisePropertyChanged(() => Sound);
                RaisePropertyChanged(() => CurrentGroupAudioCueSound);
            }
        }

        public BritezaColor CurrentGroupColor
        {
            get { return _currentGroupColor; }
            set
            {
                if (Equals(_currentGroupColor, value)) return;
                _currentGroupColor = value;
                RaisePropertyChanged(() => CurrentGroupColor);

                // Skips the editor when the group already has this color, as it does when the
                // value came from the group binding, which ends the round trip there. CurrentGroup
                // must not be null here.
                if (!CurrentGroup.Color.Equals(_currentGroupColor))
                {
                    _scanGroupEditor.ChangeGroupColor(CurrentGroup, _currentGroupColor);
                }
            }
        }

        public bool CurrentGroupStayInside
        {
            get { return _currentGroupStayInside; }
            set
            {
                if (_currentGroupStayInside == value)
                {
                    return;
                }

                _currentGroupStayInside = value;
                RaisePropertyChanged(() => CurrentGroupStayInside);

                // ToggleStayInGroup flips the flag instead of setting it, so it is called only
                // when the group's value differs; a value pushed from the group matches and causes
                // no toggle.
                if (CurrentGroup.StayInside != value)
                {
                    _scanGroupEditor.ToggleStayInGroup(CurrentGroup);
                }
            }
        }

        public bool? CurrentGroupUseAudioCueRecording
        {
            get { return _currentGroupUseAudioCueRecording; }
            set
            {
                if (_currentGroupUseAudioCueRecording == value)
                {
                    return;
                }

                _currentGroupUseAudioCueRecording = value;
                RaisePropertyChanged(() => CurrentGroupUseAudioCueRecording);

                // Turns the nullable flag into a mode; when the two conversions agree, the Mode
                // setter gets back the flag just stored and does not call the editor.
                Mode = (TextOrSoundMode)RecordingStateConverter.Convert(value, null, null, null);
            }
        }

        public string GroupLabel
        {
            get { return _scanGroupEditorGroupLabel; }
            private set
            {
                if (string.Equals(_scanGroupEditorGroupLabel, value, StringComparison.Ordinal)) return;
                _scanGroupEditorGroupLabel = value;
                RaisePropertyChanged(() => GroupLabel);
            }
        }

        public bool HasCurrentGroup => CurrentGroup != null;

        public IMvxCommand OpenGroupColorPickerCommand => _commands.Get(OpenGroupColorPicker);

        public IBritezaImage PlusImage { get; }

        public ReadOnlyObservableCollection<ScanGroup> ScanGroups
        {
            get { return _scanGroups; }
            set
            {
                if (Equals(_scanGroups, value)) return;
                _scanGroups = value;
                RaisePropertyChanged(() => AddGroupCommand);
                RaisePropertyChanged(() => ScanGroups);
            }
        }

        public string StayInGroupLabel
        {
            get { return _scanGroupEditorStayInGroupLabel; }
            private set
            {
                if (string.Equals(_scanGroupEditorStayInGroupLabel, value, StringComparison.Ordinal)) return;
                _scanGroupEditorStayInGroupLabel = value;
                RaisePropertyChanged(() => StayInGroupLabel);
            }
        }

        /// <summary>
        /// Created on first use and reused afterwards.
        /// </summary>
        private UseRecordingNullableBoolToTextOrSoundModeConverter RecordingStateConverter => _recordingStateConverter ?? (_recordingStateConverter = new UseRecordingNullableBoolToTextOrSoundModeConverter());

        public IBritezaSound Sound
        {
            get { return CurrentGroupAudioCueSound; }
            set
            {
                if (Equals(Sound, value))
                {
                    return;
                }

                // Sends the sound to the editor without storing it; the getter changes only once
                // the group binding sets CurrentGroupAudioCueSound.
                _scanGroupEditor.ChangeGroupAudioCueSound(CurrentGroup, value);
                RaisePropertyChanged(() => Sound);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Localize()
        {
            GroupLabel = Strings.GroupScanGroup;
            StayInGroupLabel = Strings.StayInScanGroup;
        }

        public void SelectGroup(ScanGroup groupToSelect)
        {
            _scanGroupEditor.SelectGroup(groupToSelect);
        }

        /// <summary>
        /// Releases both bindings so neither the editor nor the group pushes into this view model
        /// any more; a call with false does nothing. Each field is nulled, so a second Dispose
        /// finds nothing to release.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            _scanGroupEditorBinding?.Dispose();
            _scanGroupEditorBinding = null;

            _currentScanGroupBinding?.Dispose();
            _currentScanGroupBinding = null;
        }

        /// <summary>
        /// Returns the first default color no group uses; with default colors A, B, C and groups in
        /// A and C, it returns B.
        /// </summary>
        private BritezaColor GetNextScanGroupColor()
        {
            foreach (var color in ScanGroupEditorColors.ScanGroupDefaultOrderedColors)
            {
                if (!ScanGroups.Any(sg => sg.Color.Equals(color)))
                {
                    return color;
                }
            }

            // Every default color is taken, so one of them is picked at random.
            var randomIndex = new Random().Next(ScanGroupEditorColors.ScanGroupDefaultOrderedColors.Count() - 1);
            return ScanGroupEditorColors.ScanGroupDefaultOrderedColors.ElementAt(randomIndex);
        }

        private void OpenGroupColorPicker()
        {
            // Builds a new picker on each call and passes it this view model and the name
            // CurrentGroupColor.
            ColorPickerViewModel = new ScanGroupEditorColorPickerViewModel(this, nameof(CurrentGroupColor));
        }

        public string ActualTextValue
        {
            get { return CurrentGroupAudioCue; }
            set
            {
                if (string.Equals(ActualTextValue, value, StringComparison.Ordinal))
                {
                    return;
                }

                // Hands the text to the editor; the stored text changes later, when the group
                // binding sets CurrentGroupAudioCue.
                _scanGroupEditor.ChangeGroupAudioCueText(CurrentGroup, value);
                RaisePropertyChanged(() => ActualTextValue);
            }
        }

        public bool AllowText => true;

        /// <summary>
        /// The group's display text for its position in the editor's list and the editor's
        /// localization culture; null with no group.
        /// </summary>
        public string FallbackTextValue => CurrentGroup?.GetDisplayText(_scanGroupEditor.ScanGroups.IndexOf(CurrentGroup), _scanGroupEditor.ScanGroupLocalizationCulture);

        /// <summary>
        /// Resolves the user service on each call, so the id comes from the current user's settings
        /// at that moment.
        /// </summary>
        public Func<string> GetAudioPlaybackDeviceId => () => CoreIoc.Provider.Resolve<IUserService>().CurrentUser.Settings.GetAudioFeedbackDeviceId();

        public TextOrSoundMode Mode
        {
            get { return _currentGroupAudioCueMode; }
            set
            {
                if (_currentGroupAudioCueMode == value)
                {
                    return;
                }

                _currentGroupAudioCueMode = value;
                RaisePropertyChanged(() => Mode);

                // Back to the nullable flag; the editor is called only when this differs from the
                // flag mirrored from the group, so a mode that came from that flag stops here.
                var currentGroupUseAudioCueRecordingConverted = RecordingStateConverter.ConvertBack(_currentGroupAudioCueMode);
                if (CurrentGroupUseAudioCueRecording == currentGroupUseAudioCueRecordingConverted)
                {
                    return;
                }

                // The group's new flag returns through the binding into
                // CurrentGroupUseAudioCueRecording, which sets Mode to the value it already holds.
                _scanGroupEditor.ChangeGroupUseAudioCueRecording(CurrentGroup, currentGroupUseAudioCueRecordingConverted);
            }
        }

        public IBritezaImage TextImage { get; }
        public string TextTitle { get; }
    }
}
