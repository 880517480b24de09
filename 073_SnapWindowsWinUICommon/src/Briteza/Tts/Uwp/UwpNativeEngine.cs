/*
 * Wraps the Windows speech synthesizer as a text-to-speech engine. The engine lists installed
 * platform voices as TtsVoiceInfo records and builds a UwpNativeVoice for one of them. Each voice
 * synthesizes the whole text to an audio stream and plays it through its own MediaPlayer. It turns
 * the player's open, word-cue, end and failure events into ReadTextEvent calls on the single
 * active SpeechCallback. When a caller names a playback device, the voice resolves it through
 * WrtAudioOutputDeviceCollection, falls back to the default communications device when that device
 * is absent, and watches arrivals and removals through WrtAudioOutputDeviceListener to move
 * playback back; device changes made while the player is opening or buffering are parked and
 * applied on a later playback state change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Media.Core;
using Windows.Media.Devices;
using Windows.Media.Playback;
using Windows.Media.SpeechSynthesis;
using Windows.Storage.Streams;

namespace Briteza.Tts.Uwp;

/// <summary>
/// Engine entry point: the voice list is read straight from SpeechSynthesizer.AllVoices, voice
/// install and uninstall are not offered, and voices are created through the nested
/// UwpNativeVoice.Factory.
/// </summary>
public class UwpNativeEngine : INativeEngine, ITtsEngine
{
    /// <summary>
    /// Version string stamped on every voice record built by FactoryVoiceInfo.
    /// </summary>
    public static string MSVersion => "11.0";

    /// <summary>
    /// Snapshot of one audio render endpoint, refreshed from its DeviceInformation on construction
    /// and on each watcher update.
    /// </summary>
    private class WrtAudioOutputDevice
    {
        private readonly WrtAudioOutputDeviceCollection _owner;
        private readonly DeviceInformation _deviceInfo;
        /// <summary>
        /// Enabled state copied from the device info at the last refresh; IsConnected also rechecks
        /// the live IsEnabled value.
        /// </summary>
        private bool _isConnected;

        internal WrtAudioOutputDevice(
            WrtAudioOutputDeviceCollection owner, 
            DeviceInformation deviceInfo)
        {
            _owner = owner;
            _deviceInfo = deviceInfo;
            Update();
        }

        public string DisplayName { get; private set; }

        public string Identifier { get; private set; }

        public bool IsConnected
        {
            // Both the copied flag and the current DeviceInformation must report enabled for the
            // device to count as connected.
            get { return _isConnected && _deviceInfo.IsEnabled; }
            private set { _isConnected = value; }
        }

        /// <summary>
        /// Applies the watcher update to the wrapped DeviceInformation first, so the refresh below
        /// reads the updated name, id and enabled state.
        /// </summary>
        public void Update(DeviceInformationUpdate deviceInfoUpdate)
        {
            _deviceInfo.Update(deviceInfoUpdate);
            Update();
        }

        private void Update()
        {
            DisplayName = _deviceInfo.Name;
            Identifier = _deviceInfo.Id;
            IsConnected = _deviceInfo.IsEnabled;
        }
    }

    /// <summary>
    /// Tracks audio render endpoints through a DeviceWatcher and re-raises arrivals and removals as
    /// WrtAudioOutputDevice events; nothing is raised until StartListening has been called.
    /// </summary>
    private class WrtAudioOutputDeviceListener
    {
        private readonly WrtAudioOutputDeviceCollection _owner;
        private DeviceWatcher _deviceWatcher;
        /// <summary>
        /// Null while not listening; each watcher handler returns early in that state, so watcher
        /// events arriving after StopListening are dropped.
        /// </summary>
        private List<WrtAudioOutputDevice> _audioDevices;

        public event EventHandler<WrtAudioOutputDevice> Added;

        public event EventHandler<WrtAudioOutputDevice> Removed;

        public WrtAudioOutputDeviceListener(WrtAudioOutputDeviceCollection owner)
        {
            _owner = owner;
            // The audio render selector limits the watcher to output endpoints; the watcher is
            // created here but only started by StartListening.
            _deviceWatcher = DeviceInformation.CreateWatcher(MediaDevice.GetAudioRenderSelector());
            _deviceWatcher.Added += OnDeviceAdded;
            _deviceWatcher.Updated += OnDeviceUpdated;
            _deviceWatcher.Removed += OnDeviceRemoved;
        }

        /// <summary>
        /// Wraps each reported endpoint and keeps it in the list so later updates and removals can
        /// be matched to it by identifier.
        /// </summary>
        private void OnDeviceAdded(DeviceWatcher sender, DeviceInformation deviceInfo)
        {
            if (_audioDevices == null)
            {
                return;
            }

            WrtAudioOutputDevice audioDevice = new WrtAudioOutputDevice(_owner, deviceInfo);
            _audioDevices.Add(audioDevice);

            Added?.Invoke(this, audioDevice);
        }

        /// <summary>
        /// Stops the watcher before unhooking its handlers and dropping it; a second call does
        /// nothing because the watcher reference is already null.
        /// </summary>
        public void Dispose()
        {
            if (_deviceWatcher != null)
            {
                StopListening();

                _deviceWatcher.Added -= OnDeviceAdded;
                _deviceWatcher.Updated -= OnDeviceUpdated;
                _deviceWatcher.Removed -= OnDeviceRemoved;
                _deviceWatcher = null;
            }
        }

        /// <summary>
        /// A fresh list is created on each start, so devices become known again only as the watcher
        /// reports them; calling this while already listening does nothing.
        /// </summary>
        public void StartListening()
        {
            if (_audioDevices == null)
            {
                _audioDevices = new List<WrtAudioOutputDevice>();
                _deviceWatcher?.Start();
            }
        }

        /// <summary>
        /// The list is cleared before the watcher is stopped, so any handler that still runs sees
        /// the not-listening state and returns.
        /// </summary>
        public void StopListening()
        {
            if (_audioDevices != null)
            {
                _audioDevices = null;
                _deviceWatcher?.Stop();
            }
        }

        /// <summary>
        /// Matching uses ordinal comparison of device ids; a removal for an id never seen through
        /// Added is ignored and raises no event.
        /// </summary>
        private void OnDeviceRemoved(DeviceWatcher sender, DeviceInformationUpdate deviceUpdateInfo)
        {
            if (_audioDevices == null)
            {
                return;
            }

            WrtAudioOutputDevice audioOutputDevice =
                _audioDevices.FirstOrDefault(
                    audioDevice => audioDevice.Identifier.Equals(deviceUpdateInfo.Id, StringComparison.Ordinal));

            if (audioOutputDevice != null)
            {
                _audioDevices.Remove(audioOutputDevice);

                Removed?.Invoke(this, audioOutputDevice);
            }
        }

        /// <summary>
        /// Updates only refresh the stored device; they raise no event to the voice.
        /// </summary>
        private void OnDeviceUpdated(DeviceWatcher sender, DeviceInformationUpdate deviceUpdateInfo)
        {
            if (_audioDevices == null)
            {
                return;
            }

            WrtAudioOutputDevice audioOutputDevice =
                _audioDevices.FirstOrDefault(
                    audioDevice => audioDevice.Identifier.Equals(deviceUpdateInfo.Id, StringComparison.Ordinal));

            if (audioOutputDevice != null)
            {
                audioOutputDevice.Update(deviceUpdateInfo);
            }
        }
    }

    /// <summary>
    /// Looks up single audio endpoints by id and hands out new device listeners; it keeps no state
    /// of its own.
    /// </summary>
    private class WrtAudioOutputDeviceCollection
    {
        /// <summary>
        /// Returns null for a null or empty id, for an id with no device, or when the lookup
        /// throws, so callers only have to test for null.
        /// </summary>
        public async Task<WrtAudioOutputDevice> TryGetDeviceAsync(string identifier)
        {
            if (string.IsNullOrEmpty(identifier))
            {
                return null;
            }

            try
            {
                DeviceInformation deviceInfo = await DeviceInformation.CreateFromIdAsync(identifier);
                if (deviceInfo == null)
                {
                    return null;
                }

                return new WrtAudioOutputDevice(this, deviceInfo);
            }
            catch (Exception)
            {
                //
                // this may result in debug spew in case the device isn't found because of missing 
                // asserts, but that's what the documentation suggests
                //

                return null;
            }
        }

        public WrtAudioOutputDeviceListener GetDeviceListener()
        {
            return new WrtAudioOutputDeviceListener(this);
        }
    }

    /// <summary>
    /// The Uid here must match the EngineUid written by FactoryVoiceInfo and checked by
    /// UwpNativeVoice.Factory, or voices listed by this engine cannot be created.
    /// </summary>
    public TtsEngineInfo Info { get; }
    
    public UwpNativeEngine()
    {
        Info = new TtsEngineInfo
        {
            DisplayName = @"Windows",
            Manufacturer = @"Microsoft",
            Name = @"UWP TTS",
            Version = @"11.0",
            Uid = "A9DDB280-A04A-11E5-8994-FEFF819CDC9F"
        };
    }

    /// <summary>
    /// Runs synchronously and returns an already completed task. Cancellation ends the loop and
    /// returns the voices gathered so far, and an exception partway through likewise keeps the
    /// voices already added.
    /// </summary>
    public Task<IReadOnlyList<TtsVoiceInfo>> GetVoicesAsync(CancellationToken cancellationToken)
    {
        List<TtsVoiceInfo> voices = new();

        try
        {
            foreach (VoiceInformation platformInfo in SpeechSynthesizer.AllVoices)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                voices.Add(FactoryVoiceInfo(platformInfo));
            }
        }
        catch (Exception)
        {
            //
            // if the call fails we just don't add any voices
            //
        }

        return Task.FromResult((IReadOnlyList<TtsVoiceInfo>)voices);
    }

    /// <summary>
    /// Returns null when the record belongs to another engine or no installed voice matches it.
    /// </summary>
    public ITtsVoice FactoryVoice(TtsVoiceInfo info)
    {
        return UwpNativeVoice.Factory(info);
    }

    /// <summary>
    /// Installing voice data is not supported here; the task always completes with null.
    /// </summary>
    public Task<TtsVoiceInfo> InstallVoiceAsync(string voiceDataLocation, ITtsZipFileService zipFileService, ITtsOperationProgressCallback<bool> progressCallback, CancellationToken cancellationToken)
    {
        return Task.FromResult<TtsVoiceInfo>(null);
    }

    /// <summary>
    /// Platform voices are never removable through this engine, and UninstallVoiceAsync matches
    /// this by always reporting false.
    /// </summary>
    public bool CanUninstallVoice(TtsVoiceInfo voiceInfo)
    {
        return false;
    }

    public Task<bool> UninstallVoiceAsync(TtsVoiceInfo voiceInfo)
    {
        return Task.FromResult(false);
    }
    
    public string GetPreferredPreviewText(TtsVoiceInfo voiceInfo)
    {
        return string.Empty;
    }

    /// <summary>
    /// Builds the record that GetVoicesAsync returns and that FromTtsVoice rebuilds for matching,
    /// so a change here can affect which stored records still resolve to a platform voice.
    /// </summary>
    private static TtsVoiceInfo FactoryVoiceInfo(VoiceInformation platformInfo)
    {
        return new TtsVoiceInfo
        {
            EngineUid = @"A9DDB280-A04A-11E5-8994-FEFF819CDC9F",
            DisplayName = platformInfo.DisplayName,
            Key = platformInfo.Id,
            Language = platformInfo.Language,
            Age = AgeToAge("Adult"), // Platform info does not provide this info
            Gender = UwpNativeVoice.GenderToGender(platformInfo.Gender),
            Quality = VoiceQuality.Premium, // platform info does not provide this info
            Version = MSVersion
        };
    }

    /// <summary>
    /// Case-insensitive mapping of an age name; anything other than the four known names, including
    /// null, yields VoiceAge.Unknown.
    /// </summary>
    private static VoiceAge AgeToAge(string ageInRegistry)
    {
        if (string.Equals(ageInRegistry, "Child", StringComparison.OrdinalIgnoreCase))
        {
            return VoiceAge.Child;
        }

        if (string.Equals(ageInRegistry, "Teen", StringComparison.OrdinalIgnoreCase))
        {
            return VoiceAge.Teen;
        }

        if (string.Equals(ageInRegistry, "Adult", StringComparison.OrdinalIgnoreCase))
        {
            return VoiceAge.Adult;
        }

        if (string.Equals(ageInRegistry, "Senior", StringComparison.OrdinalIgnoreCase))
        {
            return VoiceAge.Senior;
        }

        return VoiceAge.Unknown;
    }

    /// <summary>
    /// One playable voice bound to a single platform voice; it holds at most one active speech, and
    /// starting a new one halts the current one.
    /// </summary>
    private class UwpNativeVoice : ITtsVoice,
        ITtsAudioFormatProvider, IDisposable
    {
        public event EventHandler<Exception> SpeechError;

        /// <summary>
        /// Player rates span 0.1 to 2.0 around a median of 1.0, so LowRangeRate is 0.9 and
        /// HighRangeRate is 1.0; GetMediaPlayerRate scales the external rate into these ranges.
        /// </summary>
        private static readonly float MinRate = 0.1f;
        private static readonly float MaxRate = 2.0f;
        private static readonly float MedianRate = 1.0f;
        private static readonly float DefaultRate = 1.0f;
        private static readonly float LowRangeRate = MedianRate - MinRate;
        private static readonly float HighRangeRate = MaxRate - MedianRate;

        /// <summary>
        /// Guards reads and swaps of _activeSpeech in the media player callbacks.
        /// </summary>
        private readonly object _activeSpeechLock;
        private SpeechSynthesizer _synthesizer;
        private MediaPlayer _mediaPlayer;
        /// <summary>
        /// Non-null exactly while a speech is in progress; IsSpeaking is derived from it.
        /// </summary>
        private SpeechCallback _activeSpeech;
        /// <summary>
        /// Rate as callers see it: zero means normal speed, negative values are slower and positive
        /// values faster.
        /// </summary>
        private float _externalRate;

        private WrtAudioOutputDeviceCollection _audioDevices;
        private WrtAudioOutputDeviceListener _audioDeviceListener;
        private bool _listeningToAudioDevices;
        /// <summary>
        /// Device id last requested by a caller; it can stay set while playback runs on the
        /// fallback device, which is how a returning device is recognized.
        /// </summary>
        private string _playbackDeviceId;
        /// <summary>
        /// Device whose assignment was deferred because the player was opening or buffering; it is
        /// retried on the next playback state change.
        /// </summary>
        private DeviceInformation _pendingAudioDevice;

        /// <summary>
        /// Rejects records from another engine by ordinal EngineUid comparison, then looks for the
        /// installed platform voice that the record describes.
        /// </summary>
        public static ITtsVoice Factory(TtsVoiceInfo info)
        {
            if (info == null || !info.EngineUid.Equals("A9DDB280-A04A-11E5-8994-FEFF819CDC9F", StringComparison.Ordinal))
            {
                return null;
            }

            VoiceInformation voice = FromTtsVoice(info);
            if (voice == null)
            {
                return null;
            }

            return new UwpNativeVoice(info, voice);
        }        
        
        /// <summary>
        /// Maps the platform gender enum onto the library's own; any value other than female and
        /// male becomes Unknown.
        /// </summary>
        public static VoiceGender GenderToGender(Windows.Media.SpeechSynthesis.VoiceGender gender)
        {
            switch (gender)
            {
                case Windows.Media.SpeechSynthesis.VoiceGender.Female:
                    return VoiceGender.Female;

                case Windows.Media.SpeechSynthesis.VoiceGender.Male:
                    return VoiceGender.Male;

                default:
                    return VoiceGender.Unknown;
            }
        }

        /// <summary>
        /// Changes of 0.05 or less are ignored. A larger change during speech is pushed to the
        /// player at once, so the utterance in progress speeds up or slows down without restarting.
        /// </summary>
        public float Rate
        {
            get { return _externalRate; }
            set
            {
                if (Math.Abs(_externalRate - value) > 0.05f)
                {
                    _externalRate = value;
                    if (IsSpeaking)
                    {
                        _mediaPlayer.PlaybackSession.PlaybackRate = GetMediaPlayerRate();
                    }
                }
            }
        }

        public bool CanConfigurePitch => false;

        public float Pitch { get; set; }

        public bool Boost { get; set; }

        public bool CanBoost => false;

        public float? Volume { get; set; }

        public bool IsSpeaking => _activeSpeech != null;

        /// <summary>
        /// Created on first use, so a voice that is never given a specific playback device never
        /// creates a DeviceWatcher.
        /// </summary>
        private WrtAudioOutputDeviceListener AudioDeviceListener => _audioDeviceListener ?? (_audioDeviceListener = _audioDevices.GetDeviceListener());
        
        public TtsVoiceInfo Info { get; }

        public ITtsAudioFormat AudioFormat { get; }

        /// <summary>
        /// Word boundary metadata makes the synthesized stream carry word cue tracks, which
        /// RegisterAction hooks for word events. AutoPlay is off so that playback starts only from
        /// the explicit Play call after the rate is set.
        /// </summary>
        private UwpNativeVoice(TtsVoiceInfo info, VoiceInformation platformInfo)
        {
            _activeSpeechLock = new object();
            Info = info;

            _audioDevices = new WrtAudioOutputDeviceCollection();

            _synthesizer = new SpeechSynthesizer();
            _synthesizer.Options.IncludeWordBoundaryMetadata = true;
            _synthesizer.Voice = platformInfo;

            _mediaPlayer = new MediaPlayer();
            _mediaPlayer.RealTimePlayback = true;
            _mediaPlayer.AutoPlay = false;
            _mediaPlayer.Volume = 1.0;
            _mediaPlayer.MediaOpened += OnMediaPlayerMediaOpened;
            _mediaPlayer.MediaEnded += OnMediaPlayerMediaEnded;
            _mediaPlayer.MediaFailed += OnMediaPlayerMediaFailed;
            _mediaPlayer.PlaybackSession.PlaybackStateChanged += OnMediaPlayerPlaybackSessionStateChanged;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Fire-and-forget: control returns to the caller once the first await suspends, and
        /// failures are never thrown to the caller but reported through SpeechError followed by
        /// End. Start comes from MediaOpened, word events from the metadata cues, and End from
        /// MediaEnded, MediaFailed or Halt.
        /// </summary>
        public async void Speak(ISpeakable speakable, string playbackDeviceId, SpeechDelegate speechDelegate, object tag)
        {
            //
            // we have nothing to say, so we just fire the events and be done
            //
            if (string.IsNullOrEmpty(speakable.Text))
            {
                speechDelegate?.Invoke(speakable, ReadTextEvent.Start, tag);
                speechDelegate?.Invoke(speakable, ReadTextEvent.End, tag);
                return;
            }

            try
            {
                if (IsSpeaking)
                {
                    // Halting first sends End to the previous speech before the new callback
                    // replaces it.
                    Halt();
                }

                // Set before the awaits so that the events the player raises for this item find
                // their callback.
                _activeSpeech = new SpeechCallback(speakable, speechDelegate, tag);

                //
                // Creates an audio stream with the provided text.
                //
                SpeechSynthesisStream audioStream =
                    await _synthesizer.SynthesizeTextToStreamAsync(_activeSpeech.Speakable.Text);

                //
                // NOTE: this call must not affect _activeSpeech value so that we may actually 
                //       get callbacks for it
                //
                await SetAudioPlaybackDevice(playbackDeviceId);

                //
                // Takes the audio stream and creates a MediaSource.
                // MediaSource is used to create a MediaPlayer for playback.
                //
                MediaPlaybackItem playbackItem =
                    new MediaPlaybackItem(
                        MediaSource.CreateFromStream(audioStream, audioStream.ContentType));

                //
                // register for notifications on the playback item to know
                // when words and marks are being read by the synthesizer
                //
                ConfigPlaybackEvents(playbackItem);

                //
                // Because the stream already has headers, we do not need to provide these
                // using the MediaPlayer object. If you were not using prepared SSML, you can 
                // optionally set these on the MediaPlayer object.
                //
                _mediaPlayer.Source = playbackItem;

                // The rate is applied after the source is assigned and just before Play, so the
                // utterance starts at the current Rate.
                _mediaPlayer.PlaybackSession.PlaybackRate = GetMediaPlayerRate();
                _mediaPlayer.Play();
            }
            catch (Exception exc)
            {
                SpeechError?.Invoke(this, exc);

                // End is sent when the failure came after the callback was created, so the caller
                // still learns that the request is over.
                _activeSpeech?.Invoke(ReadTextEvent.End);
                _activeSpeech = null;
            }
        }

        /// <summary>
        /// Only playback on a device is offered; streaming requests always throw.
        /// </summary>
        public void Speak(ISpeakable speakable, ITtsAudioStreamer streamer, SpeechDelegate speechDelegate, object tag)
        {
            throw new PlatformNotSupportedException("speaking to a streamer for a UWP native voice is not currently supported");
        }

        /// <summary>
        /// Always returns true. It pauses the player and tears down the current item, then clears
        /// the active speech before sending End, so code run from End sees IsSpeaking as false.
        /// </summary>
        public bool Halt()
        {
            if (!IsSpeaking)
            {
                return true;
            }

            _mediaPlayer.Pause();
            DestroyMediaPlaybackItem(_mediaPlayer.Source as MediaPlaybackItem);
            _mediaPlayer.Source = null;

            var cb = _activeSpeech;
            _activeSpeech = null;
            cb?.Invoke(ReadTextEvent.End);

            return true;
        }

        /// <summary>
        /// Maps the external rate linearly. For example, -0.5 gives 1.0 - 0.9 * 0.5 = 0.55 and 0.5
        /// gives 1.0 + 1.0 * 0.5 = 1.5, while -1 and 1 give the 0.1 and 2.0 bounds; zero keeps
        /// DefaultRate.
        /// </summary>
        private float GetMediaPlayerRate()
        {
            float rate = DefaultRate;
            if (_externalRate < 0f)
            {
                rate = MedianRate - (LowRangeRate * Math.Abs(_externalRate));
            }
            else if (_externalRate > 0f)
            {
                rate = MedianRate + (HighRangeRate * _externalRate);
            }
            return rate;
        }

        /// <summary>
        /// Rebuilds a record for each installed voice and returns the first one that IsEquivalent
        /// accepts; it returns null when none matches or when enumeration throws.
        /// </summary>
        private static VoiceInformation FromTtsVoice(TtsVoiceInfo voice)
        {
            try
            {
                foreach (VoiceInformation sysVoice in SpeechSynthesizer.AllVoices)
                {
                    if (FactoryVoiceInfo(sysVoice).IsEquivalent(voice))
                    {
                        return sysVoice;
                    }
                }
            }
            catch (Exception)
            {
                //nothing to do if this fails
            }

            return null;
        }

        /// <summary>
        /// Start is raised when the player has opened the synthesized stream, not when Speak is
        /// called.
        /// </summary>
        private void OnMediaPlayerMediaOpened(MediaPlayer sender, object args)
        {
            FireReadTextEvent(ReadTextEvent.Start);
        }

        /// <summary>
        /// Only speech cues on speech tracks become word events; other tracks and cue types are
        /// ignored.
        /// </summary>
        private void OnTimedMetadataTrackEntered(TimedMetadataTrack track, MediaCueEventArgs args)
        {
            if (track.TimedMetadataKind != TimedMetadataKind.Speech)
            {
                return;
            }

            if (args.Cue is SpeechCue cue)
            {
                int start = cue.StartPositionInInput.HasValue ? (int)cue.StartPositionInInput : 0;
                //
                // it appears that the native speech synthesizer always uses a closed interval
                // for the indicated word range
                //
                int end = cue.EndPositionInInput.HasValue ? (int)cue.EndPositionInInput : -1;

                // Converts the closed range to a start and a length: a cue from 4 to 8 gives start
                // 4 and length 5. With no positions, the defaults 0 and -1 give length 0.
                FireReadTextEvent(
                    ReadTextEvent.WordEvent(
                        start,
                        end - start + 1));
            }
        }

        /// <summary>
        /// The callback is taken and cleared before End is invoked, so the callback may start a new
        /// speech.
        /// </summary>
        private void OnMediaPlayerMediaEnded(MediaPlayer sender, object args)
        {
            SpeechCallback activeSpeech = null;

            lock(_activeSpeechLock)
            {
                activeSpeech = _activeSpeech;
                // The callback is read and the item is torn down and cleared under the same lock,
                // so FireReadTextEvent sees either the old speech or none.
                DestroyMediaPlaybackItem(sender.Source as MediaPlaybackItem);
                sender.Source = null;
                _activeSpeech = null;
            }

            activeSpeech?.Invoke(ReadTextEvent.End);
        }

        /// <summary>
        /// Copies the callback under the lock and invokes it outside the lock, so a callback that
        /// calls back into the voice does not run while holding it.
        /// </summary>
        private void FireReadTextEvent(ReadTextEvent evt)
        {
            SpeechCallback activeSpeech = null;

            lock(_activeSpeechLock)
            {
                activeSpeech = _activeSpeech;
            }

            activeSpeech?.Invoke(evt);
        }

        /// <summary>
        /// A playback failure is handled like a normal end: the item is torn down and End is sent,
        /// and SpeechError is not raised.
        /// </summary>
        private void OnMediaPlayerMediaFailed(MediaPlayer sender, MediaPlayerFailedEventArgs args)
        {
            OnMediaPlayerMediaEnded(sender, null);
        }

        /// <summary>
        /// Unhooks the player events first so that no callback runs during teardown. Listening is
        /// stopped before the listener is disposed because StopListeningToAudioDevices reaches the
        /// listener through AudioDeviceListener.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                _mediaPlayer.MediaOpened -= OnMediaPlayerMediaOpened;
                _mediaPlayer.MediaEnded -= OnMediaPlayerMediaEnded;
                _mediaPlayer.MediaFailed -= OnMediaPlayerMediaFailed;
                _mediaPlayer.PlaybackSession.PlaybackStateChanged -= OnMediaPlayerPlaybackSessionStateChanged;

                (_mediaPlayer.Source as MediaPlaybackItem)?.Source?.Dispose();
                _mediaPlayer.Source = null;

                _mediaPlayer.Dispose();
                _mediaPlayer = null;

                _synthesizer?.Dispose();
                _synthesizer = null;

                StopListeningToAudioDevices();
                _audioDeviceListener?.Dispose();
                _audioDeviceListener = null;
            }
        }

        /// <summary>
        /// Covers three cases. If no device is requested and none is current, or the requested id
        /// equals the current one, nothing happens; otherwise the device is looked up and used if
        /// connected, or the fallback is used. Example: requesting an unplugged headset stores its
        /// id, plays on the default communications device and keeps listening for the headset.
        /// </summary>
        private async Task SetAudioPlaybackDevice(string playbackDeviceId)
        {
            //
            // we don't need to do anything if we're using the default audio device or if we were
            // given an specific playback device, but then the device ID doesn't actually change
            // from the previous one only.
            //
            if (string.IsNullOrEmpty(_playbackDeviceId) && string.IsNullOrEmpty(playbackDeviceId))
            {
                return;
            }

            if (!string.IsNullOrEmpty(playbackDeviceId))
            {
                if (string.IsNullOrEmpty(_playbackDeviceId) ||
                    !string.Equals(playbackDeviceId, _playbackDeviceId, StringComparison.Ordinal))
                {
                    WrtAudioOutputDevice foundDevice = await _audioDevices.TryGetDeviceAsync(playbackDeviceId);
                    if (foundDevice != null && foundDevice.IsConnected)
                    {
                        await InternalSetAudioPlaybackDevice(foundDevice);
                    }
                    else
                    {
                        await SetFallbackAudioPlaybackDevice(playbackDeviceId);
                    }
                }
            }
            else
            {
                // An empty request while a specific device was current returns to the default
                // device and, because the stored id becomes empty, stops device listening.
                await SetFallbackAudioPlaybackDevice(playbackDeviceId);
            }
        }

        /// <summary>
        /// Stores the requested id even though playback goes to the default communications device,
        /// so the device listener can switch back when that id reappears.
        /// </summary>
        private async Task SetFallbackAudioPlaybackDevice(string requestedPlaybackDeviceId)
        {
            _playbackDeviceId = requestedPlaybackDeviceId;

            var newFallbackDevice = await DeviceInformation.CreateFromIdAsync(MediaDevice.GetDefaultAudioRenderId(AudioDeviceRole.Communications));
            // A null or disabled default device leaves the player's current device unchanged.
            if (newFallbackDevice != null && newFallbackDevice.IsEnabled)
            {
                //
                // Make sure that if the speech was playing using a disconnected device (this happens 
                // when the default playback device suddenly disappears while we're speaking), we go 
                // back to that device.
                //
                SafeUpdateAudioPlayerDevice(newFallbackDevice);
            }

            //
            // if there's no specific playback device requested, we don't need audio device update 
            // notifications
            //
            if (!string.IsNullOrEmpty(_playbackDeviceId))
            {
                StartListeningToAudioDevices();
            }
            else
            {
                StopListeningToAudioDevices();
            }
        }

        /// <summary>
        /// Records the device as current, assigns it to the player (possibly deferred) and keeps
        /// watching so that its removal can trigger the fallback.
        /// </summary>
        private async Task InternalSetAudioPlaybackDevice(WrtAudioOutputDevice playbackDevice)
        {
            _playbackDeviceId = playbackDevice.Identifier;
            DeviceInformation deviceInfo = await DeviceInformation.CreateFromIdAsync(playbackDevice.Identifier);
            SafeUpdateAudioPlayerDevice(deviceInfo);
            StartListeningToAudioDevices();
        }

        /// <summary>
        /// The flag prevents subscribing the same handlers twice when several Speak calls name a
        /// device.
        /// </summary>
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

        /// <summary>
        /// Does nothing when not listening, so it never creates a listener just to stop it.
        /// </summary>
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

        /// <summary>
        /// Falls back only when the removed device is both the requested one and the one the player
        /// is using; the requested id is kept so a later arrival can restore it.
        /// </summary>
        private async void AudioDeviceListenerOnDeviceRemoved(object sender, WrtAudioOutputDevice audioOutputDevice)
        {
            if (!string.IsNullOrEmpty(_playbackDeviceId) &&
                audioOutputDevice.Identifier.Equals(_playbackDeviceId, StringComparison.Ordinal) &&
                _mediaPlayer.AudioDevice != null &&
                _mediaPlayer.AudioDevice.Id.Equals(_playbackDeviceId, StringComparison.Ordinal))
            {
                //
                // if the device suddenly disappears, then we swith back to the specific default device
                // as a fallback
                //
                await SetFallbackAudioPlaybackDevice(_playbackDeviceId);
            }
        }

        /// <summary>
        /// Restores the requested device when it reappears, unless the player is already using it.
        /// </summary>
        private async void AudioDeviceListenerOnDeviceAdded(object sender, WrtAudioOutputDevice audioOutputDevice)
        {
            if (!string.IsNullOrEmpty(_playbackDeviceId) &&
                audioOutputDevice.Identifier.Equals(_playbackDeviceId, StringComparison.Ordinal))
            {
                if (_mediaPlayer.AudioDevice == null ||
                    !_mediaPlayer.AudioDevice.Id.Equals(_playbackDeviceId, StringComparison.Ordinal))
                {
                    await InternalSetAudioPlaybackDevice(audioOutputDevice);
                }
            }
        }

        /// <summary>
        /// Hooks the word tracks already present and also subscribes to track changes, since tracks
        /// may be added after the item is created.
        /// </summary>
        private void ConfigPlaybackEvents(MediaPlaybackItem playbackItem)
        {
            for(int i=0; i<playbackItem.TimedMetadataTracks.Count; ++i)
            {
                RegisterAction(playbackItem, i);
            }

            playbackItem.TimedMetadataTracksChanged += TimedMetadataTracksChanged;
        }

        /// <summary>
        /// An insertion hooks only the new index; a reset re-examines every track.
        /// </summary>
        private void TimedMetadataTracksChanged(MediaPlaybackItem item, IVectorChangedEventArgs args)
        {
            if (args.CollectionChange == CollectionChange.ItemInserted)
            {
                RegisterAction(item, (int)args.Index);
            }
            else if (args.CollectionChange == CollectionChange.Reset)
            {
                for (int i = 0; i<item.TimedMetadataTracks.Count; ++i)
                {
                    RegisterAction(item, i);
                }
            }
        }

        /// <summary>
        /// Only tracks identified as SpeechWord by id or label are hooked; making them
        /// application-presented is what lets their cues raise CueEntered for this voice.
        /// </summary>
        private void RegisterAction(MediaPlaybackItem item, int idx)
        {
            TimedMetadataTrack trackMetadata = item.TimedMetadataTracks[idx];
            if (trackMetadata.Id.Equals("SpeechWord", StringComparison.Ordinal) ||
                trackMetadata.Label.Equals("SpeechWord", StringComparison.Ordinal))
            {
                trackMetadata.CueEntered += OnTimedMetadataTrackEntered;
                item.TimedMetadataTracks.SetPresentationMode((uint)idx, TimedMetadataTrackPresentationMode.ApplicationPresented);
            }
        }

        /// <summary>
        /// Unhooks the item and every track so no further cues reach the voice, then disposes the
        /// media source; a null item is ignored.
        /// </summary>
        private void DestroyMediaPlaybackItem(MediaPlaybackItem item)
        {
            if (item == null)
            {
                return;
            }

            item.TimedMetadataTracksChanged -= TimedMetadataTracksChanged;
            foreach(var track in item.TimedMetadataTracks)
            {
                track.CueEntered -= OnTimedMetadataTrackEntered;
            }
            item.Source?.Dispose();
        }

        /// <summary>
        /// While the session is opening or buffering, the device is parked in _pendingAudioDevice
        /// instead of being assigned; in any other state it is assigned now and any parked device
        /// is dropped.
        /// </summary>
        private void SafeUpdateAudioPlayerDevice(DeviceInformation deviceInfo)
        {
            var pbstate = _mediaPlayer.PlaybackSession.PlaybackState;
            if (pbstate == MediaPlaybackState.Opening ||
                pbstate == MediaPlaybackState.Buffering)
            {
                _pendingAudioDevice = deviceInfo;
            }
            else
            {
                _pendingAudioDevice = null;
                _mediaPlayer.AudioDevice = deviceInfo;
            }
        }

        /// <summary>
        /// Ignores sessions other than the current player's. A parked device is retried on every
        /// state change, and SafeUpdateAudioPlayerDevice parks it again if the session is still
        /// opening or buffering.
        /// </summary>
        private void OnMediaPlayerPlaybackSessionStateChanged(MediaPlaybackSession sender, object args)
        {
            if (sender != _mediaPlayer.PlaybackSession)
            {
                return;
            }

            if (_pendingAudioDevice != null)
            {
                SafeUpdateAudioPlayerDevice(_pendingAudioDevice);
            }
        }
    }
}
