/*
 * Creates SAS audio players that play files, byte data or delegate-driven streams on a named
 * playback device. Each player runs every public operation through its own one-slot SemaphoreSlim
 * via DoLockedOperation, so play, stream and stop steps never overlap within one player. It lazily
 * creates an IAudioPlayer and recreates it whenever the requested device id changes. Disposal
 * cancels the token that every locked call receives.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Snap.Core.Utilities;
using Briteza.MediaFramework;
using Briteza.Sas;

namespace Snap.Core.Tts
{
    public class SnapSasAudioPlayerFactory : ISasAudioPlayerFactory
    {
        private readonly IBritezaMediaFrameworkAudioOutputDeviceCollection _audioOutputDeviceCollection;
        private readonly IAudioPlayerFactory _audioPlayerFactory;

        public SnapSasAudioPlayerFactory(
            IAudioPlayerFactory audioPlayerFactory,
            IBritezaMediaFrameworkAudioOutputDeviceCollection audioOutputDeviceCollection)
        {
            _audioPlayerFactory = audioPlayerFactory;
            _audioOutputDeviceCollection = audioOutputDeviceCollection;
        }

        /// <inheritdoc />
        public ISasAudioPlayer FactoryAudioPlayer()
        {
            // Each call returns an independent player with its own lock, token and IAudioPlayer.
            // Only the factory and device collection are shared.
            return new AppSasAudioPlayer(_audioPlayerFactory, _audioOutputDeviceCollection);
        }

        private sealed class AppSasAudioPlayer : ISasAudioPlayer
        {
            /// <summary>
            /// Initial and maximum count of one, so at most one locked operation holds the
            /// semaphore at a time.
            /// </summary>
            private readonly SemaphoreSlim _asyncLock;

            /// <summary>
            /// Cancelled in Dispose. Every DoLockedOperation call is given this token.
            /// </summary>
            private readonly CancellationTokenSource _asyncLockCts;
            private readonly IBritezaMediaFrameworkAudioOutputDeviceCollection _audioOutputDeviceCollection;
            private readonly IAudioPlayerFactory _audioPlayerFactory;

            private IAudioPlayer _audioPlayer;
            private string _playbackDeviceId;
            private ISasAudioStreamerDelegate _streamerDelegate;

            public AppSasAudioPlayer(
                IAudioPlayerFactory audioPlayerFactory,
                IBritezaMediaFrameworkAudioOutputDeviceCollection audioOutputDeviceCollection)
            {
                _audioPlayerFactory = audioPlayerFactory;
                _audioOutputDeviceCollection = audioOutputDeviceCollection;
                _asyncLock = new SemaphoreSlim(1, 1);
                _asyncLockCts = new CancellationTokenSource();
            }

            /// <inheritdoc />
            public bool IsPlaying
            {
                get
                {
                    // True if either source is active. For example, a stopped IAudioPlayer
                    // alongside a delegate whose IsStreaming is true still yields true.
                    var isPlaying = false;
                    if (_audioPlayer != null)
                    {
                        isPlaying |= IsPlayingState(_audioPlayer.State);
                    }

                    if (_streamerDelegate != null)
                    {
                        isPlaying |= _streamerDelegate.IsStreaming;
                    }

                    return isPlaying;
                }
            }

            /// <inheritdoc />
            public float Volume { get; set; }

            /// <inheritdoc />
            public void Dispose()
            {
                Dispose(true);
            }

            /// <inheritdoc />
            public void PlayAudioFile(string playbackDeviceId, string audioFile)
            {
                _asyncLock.DoLockedOperation(
                    _ => PlayAudioFileLocked(playbackDeviceId, audioFile),
                    _asyncLockCts.Token);
            }

            /// <inheritdoc />
            public void PlayAudioData(string playbackDeviceId, byte[] audioData)
            {
                _asyncLock.DoLockedOperation(
                    _ => PlayAudioDataLocked(playbackDeviceId, audioData),
                    _asyncLockCts.Token);
            }

            /// <inheritdoc />
            public void StreamAudio(string playbackDeviceId, ISasAudioStreamerDelegate ddelegate)
            {
                _asyncLock.DoLockedOperation(
                    _ => StreamAudioLocked(playbackDeviceId, ddelegate),
                    _asyncLockCts.Token);
            }

            /// <inheritdoc />
            public void Stop()
            {
                _asyncLock.DoLockedOperation(
                    _ => StopLocked(),
                    _asyncLockCts.Token);
            }

            private async Task PlayAudioFileLocked(string playbackDeviceId, string audioFile)
            {
                // The player is reused while the device id matches ordinally. Playing on "A" twice
                // reuses it, and a later call for "B" disposes it and creates a new one. The field
                // is nulled before the await, so if creation fails the next call retries because
                // the null check holds.
                if (_audioPlayer is null || !string.Equals(_playbackDeviceId, playbackDeviceId, StringComparison.Ordinal))
                {
                    _audioPlayer?.Dispose();
                    _audioPlayer = null;

                    _playbackDeviceId = playbackDeviceId;
                    _audioPlayer = await _audioPlayerFactory.FactoryPlayer(_audioOutputDeviceCollection, _playbackDeviceId);
                }

                _audioPlayer.Volume = Volume;

                _audioPlayer.PlayAudio(audioFile);
            }

            /// <summary>
            /// Same reuse-or-recreate rule as the file path, applied to in-memory audio data.
            /// </summary>
            private async Task PlayAudioDataLocked(string playbackDeviceId, byte[] audioData)
            {
                if (_audioPlayer is null || !string.Equals(_playbackDeviceId, playbackDeviceId, StringComparison.Ordinal))
                {
                    _audioPlayer?.Dispose();
                    _audioPlayer = null;

                    _playbackDeviceId = playbackDeviceId;
                    _audioPlayer = await _audioPlayerFactory.FactoryPlayer(_audioOutputDeviceCollection, _playbackDeviceId);
                }

                _audioPlayer.Volume = Volume;

                _audioPlayer.PlayAudio(audioData);
            }

            /// <summary>
            /// Streaming bypasses _audioPlayer entirely. The delegate is remembered so that
            /// IsPlaying, Stop and Dispose can reach it, and the previous reference is overwritten.
            /// </summary>
            private Task StreamAudioLocked(string playbackDeviceId, ISasAudioStreamerDelegate ddelegate)
            {
                _streamerDelegate = ddelegate;
                _streamerDelegate.StartStreaming(playbackDeviceId, Volume);

                return Task.CompletedTask;
            }

            private Task StopLocked()
            {
                // Stop passes false to StopStreaming, whereas Dispose passes true. Both objects
                // are kept, so later play or stream calls can reuse them.
                _streamerDelegate?.StopStreaming(false);
                _audioPlayer?.Stop();

                return Task.CompletedTask;
            }

            /// <summary>
            /// Runs outside the semaphore. It cancels the shared token first, then releases the
            /// player and the streaming delegate and clears both fields.
            /// </summary>
            private void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // Cancel async update operations
                    _asyncLockCts.Cancel();

                    _audioPlayer?.Dispose();
                    _audioPlayer = null;

                    _streamerDelegate?.StopStreaming(true);
                    _streamerDelegate = null;
                }
            }

            /// <summary>
            /// Only Playing counts as playing; every other state returns false.
            /// </summary>
            private static bool IsPlayingState(AudioPlayerState state)
            {
                switch (state)
                {
                    case AudioPlayerState.Playing:
                        return true;

                    default:
                        return false;
                }
            }
        }
    }
}
