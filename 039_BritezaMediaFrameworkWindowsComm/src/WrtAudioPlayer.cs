/*
 * Plays audio from a file path or a byte array through a Windows Runtime MediaPlayer and routes
 * the output to a requested device. PlayAudio accepts a request only when nothing is loaded or the
 * player reports Stopped, then picks the output device before it sets the source and starts
 * playback. If the requested device is unknown or disconnected, output falls back to the default
 * communications render device. A device listener then switches output back when that device is
 * added, or falls back again when it is removed. _audioDeviceId holds the requested id for these
 * handlers, and clearing Source is what marks the player stopped.
 */
namespace Briteza.MediaFramework.WindowsCommon;

using System;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.Media.Core;
using Windows.Media.Devices;
using Windows.Media.Playback;
using Windows.Devices.Enumeration;

public class WrtAudioPlayer : IAudioPlayer
{
    private readonly IBritezaMediaFrameworkAudioOutputDeviceCollection _audioDevices;
    private IBritezaMediaFrameworkAudioOutputDeviceListener _audioDeviceListener;

    private MediaPlayer _mediaPlayer;
    private bool _listeningToAudioDevices;
    /// <summary>
    /// Last requested device id, kept even while the fallback device is in use, so the listener
    /// handlers know which device to return to.
    /// </summary>
    private string _audioDeviceId;

    public AudioPlayerState State
    {
        get
        {
            // A null Source means stopped whatever the playback session reports; Stop and the
            // MediaEnded handler rely on this.
            if (_mediaPlayer.Source == null)
            {
                return AudioPlayerState.Stopped;
            }
            else
            {
                return MapState(_mediaPlayer.PlaybackSession.PlaybackState);
            }
        }
    }

    public string Identifier { get; set; }

    public float Volume
    {
        // Reports 1 and ignores writes once Dispose has set the player to null.
        get => (float)(_mediaPlayer?.Volume ?? 1D);
        set
        {
            if (_mediaPlayer != null)
            {
                _mediaPlayer.Volume = value;
            }
        }
    }

    public bool Mute
    {
        get => _mediaPlayer?.IsMuted ?? false;
        set
        {
            if (_mediaPlayer != null)
            {
                _mediaPlayer.IsMuted = value;
            }
        }
    }

    private IBritezaMediaFrameworkAudioOutputDeviceListener AudioDeviceListener
    {
        get
        {
            // Created on first use and reused, so subscribe and unsubscribe act on the same
            // listener.
            return _audioDeviceListener ??= _audioDevices?.GetDeviceListener();
        }
    }

    public WrtAudioPlayer(IBritezaMediaFrameworkAudioOutputDeviceCollection audioDevices, string audioDeviceId)
    {
        _audioDevices = audioDevices ?? throw new ArgumentNullException(nameof(audioDevices));
        // The device id is stored in Identifier, and each PlayAudio call passes Identifier, so
        // changing it redirects the next playback.
        Identifier = audioDeviceId;

        _mediaPlayer = new MediaPlayer();
        _mediaPlayer.Volume = 1F;
        // AutoPlay is off, so playback starts only from the explicit Play call after the source is
        // set.
        _mediaPlayer.AutoPlay = false;

        _mediaPlayer.MediaEnded += OnUwpMediaPlayerEnded;
    }

    public bool PlayAudio(string filename)
    {
        // Returns true as soon as loading starts; InternalPlayAudio is async void, so a file that
        // cannot be opened is not reported here.
        if (_mediaPlayer.Source != null && State != AudioPlayerState.Stopped)
        {
            return false;
        }

        InternalPlayAudio(filename, Identifier);
        return true;
    }

    public bool PlayAudio(byte[] data)
    {
        if (_mediaPlayer.Source != null && State != AudioPlayerState.Stopped)
        {
            return false;
        }

        InternalPlayAudio(data, Identifier);
        return true;
    }

    public bool Pause()
    {
        _mediaPlayer.Pause();
        return true;
    }

    public bool Resume()
    {
        // Returns true even when nothing was paused.
        if (State == AudioPlayerState.Paused)
        {
            _mediaPlayer.Play();
        }

        return true;
    }

    public bool Stop()
    {
        if (!Pause())
        {
            return false;
        }
        
        // Clearing Source is what makes State report Stopped and lets the next PlayAudio through.
        _mediaPlayer.Source = null;
        return true;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void OnUwpMediaPlayerEnded(MediaPlayer sender, object args)
    {
        // Clears the source at end of media so State becomes Stopped and a new PlayAudio is
        // accepted.
        _mediaPlayer.Source = null;
    }

    private void Dispose(bool disposing)
    {
        // The null check makes a second Dispose do nothing, since the player is set to null below.
        if (disposing && _mediaPlayer != null)
        {
            // Stops before disposal, and unsubscribes from device events afterwards, so handlers
            // no longer touch the player.
            Stop();

            _mediaPlayer?.Dispose();
            _mediaPlayer = null;

            StopListeningToAudioDevices();

            _audioDeviceListener?.Dispose();
            _audioDeviceListener = null;
        }
    }

    private AudioPlayerState MapState(MediaPlaybackState state)
    {
        // Opening and Buffering count as Playing, so a request made while media is still loading
        // is refused.
        if (state is MediaPlaybackState.Opening or MediaPlaybackState.Buffering or MediaPlaybackState.Playing)
        {
            return AudioPlayerState.Playing;
        }
        else if (state is MediaPlaybackState.Paused)
        {
            return AudioPlayerState.Paused;
        }
        else
        {
            return AudioPlayerState.Stopped;
        }
    }

    private async void InternalPlayAudio(string filename, string playbackDeviceId)
    {
        // The device is chosen before the source is set, so playback starts on the selected
        // output.
        await SetAudioPlaybackDevice(playbackDeviceId);

        StorageFile file;
        try
        {
            file = await StorageFile.GetFileFromPathAsync(filename);
        }
        catch (Exception)
        {
            // The player stays stopped when the file cannot be opened.
            return;
        }

        _mediaPlayer.Source = MediaSource.CreateFromStorageFile(file);
        _mediaPlayer.Play();
    }

    private async void InternalPlayAudio(byte[] data, string playbackDeviceId)
    {
        await SetAudioPlaybackDevice(playbackDeviceId);

        InMemoryRandomAccessStream memStream = new InMemoryRandomAccessStream();
        await memStream.WriteAsync(data.AsBuffer());
        // Writing leaves the stream position at the end, so it is rewound for the player to read
        // from the start.
        memStream.Seek(0);

        _mediaPlayer.Source = MediaSource.CreateFromStream(memStream, "application/octet-stream");
        _mediaPlayer.Play();
    }

    private async Task SetAudioPlaybackDevice(string playbackDeviceId)
    {
        // With no current or requested id, the player keeps whatever device it has.
        if (string.IsNullOrEmpty(_audioDeviceId) && string.IsNullOrEmpty(playbackDeviceId))
        {
            return;
        }

        if (!string.IsNullOrEmpty(playbackDeviceId))
        {
            // A request equal to the current id changes nothing, even if the fallback is playing;
            // e.g. current "A", request "A" skips, request "B" looks up B.
            if (string.IsNullOrEmpty(_audioDeviceId) || !string.Equals(playbackDeviceId, _audioDeviceId, StringComparison.Ordinal))
            {
                var audioOutputDevice = await _audioDevices.TryGetDevice(playbackDeviceId);
                if (audioOutputDevice is { IsConnected: true })
                {
                    await InternalSetAudioPlaybackDevice(audioOutputDevice);
                }
                else
                {
                    // The requested device is missing or disconnected, so use the default output
                    // and wait for it to be added.
                    await SetFallbackAudioPlaybackDevice(playbackDeviceId);
                }
            }
        }
        else
        {
            // The request is empty but an earlier id was set, so the fallback clears that id and
            // stops listening.
            await SetFallbackAudioPlaybackDevice(playbackDeviceId);
        }
    }

    private async Task SetFallbackAudioPlaybackDevice(string requestedPlaybackDeviceId)
    {
        // Records the requested id, not the default device's id, so the Added handler can switch
        // back when it appears.
        _audioDeviceId = requestedPlaybackDeviceId;

        DeviceInformation device = null;

        var defaultRender = MediaDevice.GetDefaultAudioRenderId(AudioDeviceRole.Communications);
        device = await DeviceInformation.CreateFromIdAsync(defaultRender);

        if (device != null 
            && device.IsEnabled)
        {
            // The player's device is left unchanged if the default device cannot be used.
            _mediaPlayer.AudioDevice = device;
        }

        if (!string.IsNullOrEmpty(_audioDeviceId))
        {
            StartListeningToAudioDevices();
        }
        else
        {
            StopListeningToAudioDevices();
        }
    }

    private async Task InternalSetAudioPlaybackDevice(IBritezaMediaFrameworkAudioOutputDevice playbackDevice)
    {
        _audioDeviceId = playbackDevice.Identifier;

        var player = _mediaPlayer;
        // The player is captured before the await and assigned once the lookup completes.
        player.AudioDevice = await DeviceInformation.CreateFromIdAsync(playbackDevice.Identifier);
        player = null;

        StartListeningToAudioDevices();
    }

    private void StartListeningToAudioDevices()
    {
        if (!_listeningToAudioDevices)
        {
            AudioDeviceListener.Removed += AudioDeviceListenerOnDeviceRemoved;
            AudioDeviceListener.Added += AudioDeviceListenerOnDeviceAdded;
            AudioDeviceListener.StartListening();
            _listeningToAudioDevices = true;
        }
    }

    private void StopListeningToAudioDevices()
    {
        if (_listeningToAudioDevices)
        {
            AudioDeviceListener.Removed -= AudioDeviceListenerOnDeviceRemoved;
            AudioDeviceListener.Added -= AudioDeviceListenerOnDeviceAdded;
            AudioDeviceListener.StopListening();
            _listeningToAudioDevices = false;
        }
    }

    private async void AudioDeviceListenerOnDeviceRemoved(object sender, IBritezaMediaFrameworkAudioOutputDevice audioOutputDevice)
    {
        // Falls back only when the removed device is the requested one and the player is currently
        // using it.
        if (!string.IsNullOrEmpty(_audioDeviceId) 
            && audioOutputDevice.Identifier.Equals(_audioDeviceId, StringComparison.Ordinal)
            && _mediaPlayer.AudioDevice != null 
            && _mediaPlayer.AudioDevice.Id.Equals(_audioDeviceId, StringComparison.Ordinal))
        {
            await SetFallbackAudioPlaybackDevice(_audioDeviceId);
        }
    }

    private async void AudioDeviceListenerOnDeviceAdded(object sender, IBritezaMediaFrameworkAudioOutputDevice audioOutputDevice)
    {
        if (!string.IsNullOrEmpty(_audioDeviceId) 
            && audioOutputDevice.Identifier.Equals(_audioDeviceId, StringComparison.Ordinal))
        {
            // Switches only if the player is not already on the requested device.
            if (_mediaPlayer.AudioDevice == null || !_mediaPlayer.AudioDevice.Id.Equals(_audioDeviceId, StringComparison.Ordinal))
            {
                await InternalSetAudioPlaybackDevice(audioOutputDevice);
            }
        }
    }
}
