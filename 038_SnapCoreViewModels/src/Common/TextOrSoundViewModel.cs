/*
 * View model for an editor field that holds either typed text or a sound. It records, imports,
 * plays, pauses and deletes that sound through dialogs and a child AudioPlayingViewModel. Mode is
 * the central state: PlayingState changes are mapped onto it, every Show* visibility flag is
 * computed from it, and so the Mode setter re-raises all of them. Text, mode and sound changes are
 * written back to the IContentEditorVMAudioHelperDelegate given to the constructor, and two
 * SimpleOneWayBindingContext objects pair properties of this view model with that delegate and
 * with the audio player. Dispose releases the bindings and the record dialog, and
 * UnconventionalDispose also releases the audio player.
 */
using System;
using System.Linq.Expressions;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Tts;

namespace Snap.Core.ViewModels.Common
{
    public class TextOrSoundViewModel : SnapViewModelBase,ITextOrSoundViewModelDelegate, IUnconventionalDisposableViewModel, ILocalizable
    {
        #region Private Members

        /// <summary>
        /// Resolved from the service container when each instance is created, and used to show and
        /// close the confirm, import and record dialogs.
        /// </summary>
        private readonly IDialogPresenter _dialogPresenter = CoreIoc.Provider.Resolve<IDialogPresenter>();
        /// <summary>
        /// Supplied by the owner at construction. It decides whether text is allowed, provides the
        /// playback device id function, and receives the mirrored text, mode and sound values.
        /// </summary>
        private readonly IContentEditorVMAudioHelperDelegate _contentEditorVMAudioHelperDelegate;
        
        private string _actualTextValue;
        /// <summary>
        /// Pairs PlayingState, SoundLengthText and Sound on this view model with the same-named
        /// properties on AudioPlayingViewModel. It is static because it only describes the pairs,
        /// while each instance builds its own context from it in the constructor.
        /// </summary>
        private static readonly SimpleOneWayBindingDescription<TextOrSoundViewModel, AudioPlayingViewModel>
                audioPlayingBindingDescription =
                new SimpleOneWayBindingDescription<TextOrSoundViewModel, AudioPlayingViewModel>
                {
                        {
                                vm => vm.PlayingState, vm => vm.PlayingState
                        },
                        {
                                vm => vm.SoundLengthText, vm => vm.SoundLengthText
                        },
                        {
                                vm => vm.Sound, vm => vm.Sound
                        }
                };

        private SimpleOneWayBindingContext<TextOrSoundViewModel, AudioPlayingViewModel>
            _audioPlayingViewModelBinding;

        /// <summary>
        /// Holds the open delete confirmation so that OnDeleteSoundAlertClosed can close that exact
        /// dialog. It is cleared once the dialog closes.
        /// </summary>
        private AlertDialogViewModel _confirmDeleteSoundAlertDialogViewModel;

        /// <summary>
        /// Pairs the image, title, fallback text, mode, actual text and sound properties with the
        /// delegate's properties of the same names.
        /// </summary>
        private static readonly
                SimpleOneWayBindingDescription<TextOrSoundViewModel, IContentEditorVMAudioHelperDelegate>
                contentEditorDelegateBindingDescription =
                        new SimpleOneWayBindingDescription<TextOrSoundViewModel, IContentEditorVMAudioHelperDelegate>()
                        {
                                { vm => vm.TextImage, d => d.TextImage },
                                { vm => vm.TextTitle, d => d.TextTitle },
                                { vm => vm.FallbackTextValue, d => d.FallbackTextValue },
                                { vm => vm.Mode, d => d.Mode },
                                { vm => vm.ActualTextValue, d => d.ActualTextValue },
                                { vm => vm.Sound, d => d.Sound },
                        };

        private SimpleOneWayBindingContext<TextOrSoundViewModel, IContentEditorVMAudioHelperDelegate>
            _contentEditorDelegateBinding;

        /// <summary>
        /// Name shown for a sound whose metadata has no file name. Localize fills it from
        /// Strings.Recording.
        /// </summary>
        private string _defaultSoundName;
        private ImportSoundDialogViewModel _importSoundDialogViewModel;
        private TextOrSoundMode _mode;
        /// <summary>
        /// Set when the delegate disallowed text at construction and never reset. While it is set,
        /// the Mode setter turns NoSound into NoSoundNoText.
        /// </summary>
        private bool _noText;
        private PlayingState _playingState;
        private RecordSoundDialogViewModel _recordSoundDialogViewModel;
        /// <summary>
        /// Static cache for the lazily resolved ISnapSas, shared by every instance of this class.
        /// </summary>
        private static Snap.Core.Tts.ISnapSas? _sasHelper;
        private IBritezaSound _sound;

        #endregion // Private Members

        /// <summary>
        /// Create a new instance
        /// </summary>
        public TextOrSoundViewModel(IContentEditorVMAudioHelperDelegate ddelegate, bool isAudioCue=false)
        {
            _contentEditorVMAudioHelperDelegate = ddelegate;
            this.IsAudioCue = isAudioCue;
            // The text permission is read only once, here. Later changes to the delegate's
            // AllowText do not affect this instance.
            if (!_contentEditorVMAudioHelperDelegate.AllowText)
            {
                _noText = true;
                // This runs before AudioPlayingViewModel and the bindings exist, which works
                // because the Mode setter touches the player only when switching to
                // EditingDisabled. The setter also pushes the new mode to the delegate.
                if (Mode == TextOrSoundMode.NoSound)
                {
                    // Force Mode to be willing to record audio
                    Mode = TextOrSoundMode.NoSoundNoText;
                }
            }
            
            // The player is handed the delegate's device-id function itself, not a resolved id.
            AudioPlayingViewModel = new AudioPlayingViewModel(_contentEditorVMAudioHelperDelegate.GetAudioPlaybackDeviceId);
            // Both binding contexts receive the player and the delegate instances, so
            // AudioPlayingViewModel must already be assigned here.
            _audioPlayingViewModelBinding =
                    new SimpleOneWayBindingContext<TextOrSoundViewModel, AudioPlayingViewModel>(this,
                                                                                                AudioPlayingViewModel,
    audioPlayingBindingDescription);

            _contentEditorDelegateBinding =
                    new SimpleOneWayBindingContext<TextOrSoundViewModel, IContentEditorVMAudioHelperDelegate>(this,
                                                                                                _contentEditorVMAudioHelperDelegate,
                                                                                                contentEditorDelegateBindingDescription);

            #region Commands

            RecordImage = Resources.GetImage("record_thin.emf");
            OpenFileImage = Resources.GetImage("folder_sound_teal.emf");
            StopImage = Resources.GetImage("stop_teal.emf");
            PauseImage = Resources.GetImage("pause_thin.emf");
            DeleteImage = Resources.GetImage("delete_teal.emf");
            PlayImage = Resources.GetImage("play_thin.emf");

            RecordSoundCommand = new BritezaCommand(OnRecordSoundCommand);
            ImportSoundCommand = new MvxCommand(OnImportSoundCommand);
            DeleteCommand = new MvxCommand(OnDeleteCommand);
            PauseCommand = new MvxCommand(OnPauseCommand);
            PlayCommand = new MvxCommand(OnPlayCommand);
            StopCommand = new MvxCommand(OnStopCommand);

            #endregion // Commands

            // Sets _defaultSoundName, so SoundName has its fallback before any sound is assigned.
            Localize();
        }

        public string ActualTextValue
        {
            get {
                return _actualTextValue;
            }

            set {
                // Only a real change notifies listeners and is copied to the delegate. Assigning
                // the same string is a no-op.
                if (_actualTextValue != value)
                {
                    _actualTextValue = value;
                    RaisePropertyChanged(() => ActualTextValue);
                    _contentEditorVMAudioHelperDelegate.ActualTextValue = _actualTextValue;
                }
            }
        }

        public AudioPlayingViewModel AudioPlayingViewModel
        {
            private set {
                if (Equals(audioPlayingViewModel, value))
                {
                    return;
                }

                audioPlayingViewModel = value;
                RaisePropertyChanged(() => AudioPlayingViewModel);
            }

            get {
                return audioPlayingViewModel;
            }
        }

        public IMvxCommand DeleteCommand { get; }

        public IBritezaImage DeleteImage { get; }

        private string fallbackTextValue;
        public string FallbackTextValue
        {
            get {
                return fallbackTextValue;
            }

            set {
                if (string.Equals(fallbackTextValue, value, StringComparison.Ordinal))
                {
                    return;
                }

                fallbackTextValue = value;
                RaisePropertyChanged(() => FallbackTextValue);
            }
        }

        public IMvxCommand ImportSoundCommand { get; }

        public bool IsEnabledMessageBox => Mode != TextOrSoundMode.EditingDisabled;

        public TextOrSoundMode Mode
        {
            get {
                return _mode;
            }

            set {
                // The raw request is compared first. The _noText mapping below can still turn the
                // request into the current mode, which the second check catches. For example, with
                // _noText set and _mode already NoSoundNoText, a request for NoSound maps to
                // NoSoundNoText and nothing is raised.
                if (_mode == value)
                {
                    return;
                }

                TextOrSoundMode newMode = value;

                if (_noText && value == TextOrSoundMode.NoSound)
                {
                    newMode = TextOrSoundMode.NoSoundNoText;
                }

                if (_mode != newMode)
                {
                    // Entering EditingDisabled resets the player's playback before the new mode is
                    // stored.
                    if (newMode == TextOrSoundMode.EditingDisabled)
                    {
                        AudioPlayingViewModel.ResetPlayback(); 
                    }
                    _mode = newMode;
                    // IsEnabledMessageBox and every Show* flag are computed from Mode, so each is
                    // re-raised. Mode itself is raised last, and only then does the delegate
                    // receive the new value.
                    RaisePropertyChanged(() => IsEnabledMessageBox);
                    RaisePropertyChanged(() => ShowAudioPlayingViewContainer);
                    RaisePropertyChanged(() => ShowDeleteButton);
                    RaisePropertyChanged(() => ShowImportSoundButton);
                    RaisePropertyChanged(() => ShowImportSoundButtonText);
                    RaisePropertyChanged(() => ShowMessageBox);
                    RaisePropertyChanged(() => ShowMicrophoneButton);
                    RaisePropertyChanged(() => ShowMicrophoneButtonNoText);
                    RaisePropertyChanged(() => ShowPauseButton);
                    RaisePropertyChanged(() => ShowPlayButton);
                    RaisePropertyChanged(() => ShowSoundLength);
                    RaisePropertyChanged(() => ShowSoundName);
                    RaisePropertyChanged(() => ShowStopButton);
                    RaisePropertyChanged(() => Mode);
                    _contentEditorVMAudioHelperDelegate.Mode = _mode;
                }
            }
        }

        public IBritezaImage OpenFileImage
        {
            private set {
                if (Equals(openFileImage, value))
                {
                    return;
                }

                openFileImage = value;
                RaisePropertyChanged(() => OpenFileImage);
            }

            get {
                return openFileImage;
            }
        }

        public IMvxCommand PauseCommand { get; }

        public IBritezaImage PauseImage { get; }

        public IMvxCommand PlayCommand { get; }

        public IBritezaImage PlayImage { get; }

        public PlayingState PlayingState
        {
            get { return _playingState; }
            set
            {
                // The early return stops an unchanged state from re-running the mode mapping
                // below.
                if (value == _playingState) return;
                _playingState = value;
                RaisePropertyChanged(() => PlayingState);
                // Maps each player state onto an editor mode; states not listed leave Mode as it
                // is. With _noText set, the NoSound assignments end up as NoSoundNoText through
                // the Mode setter.
                switch (_playingState)
                {
                    case PlayingState.BadData:
                    {
                        // Bad audio is cleared from the player before the editor falls back to the
                        // no-sound mode.
                        AudioPlayingViewModel.ResetAudioData();
                        Mode = TextOrSoundMode.NoSound;
                        break;
                    }
                    case PlayingState.NoData:
                    {
                        Mode = TextOrSoundMode.NoSound;
                        break;
                    }
                    case PlayingState.ReadyData:
                    {
                        Mode = TextOrSoundMode.Sound;
                        break;
                    }
                    case PlayingState.Playing:
                    {
                        Mode = TextOrSoundMode.Playing;
                        break;
                    }
                    case PlayingState.Paused:
                    {
                        Mode = TextOrSoundMode.Paused;
                        break;
                    }
                }
            }
        }

        public IBritezaImage RecordImage { get; }

        public IMvxCommand RecordSoundCommand { get; }

        /// <summary>
        /// Visibility by mode: Paused shows the audio container, delete, play, stop and sound
        /// length. Playing shows pause instead of play. Sound shows delete, play, sound length and
        /// the sound name.
        /// </summary>
        public bool ShowAudioPlayingViewContainer => 
            Mode == TextOrSoundMode.Playing || Mode == TextOrSoundMode.Paused;

        public bool ShowDeleteButton => 
            Mode == TextOrSoundMode.Sound || Mode == TextOrSoundMode.Playing || Mode == TextOrSoundMode.Paused;

        /// <summary>
        /// Import is never offered for an audio cue, in either the text or the no-text variant.
        /// </summary>
        public bool ShowImportSoundButton => 
            Mode == TextOrSoundMode.NoSound && !IsAudioCue;

        public bool ShowImportSoundButtonText => Mode == TextOrSoundMode.NoSoundNoText && !IsAudioCue;

        public bool ShowMessageBox => 
            Mode == TextOrSoundMode.NoSound || Mode == TextOrSoundMode.EditingDisabled;

        public bool ShowMicrophoneButton => Mode == TextOrSoundMode.NoSound;

        public bool ShowMicrophoneButtonNoText => Mode == TextOrSoundMode.NoSoundNoText;

        public bool ShowPauseButton => 
            Mode == TextOrSoundMode.Playing;

        public bool ShowPlayButton => 
            Mode == TextOrSoundMode.Sound || Mode == TextOrSoundMode.Paused;

        public bool ShowSoundLength => 
            Mode == TextOrSoundMode.Playing || Mode == TextOrSoundMode.Paused || Mode == TextOrSoundMode.Sound;

        public bool ShowSoundName => Mode == TextOrSoundMode.Sound;

        public bool ShowStopButton => 
            Mode == TextOrSoundMode.Playing || Mode == TextOrSoundMode.Paused;

        private string soundLengthText;
        public string SoundLengthText
        {
            get {
                return soundLengthText;
            }

            set {
                if (string.Equals(soundLengthText, value, StringComparison.Ordinal))
                {
                    return;
                }

                soundLengthText = value;
                RaisePropertyChanged(() => SoundLengthText);
            }
        }

        /// <summary>
        /// Null when no sound is set. Otherwise it is the metadata file name, or _defaultSoundName
        /// when the metadata or its FileName is null.
        /// </summary>
        public string SoundName => Sound == null ? null : Sound.Metadata?.FileName ?? _defaultSoundName;

        public IMvxCommand StopCommand { get; }

        public IBritezaImage StopImage { get; }

        public IBritezaImage TextImage
        {
            set {
                if (Equals(textImage, value))
                {
                    return;
                }

                textImage = value;
                RaisePropertyChanged(() => TextImage);
            }

            get {
                return textImage;
            }
        }

        private string textTitle;
        public string TextTitle
        {
            get {
                return textTitle;
            }

            set {
                if (string.Equals(textTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                textTitle = value;
                RaisePropertyChanged(() => TextTitle);
            }
        }

        /// <summary>
        /// Resolved once for the type and shared by all instances. It supplies the command images.
        /// </summary>
        private static IResourceService Resources { get; } = CoreIoc.Provider.Resolve<IResourceService>();

        /// <summary>
        /// Resolved on first use and cached in _sasHelper. If resolution yields null, it is
        /// attempted again on the next access.
        /// </summary>
        private static ISnapSas? SasHelper => _sasHelper ?? (_sasHelper = CoreIoc.Provider.Resolve<ISnapSas>());
        
        public void Localize()
        {
            // Only the default sound name is localized here. The delete dialog texts are localized
            // by their own providers.
            _defaultSoundName = Strings.Recording;
        }

        public Func<string> GetAudioPlaybackDeviceId
        {
            get => _contentEditorVMAudioHelperDelegate.GetAudioPlaybackDeviceId;
        }

        public bool IsAudioCue { get; }

        public IBritezaSound Sound
        {
            get
            {
                return _sound;
            }
            set
            {
                // When the player is playing or paused, playback of the old sound is ended before
                // the swap.
                if (Equals(value, _sound)) return;
                if (AudioPlayingViewModel.PlayingState == PlayingState.Playing || AudioPlayingViewModel.PlayingState == PlayingState.Paused)
                {
                    AudioPlayingViewModel.EndPlayback();
                }
                _sound = value;
                // SoundName is derived from Sound, so it is raised too. The new sound is then
                // pushed to both the delegate and the player.
                RaisePropertyChanged(() => SoundName);
                RaisePropertyChanged(() => Sound);
                _contentEditorVMAudioHelperDelegate.Sound = _sound;
                AudioPlayingViewModel.Sound = _sound;

            }
        }

        AudioPlayingViewModel audioPlayingViewModel;
        IBritezaImage openFileImage;
        IBritezaImage textImage;

        public void OnPauseCommand()
        {
            // Pausing does nothing unless the editor is in Playing mode.
            if (Mode == TextOrSoundMode.Playing)
            {
                AudioPlayingViewModel.PausePlayback();
            }
        }

        public void OnPlayCommand()
        {
            // Halts everything on the shared ISnapSas, resolved through SasHelper, before the
            // player starts.
            SasHelper.Sas.HaltAll();
            AudioPlayingViewModel.StartPlaybackForState();
        }

        #region Methods

        private void OnDeleteCommand()
        {
            // A playing sound is paused while the confirmation is open. If the user cancels, it
            // stays paused.
            if (Mode == TextOrSoundMode.Playing)
            {
                AudioPlayingViewModel.PausePlayback();
            }

            // The message provider captures SoundName now, so the dialog names the sound current
            // when delete was pressed. The title provider picks the audio-cue or the message
            // label.
            _confirmDeleteSoundAlertDialogViewModel 
                = new AlertDialogViewModel(new DeleteSoundConfirmationTitleLocalizer(this.IsAudioCue),
                                           new DeleteSoundConfirmationMessageLocalizer(SoundName),
                                           okButtonKey: nameof(Strings.GenericDelete),
                                           cancelButtonKey: nameof(Strings.GenericCancel),
                                           rd => OnDeleteSoundAlertClosed(rd));
            _dialogPresenter.ShowDialog(new StandardDialogInfo(_confirmDeleteSoundAlertDialogViewModel));
        }


        private class DeleteSoundConfirmationTitleLocalizer : ILocalizedTextProvider
        {
            private readonly bool _isAudioCue;

            public DeleteSoundConfirmationTitleLocalizer(bool isAudioCue)
            {
                _isAudioCue = isAudioCue;
            }

            public string GetLocalizedText(System.Globalization.CultureInfo? culture = null)
            {
                // A null culture falls back to Strings.Culture before the format is looked up.
                if(culture == null)
                {
                    culture = Strings.Culture;
                }
                // The localized title format gets one argument: the audio-cue label for audio
                // cues, otherwise the message label.
                return string.Format(Localizer.Instance.Localize(nameof(Strings.DeleteSoundConfirmationTitle), culture),
                                     _isAudioCue ? Strings.ContentLabel_AudioCue : Strings.ContentLabel_Message);
            }
        }

        private class DeleteSoundConfirmationMessageLocalizer : ILocalizedTextProvider
        {
            private readonly string _fileName;

            public DeleteSoundConfirmationMessageLocalizer(string fileName)
            {
                _fileName = fileName;
            }

            public string GetLocalizedText(System.Globalization.CultureInfo ?culture = null)
            {
                if(culture == null)
                {
                    culture = Strings.Culture;
                }
                // The localized message format gets the file name captured at construction, which
                // may be null when no sound was set.
                return string.Format(Localizer.Instance.Localize(nameof(Strings.DeleteSoundConfirmationMessageFormat), culture),
                                     _fileName);
            }
        }

        private void OnDeleteSoundAlertClosed(ModalResult result)
        {
            // Only OK deletes, by ending playback and resetting the player's audio data. Any
            // result closes the dialog and clears the reference.
            if (result == ModalResult.Ok)
            {
                AudioPlayingViewModel.EndPlayback();
                AudioPlayingViewModel.ResetAudioData();
            }
            _dialogPresenter.CloseDialog(_confirmDeleteSoundAlertDialogViewModel);
            _confirmDeleteSoundAlertDialogViewModel = null;
        }

        /// <summary>
        /// The result is ignored. The dialog is closed and its reference dropped, so the next
        /// import builds a fresh dialog.
        /// </summary>
        private void OnExitingImportSoundDialog(ModalResult result)
        {
            _dialogPresenter.CloseDialog(_importSoundDialogViewModel);
            _importSoundDialogViewModel = null;
        }

        private void OnExitingRecordSoundDialog(ModalResult result)
        {
            _dialogPresenter.CloseDialog(_recordSoundDialogViewModel);
            _recordSoundDialogViewModel = null;
        }

        private void OnImportSoundCommand()
        {
            // Each open command builds a new dialog view model and keeps it in a field until its
            // exit callback closes it.
            _importSoundDialogViewModel = new ImportSoundDialogViewModel(this,_dialogPresenter,OnExitingImportSoundDialog);
            _dialogPresenter.ShowDialog(new StandardDialogInfo(_importSoundDialogViewModel));
        }

        private void OnRecordSoundCommand()
        {
            // The record dialog receives this view model and its exit callback. It is the only
            // dialog that Dispose also disposes.
            _recordSoundDialogViewModel = new RecordSoundDialogViewModel(this, OnExitingRecordSoundDialog);
            _dialogPresenter.ShowDialog(new StandardDialogInfo(_recordSoundDialogViewModel));
        }

        private void OnStopCommand()
        {
            AudioPlayingViewModel.EndPlayback();
        }

        #endregion // Methods

        #region IDisposable Support

        private bool unconventionalDisposing;
        /// <summary>
        /// True only while UnconventionalDispose is disposing the audio player, with a change
        /// notification on each side of it.
        /// </summary>
        public bool UnconventionalDisposing
        {
            get {
                return unconventionalDisposing;
            }

            private set {
                if (unconventionalDisposing == value)
                {
                    return;
                }

                unconventionalDisposing = value;
                RaisePropertyChanged(() => UnconventionalDisposing);
            }
        }

        /// <summary>
        /// Standard disposal releases the bindings and the record dialog but keeps
        /// AudioPlayingViewModel.
        /// </summary>
        public void Dispose()
        {
            Dispose(true,false);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Like Dispose, but it also disposes and nulls AudioPlayingViewModel. Afterwards the
        /// playback commands and the Sound setter would dereference null, so the instance must not
        /// be used again.
        /// </summary>
        public void UnconventionalDispose()
        {
            Dispose(true, unconventionalDispose: true);
        }

        private void Dispose(bool disposing, bool unconventionalDispose = false)
        {
            // Only the managed path is handled; a false disposing argument does nothing.
            if (!disposing){ return;}

            // Each field is disposed with ?. and then nulled, so repeated calls never dispose the
            // same object twice.
            _audioPlayingViewModelBinding?.Dispose();
            _audioPlayingViewModelBinding = null;
            _contentEditorDelegateBinding?.Dispose();
            _contentEditorDelegateBinding = null;

            _recordSoundDialogViewModel?.Dispose();
            _recordSoundDialogViewModel = null;

            if (unconventionalDispose)
            {
                // The flag is set before and cleared after the player is disposed. Setting
                // AudioPlayingViewModel to null raises its own change notification in between.
                UnconventionalDisposing = true;
                AudioPlayingViewModel?.Dispose();
                AudioPlayingViewModel = null;
                UnconventionalDisposing = false;
            }
        }
        #endregion IDisposable Support
    }
}
