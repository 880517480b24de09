/*
 * Plays audio pulled from a stream delegate, with one MediaPlayer kept for the object's lifetime.
 * Stream completes any earlier delegate and builds a new MediaStreamSource from the audio format.
 * InternalStream then picks the output device and only then attaches the source and starts
 * playback. Samples are pulled on the thread pool as the source asks for them. Timeline markers
 * fire from position changes and from the end of media. The current delegate is shared across
 * threads in _dataProvider, and CompleteStream clears it atomically.
 */
namespace Briteza.MediaFramework.WindowsCommon;

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Windows.Media.Core;
using Windows.Media.MediaProperties;
using Windows.Media.Playback;

/// <summary>
/// Plays the audio a stream delegate hands out, through a MediaPlayer fed by a MediaStreamSource,
/// and calls each timeline marker once playback has reached its time.
/// </summary>
public class WrtAudioStreamer : IAudioStreamer
{
    private readonly IBritezaMediaFrameworkAudioOutputDeviceCollection _audioDevices;
    private readonly IAudioFormat _audioFormat;
    /// <summary>
    /// Read and written by AddTimelineMarker and by the playback-session event threads, so every
    /// access locks on the list itself.
    /// </summary>
    private readonly List<(TimeSpan Mark, Action<object> Callback, object Tag)> _markers = new();

    private MediaPlayer _mediaPlayer;
    private IAudioStreamDelegate _dataProvider;
    /// <summary>
    /// Presentation time of the next sample. Stream resets it to zero, and NextSample advances it
    /// by each sample's duration.
    /// </summary>
    private TimeSpan _timestamp;

    public string Identifier { get; set; }

    public float Volume
    {
        // Reads 1 after Dispose has nulled the player, and the setter does nothing then; Mute
        // below behaves the same way.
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

    public WrtAudioStreamer(IBritezaMediaFrameworkAudioOutputDeviceCollection audioDevices, string audioDeviceId, IAudioFormat audioFormat)
    {
        _audioDevices = audioDevices ?? throw new ArgumentNullException(nameof(audioDevices));
        _audioFormat = audioFormat ?? throw new ArgumentNullException(nameof(audioFormat));
        Identifier = audioDeviceId;

        _mediaPlayer = new MediaPlayer();
        _mediaPlayer.Volume = 1F;
        // With AutoPlay off, nothing plays until the explicit Play in InternalStream, which runs
        // after the output device is chosen.
        _mediaPlayer.AutoPlay = false;

        // These handlers are attached once here and detached in Dispose before the player is
        // released.
        _mediaPlayer.PlaybackSession.PositionChanged += OnPositionChanged;
        _mediaPlayer.MediaEnded += OnMediaEnded;
    }

    /// <summary>
    /// Returns at once; playback starts once the output device is set. A delegate still being
    /// played is completed first.
    /// </summary>
    public void Stream(IAudioStreamDelegate ddelegate)
    {
        CompleteStream();

        _timestamp = TimeSpan.Zero;
        _dataProvider = ddelegate;

        var source = new MediaStreamSource(new AudioStreamDescriptor(ToEncodingProperties(_audioFormat)));
        source.CanSeek = false;
        source.SampleRequested += OnSampleRequested;

        InternalStream(source);
    }

    public void AddTimelineMarker(TimeSpan mark, Action<object> callback, object tag)
    {
        lock (_markers)
        {
            _markers.Add((mark, callback, tag));
        }
    }

    public void Dispose()
    {
        if (_mediaPlayer == null)
        {
            return;
        }

        _mediaPlayer.PlaybackSession.PositionChanged -= OnPositionChanged;
        _mediaPlayer.MediaEnded -= OnMediaEnded;
        _mediaPlayer.Source = null;
        _mediaPlayer.Dispose();
        _mediaPlayer = null;

        CompleteStream();
    }

    private async void InternalStream(MediaStreamSource source)
    {
        if (!string.IsNullOrEmpty(Identifier))
        {
            // A device that is missing or disconnected leaves the player on its default output.
            var audioOutputDevice = await _audioDevices.TryGetDevice(Identifier);
            if (audioOutputDevice is { IsConnected: true } && _mediaPlayer != null)
            {
                _mediaPlayer.AudioDevice = await DeviceInformation.CreateFromIdAsync(audioOutputDevice.Identifier);
            }
        }

        // Dispose may have run during the awaits above, so the player is checked again before it
        // is used.
        if (_mediaPlayer == null)
        {
            return;
        }

        _mediaPlayer.Source = MediaSource.CreateFromMediaStreamSource(source);
        _mediaPlayer.Play();
    }

    /// <summary>
    /// Answered off the media thread: Data with null data means nothing is ready yet, so the
    /// delegate is asked again shortly. Finished or Aborted ends the stream with a null sample,
    /// and Aborted also stops what is still buffered.
    /// </summary>
    private void OnSampleRequested(MediaStreamSource sender, MediaStreamSourceSampleRequestedEventArgs args)
    {
        var request = args.Request;
        // The deferral keeps the request open while the sample is built asynchronously. Completing
        // it in finally releases the request even if NextSample throws.
        var deferral = request.GetDeferral();

        Task.Run(async () =>
        {
            try
            {
                request.Sample = await NextSample();
            }
            finally
            {
                deferral.Complete();
            }
        });
    }

    private async Task<MediaStreamSample> NextSample()
    {
        while (true)
        {
            // The provider is read once into a local, so a concurrent CompleteStream nulling the
            // field can't break the calls below.
            var provider = _dataProvider;
            if (provider == null)
            {
                // A completed or disposed stream answers with a null sample, which ends the media.
                return null;
            }

            var status = provider.TryGetData(out var data);
            if (status == AudioStreamStatus.Data)
            {
                if (data == null || data.Length == 0)
                {
                    // Waiting 10 ms between attempts turns this into a polling loop until data,
                    // Finished or Aborted arrives.
                    await Task.Delay(10);
                    continue;
                }

                var sample = MediaStreamSample.CreateFromBuffer(data.AsBuffer(), _timestamp);
                // For example, 44100 Hz, 2 channels and 16 bits give 176400 bytes per second. A
                // 17640-byte buffer then lasts 0.1 s, and the next timestamp moves 100 ms later.
                sample.Duration = DurationOf(data.Length);
                _timestamp += sample.Duration;
                return sample;
            }

            if (status == AudioStreamStatus.Aborted)
            {
                _mediaPlayer?.Pause();
                CompleteStream();
            }

            return null;
        }
    }

    private TimeSpan DurationOf(int byteCount)
    {
        var bytesPerSecond = (double)_audioFormat.SampleRate * _audioFormat.Channels * _audioFormat.BitsPerSample / 8;
        // A zero rate, channel count or bit depth yields a zero duration instead of a division by
        // zero.
        return bytesPerSecond > 0 ? TimeSpan.FromSeconds(byteCount / bytesPerSecond) : TimeSpan.Zero;
    }

    private void OnPositionChanged(MediaPlaybackSession sender, object args)
    {
        FireMarkers(sender.Position);
    }

    /// <summary>
    /// Markers not reached by the end of playback are called now, so none is lost.
    /// </summary>
    private void OnMediaEnded(MediaPlayer sender, object args)
    {
        FireMarkers(TimeSpan.MaxValue);
        CompleteStream();
    }

    private void FireMarkers(TimeSpan position)
    {
        List<(TimeSpan Mark, Action<object> Callback, object Tag)> reached;
        lock (_markers)
        {
            // Reached markers are taken out under the lock, and their callbacks run after it is
            // released. Each marker is removed before it is called, so it fires once.
            reached = _markers.FindAll(marker => marker.Mark <= position);
            _markers.RemoveAll(marker => marker.Mark <= position);
        }

        foreach (var marker in reached)
        {
            marker.Callback?.Invoke(marker.Tag);
        }
    }

    /// <summary>
    /// Tells the current delegate, once, that its stream is done.
    /// </summary>
    private void CompleteStream()
    {
        // Several paths can race here: Stream, Dispose, an Aborted status and the end of media.
        // Only the caller that swaps out the non-null provider calls StreamComplete.
        var provider = Interlocked.Exchange(ref _dataProvider, null);
        provider?.StreamComplete();
    }

    private static AudioEncodingProperties ToEncodingProperties(IAudioFormat audioFormat)
    {
        // The PCM properties take the format's rate, channels and bit depth. For the float
        // encodings the subtype is switched to Float so the buffers are read as floating point.
        var properties = AudioEncodingProperties.CreatePcm((uint)audioFormat.SampleRate, (uint)audioFormat.Channels, (uint)audioFormat.BitsPerSample);
        if (audioFormat.AudioEncoding is AudioEncoding.PcmFloat32 or AudioEncoding.PcmFloat64)
        {
            properties.Subtype = MediaEncodingSubtypes.Float;
        }

        return properties;
    }
}
