/*
 * Plays a preview of one voice through a chain of private state objects that each hold the
 * SetState and FireDonePlaying delegates. A downloadable voice starts in
 * AvailableForDownloadState. From there it either downloads the sample into a Previews folder
 * under the temp directory, or reuses a cached file of the expected size. Both paths reach
 * FileReadyToPlayState and then FilePlayingState, which plays the file through the speech audio
 * service. A voice given as TtsVoiceInfo goes from TextReadyToPlayState to TextPlayingState, which
 * speaks sample text at the given rate and volume. SetState swaps the current state and notifies
 * observers, and finished playback returns to a ready state and raises DonePlaying.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Briteza.Device;
using Briteza.Sas;
using Briteza.Tts;
using Microsoft.Extensions.Logging;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Utilities;
using Snap.Core.Tts;
using Snap.Core.IO;

namespace Snap.Core.Services.Impl
{
    public class VoicePreviewToken : IVoicePreviewToken, IDisposable, INotifyPropertyChanged
    {
        private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<VoicePreviewToken>>();
        private static readonly string PreviewsDirectory = "Previews";

        /// <summary>
        /// Constructors only build the initial state; nothing is fetched or played until
        /// PlayPreview.
        /// </summary>
        public VoicePreviewToken(DownloadableTtsVoiceInfo voiceInfo)
        {
            InitializeState(voiceInfo);
        }

        public VoicePreviewToken(TtsVoiceInfo voiceInfo, float? rate, float? volume)
        {
            InitializeState(voiceInfo, rate, volume);
        }

        public event PreviewStateChangedHandler StateChanged;
        public event PreviewDonePlayingHandler DonePlaying;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Mirrors the Type of the current state object. PropertyChanged fires only when the value
        /// actually differs, while StateChanged fires on every SetState call.
        /// </summary>
        public VoicePreviewState State
        {
            get => _state;
            private set
            {
                if (_state == value) return;
                _state = value;
                OnPropertyChanged();
            }
        }

        private IPreviewState _currentState;
        /// <summary>
        /// Cleared by PlayPreview and set by Stop, then passed to DonePlaying so handlers can tell
        /// a user stop from a natural end.
        /// </summary>
        private bool _wasStopped;
        private VoicePreviewState _state;

        /// <summary>
        /// The flag is set before forwarding because FilePlayingState.Stop fires DonePlaying
        /// synchronously, and that handler must already see true.
        /// </summary>
        public void Stop()
        {
            _wasStopped = true;
            _currentState?.Stop();
        }
        
        /// <summary>
        /// Releases the current state, which cancels a running download or audio playback, and
        /// drops it without raising any event. After this, _currentState is null, so PlayPreview
        /// must not be called again.
        /// </summary>
        public void Dispose()
        {
            _currentState?.DisposeIfDisposable();
            _currentState = null;
        }
        private void InitializeState(DownloadableTtsVoiceInfo voiceInfo)
        {
            _currentState = new AvailableForDownloadState(voiceInfo, SetState, FireDonePlaying);
        }

        private void InitializeState(TtsVoiceInfo voiceInfo, float? rate, float? volume)
        {
            _currentState = new TextReadyToPlayState(voiceInfo, rate, volume, SetState, FireDonePlaying);
        }

        /// <summary>
        /// Starts from whatever state is current. After a finished run that is a ready state, so
        /// the same token can replay its preview.
        /// </summary>
        public void PlayPreview()
        {
            _wasStopped = false;
            _currentState.Start();
        }

        /// <summary>
        /// Called by the state objects themselves, including from download and playback callbacks.
        /// The events may therefore be raised from the thread that ran those callbacks.
        /// </summary>
        private void SetState(IPreviewState previewState)
        {
            _currentState = previewState;
            State = _currentState.Type;
            StateChanged?.Invoke(this, _currentState.Type);
        }

        /// <summary>
        /// A throwing handler is logged and swallowed so it cannot break the state transition or
        /// the audio callback that triggered it.
        /// </summary>
        private void FireDonePlaying()
        {
            try
            {
                DonePlaying?.Invoke(this, _wasStopped);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Exception in Done Playing event handler");
            }                
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// For example, Name "Anna", LanguageCode "en-US", EngineId "abcdef" and a URL ending
        /// ".mp3" give "Anna_en-US_abcd.mp3". EngineId must have at least four characters or
        /// Substring throws.
        /// </summary>
        private static string GetDestinationPreviewFilePath(DownloadableTtsVoiceInfo voiceInfo)
        {
            var fileName = $"{voiceInfo.Name}_{voiceInfo.LanguageCode}_{voiceInfo.EngineId.Substring(0, 4)}{Path.GetExtension(voiceInfo.PreviewBinaryUrl)}";
            return Path.Combine(GetPreviewsDirectory(), fileName);
        }

        /// <summary>
        /// Must run before a download writes into the folder.
        /// </summary>
        private static void EnsureDestinationPreviewPathExists()
        {
            CoreIoc.Provider.Resolve<IFileStore>().EnsureFolderExists(GetPreviewsDirectory());
        }

        private static string GetPreviewsDirectory()
        {
            return Path.Combine(CoreIoc.Provider.Resolve<IAppPaths>().TempDir, PreviewsDirectory);
        }

        /// <summary>
        /// Each state reports its Type to observers. Start performs the state's work or moves on to
        /// the next state, and Stop halts whatever the state has running.
        /// </summary>
        private interface IPreviewState
        {
            VoicePreviewState Type { get; }
            void Start();
            void Stop();
        }

        private delegate void SetStateHandler(IPreviewState newState);

        private delegate void DonePlayingHandler();

        /// <summary>
        /// Initial state for a downloadable voice. Stop is a no-op because nothing is running yet.
        /// </summary>
        private class AvailableForDownloadState : IPreviewState
        {
            private readonly DonePlayingHandler _donePlayingHandler;
            private readonly SetStateHandler _setStateHandler;
            private readonly DownloadableTtsVoiceInfo _voiceInfo;

            public AvailableForDownloadState(DownloadableTtsVoiceInfo voiceInfo, SetStateHandler setStateDelegate, DonePlayingHandler donePlayingDelegate)
            {
                _voiceInfo = voiceInfo;
                _setStateHandler = setStateDelegate;
                _donePlayingHandler = donePlayingDelegate;
            }

            VoicePreviewState IPreviewState.Type => VoicePreviewState.AvailableForDownload;

            /// <summary>
            /// The next state is published before it starts, so observers see Downloading or
            /// ReadyToPlay before its work begins. FileReadyToPlayState then moves straight on to
            /// Playing.
            /// </summary>
            void IPreviewState.Start()
            {
                var localPreviewFilePath = GetDestinationPreviewFilePath(_voiceInfo);
                IPreviewState nextState;
                if (!PreviewIsAlreadyDownloaded(localPreviewFilePath))
                {
                    nextState = new DownloadingState(_voiceInfo, localPreviewFilePath, _setStateHandler, _donePlayingHandler);
                }
                else
                {
                    nextState = new FileReadyToPlayState(localPreviewFilePath, _setStateHandler, _donePlayingHandler);
                }

                _setStateHandler.Invoke(nextState);
                nextState.Start();
            }

            void IPreviewState.Stop()
            {
                // No-op
            }

            /// <summary>
            /// A cached file counts as valid only if its length equals the expected size exactly. A
            /// partial or stale file of any other length leads to a fresh download.
            /// </summary>
            private bool PreviewIsAlreadyDownloaded(string localPreviewFilePath)
            {
                var fileStore = CoreIoc.Provider.Resolve<IFileStore>();

                if (fileStore.Exists(localPreviewFilePath))
                {
                    using var stream = fileStore.OpenRead(localPreviewFilePath);
                    if (stream.Length == _voiceInfo.PreviewBinaryFileSizeInBytes)
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Downloads the preview file and then hands over to playback. It also acts as the progress
        /// callback passed to the download service.
        /// </summary>
        private class DownloadingState : IPreviewState, IOperationProgressCallback, IDisposable
        {
            private readonly DonePlayingHandler _donePlayingHandler;
            private readonly string _localPreviewFilePath;
            private readonly SetStateHandler _setStateHandler;
            private readonly DownloadableTtsVoiceInfo _voiceInfo;
            private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<DownloadingState>>();
            private CancellationTokenSource _cancellationTokenSource;

            public DownloadingState(DownloadableTtsVoiceInfo voiceInfo, string localPreviewFilePath, SetStateHandler setStateDelegate, DonePlayingHandler donePlayingDelegate)
            {
                _voiceInfo = voiceInfo;
                _localPreviewFilePath = localPreviewFilePath;
                _setStateHandler = setStateDelegate;
                _donePlayingHandler = donePlayingDelegate;
            }

            VoicePreviewState IPreviewState.Type => VoicePreviewState.Downloading;

            /// <summary>
            /// A fresh cancellation source is created for each download. Task.Run makes Start
            /// return at once, and the result arrives through OnOperationCompleted on this object.
            /// </summary>
            void IPreviewState.Start()
            {
                _cancellationTokenSource = new CancellationTokenSource();
                EnsureDestinationPreviewPathExists();
                var downloadService = CoreIoc.Provider.Resolve<IWebFileDownloadService>();
                Task.Run(() => downloadService.DownloadFile(_voiceInfo.PreviewBinaryUrl, _localPreviewFilePath, _cancellationTokenSource.Token, true, this, _logger));
            }
            /// <summary>
            /// Only requests cancellation and leaves the state unchanged. The move back to
            /// AvailableForDownloadState happens in OnOperationCompleted.
            /// </summary>
            void IPreviewState.Stop()
            {
                _cancellationTokenSource?.Cancel();
            }

            void IDisposable.Dispose()
            {
                _cancellationTokenSource?.Cancel();
                _cancellationTokenSource?.Dispose();
                _cancellationTokenSource = null;
            }

            public int ProgressBlockGranularity => 42;

            float IOperationProgressCallback.ProgressFrequencyRatio => 1;

            void IOperationProgressCallback.OnProgressChanged(long unitsReceived, long totalUnits)
            {
                // No-op
            }

            /// <summary>
            /// On cancellation or error the token returns to AvailableForDownloadState without
            /// raising DonePlaying, so a later PlayPreview retries the download. On success it
            /// moves to ready and starts playing immediately.
            /// </summary>
            void IOperationProgressCallback.OnOperationCompleted(bool wasCancelled, Exception error)
            {
                if (wasCancelled || error != null)
                {
                    _setStateHandler(new AvailableForDownloadState(_voiceInfo, _setStateHandler, _donePlayingHandler));
                }
                else
                {
                    IPreviewState newState = new FileReadyToPlayState(_localPreviewFilePath, _setStateHandler, _donePlayingHandler);
                    _setStateHandler(newState);
                    newState.Start();
                }
            }
        }

        private class FileReadyToPlayState : IPreviewState
        {
            private readonly DonePlayingHandler _donePlayingHandler;
            private readonly string _previewFilePath;
            private readonly SetStateHandler _setStateHandler;

            public FileReadyToPlayState(string previewFilePath, SetStateHandler setStateDelegate, DonePlayingHandler donePlayingDelegate)
            {
                _previewFilePath = previewFilePath;
                _setStateHandler = setStateDelegate;
                _donePlayingHandler = donePlayingDelegate;
            }

            VoicePreviewState IPreviewState.Type => VoicePreviewState.ReadyToPlay;

            void IPreviewState.Start()
            {
                IPreviewState previewState = new FilePlayingState(_previewFilePath, _setStateHandler, _donePlayingHandler);
                _setStateHandler(previewState);
                previewState.Start();
            }

            void IPreviewState.Stop()
            {
                // No-op
            }
        }

        /// <summary>
        /// Plays a downloaded preview file. It returns to FileReadyToPlayState either when playback
        /// ends or aborts, or when Stop is called.
        /// </summary>
        private class FilePlayingState : IPreviewState, IDisposable
        {
            private readonly DonePlayingHandler _donePlayingHandler;
            private readonly string _previewFilePath;
            private readonly SetStateHandler _setStateHandler;
            private ISasCancellationToken _audioToken;
            /// <summary>
            /// Stays 0 until the first finish. The Interlocked.Exchange guard makes the return to
            /// ready and DonePlaying happen at most once when Stop and the ended or aborted
            /// callback both arrive.
            /// </summary>
            private int _finished;
            private SpeechAudioService _sas;
            private SpeechAudioService Sas => _sas ?? (_sas = CoreIoc.Provider.Resolve<ISnapSas>().Sas);

            public FilePlayingState(string previewFilePath, SetStateHandler setStateDelegate, DonePlayingHandler donePlayingDelegate)
            {
                _previewFilePath = previewFilePath;
                _setStateHandler = setStateDelegate;
                _donePlayingHandler = donePlayingDelegate;
            }

            VoicePreviewState IPreviewState.Type => VoicePreviewState.Playing;

            void IPreviewState.Start()
            {
                // Queues the file on the default sequencer. The delegate reacts only to the ended
                // and aborted triggers.
                _audioToken = Sas.Play(SnapSas.DefaultSequencer, new PlaybackQuery(state => new PlaybackContext
                {
                    Token = new AudioFileToken { AudioFile = _previewFilePath },
                    PlaybackDelegate = (trigger, tag) =>
                    {
                        if (trigger == PlaybackTrigger.PlaybackEnded || trigger == PlaybackTrigger.PlaybackAborted)
                        {
                            OnTokenFinished();
                        }
                    }
                }));
            }

            /// <summary>
            /// Moves to ready synchronously instead of waiting for the abort callback, and the
            /// _finished guard ignores that callback if it comes later.
            /// </summary>
            void IPreviewState.Stop()
            {
                if (_audioToken != null)
                {
                    _audioToken.Cancel();
                    _audioToken = null;
                    SetReadyToPlayState();
                }
            }

            /// <summary>
            /// Cancels audio without changing state or raising DonePlaying, unlike Stop.
            /// </summary>
            void IDisposable.Dispose()
            {
                _audioToken?.Cancel();
                _audioToken = null;
            }

            private void SetReadyToPlayState()
            {
                // The state change and DonePlaying run only for the caller that first flips
                // _finished from 0 to 1.
                if (Interlocked.Exchange(ref _finished, 1) == 1) return;
                _setStateHandler(new FileReadyToPlayState(_previewFilePath, _setStateHandler, _donePlayingHandler));
                _donePlayingHandler();
            }

            private void OnTokenFinished()
            {
                _audioToken = null;
                SetReadyToPlayState();
            }
        }

        /// <summary>
        /// Ready state for a voice spoken from text. It keeps rate and volume so every replay uses
        /// the same settings.
        /// </summary>
        private class TextReadyToPlayState : IPreviewState
        {
            private readonly DonePlayingHandler _donePlayingHandler;
            private readonly float? _rate;
            private readonly SetStateHandler _setStateHandler;
            private readonly TtsVoiceInfo _voiceInfo;
            private readonly float? _volume;

            public TextReadyToPlayState(TtsVoiceInfo voiceInfo, float? rate, float? volume, SetStateHandler setStateDelegate, DonePlayingHandler donePlayingDelegate)
            {
                _voiceInfo = voiceInfo;
                _rate = rate;
                _volume = volume;
                _setStateHandler = setStateDelegate;
                _donePlayingHandler = donePlayingDelegate;
            }

            VoicePreviewState IPreviewState.Type => VoicePreviewState.ReadyToPlay;

            void IPreviewState.Start()
            {
                IPreviewState previewState = new TextPlayingState(_voiceInfo, _rate, _volume, _setStateHandler, _donePlayingHandler);
                _setStateHandler(previewState);
                previewState.Start();
            }

            void IPreviewState.Stop()
            {
                // No-op
            }
        }

        /// <summary>
        /// Speaks sample text with the voice. It has no _finished guard, so it returns to ready
        /// only through the playback callback.
        /// </summary>
        private class TextPlayingState : IPreviewState, IDisposable
        {
            private readonly DonePlayingHandler _donePlayingHandler;
            private readonly float? _rate;
            private readonly SetStateHandler _setStateHandler;
            private readonly TtsVoiceInfo _voiceInfo;
            private readonly float? _volume;
            private SpeechAudioService _sas;
            private ISasCancellationToken _speakingToken;
            private SpeechAudioService Sas => _sas ?? (_sas = CoreIoc.Provider.Resolve<ISnapSas>().Sas);

            public TextPlayingState(TtsVoiceInfo voiceInfo, float? rate, float? volume, SetStateHandler setStateDelegate, DonePlayingHandler donePlayingDelegate)
            {
                _voiceInfo = voiceInfo;
                _rate = rate;
                _volume = volume;
                _setStateHandler = setStateDelegate;
                _donePlayingHandler = donePlayingDelegate;
            }

            void IDisposable.Dispose()
            {
                _speakingToken?.Cancel();
                _speakingToken = null;
            }

            VoicePreviewState IPreviewState.Type => VoicePreviewState.Playing;

            void IPreviewState.Start()
            {
                var textToSpeak = GetVoicePreviewText(_voiceInfo);
                // Null rate and volume are passed through unchanged in the speech token.
                _speakingToken = Sas.Play(SnapSas.DefaultSequencer, new PlaybackQuery((state => new PlaybackContext
                {
                    Token = new SpeechToken
                    {
                        Speakable = new SpeakableText(textToSpeak, _voiceInfo.Language, null).ToSasSpeakable(),
                        Voice = _voiceInfo.ToSasVoiceInfo(),
                        Rate = _rate,
                        Volume = _volume
                    },
                    PlaybackDelegate = (trigger, tag) =>
                    {
                        if (trigger == PlaybackTrigger.PlaybackEnded || trigger == PlaybackTrigger.PlaybackAborted)
                        {
                            OnSpeakingTokenFinished();
                        }
                    }
                })));
            }
            /// <summary>
            /// Only cancels and leaves the state unchanged. The move back to TextReadyToPlayState
            /// and DonePlaying follow from the PlaybackAborted callback.
            /// </summary>
            void IPreviewState.Stop()
            {
                _speakingToken?.Cancel();
                _speakingToken = null;
            }

            private void OnSpeakingTokenFinished()
            {
                SetReadyToPlayState();
            }

            /// <summary>
            /// Builds a new ready state with the same voice, rate and volume so PlayPreview can
            /// replay it.
            /// </summary>
            private void SetReadyToPlayState()
            {
                _setStateHandler(new TextReadyToPlayState(_voiceInfo, _rate, _volume, _setStateHandler, _donePlayingHandler));
                _donePlayingHandler();
            }

            /// <summary>
            /// Uses the TTS manager's preferred text for the voice. If that is null or empty, it
            /// falls back to the localized format filled with the voice's display name.
            /// </summary>
            private static string GetVoicePreviewText(TtsVoiceInfo voiceInfo)
            {
                var sampleText = CoreIoc.Provider.Resolve<ITtsMngr>().GetPreferredPreviewText(voiceInfo);
                if (string.IsNullOrEmpty(sampleText))
                    sampleText = String.Format(Strings.DefaultVoicePreviewTextFormat, voiceInfo.DisplayName);

                return sampleText;
            }
        }
    }
}
