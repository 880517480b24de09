/*
 * Holds one sound and controls its playback: loading it, and playing, pausing, resuming and ending
 * it. Assigning Sound starts SetAudioDataAsync, which reads the duration and format and sets
 * PlayingState to NoData, BadData or ReadyData. PlaybackCommand then picks start, pause or resume
 * according to that state. Start, pause and end each run through a one-slot semaphore. A 100 ms UI
 * timer adds up the time spent playing and detects when the player has stopped on its own.
 * EffectiveDuration shows that elapsed time while playing or paused, and the sound length
 * otherwise, and it drives SoundLengthText.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using PropertyChanged;
using Snap.Core.Common;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Snap.Core.Utilities;
using Briteza.MediaFramework;

namespace Snap.Core.ViewModels.Common;

public class AudioPlayingViewModel : SnapViewModelBase, IDisposable
{
    /// <summary>
    /// ActivityDuration is counted in ticks, not read from the player, so 25 ticks show 2.5 s.
    /// </summary>
    private const int PlaybackTimerTickDurationMS = 100;
    private readonly IAudioFileService _audioFileService;
    private readonly ILogger _logger;
    private readonly IMainThreadDispatcher _mainThreadDispatcher;
    /// <summary>
    /// With an initial and maximum count of 1, only one start, pause or end operation runs at a
    /// time.
    /// </summary>
    private readonly SemaphoreSlim _asyncLock;
    /// <summary>
    /// Dispose cancels this token, so operations still waiting for _asyncLock can give up.
    /// </summary>
    private readonly CancellationTokenSource _asyncLockCts;
    /// <summary>
    /// When null, playback uses an empty device identifier.
    /// </summary>
    private readonly Func<string>? _getAudioPlaybackDeviceIdFunc;
    private TimeSpan _activityDuration;
    private UITimer? _activityTimer;
    private IAudioPlayer? _audioPlayer;
    private TimeSpan _effectiveDuration;
    /// <summary>
    /// Device identifier the current _audioPlayer was built for. A different identifier at start
    /// forces a new player to be built.
    /// </summary>
    private string? _playbackDeviceId;
    private PlayingState _playingState;
    private IBritezaSound? _sound;
    private TimeSpan _soundDuration;

    public AudioPlayingViewModel(Func<string>? getAudioPlaybackDeviceIdFunc = null)
    {
        _logger = CoreIoc.Provider.Resolve<ILogger<AudioPlayingViewModel>>();
        _getAudioPlaybackDeviceIdFunc = getAudioPlaybackDeviceIdFunc;
        _audioFileService = CoreIoc.Provider.Resolve<IAudioFileService>();
        _mainThreadDispatcher = CoreIoc.Provider.Resolve<IMainThreadDispatcher>();
        _asyncLock = new SemaphoreSlim(1, 1);
        _asyncLockCts = new CancellationTokenSource();

        PlaybackCommand = new MvxCommand(PerformPlaybackActionForState);
        ClearSoundCommand = new MvxCommand(ClearSound);
    }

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

            UpdateEffectiveDuration();
        }
    }

    public AudioFormatInfo AudioFormatInfo { get; private set; }

    public ICommand ClearSoundCommand { get; }

    public string? SoundLengthText { get; private set; }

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

            // The format drops hours and shows tenths, so 83.25 s shows as "1:23.2s", and 1 h 5
            // min shows as "5:00.0s".
            SoundLengthText = _effectiveDuration.ToString(@"m':'ss'.'f's'");
        }
    }

    public ICommand PlaybackCommand { get; }

    public PlayingState PlayingState
    {
        get => _playingState;
        private set
        {
            if (_playingState == value)
            {
                return;
            }

            _playingState = value;

            UpdateEffectiveDuration();
        }
    }

    /// <summary>
    /// No automatic notification is raised here. SetAudioDataAsync raises it once the new sound has
    /// been loaded.
    /// </summary>
    [DoNotNotify]
    public IBritezaSound? Sound
    {
        get => _sound;
        set
        {
            if (Equals(value, _sound))
            {
                return;
            }

            // The load runs without being awaited, so _sound and the state change after the setter
            // has returned.
            SetAudioDataAsync(false, value).FireAndForget(_logger);
        }
    }

    public TimeSpan SoundDuration
    {
        get => _soundDuration;
        private set
        {
            if (TimeSpan.Equals(_soundDuration, value))
            {
                return;
            }

            _soundDuration = value;

            UpdateEffectiveDuration();
        }
    }

    public IAudioFile? AudioFile { get; private set; }

    /// <summary>
    /// The timer is created on first use, on the main-thread dispatcher.
    /// </summary>
    private UITimer ActivityTimer => _activityTimer ??= new UITimer(_mainThreadDispatcher);

    #region IDisposable Members

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    #endregion

    public void EndPlayback()
    {
        _asyncLock.DoLockedOperation(_ => EndPlaybackLocked(), _asyncLockCts.Token);
    }

    public void PausePlayback()
    {
        _asyncLock.DoLockedOperation(_ => PausePlaybackLocked(), _asyncLockCts.Token);
    }

    public void ResetAudioData()
    {
        // By calling with the value sent as null, the SetAudioDataAsync method returns with a
        // properly set NoData initial state.
        SetAudioDataAsync(true, null).FireAndForget(_logger);
    }

    /// <summary>
    /// Playback is ended only if it is playing or paused. In any other state this does nothing.
    /// </summary>
    public void ResetPlayback()
    {
        if (PlayingState == PlayingState.Playing ||
            PlayingState == PlayingState.Paused)
        {
            EndPlayback();
        }
    }

    public void StartPlaybackForState()
    {
        if (PlayingState == PlayingState.ReadyData)
        {
            StartPlayback(true);
        }
        else if (PlayingState == PlayingState.Paused)
        {
            StartPlayback(false);
        }
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            // The token is cancelled before the player and timer are disposed, so queued locked
            // operations stop first.
            _asyncLockCts.Cancel();
            _asyncLockCts.Dispose();

            _audioPlayer?.Dispose();
            _audioPlayer = null;

            _activityTimer?.Dispose();
            _activityTimer = null;
        }
    }

    private void ClearSound()
    {
        EndPlayback();
        // Playback is ended first, so clearing the sound also stops the timer. Sound = null then
        // leads to the NoData state.
        Sound = null;
    }

    private void OnActivityTimerTick()
    {
        // Update the ActivityDuration by our timer's tick count
        ActivityDuration = TimeSpan.FromMilliseconds(ActivityDuration.TotalMilliseconds + PlaybackTimerTickDurationMS);

        // The activity timer ticks regardless of the audio player context. Additional checks
        // are necessary.
        if (PlayingState == PlayingState.Playing && _audioPlayer is not null &&
            _audioPlayer.State == AudioPlayerState.Stopped)
        {
            // When PlayingState is playing and AudioPlayer is stopped, that means the
            // recording has finished. This is the only way we can know while "playing".
            PlaybackEnded();
        }
    }

    private void PerformPlaybackActionForState()
    {
        if (PlayingState == PlayingState.ReadyData)
        {
            StartPlayback(true);
        }
        else if (PlayingState == PlayingState.Playing)
        {
            PausePlayback();
        }
        else if (PlayingState == PlayingState.Paused)
        {
            StartPlayback(false);
        }
    }

    private void PlaybackEnded()
    {
        // ReadyData lets the next command replay from the start. NoData is used when the sound was
        // cleared during playback.
        PlayingState = _sound is null ? PlayingState.NoData : PlayingState.ReadyData;

        StopTimer();
    }

    private async Task SetAudioDataAsync(bool force, IBritezaSound? value)
    {
        // With force set, the same sound, or null, is loaded again. ResetAudioData uses this to
        // restore the NoData state.
        if (force || _sound != value)
        {
            _sound = value;

            if (_sound != null)
            {
                try
                {
                    // The stream factory reads the _sound field each time it is called, and each
                    // call creates a fresh MemoryStream.
                    AudioFile = _audioFileService.CreateAudioFile(() =>
                        Task.FromResult<Stream>(new MemoryStream(_sound.Data)));
                    SoundDuration = await AudioFile.GetDurationAsync();
                    AudioFormatInfo = await AudioFile.GetAudioFormatInfoAsync();
                    PlayingState = PlayingState.ReadyData;
                }
                catch (Exception)
                {
                    // Any failure while reading the file leaves a zero duration, an invalid format
                    // and the BadData state. In BadData the playback command does nothing.
                    SoundDuration = TimeSpan.Zero;
                    AudioFormatInfo = AudioFormatInfo.Invalid;
                    PlayingState = PlayingState.BadData;
                }
            }
            else
            {
                SoundDuration = TimeSpan.Zero;
                AudioFormatInfo = AudioFormatInfo.Invalid;
                PlayingState = PlayingState.NoData;
            }

            // Notification comes after the state and duration are set, so listeners see consistent
            // values.
            await RaisePropertyChanged(nameof(Sound));
        }
    }

    private void StartPlayback(bool startNew)
    {
        _asyncLock.DoLockedOperation(_ => StartPlaybackLocked(startNew), _asyncLockCts.Token);
    }

    private void StartTimer(bool reset)
    {
        if (reset)
        {
            ActivityDuration = TimeSpan.Zero;
        }

        ActivityTimer.Start(PlaybackTimerTickDurationMS, OnActivityTimerTick);
    }

    private void StopTimer()
    {
        ActivityTimer.Stop();
    }

    private void UpdateEffectiveDuration()
    {
        // For example, pausing after 3 s shows 0:03.0s, and ending playback shows the full sound
        // length again.
        EffectiveDuration = PlayingState == PlayingState.Paused || PlayingState == PlayingState.Playing
            ? ActivityDuration
            : SoundDuration;
    }

    private async Task StartPlaybackLocked(bool startNew)
    {
        var playbackDeviceId = _getAudioPlaybackDeviceIdFunc?.Invoke() ?? "";

        // If the audio player has been setup and the playback device has changed,
        // clean up the audio player so it can be recreated with the new playback device.
        if (_audioPlayer is null || !string.Equals(_playbackDeviceId, playbackDeviceId, StringComparison.Ordinal))
        {
            _audioPlayer?.Dispose();
            _audioPlayer = null;
            _playbackDeviceId = playbackDeviceId;
            _audioPlayer = await CoreIoc.Provider.Resolve<IAudioPlayerFactory>().FactoryPlayer(
                CoreIoc.Provider.Resolve<IBritezaMediaFrameworkAudioOutputDeviceCollection>(),
                _playbackDeviceId);
        }

        if (startNew)
        {
            // The player is stopped first so that a new start plays the sound from the beginning.
            // The timer is reset to zero.
            _audioPlayer!.Stop();
            _audioPlayer.PlayAudio(_sound!.Data);
            StartTimer(true);
        }
        else
        {
            // Resuming keeps the ActivityDuration already counted, so the displayed time continues
            // from where it paused.
            _audioPlayer!.Resume();
            StartTimer(false);
        }

        // The state is set only after the player has started, and setting it refreshes
        // EffectiveDuration.
        PlayingState = PlayingState.Playing;
    }

    private Task EndPlaybackLocked()
    {
        _audioPlayer?.Stop();
        PlaybackEnded();
        return Task.CompletedTask;
    }

    private Task PausePlaybackLocked()
    {
        // Stopping the timer freezes ActivityDuration, and the Paused state keeps it shown as
        // EffectiveDuration.
        _audioPlayer?.Pause();
        StopTimer();
        PlayingState = PlayingState.Paused;
        return Task.CompletedTask;
    }
}
