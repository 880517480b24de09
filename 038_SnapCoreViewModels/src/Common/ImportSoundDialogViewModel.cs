/*
 * Drives a modal dialog for importing a user sound file. Setting AudioFileInputStreamProvider
 * builds an audio file through the audio file service. CheckFormatAndSizeAsync then accepts it
 * only if its type is in NoTranscode or ToTranscode and its size is within FileSizeLimit, and only
 * then enables Next. Mode is the central state: moving from Browse to Adding starts
 * OnModeAddingAsync, which keeps the bytes as they are or transcodes them to m4a, then sets Sound
 * and moves to Done, or back to Browse with an error. Cancelling, or closing mid-import, cancels
 * the work. NoTranscode and ToTranscode must be assigned before any file is set.
 */
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Utilities;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Snap.Core.ViewModels.Dialog;

namespace Snap.Core.ViewModels.Common
{
    /// <summary>
    /// Acts as the delegate handed to SoundPickerDialogViewModel in OpenSoundPickerDialog, and as
    /// an ILocalizable through Localize.
    /// </summary>
    public class ImportSoundDialogViewModel : ModalViewModel,
        IImportSoundDialogViewModelDelegate, ILocalizable
    {
        /// <summary>
        /// The limit in bytes is 50 × 1024 × 1024 = 52,428,800. The check uses a strict
        /// greater-than, so a file of exactly this size is accepted.
        /// </summary>
        public const int FileSizeLimit = 50 * 1024 * 1024; // 50mb

        private readonly ILogger _logger
            = CoreIoc.Provider.Resolve<ILogger<ImportSoundDialogViewModel>>();

        private readonly IDialogPresenter _dialogPresenter;
        /// <summary>
        /// Receives each new Sound value from the Sound setter, so the owning view model sees the
        /// imported result.
        /// </summary>
        private readonly ITextOrSoundViewModelDelegate _textOrSoundViewModelDelegate;
        private string _addingFileText;
        private string _addingPercentText;
        private IAudioFile _audioFile;
        private Func<Task<Stream>> _audioFileInputStreamProvider;
        private IAudioFileService _audioFileService;
        private string _browseText;
        /// <summary>
        /// This and _failedAddingFileText hold error messages formatted with the current file name.
        /// They are only stored here and are copied into ErrorText when a transcode reports
        /// cancellation or failure.
        /// </summary>
        private string _cancelledErrorText;
        private string _cancelText;
        private string _dialogTitle;
        private string _doneButtonText;
        private string _doneModeText;
        private bool _enableNextButton;
        private string _errorText;
        private string _failedAddingFileText;
        private string _fileLocation;
        private string _fileLocationLabelText;
        private string _fileName;
        private string _guideText;
        /// <summary>
        /// Assign through Mode rather than this field, since only the setter raises the dependent
        /// notifications and starts or cancels the import.
        /// </summary>
        private ImportSoundDialogMode _mode;
        private string _nextButtonText;
        private float _progressPercent;
        private IBritezaSound _sound;
        private SoundPickerDialogViewModel _soundPickerDialogViewModel;
        private string _tooBigSizeErrorText;
        /// <summary>
        /// Created by OnModeAddingAsync for each import, then cancelled and cleared when Mode
        /// becomes Cancelling. It is null before any import starts and after a cancel.
        /// </summary>
        private CancellationTokenSource _transcodingCts;
        private string _wrongFileTypeErrorText;

        // sound file types that do not need to be transcoded
        public List<AudioDataType> NoTranscode;

        // audio file types that need to be transcoded, so dataset can understand them
        public List<AudioDataType> ToTranscode;

        /// <summary>
        /// Resolves the audio file service from the container and ties NextOrDoneCommand's
        /// can-execute to EnableNextButton. It fills all localized strings last, so the dialog
        /// starts with its texts set.
        /// </summary>
        public ImportSoundDialogViewModel(ITextOrSoundViewModelDelegate viewModelDelegate, IDialogPresenter dialogPresenter, Action<ModalResult> resultAction)
            : base(resultAction)
        {
            this._textOrSoundViewModelDelegate = viewModelDelegate;
            this._dialogPresenter = dialogPresenter;
            this._audioFileService = CoreIoc.Provider.Resolve<IAudioFileService>();

            // initialize next/done button
            this.NextOrDoneCommand = new MvxCommand(this.OnNextOrDoneCommand, () => this.EnableNextButton);

            // initialize cancel command
            this.CancelCommand = new MvxCommand(() => this.Close(ModalResult.Cancel));

            // localize property strings
            this.Localize();
        }

        /// <summary>
        /// Every mode except Adding shows the done text, including Browse and Cancelling. Its
        /// notification is raised from the Mode, AddingFileText and DoneModeText setters.
        /// </summary>
        public string AddingFileOrDoneText => this.Mode != ImportSoundDialogMode.Adding ? this.DoneModeText : this.AddingFileText;

        public string AddingFileText
        {
            get => this._addingFileText;
            private set
            {
                // Each text setter compares ordinally and returns early, so reassigning the same
                // string raises no notification.
                if (string.Equals(this._addingFileText, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._addingFileText = value;
                // AddingFileOrDoneText reads this value, so it is notified along with it.
                this.RaisePropertyChanged(UI.AddingFileOrDoneText);
                this.RaisePropertyChanged(UI.AddingFileText);
            }
        }

        public string AddingPercentText
        {
            get => this._addingPercentText;
            set
            {
                if (string.Equals(this._addingPercentText, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._addingPercentText = value;
                this.RaisePropertyChanged(UI.AddingPercentText);
            }
        }

        public string BrowseText
        {
            get => this._browseText;
            private set
            {
                if (string.Equals(this._browseText, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._browseText = value;
                this.RaisePropertyChanged(UI.BrowseText);
            }
        }

        public IMvxCommand CancelCommand { get; }

        public string CancelText
        {
            get => this._cancelText;
            private set
            {
                if (string.Equals(this._cancelText, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._cancelText = value;
                this.RaisePropertyChanged(UI.CancelText);
            }
        }

        public string DialogTitle
        {
            get => this._dialogTitle;
            private set
            {
                if (string.Equals(this._dialogTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._dialogTitle = value;
                this.RaisePropertyChanged(UI.DialogTitle);
            }
        }

        public string DoneButtonText
        {
            get => this._doneButtonText;
            private set
            {
                if (string.Equals(this._doneButtonText, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._doneButtonText = value;
                // NextOrDoneButtonText is derived from this value, so it is notified too.
                this.RaisePropertyChanged(UI.NextOrDoneButtonText);
                this.RaisePropertyChanged(UI.DoneButtonText);
            }
        }

        public string DoneModeText
        {
            get => this._doneModeText;
            private set
            {
                if (string.Equals(this._doneModeText, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._doneModeText = value;
                // The derived AddingFileOrDoneText reads this value while Mode is not Adding, so
                // it is notified first.
                this.RaisePropertyChanged(UI.AddingFileOrDoneText);
                this.RaisePropertyChanged(UI.DoneModeText);
            }
        }

        public bool EnableNextButton
        {
            get => this._enableNextButton;
            private set
            {
                if (value == this._enableNextButton)
                {
                    return;
                }

                this._enableNextButton = value;
                this.RaisePropertyChanged(UI.EnableNextButton);
                // Makes NextOrDoneCommand re-query its can-execute delegate, which reads this
                // property, so the button enables and disables with it.
                this.NextOrDoneCommand.TryRaiseCanExecuteChanged();
            }
        }

        public string ErrorText
        {
            get => this._errorText;
            set
            {
                if (string.Equals(this._errorText, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._errorText = value;
                // ShowErrorText and ShowGuideText both read ErrorText, so they are notified
                // alongside it. A null value hides the error.
                this.RaisePropertyChanged(UI.ShowErrorText);
                this.RaisePropertyChanged(UI.ShowGuideText);
                this.RaisePropertyChanged(UI.ErrorText);
            }
        }

        public string FileLocationLabelText
        {
            get => this._fileLocationLabelText;
            private set
            {
                if (string.Equals(this._fileLocationLabelText, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._fileLocationLabelText = value;
                this.RaisePropertyChanged(UI.FileLocationLabelText);
            }
        }

        public string GuideText
        {
            get => this._guideText;
            private set
            {
                if (string.Equals(this._guideText, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._guideText = value;
                this.RaisePropertyChanged(UI.GuideText);
            }
        }

        public ImportSoundDialogMode Mode
        {
            get => this._mode;
            set
            {
                if (value == this._mode)
                {
                    return;
                }

                this._mode = value;
                // Every derived property that reads Mode is notified before any work starts or
                // stops.
                this.RaisePropertyChanged(UI.AddingFileOrDoneText);
                this.RaisePropertyChanged(UI.NextOrDoneButtonText);
                this.RaisePropertyChanged(UI.ShowAddingFile);
                this.RaisePropertyChanged(UI.ShowAddingFileOrDone);
                this.RaisePropertyChanged(UI.ShowBrowse);
                this.RaisePropertyChanged(UI.ShowCancel);
                this.RaisePropertyChanged(UI.ShowGuideText);
                this.RaisePropertyChanged(UI.ShowNextOrDoneButton);
                this.RaisePropertyChanged(UI.Mode);

                // Entering Adding starts the import without awaiting it. The setter returns at
                // once, and progress arrives through later property changes.
                if (this._mode == ImportSoundDialogMode.Adding)
                {
                    this.OnModeAddingAsync()
                        .FireAndForget();
                }
                else if (this._mode == ImportSoundDialogMode.Cancelling)
                {
                    // Cancelling stops a running import or transcode. The source is dropped so a
                    // repeated cancel does nothing.
                    this._transcodingCts?.Cancel();
                    this._transcodingCts = null;
                }
            }
        }

        public string NextButtonText
        {
            get => this._nextButtonText;
            private set
            {
                if (string.Equals(this._nextButtonText, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._nextButtonText = value;
                this.RaisePropertyChanged(UI.NextOrDoneButtonText);
                this.RaisePropertyChanged(UI.NextButtonText);
            }
        }

        /// <summary>
        /// Only Browse shows Next. Adding, Done and Cancelling show the done text.
        /// </summary>
        public string NextOrDoneButtonText => this.Mode == ImportSoundDialogMode.Browse ? this.NextButtonText : this.DoneButtonText;

        public IMvxCommand NextOrDoneCommand { get; }

        public float ProgressPercent
        {
            get => this._progressPercent;
            private set
            {
                // Exact float comparison is enough here, because the progress callback only
                // assigns whole-number percentages.
                if (this._progressPercent == value)
                {
                    return;
                }

                this._progressPercent = value;
                this.RaisePropertyChanged(UI.ProgressPercent);
            }
        }

        public bool ShowAddingFile => this.Mode == ImportSoundDialogMode.Adding;

        public bool ShowAddingFileOrDone => this.Mode == ImportSoundDialogMode.Adding || this.Mode == ImportSoundDialogMode.Done;

        public bool ShowBrowse => this.Mode == ImportSoundDialogMode.Browse;

        public bool ShowCancel => this.Mode != ImportSoundDialogMode.Done;

        public bool ShowErrorText => this.ErrorText != null;

        /// <summary>
        /// The guide shows in Browse when no file name is set yet or the chosen file failed a
        /// check. The FileName and ErrorText setters notify it.
        /// </summary>
        public bool ShowGuideText => this.Mode == ImportSoundDialogMode.Browse && (this.FileName == null || this.ShowErrorText);

        public bool ShowNextOrDoneButton => this.Mode == ImportSoundDialogMode.Browse || this.Mode == ImportSoundDialogMode.Done;

        public IBritezaSound Sound
        {
            get => this._sound;
            set
            {
                if (Equals(value, this._sound))
                {
                    return;
                }

                this._sound = value;
                this.RaisePropertyChanged(UI.Sound);
                // Pushes each new sound to the delegate. Assigning an equal value returns early
                // and is not forwarded.
                this._textOrSoundViewModelDelegate.Sound = this._sound;
            }
        }

        /// <summary>
        /// Has no public setter and is replaced only through AudioFileInputStreamProvider.
        /// </summary>
        private IAudioFile AudioFile
        {
            get => this._audioFile;
            set
            {
                if (Equals(this._audioFile, value))
                {
                    return;
                }

                this._audioFile = value;
                this.RaisePropertyChanged(UI.AudioFile);
                // Clearing the file resets location and name and disables Next. A new file is
                // validated in the background, and Next stays disabled until that check passes.
                if (this._audioFile == null)
                {
                    this.FileLocation = null;
                    this.FileName = null;
                    this.EnableNextButton = false;
                }
                else
                {
                    this.CheckFormatAndSizeAsync()
                        .FireAndForget(this._logger);
                }
            }
        }

        public Func<Task<Stream>> AudioFileInputStreamProvider
        {
            get => this._audioFileInputStreamProvider;
            set
            {
                if (Equals(this._audioFileInputStreamProvider, value))
                {
                    return;
                }

                this._audioFileInputStreamProvider = value;
                this.RaisePropertyChanged(UI.AudioFileInputStreamProvider);
                // Each new provider yields a fresh audio file from the service, while a null
                // provider clears it.
                this.AudioFile = this._audioFileInputStreamProvider != null
                    ? this._audioFileService.CreateAudioFile(this._audioFileInputStreamProvider)
                    : null;
            }
        }

        public string FileLocation
        {
            get => this._fileLocation;
            set
            {
                if (string.Equals(this._fileLocation, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._fileLocation = value;
                this.RaisePropertyChanged(UI.FileLocation);
            }
        }

        public string FileName
        {
            get => this._fileName;
            set
            {
                if (string.Equals(this._fileName, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._fileName = value;
                // ShowGuideText reads FileName, so setting a first name can hide the guide.
                this.RaisePropertyChanged(UI.ShowGuideText);
                this.RaisePropertyChanged(UI.FileName);

                // update localized strings with new filename
                this.UpdateFailedAddingFileText();
                this.UpdateAddingFileText();
                this.UpdateCanclledTranscodeText();
                this.UpdateDoneModeText();
            }
        }

        /// <summary>
        /// Resets every static text from Strings and reformats the four file-name texts. The two
        /// size and type error texts are only stored in fields, so an ErrorText already shown is
        /// not re-localized here.
        /// </summary>
        public void Localize()
        {
            this.GuideText = Strings.ImportSoundDialogGuide;
            this.BrowseText = Strings.Browse;
            this.NextButtonText = Strings.Next;
            this.CancelText = Strings.GenericCancel;
            this.DoneButtonText = Strings.GenericDone;
            this.DialogTitle = Strings.SelectASoundFile;
            this.FileLocationLabelText = Strings.FileLocation;
            this._tooBigSizeErrorText = Strings.ImportSoundDialogTooBigFile;
            this._wrongFileTypeErrorText = Strings.ImportSoundDialogWrongFileType;
            this.UpdateFailedAddingFileText();
            this.UpdateAddingFileText();
            this.UpdateDoneModeText();
            this.UpdateCanclledTranscodeText();
        }

        /// <summary>
        /// Opens a picker limited to the given extensions, passing this view model as its delegate.
        /// The picker is kept so OnExitingSoundPickerDialog can close the same instance.
        /// </summary>
        public void OpenSoundPickerDialog(List<string> soundFileExts)
        {
            this._soundPickerDialogViewModel = new SoundPickerDialogViewModel(this, soundFileExts,
                this.OnExitingSoundPickerDialog);
            this._dialogPresenter.ShowDialog(new StandardDialogInfo(this._soundPickerDialogViewModel));
        }

        /// <summary>
        /// Closing while Adding first switches to Cancelling, which cancels the running transcode,
        /// before the base closing runs. Closing in any other mode leaves Mode unchanged.
        /// </summary>
        protected override void OnClosing(ModalResult result)
        {
            if (this.Mode == ImportSoundDialogMode.Adding)
            {
                this.Mode = ImportSoundDialogMode.Cancelling;
            }

            base.OnClosing(result);
        }

        /// <summary>
        /// Runs when the picker exits, whatever its result. It closes the picker through the
        /// presenter and drops the reference.
        /// </summary>
        private void OnExitingSoundPickerDialog(ModalResult result)
        {
            this._dialogPresenter.CloseDialog(this._soundPickerDialogViewModel);
            this._soundPickerDialogViewModel = null;
        }

        /// <summary>
        /// Next is disabled first. A type in neither list, or a size over FileSizeLimit, sets
        /// ErrorText and returns with Next still disabled. The type is checked before the size, so
        /// a wrong-type file never has its size read, and only a file passing both checks enables
        /// Next.
        /// </summary>
        private async Task CheckFormatAndSizeAsync()
        {
            this.EnableNextButton = false;
            var type = await this._audioFile.GetAudioDataTypeAsync();
            if (!this.NoTranscode.Contains(type) && !this.ToTranscode.Contains(type))
            {
                this.ErrorText = this._wrongFileTypeErrorText;
                return;
            }

            var size = await this._audioFile.GetSizeAsync();
            if (size > FileSizeLimit)
            {
                this.ErrorText = this._tooBigSizeErrorText;
                return;
            }

            this.EnableNextButton = true;
        }

        private async Task OnModeAddingAsync()
        {
            // A new token source for each import is stored in the field so the Mode setter can
            // cancel it. This run checks and passes on the local copy, so clearing the field does
            // not detach it.
            var cts = new CancellationTokenSource();
            this._transcodingCts = cts;
            var metadata = new SoundMetadata
            {
                FileName = this.FileName
            };
            var preTranscodeAudioBytes = await this.AudioFile.GetBytesAsync();
            // The identifier is hashed from the original bytes, so a transcoded sound still
            // carries the identifier of its source file.
            var soundIdentifier = BritezaData.ComputeHashIdentifier(preTranscodeAudioBytes,
                BritezaSound.IdentifierQualifier);
            var dataType = await this.AudioFile.GetAudioDataTypeAsync();
            var duration = await this.AudioFile.GetDurationAsync();
            var seconds = duration.TotalSeconds;
            // Only the Mode setter cancels this source, so a cancel during the reads ends the
            // import here without setting Sound, and Mode stays as the cancel set it.
            if (cts.IsCancellationRequested)
            {
                return;
            }

            // Types that need no transcode keep their original bytes and finish at once.
            if (this.NoTranscode.Contains(dataType))
            {
                // Types that need no transcode store the original bytes as the sound.
                this.Sound = new UserSound(soundIdentifier, preTranscodeAudioBytes, metadata);
                this.Mode = ImportSoundDialogMode.Done;
                return;
            }

            // Resolved only when a transcode is needed. Both callbacks below switch to the main
            // thread before touching bound properties.
            var audioTranscodingService = CoreIoc.Provider.Resolve<IAudioTranscodingService>();
            await audioTranscodingService.TranscodeIntoM4aAsync(this.AudioFile, new ConcreteProgressOperationCallback<byte[]>(
                1.0f,
                (unitesReceived, totalUnits) =>
                    {
                        InvokeOnMainThread(() =>
                        {
                            // The received count is cast to int before multiplying, so 30 of 120
                            // units gives 3000 / 120 = 25, shown as "25 %". Integer division drops
                            // any fraction.
                            var percent = (int)unitesReceived * 100 / (int)totalUnits;
                            this.AddingPercentText = percent + " %";
                            this.ProgressPercent = percent;
                        });
                    },
                (wasCancelled, error, bytes) =>
                    {
                        InvokeOnMainThread(() =>
                        {
                            // Cancelled and failed runs both return to Browse with an error.
                            // Cancellation is tested first, so it wins if an error is also passed.
                            if (wasCancelled)
                            {
                                this.ErrorText = this._cancelledErrorText;
                                this.Mode = ImportSoundDialogMode.Browse;
                                return;
                            }

                            if (error != null)
                            {
                                this.ErrorText = this._failedAddingFileText;
                                this.Mode = ImportSoundDialogMode.Browse;
                                return;
                            }

                            // Success stores the transcoded bytes under the identifier hashed from
                            // the original bytes.
                            this.Sound = new UserSound(soundIdentifier, bytes, metadata);
                            this.Mode = ImportSoundDialogMode.Done;
                        });
                    }),
                cts.Token);
        }

        /// <summary>
        /// Runs only while EnableNextButton is true. In Browse it starts the import, and in any
        /// other mode it closes the dialog with Ok.
        /// </summary>
        private void OnNextOrDoneCommand()
        {
            if (this.Mode == ImportSoundDialogMode.Browse)
            {
                this.Mode = ImportSoundDialogMode.Adding;
            }
            else
            {
                this.Close(ModalResult.Ok);
            }
        }

        /// <summary>
        /// Formats the localized adding text with the file name. While FileName is null the
        /// previous text is kept, and FileName's setter calls this again once a name is set.
        /// </summary>
        private void UpdateAddingFileText()
        {
            // if add before, file name is null
            if (this.FileName == null)
            {
                return;
            }

            this.AddingFileText = string.Format(Localizer.Instance.Localize("ImportSoundDialogAddingFormat", Strings.Culture),
                this.FileName);
        }

        /// <summary>
        /// Fills the field that becomes ErrorText when a transcode reports cancellation.
        /// </summary>
        private void UpdateCanclledTranscodeText()
        {
            // if add before, file name is null
            if (this.FileName == null)
            {
                return;
            }

            this._cancelledErrorText = string.Format(Localizer.Instance.Localize("ImportSoundDialogCancelledAddingFile", Strings.Culture),
                this.FileName);
        }

        /// <summary>
        /// The resulting text is shown through AddingFileOrDoneText once Mode leaves Adding.
        /// </summary>
        private void UpdateDoneModeText()
        {
            // if add before, file name is null
            if (this.FileName == null)
            {
                return;
            }

            this.DoneModeText = string.Format(Localizer.Instance.Localize("ImportSoundDialogDoneFormat", Strings.Culture),
                this.FileName);
        }

        /// <summary>
        /// Fills the field that becomes ErrorText when a transcode reports an error.
        /// </summary>
        private void UpdateFailedAddingFileText()
        {
            // if add before, file name is null
            if (this.FileName == null)
            {
                return;
            }

            this._failedAddingFileText = string.Format(Localizer.Instance.Localize("ImportSoundDialogFailedAddingFile", Strings.Culture),
                this.FileName);
        }

        /// <summary>
        /// The change notifications this view model raises, one shared instance per property.
        /// </summary>
        private static class UI
        {
            public static readonly PropertyChangedEventArgs AddingFileOrDoneText = new PropertyChangedEventArgs(nameof(ImportSoundDialogViewModel.AddingFileOrDoneText));
            public static readonly PropertyChangedEventArgs AddingFileText = new PropertyChangedEventArgs(nameof(ImportSoundDialogViewModel.AddingFileText));
            public static readonly PropertyChangedEventArgs AddingPercentText = new PropertyChangedEventArgs(nameof(ImportSoundDialogViewModel.AddingPercentText));
            public static readonly PropertyChangedEventArgs BrowseText = new PropertyChangedEventArgs(nameof(ImportSoundDialogViewModel.BrowseText));
            public static readonly PropertyChangedEventArgs CancelText = new PropertyChangedEventArgs(nameof(ImportSoundDialogViewModel.CancelText));
            public static readonly PropertyChangedEventArgs DialogTitle = new PropertyChangedEventArgs(nameof(ImportSoundDialogViewModel.DialogTitle));
            public static readonly PropertyChangedEventArgs NextOrDoneButtonText = new PropertyChangedEventArgs(nameof(ImportSoundDialogViewModel.NextOrDoneButtonText));
            public static readonly PropertyChangedEventArgs DoneButtonText = new PropertyChangedEventArgs(nameof(ImportSoundDialogViewModel.DoneButtonText));
            public static readonly PropertyChangedEventArgs DoneModeText = new PropertyChangedEventArgs(nameof(ImportSoundDialogViewModel.DoneModeText));
            public static readonly PropertyChangedEventArgs EnableNextButton = new PropertyChangedEventArgs(nameof(ImportSoundDialogViewModel.EnableNextButton));
            public static readonly PropertyChangedEventArgs ShowErrorText = new PropertyChangedEventArgs(nameof(ImportSoundDialogViewModel.ShowErrorText));
            public static readonly PropertyChangedEventArgs ShowGuideText = new PropertyChangedEventArgs(nameof(ImportSoundDialogViewModel.ShowGuideText));
            public static readonly PropertyChangedEventArgs ErrorText = new PropertyChangedEventArgs(nameof(ImportSoundDialogViewModel.ErrorText));
            public static readonly PropertyChangedEventArgs FileLocation = new PropertyChangedEventArgs(nameof(ImportSoundDialogViewModel.FileLocation));
            public static readonly PropertyChangedEventArgs FileLocationLabelText = new PropertyChangedEventArgs(nameof(ImportSoundDialogViewModel.FileLocationLabelText));
            public static readonly PropertyChangedEventArgs GuideText = new PropertyChangedEventArgs(nameof(ImportSoundDialogViewModel.GuideText));
            public static readonly PropertyChangedEventArgs ShowAddingFile = new PropertyChangedEventArgs(nameof(ImportSoundDialogViewModel.ShowAddingFile));
            public static readonly PropertyChangedEventArgs ShowAddingFileOrDone = new PropertyChangedEventArgs(nameof(ImportSoundDialogViewModel.ShowAddingFileOrDone));
            public static readonly PropertyChangedEventArgs ShowBrowse = new PropertyChangedEventArgs(nameof(ImportSoundDialogViewModel.ShowBrowse));
            public static readonly PropertyChangedEventArgs ShowCancel = new PropertyChangedEventArgs(nameof(ImportSoundDialogViewModel.ShowCancel));
            public static readonly PropertyChangedEventArgs ShowNextOrDoneButton = new PropertyChangedEventArgs(nameof(ImportSoundDialogViewModel.ShowNextOrDoneButton));
            public static readonly PropertyChangedEventArgs Mode = new PropertyChangedEventArgs(nameof(ImportSoundDialogViewModel.Mode));
            public static readonly PropertyChangedEventArgs NextButtonText = new PropertyChangedEventArgs(nameof(ImportSoundDialogViewModel.NextButtonText));
            public static readonly PropertyChangedEventArgs ProgressPercent = new PropertyChangedEventArgs(nameof(ImportSoundDialogViewModel.ProgressPercent));
            public static readonly PropertyChangedEventArgs Sound = new PropertyChangedEventArgs(nameof(ImportSoundDialogViewModel.Sound));
            public static readonly PropertyChangedEventArgs AudioFile = new PropertyChangedEventArgs(nameof(ImportSoundDialogViewModel.AudioFile));
            public static readonly PropertyChangedEventArgs AudioFileInputStreamProvider = new PropertyChangedEventArgs(nameof(ImportSoundDialogViewModel.AudioFileInputStreamProvider));
            public static readonly PropertyChangedEventArgs FileName = new PropertyChangedEventArgs(nameof(ImportSoundDialogViewModel.FileName));
        }
    }
}
