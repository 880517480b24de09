/*
 * Runs a record-then-play cycle for one audio clip. StartCaptureHelper starts the recorder, which
 * sends float samples into a locked buffer; DrainRecordingBuffer turns that buffer into waveform
 * points. The finished recording's bytes arrive through OnRecordingReady and become the current
 * sound. Assigning a sound, or resetting, runs SetAudioDataAsync, which loads duration and format
 * through the audio file service and sets the NoData, ReadyData or BadData state. One UI timer
 * ticks every 100 ms during both capture and playback to advance ActivityDuration, enforce the
 * capture limit and notice when playback stops. Playback start, pause and stop all go through
 * DoLockedOperation on the same semaphore.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using Newtonsoft.Json;
using Snap.Core.Common;
using Snap.Core.EntityModel;
using Snap.Core.Ioc;
using Snap.Core.Locale;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Briteza.MediaFramework;

namespace Snap.Core.ViewModels.Common
{
    public class AudioRecordingViewModel : SnapViewModelBase, ILocalizable, IDisposable
    {
        /// <summary>
        /// Starting capacity of the sample buffer, and also the fallback capacity
        /// SetMinBufferSizeMs uses when no valid audio format is known yet.
        /// </summary>
        private const int DefaultBufferSize = 5000;
        /// <summary>
        /// SetAudioDataAsync compares the loaded duration against this, so a 200 ms sound is
        /// reported as NoData instead of ReadyData.
        /// </summary>
        private const int MinimumValidRecordingDurationMS = 250; // All recordings must last for at least 250ms 
        /// <summary>
        /// Used both as the timer interval and as the amount added to ActivityDuration per tick, so
        /// the shown time advances in fixed 100 ms steps rather than by measured wall time.
        /// </summary>
        private const int PlaybackTimerTickDuratioMS = 100;

        private readonly ILogger _logger;

        private readonly IMainThreadDispatcher _mainThreadDispatcher;

        // Asynchronously prevent multiple Start/Stop requests
        private readonly SemaphoreSlim _asyncLock;
        /// <summary>
        /// Its token is passed to every locked playback operation; Dispose cancels it and then
        /// disposes it.
        /// </summary>
        private readonly CancellationTokenSource _asyncLockCts;

        private readonly IAudioFileService _audioFileService;
        /// <summary>
        /// May be null; StartPlaybackLocked then uses the empty string as the playback device id.
        /// </summary>
        private readonly Func<string> _getAudioPlaybackDeviceIdFunc;

        /// <summary>
        /// Two-minute cap on capture, checked on every timer tick.
        /// </summary>
        private readonly TimeSpan _recordingTimeLimit = new TimeSpan(0, 2, 0);
        /// <summary>
        /// The recorder's sample callback adds to this list without switching to the main thread,
        /// so every read, write and capacity change locks on the list itself.
        /// </summary>
        private readonly List<float> _sampleBuffer;

        /// <summary>
        /// Elapsed time of the current capture or playback, counted only from timer ticks.
        /// </summary>
        private TimeSpan _activityDuration;

        private UITimer _activityTimer;

        private IAudioPlayer _audioPlayer;
        private IAudioRecorder _audioRecorder;
        private TimeSpan _effectiveDuration;

        private string _fileName;

        private bool _isCapturing;
        /// <summary>
        /// Device id the current player was built for; each playback start compares it with the
        /// current id to decide whether to rebuild the player.
        /// </summary>
        private string _playbackDeviceId;
        private TimeSpan _recordingDuration;
        /// <summary>
        /// Created by EndCaptureAsync just before it ends capture, and completed by
        /// OnRecordingReady; while it is still null, OnRecordingReady skips completing it.
        /// </summary>
        private TaskCompletionSource<bool> _recordingEndedTcs;
        private RecordingState _recordingState;

        private IBritezaSound _sound;

        /// <summary>
        /// Resolves its services from the container, registers the state-change and recording-ready
        /// callbacks with the recorder, and sets RecordingText via Localize so StartCaptureHelper
        /// has a file-name prefix from the start.
        /// </summary>
        public AudioRecordingViewModel(Func<string> getAudioPlaybackDeviceIdFunc = null)
        {
            _logger = CoreIoc.Provider.Resolve<ILogger<AudioRecordingViewModel>>();
            _getAudioPlaybackDeviceIdFunc = getAudioPlaybackDeviceIdFunc;

            _asyncLock = new SemaphoreSlim(1, 1);
            _asyncLockCts = new CancellationTokenSource();

            _audioRecorder = CoreIoc.Provider.Resolve<IAudioRecorder>();
            _audioFileService = CoreIoc.Provider.Resolve<IAudioFileService>();
            _mainThreadDispatcher = CoreIoc.Provider.Resolve<IMainThreadDispatcher>();

            _audioRecorder.Initialize
            (
                OnRecorderStateChanged,
                OnRecordingReady
            );

            _sampleBuffer = new List<float> (DefaultBufferSize);

            Localize();
        }

        /// <summary>
        /// While true, incoming samples are dropped and a finished recording is not turned into a
        /// sound, so a capture can be ended and thrown away.
        /// </summary>
        public bool IgnoreSoundToCancel
        {
            get;
            set
            {
                if (field == value)
                {
                    return;
                }

                field = value;
                RaisePropertyChanged(() => IgnoreSoundToCancel);
            }
        } = false;

        public TimeSpan ActivityDuration
        {
            get => _activityDuration;
            private set
            {
                if (TimeSpan.Equals(_activityDuration, value))
                {
                    return;
                }

                _activityDuration = value;
                RaisePropertyChanged(() => ActivityDuration);
                // EffectiveDuration shows ActivityDuration in the live states, so it has to be
                // recomputed on every tick.
                UpdateEffectiveDuration();
            }
        }

        public AudioFormatInfo AudioFormatInfo
        {
            get;
            private set
            {
                if (EqualityComparer<AudioFormatInfo>.Default.Equals(field, value))
                {
                    return;
                }

                field = value;
                RaisePropertyChanged(() => AudioFormatInfo);
            }
        }

        public string SoundLengthText
        {
            get;
            private set
            {
                if (string.Equals(field, value, StringComparison.Ordinal))
                {
                    return;
                }

                field = value;
                RaisePropertyChanged(() => SoundLengthText);
            }
        }

        public TimeSpan EffectiveDuration
        {
            get => _effectiveDuration;
            private set
            {
                if (TimeSpan.Equals(_effectiveDuration, value))
                {
                    return;
                }

                _effectiveDuration = value;
                RaisePropertyChanged(() => EffectiveDuration);
                // For example, 1.5 seconds is formatted as "0:01.5".
                SoundLengthText = _effectiveDuration.ToString(@"m\:ss\.f");
            }
        }

        public TimeSpan RecordingDuration
        {
            get => _recordingDuration;
            private set
            {
                if (TimeSpan.Equals(_recordingDuration, value))
                {
                    return;
                }

                _recordingDuration = value;
                RaisePropertyChanged(() => RecordingDuration);
                UpdateEffectiveDuration();
            }
        }

        public RecordingState RecordingState
        {
            get => _recordingState;
            private set
            {
                if (value == _recordingState)
                {
                    return;
                }

                _recordingState = value;
                RaisePropertyChanged(() => RecordingState);
                UpdateEffectiveDuration();
            }
        }

        public string RecordingText
        {
            get;
            private set
            {
                if (string.Equals(field, value, StringComparison.Ordinal))
                {
                    return;
                }

                field = value;
                RaisePropertyChanged(() => RecordingText);
            }
        }

        public IBritezaSound Sound
        {
            get => _sound;
            // The setter stores nothing itself. SetAudioDataAsync assigns the field before its
            // first await, then loads the metadata and raises the change notice for Sound at the
            // end.
            set
            {
                if (Equals(value, _sound))
                {
                    return;
                }

                SetAudioDataAsync(false, value).FireAndForget(_logger);
            }
        }

        public IAudioFile AudioFile
        {
            get;
            private set
            {
                if (Equals(field, value))
                {
                    return;
                }

                field = value;
                RaisePropertyChanged(() => AudioFile);
            }
        }

        /// <summary>
        /// The timer is created on first use, so a view model that never records or plays never
        /// allocates one.
        /// </summary>
        private UITimer ActivityTimer => _activityTimer ?? (_activityTimer = new UITimer(_mainThreadDispatcher));

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        public void Localize()
        {
            RecordingText = Strings.Recording;
        }

        /// <summary>
        /// Returns the largest absolute sample received since the previous drain and then empties
        /// the buffer, so each call gives one waveform point. For example, samples -0.4 and 0.2
        /// give 0.4, and an empty buffer gives 0.
        /// </summary>
        public float DrainRecordingBuffer()
        {
            float plotPoint;
            lock (_sampleBuffer)
            {
                plotPoint = AudioViewModelHelper.GetNormalizedPlotPoint(_sampleBuffer);
                _sampleBuffer.Clear();
            }
            return plotPoint;
        }

        /// <summary>
        /// Does nothing unless capture was started by StartCaptureHelper. Otherwise it waits up to
        /// two seconds for OnRecordingReady before settling the final state on the main thread.
        /// </summary>
        public async Task EndCaptureAsync()
        {
            if (!_isCapturing)
            {
                return;
            }

            // The completion source must exist before EndCapture is called, so that a recording
            // delivered during or just after that call can complete it.
            _recordingEndedTcs = new TaskCompletionSource<bool>();

            _audioRecorder.EndCapture();

            // To get back WAV file need to wait for WAV audio data to come back (to be safe)
            await Task.WhenAny(_recordingEndedTcs.Task, Task.Delay(2000));

            InvokeOnMainThread
            (
                () =>
                {
                    StopTimer();

                    // A sound accepted by OnRecordingReady gives ReadyData here. SetAudioDataAsync
                    // can still change the state once its metadata has loaded.
                    RecordingState = _sound == null ? RecordingState.NoData : RecordingState.ReadyData;
                    _isCapturing = false;
                }
            );
        }

        public void EndPlayback()
        {
            _asyncLock.DoLockedOperation(_ => EndPlaybackLocked(), _asyncLockCts.Token);
        }

        /// <summary>
        /// ReadyData starts playback from the beginning, Playing pauses, and Paused resumes. All
        /// other states are ignored.
        /// </summary>
        public void PerformPlaybackActionForState()
        {
            if (RecordingState == RecordingState.ReadyData)
            {
                StartPlayback(true);
                return;
            }

            if (RecordingState == RecordingState.Playing)
            {
                PausePlayback();
                return;
            }

            if (RecordingState == RecordingState.Paused)
            {
                StartPlayback(false);
            }
        }

        public void ResetAudioData()
        {
            // Passes force so the reset also runs when the sound is already null. It clears the
            // duration and format and sets NoData, but a BadData state is left as it is.
            SetAudioDataAsync(true, null).FireAndForget(_logger);
        }

        /// <summary>
        /// The capacity is the integer sample rate per millisecond times the requested
        /// milliseconds; for example, 44100 Hz and 100 ms give 44100 / 1000 = 44, and 44 * 100 =
        /// 4400.
        /// </summary>
        public void SetMinBufferSizeMs(int milisecondsToBuffer)
        {
            var bufferCapacity = DefaultBufferSize;
            if (!AudioFormatInfo.IsInvalid())
            {
                bufferCapacity = AudioFormatInfo.SampleRate / 1000 * milisecondsToBuffer;
            }

            lock (_sampleBuffer)
            {
                // The capacity never drops below the current count, because List would throw if
                // the capacity were set below it.
                _sampleBuffer.Capacity = Math.Max(_sampleBuffer.Count, bufferCapacity);
            }
        }

        /// <summary>
        /// Ignored while a capture is running. The file name is RecordingText followed by the
        /// current local time in the short general format of Strings.Culture.
        /// </summary>
        public void StartCaptureHelper()
        {
            if (!_isCapturing)
            {
                _isCapturing = true;
                _fileName = RecordingText + " " + DateTime.Now.ToString("g", Strings.Culture);

                StartCapture();
            }
        }

        private void AddRecordingSamplesToBuffer(float[] sampleData)
        {
            // This runs on the recorder's callback, so dropping samples here keeps a capture that
            // is being cancelled out of the waveform.
            if (IgnoreSoundToCancel)
            {
                return;
            }
            lock (_sampleBuffer)
            {
                _sampleBuffer.AddRange(sampleData);
            }
        }

        private void Dispose(bool disposing)
        {
            // Only the disposing path does any work; cancelling the token comes first so that no
            // new locked operation starts with it.
            if (!disposing)
            {
                return;
            }

            _asyncLockCts.Cancel();
            _asyncLockCts.Dispose();

            _audioRecorder?.Dispose();
            _audioRecorder = null;
            _audioPlayer?.Dispose();
            _audioPlayer = null;
            _activityTimer?.Dispose();
            _activityTimer = null;
        }

        private void OnActivityTimerTick()
        {
            // During capture this is compared with the two-minute cap: the tick that reaches
            // 2:00.0 does not stop capture, and the next one at 2:00.1 does, because the
            // comparison is strictly greater.
            ActivityDuration = TimeSpan.FromMilliseconds(ActivityDuration.TotalMilliseconds + PlaybackTimerTickDuratioMS);

            if (RecordingState == RecordingState.Playing)
            {
                // A player that stops on its own is noticed only here, by polling its state on
                // each tick.
                if (_audioPlayer != null && _audioPlayer.State == AudioPlayerState.Stopped)
                {
                    PlaybackEnded();
                }

                return;
            }

            if (RecordingState == RecordingState.Capturing && TimeSpan.Compare(ActivityDuration, _recordingTimeLimit) > 0)
            {
                // The timer is stopped here too, not only in EndCaptureAsync, so no further ticks
                // run while the end of capture is still pending.
                StopTimer();
                EndCaptureAsync().FireAndForget(_logger);
            }
        }

        private void OnRecorderStateChanged(AudioRecorderState state)
        {
            // Only the transition into Capturing is handled. Stopping is driven by
            // EndCaptureAsync.
            if (state != AudioRecorderState.Capturing)
            {
                return;
            }

            // Resetting ActivityDuration makes the capture time count from zero.
            StartTimer(true);

            InvokeOnMainThread
            (
                () =>
                {
                    RecordingState = RecordingState.Capturing;
                }
            );
        }

        /// <summary>
        /// Switches to the main thread, and completes the pending end-of-capture task even when the
        /// sound is discarded, so EndCaptureAsync does not wait the full two seconds.
        /// </summary>
        private void OnRecordingReady(byte[] bytes)
        {
            InvokeOnMainThread
            (
                () =>
                {
                    if (!IgnoreSoundToCancel)
                    {
                        Sound = new UserSound(bytes, new SoundMetadata
                        {
                            FileName = _fileName
                        });
                    }

                    _recordingEndedTcs?.SetResult(true);
                }
            );
        }

        private void PausePlayback()
        {
            _asyncLock.DoLockedOperation(_ => PausePlaybackLocked(), _asyncLockCts.Token);
        }

        private void PlaybackEnded()
        {
            // Returning to ReadyData makes EffectiveDuration show the full recording length again.
            RecordingState = RecordingState.ReadyData;
            StopTimer();
        }

        /// <summary>
        /// Without force, assigning the same sound again does nothing. A null sound clears the
        /// duration and format. A non-null sound is wrapped in an audio file whose stream factory
        /// returns a new memory stream over the sound's bytes, then its duration and format are
        /// loaded; any exception along the way results in BadData.
        /// </summary>
        private async Task SetAudioDataAsync(bool force, IBritezaSound value)
        {
            if (!force && _sound == value)
            {
                return;
            }

            _sound = value;

            if (_sound != null)
            {
                try
                {
                    AudioFile = _audioFileService.CreateAudioFile(() => Task.FromResult<Stream>(new MemoryStream(_sound.Data)));

                    var duration = await AudioFile.GetDurationAsync();
                    RecordingDuration = duration;
                    AudioFormatInfo = await AudioFile.GetAudioFormatInfoAsync();

                    RecordingState = RecordingDuration.TotalMilliseconds < MinimumValidRecordingDurationMS ? RecordingState.NoData : RecordingState.ReadyData;
                }
                catch (Exception)
                {
                    RecordingDuration = TimeSpan.Zero;
                    AudioFormatInfo = AudioFormatInfo.Invalid;
                    RecordingState = RecordingState.BadData;
                }
            }
            else
            {
                RecordingDuration = TimeSpan.Zero;
                AudioFormatInfo = AudioFormatInfo.Invalid;

                // A reset leaves BadData unchanged; every other state becomes NoData.
                if (RecordingState != RecordingState.BadData)
                {
                    RecordingState = RecordingState.NoData;
                }
            }

            // Raised last, after duration, format and state are updated, because the Sound setter
            // itself raises no change.
            await RaisePropertyChanged("Sound");
        }

        /// <summary>
        /// The recorder reports the wave format through the first callback, which is moved to the
        /// main thread to set AudioFormatInfo (and SetMinBufferSizeMs reads that value). Samples go
        /// to AddRecordingSamplesToBuffer.
        /// </summary>
        private void StartCapture()
        {
            _audioRecorder.BeginCapture
            (
                new WaveFormatInfo
                (
                    (sampleRate, bitsPerSample, channels) =>
                    {
                        InvokeOnMainThread
                        (
                            () =>
                            {
                                AudioFormatInfo = new AudioFormatInfo(sampleRate, bitsPerSample, channels);
                            }
                        );
                    }
                ),
                AddRecordingSamplesToBuffer
            );
        }

        private void StartPlayback(bool startNew)
        {
            _asyncLock.DoLockedOperation(_ => StartPlaybackLocked(startNew), _asyncLockCts.Token);
        }

        private void StartTimer(bool reset)
        {
            // Resuming passes false, so the time keeps counting from where the pause stopped it.
            if (reset)
            {
                ActivityDuration = TimeSpan.Zero;
            }

            ActivityTimer.Start(PlaybackTimerTickDuratioMS, OnActivityTimerTick);
        }

        private void StopTimer()
        {
            ActivityTimer.Stop();
        }

        private void UpdateEffectiveDuration()
        {
            // && binds tighter than ||, so ActivityDuration is shown while paused, playing or
            // capturing, and also in ReadyData while RecordingDuration is still zero; in every
            // other case RecordingDuration is shown. For example, ReadyData with a 3 s recording
            // shows 3 s.
            EffectiveDuration = RecordingState == RecordingState.Paused || RecordingState == RecordingState.Playing || RecordingState == RecordingState.Capturing || RecordingState == RecordingState.ReadyData && RecordingDuration == TimeSpan.Zero ? ActivityDuration : RecordingDuration;
        }

        /// <summary>
        /// The player is rebuilt when there is none or when the device id has changed since it was
        /// built. A new start stops the player and plays the sound's full bytes with a reset timer,
        /// while a resume keeps the elapsed time.
        /// </summary>
        private async Task StartPlaybackLocked(bool startNew)
        {
            var playbackDeviceId = _getAudioPlaybackDeviceIdFunc?.Invoke() ?? "";

            if (_audioPlayer == null || !string.Equals(_playbackDeviceId, playbackDeviceId, StringComparison.Ordinal))
            {
                _audioPlayer?.Dispose();
                _audioPlayer = null;

                _playbackDeviceId = playbackDeviceId;
                _audioPlayer = await CoreIoc.Provider.Resolve<IAudioPlayerFactory>().FactoryPlayer(CoreIoc.Provider.Resolve<IBritezaMediaFrameworkAudioOutputDeviceCollection>(), _playbackDeviceId);
            }

            if (startNew)
            {
                _audioPlayer.Stop();
                _audioPlayer.PlayAudio(_sound.Data);
                StartTimer(true);
            }
            else
            {
                _audioPlayer.Resume();
                StartTimer(false);
            }

            RecordingState = RecordingState.Playing;
        }

        private Task EndPlaybackLocked()
        {
            // The player may not exist yet, and the state still returns to ReadyData either way.
            _audioPlayer?.Stop();
            PlaybackEnded();

            return Task.CompletedTask;
        }

        private Task PausePlaybackLocked()
        {
            // Stopping the timer keeps ActivityDuration frozen at the pause point until
            // StartPlayback(false) resumes it.
            _audioPlayer?.Pause();
            StopTimer();

            RecordingState = RecordingState.Paused;

            return Task.CompletedTask;
        }
    }
}
