/*
 * Wraps a WinUiAudioMixer and forwards every IAudioMixer member to it, but builds that mixer with
 * its own streamer and player factories. Those factories wrap each output that the inner factories
 * create. Just before audio starts, each wrapper calls back into the owning mixer, so that the
 * audio feedback device can copy the mute state and volume of the speech output device. After
 * Dispose, the wrappers return neutral values instead of touching the released output.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Snap.Core.Ioc;
using Snap.Core.Services;
using Briteza.MediaFramework;
using Briteza.MediaFramework.WindowsCommon;

namespace Snap.Windows.WinUI.Common.ServiceImpl
{
    public class SnapWinUiAudioMixer : IAudioMixer
    {
        private readonly WinUiAudioMixer _impl;
        private readonly object _syncLock;

        public SnapWinUiAudioMixer()
        {
            _syncLock = new object();
            // Passing this to the factories lets every wrapped output reach
            // MaybeUpdateAudioFeedbackDeviceVolume on this instance.
            _impl = new WinUiAudioMixer(
                new SnapWinUiAudioStreamerFactory(this),
                new SnapWinUiAudioPlayerFactory(this));
        }

        /// <summary>
        /// Both properties resolve from CoreIoc on each access, so every sync reads the current
        /// user's settings at that moment rather than values captured at construction.
        /// </summary>
        private static IUser CurrentUser => CoreIoc.Provider.Resolve<IUserService>().CurrentUser;
        private static IVolumeService VolumeService => CoreIoc.Provider.Resolve<IVolumeService>();

        public float Volume
        {
            get => _impl.Volume;
            set => _impl.Volume = value;
        }

        public bool Mute
        {
            get => _impl.Mute;
            set => _impl.Mute = value;
        }

        public int Count => _impl.Count;
        public void Halt() => _impl.Halt();
        public void Reset() => _impl.Reset();
        public bool TryGet<T>(string identifier, out T instance) where T : class, IAudioOutput => _impl.TryGet(identifier, out instance);
        public Task<IAudioStreamer> FactoryStreamer(IBritezaMediaFrameworkAudioOutputDeviceCollection audioDeviceCollection, string audioDeviceId, IAudioFormat audioFormat) => _impl.FactoryStreamer(audioDeviceCollection, audioDeviceId, audioFormat);
        public Task<IAudioPlayer> FactoryPlayer(IBritezaMediaFrameworkAudioOutputDeviceCollection audioDeviceCollection, string audioDeviceId) => _impl.FactoryPlayer(audioDeviceCollection, audioDeviceId);
        public IEnumerator<IAudioOutput> GetEnumerator() => _impl.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _impl.GetEnumerator();
        public void Dispose() => _impl.Dispose();

        /// <summary>
        /// Copies mute, then volume, from the speech output device to the audio feedback device.
        /// This happens only when the two are different devices and the output about to play is on
        /// the feedback device. For example, with speech on A and feedback on B, an output on B
        /// makes B take A's mute and volume, while an output on A changes nothing; if both settings
        /// name A, nothing changes either. Comparisons are ordinal, so IDs that differ only in case
        /// count as different.
        /// </summary>
        private void MaybeUpdateAudioFeedbackDeviceVolume(string playbackDeviceIdentifier)
        {
            // The lock keeps syncs from outputs starting on different threads from interleaving
            // their get and set calls.
            lock (_syncLock)
            {
                var primaryDevice = CurrentUser.Settings.SpeechOutputDeviceId;
                var audioFeedbackDevice = CurrentUser.Settings.GetAudioFeedbackDeviceId();
                if (string.Equals(primaryDevice, audioFeedbackDevice, StringComparison.Ordinal) == false
                    && playbackDeviceIdentifier.Equals(audioFeedbackDevice, StringComparison.Ordinal))
                {
                    VolumeService.SetDeviceMute(audioFeedbackDevice, VolumeService.GetDeviceMute(primaryDevice));
                    VolumeService.SetDeviceVolume(audioFeedbackDevice, VolumeService.GetDeviceVolume(primaryDevice));
                }
            }
        }

        /// <summary>
        /// Delegates creation to a WrtAudioStreamFactory and wraps only a non-null result; a null
        /// result is returned as is, so callers still see the failure.
        /// </summary>
        private class SnapWinUiAudioStreamerFactory : IAudioStreamerFactory
        {
            private readonly IAudioStreamerFactory _impl;
            private readonly SnapWinUiAudioMixer _owner;

            public SnapWinUiAudioStreamerFactory(SnapWinUiAudioMixer owner)
            {
                _owner = owner;
                _impl = new WrtAudioStreamFactory();
            }

            public async Task<IAudioStreamer> FactoryStreamer(IBritezaMediaFrameworkAudioOutputDeviceCollection audioDeviceCollection, string audioDeviceId, IAudioFormat audioFormat)
            {
                IAudioStreamer retValue = await _impl.FactoryStreamer(audioDeviceCollection, audioDeviceId, audioFormat);
                if (retValue != null)
                {
                    retValue = new SnapWinUiAudioStreamer(_owner, retValue);
                }
                return retValue;
            }
        }

        /// <summary>
        /// Same pattern as the streamer factory, over a WrtAudioPlayerFactory.
        /// </summary>
        private class SnapWinUiAudioPlayerFactory : IAudioPlayerFactory
        {
            private readonly IAudioPlayerFactory _impl;
            private readonly SnapWinUiAudioMixer _owner;

            public SnapWinUiAudioPlayerFactory(SnapWinUiAudioMixer owner)
            {
                _owner = owner;
                _impl = new WrtAudioPlayerFactory();
            }

            public async Task<IAudioPlayer> FactoryPlayer(IBritezaMediaFrameworkAudioOutputDeviceCollection audioDeviceCollection, string audioDeviceId)
            {
                IAudioPlayer retValue = await _impl.FactoryPlayer(audioDeviceCollection, audioDeviceId);
                if (retValue != null)
                {
                    retValue = new SnapWinUiAudioPlayer(_owner, retValue);
                }
                return retValue;
            }
        }

        /// <summary>
        /// Forwards to the wrapped streamer until Dispose clears it. Afterwards, reads return
        /// volume 1.0, not muted and an empty identifier, and writes and calls do nothing.
        /// </summary>
        private class SnapWinUiAudioStreamer : IAudioStreamer
        {
            private readonly SnapWinUiAudioMixer _owner;
            private IAudioStreamer _impl;

            public SnapWinUiAudioStreamer(SnapWinUiAudioMixer owner, IAudioStreamer impl)
            {
                _owner = owner;
                _impl = impl;
            }

            public void Dispose()
            {
                _impl?.Dispose();
                _impl = null;
            }

            public float Volume { get => _impl?.Volume ?? 1.0f; set { if (_impl != null) { _impl.Volume = value; } } }
            public bool Mute { get => _impl?.Mute ?? false; set { if (_impl != null) { _impl.Mute = value; } } }
            public string Identifier { get => _impl?.Identifier ?? ""; set { if (_impl != null) { _impl.Identifier = value; } } }

            public void Stream(IAudioStreamDelegate ddelegate)
            {
                // The device sync runs before streaming starts, so the feedback device already has
                // the speech device's level when audio begins.
                _owner.MaybeUpdateAudioFeedbackDeviceVolume(Identifier);
                _impl?.Stream(ddelegate);
            }

            public void AddTimelineMarker(TimeSpan mark, Action<object> callback, object tag)
            {
                _impl?.AddTimelineMarker(mark, callback, tag);
            }
        }

        /// <summary>
        /// Works like the streamer wrapper, with State reporting Halted and every playback call
        /// returning false once disposed.
        /// </summary>
        private class SnapWinUiAudioPlayer : IAudioPlayer
        {
            private readonly SnapWinUiAudioMixer _owner;
            private IAudioPlayer _impl;

            public SnapWinUiAudioPlayer(SnapWinUiAudioMixer owner, IAudioPlayer impl)
            {
                _owner = owner;
                _impl = impl;
            }

            public void Dispose()
            {
                _impl?.Dispose();
                _impl = null;
            }

            public float Volume { get => _impl?.Volume ?? 1.0f; set { if (_impl != null) { _impl.Volume = value; } } }
            public bool Mute { get => _impl?.Mute ?? false; set { if (_impl != null) { _impl.Mute = value; } } }
            public string Identifier { get => _impl?.Identifier ?? ""; set { if (_impl != null) { _impl.Identifier = value; } } }
            public AudioPlayerState State => _impl?.State ?? AudioPlayerState.Halted;
            /// <summary>
            /// Only the two PlayAudio overloads sync the feedback device; Pause, Resume and Stop
            /// pass straight through.
            /// </summary>
            public bool PlayAudio(string filename) { _owner.MaybeUpdateAudioFeedbackDeviceVolume(Identifier); return _impl?.PlayAudio(filename) ?? false; }
            public bool PlayAudio(byte[] data) { _owner.MaybeUpdateAudioFeedbackDeviceVolume(Identifier); return _impl?.PlayAudio(data) ?? false; }
            public bool Pause() => _impl?.Pause() ?? false;
            public bool Resume() => _impl?.Resume() ?? false;
            public bool Stop() => _impl?.Stop() ?? false;
        }
    }
}
