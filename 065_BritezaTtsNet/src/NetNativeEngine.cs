/*
 * Exposes the SAPI speech library as a text-to-speech engine. The engine lists installed voices
 * from SAPI's voice token category, and its nested voice class drives one SAPI voice per instance.
 * A voice routes SAPI's PCM output through NetSapiStream into a NetSampleData buffer, which an
 * audio streamer pulls through TryGetData. SAPI events arrive via NetSapiNotifySink: input start
 * begins streaming and posts Start, each word boundary becomes a timeline marker at the sample
 * count reached so far, and input end finishes the buffer. Word and End events reach the caller's
 * delegate through a NetCallbackThread as the streamer reaches markers and completes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.InteropServices;


namespace Briteza.Tts.Net
{
    public class NetNativeEngine : INativeEngine
    {
        /// <summary>
        /// The factory is required up front because every voice made by FactoryVoice creates its
        /// audio streamers from it. Info describes this engine with fixed values.
        /// </summary>
        public NetNativeEngine(ITtsAudioStreamerFactory audioStreamerFactory)
        {
            _audioStreamerFactory = audioStreamerFactory ?? throw new ArgumentNullException(nameof(audioStreamerFactory));
            Info = new TtsEngineInfo()
            {
                DisplayName = "Microsoft SAPI",
                Manufacturer = "Microsoft",
                Name = "SAPI",
                Version = "5.3",
                Uid = "68B4E729-264F-4E50-A25D-2A240E56A4A7",
            };
        }

        public TtsEngineInfo Info { get; }

        /// <summary>
        /// Runs synchronously and returns an already completed task. Cancellation stops the loop
        /// early and returns the voices found so far. Any exception is written to the console, and
        /// the partial list is returned instead of a faulted task.
        /// </summary>
        public Task<IReadOnlyList<TtsVoiceInfo>> GetVoicesAsync(CancellationToken cancellationToken)
        {
            var voices = new List<TtsVoiceInfo>();
            try
            {
                var spCatType = Marshal.GetTypeFromCLSID(new Guid("A910187F-0C7A-45AC-92CC-59EDAFB77B53"));
                var spCat = (Interop.SpeechLib.SpObjectTokenCategory)Activator.CreateInstance(spCatType);
                // Points the category at the voices registry path, so the enumeration returns
                // voice tokens.
                spCat.SetId(SPCAT_VOICES, false);

                // Search with no language requirements... we should not have multiple speech
                // engines installed, and it'd be convenient to see if we could make other
                // languages work in a pinch.
                var spTokens = spCat.EnumerateTokens("", "");
                if (spTokens != null)
                {
                    var count = spTokens.Count;
                    for (int i = 0; i < count; ++i)
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            break;
                        }
                        var spToken = spTokens.Item(i);
                        var voice = new TtsVoiceInfo();
                        voice.EngineUid = "68B4E729-264F-4E50-A25D-2A240E56A4A7";
                        voice.Quality = VoiceQuality.Normal;
                        // Tag keeps the token Id. NetNativeVoice.Factory refuses an info whose Tag
                        // is null, and the voice constructor passes the Id back to SetId to select
                        // this token.
                        voice.Tag = spToken.Id;
                        voice.Key = GetAttribute(spToken.DataKey, string.Empty, string.Empty);

                        // Without an Attributes subkey, the display name, age, gender, version and
                        // language are not set here.
                        var attrKey = spToken.DataKey.OpenKey(SPTOKENKEY_ATTRIBUTES);
                        if (attrKey != null)
                        {
                            voice.DisplayName = GetAttribute(attrKey, "Name", string.Empty);
                            voice.Age = AgeToAge(GetAttribute(attrKey, "Age", VoiceAge.Unknown.ToString()));
                            voice.Gender = GenderToGender(GetAttribute(attrKey, "Gender", VoiceGender.Neutral.ToString()));
                            voice.Version = GetAttribute(attrKey, "Version", "0.0");
                            // LcidToIso returns null for a culture the runtime does not know, and
                            // the language then falls back to en-US. A missing Language attribute
                            // is read as LCID_HEX_EN_US.
                            voice.Language = LcidToIso(GetAttribute(attrKey, "Language", LCID_HEX_EN_US)) ?? "en-US";

                            // Each COM wrapper is released as soon as its data has been copied
                            // into the TtsVoiceInfo.
                            Marshal.FinalReleaseComObject(attrKey);
                        }

                        Marshal.FinalReleaseComObject(spToken);

                        voices.Add(voice);
                    }
                    Marshal.FinalReleaseComObject(spTokens);
                }

                Marshal.FinalReleaseComObject(spCat);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Voice enumeration failed for {nameof(NetNativeEngine)}.  Exception: {ex.Message}");
            }

            return Task.FromResult<IReadOnlyList<TtsVoiceInfo>>(voices);
        }

        /// <summary>
        /// Returns null when the info belongs to another engine or has no Tag.
        /// </summary>
        public ITtsVoice FactoryVoice(TtsVoiceInfo info)
        {
            return NetNativeVoice.Factory(info, _audioStreamerFactory);
        }

        /// <summary>
        /// This engine does not support installing, uninstalling or preview text, so these members
        /// return null, false or an empty string.
        /// </summary>
        public Task<TtsVoiceInfo> InstallVoiceAsync(string voiceDataLocation, ITtsZipFileService zipFileService, ITtsOperationProgressCallback<bool> progressCallback, CancellationToken cancellationToken)
        {
            return Task.FromResult<TtsVoiceInfo>(null);
        }

        public bool CanUninstallVoice(TtsVoiceInfo voiceInfo)
        {
            return false;
        }

        public Task<bool> UninstallVoiceAsync(TtsVoiceInfo voiceInfo)
        {
            return Task.FromResult<bool>(false);
        }

        public string GetPreferredPreviewText(TtsVoiceInfo voiceInfo)
        {
            return string.Empty;
        }

        /// <summary>
        /// Any exception from GetStringValue yields dfltValue, so a failed read never reaches the
        /// caller.
        /// </summary>
        private string GetAttribute(Interop.SpeechLib.ISpeechDataKey attrKey, string attrName, string dfltValue)
        {
            try
            {
                return attrKey.GetStringValue(attrName);
            }
            catch (Exception)
            {
                return dfltValue;
            }
        }

        /// <summary>
        /// Matches the attribute text without regard to case, so "adult" gives Adult. Anything
        /// else, including the default string, gives Unknown.
        /// </summary>
        private VoiceAge AgeToAge(string ageInRegistry)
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
        /// Uses the same matching as AgeToAge: anything other than Male or Female, in any case,
        /// maps to Neutral.
        /// </summary>
        private VoiceGender GenderToGender(string genderInRegistry)
        {
            if (string.Equals(genderInRegistry, "Male", StringComparison.OrdinalIgnoreCase))
            {
                return VoiceGender.Male;
            }
            if (string.Equals(genderInRegistry, "Female", StringComparison.OrdinalIgnoreCase))
            {
                return VoiceGender.Female;
            }
            return VoiceGender.Neutral;
        }

        /// <summary>
        /// Takes the part before the first ';' and reads it as hexadecimal. If that fails, only the
        /// leading hex digits are kept: "409;9" uses "409" directly, and "409x" is trimmed to
        /// "409". A value with no leading hex digit leaves an empty string, so int.Parse throws
        /// FormatException, which ends GetVoicesAsync's enumeration through its catch.
        /// </summary>
        private string LcidToIso(string rawLcid)
        {
            var lcidToken = rawLcid.Split(';');
            if (lcidToken.Length == 0)
            {
                return null;
            }
            var lcidStr = lcidToken[0];
            if (!int.TryParse(lcidStr, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int lcid))
            {
                var trimmedLcidStr = new StringBuilder();
                foreach (var nextCh in lcidStr)
                {
                    if (!int.TryParse($"{nextCh}", NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int _))
                    {
                        break;
                    }
                    trimmedLcidStr.Append(nextCh);
                }
                lcid = int.Parse(trimmedLcidStr.ToString(), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }

            try
            {
                var culture = new CultureInfo(lcid);
                return culture.Name;
            }
            catch (CultureNotFoundException)
            {
                // Looked like LCID_HEX_EN_US, but wasn't found... let's not die...
                return null;
            }
        }


        private readonly ITtsAudioStreamerFactory _audioStreamerFactory;


        private const string SPCAT_VOICES = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Speech\Voices";
        private const string SPTOKENKEY_ATTRIBUTES = "Attributes";
        private const string LCID_HEX_EN_US = "409";

        /// <summary>
        /// Binds one SAPI voice to one installed voice token. Requests are serialized through
        /// _asyncLock. Audio flows from SAPI to NetSapiStream, then NetSampleData, then the audio
        /// streamer. Events flow from SAPI to the notify sink, then to timeline markers, then to
        /// NetCallbackThread and finally the caller's delegate.
        /// </summary>
        private class NetNativeVoice : ITtsVoice, ITtsAudioFormatProvider, ITtsAudioStreamDelegate, 
            NetSapiNotifySink.ISink, NetSapiStream.IDelegate
        {
            public static readonly ushort WAVE_FORMAT_PCM = 1;
            public static readonly ushort WAVE_FORMAT_IEEE_FLOAT = 3;
            public static readonly Guid SPDFID_WaveFormatEx = Guid.Parse("{C31ADBAE-527F-4FF5-A230-F62BB61FF70C}");
            /// <summary>
            /// Rate and pitch map the external range -1..1 onto SAPI values around the median: -1
            /// gives the median minus the low range and 1 gives the median plus the high range.
            /// With these values both run from -10 to 10.
            /// </summary>
            private static readonly int MedianRate = (0);
            private static readonly int DefaultRate = (0);
            private static readonly int LowRangeRate = (10);
            private static readonly int HighRangeRate = (10);
            private static readonly int MedianPitch = (0);
            private static readonly int DefaultPitch = (0);
            private static readonly int LowRangePitch = (10);
            private static readonly int HighRangePitch = (10);
            /// <summary>
            /// The PCM format SAPI is asked to write: mono, 22050 samples per second, 16 bits per
            /// sample.
            /// </summary>
            private static readonly int RequestedNumChannels = 1; // Mono
            private static readonly int RequestedSampleRate = 22050;
            private static readonly int RequestedBitsPerSample = 16;

            /// <summary>
            /// Returns null instead of throwing when the info is null, carries another engine's uid
            /// (compared ordinally), or has no token Id in Tag.
            /// </summary>
            public static NetNativeVoice Factory(TtsVoiceInfo info, ITtsAudioStreamerFactory audioStreamerFactory)
            {
                if (info == null || !info.EngineUid.Equals("68B4E729-264F-4E50-A25D-2A240E56A4A7", StringComparison.Ordinal))
                {
                    return null;
                }
                if (info.Tag == null)
                {
                    return null;
                }
                return new NetNativeVoice(info, audioStreamerFactory);
            }

            /// <summary>
            /// Builds the whole pipeline once per voice: the callback thread, the managed stream
            /// SAPI writes into, the SAPI voice selected by the token Id in Info.Tag, the notify
            /// sink for events, and the sample buffer. Any COM failure here propagates out of
            /// Factory.
            /// </summary>
            private NetNativeVoice(TtsVoiceInfo info, ITtsAudioStreamerFactory audioStreamerFactory)
            {
                Info = info;
                _audioStreamerFactory = audioStreamerFactory ?? throw new ArgumentNullException(nameof(audioStreamerFactory));
                _asyncLock = new SemaphoreSlim(1, 1);
                _asyncLockCts = new CancellationTokenSource();
                _callbackThread = new NetCallbackThread();
                _sapiStream = new NetSapiStream(this);

                var spVoiceToken = (Interop.SpeechLib.SpObjectToken)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("EF411752-3736-4CB4-9C8C-8EF4CCB58EFE")));
                spVoiceToken.SetId((string)Info.Tag, "", false);

                _spVoice = (Interop.SpeechLib.SpVoice)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("96749377-3391-11D2-9EE3-00C04F797396"))); ;
                _spVoice.Voice = spVoiceToken;

                _spNotify = new NetSapiNotifySink(this);
                // Only bookmark, input stream start and end, and word boundary events are queued.
                // OnNotifySink acts on the last three.
                _spVoice.EventInterests = Interop.SpeechLib.SpeechVoiceEvents.SVEBookmark |
                                            Interop.SpeechLib.SpeechVoiceEvents.SVEStartInputStream |     // Note: undocumented Microsoft-specific event, triggers an additional JIT GetData call
                                            Interop.SpeechLib.SpeechVoiceEvents.SVEEndInputStream |       // Note: undocumented Microsoft-specific event, triggers an additional JIT GetData call
                                            Interop.SpeechLib.SpeechVoiceEvents.SVEWordBoundary;
                (_spVoice as Interop.SpeechLib.ISpVoice).SetNotifySink(_spNotify);

                _audioFormat.wFormatTag = WAVE_FORMAT_PCM;
                _audioFormat.nChannels = (ushort)RequestedNumChannels;
                _audioFormat.nSamplesPerSec = (uint)RequestedSampleRate;
                _audioFormat.wBitsPerSample = (ushort)RequestedBitsPerSample;
                // Derived fields: block align is 1 × 16 / 8 = 2 bytes per frame, and average bytes
                // per second is 22050 × 2 = 44100.
                _audioFormat.nBlockAlign = (ushort)((_audioFormat.nChannels * _audioFormat.wBitsPerSample) / 8);
                _audioFormat.nAvgBytesPerSec = _audioFormat.nSamplesPerSec * _audioFormat.nBlockAlign;
                _audioFormat.cbSize = 0;

                var fmtid = SPDFID_WaveFormatEx;
                var spStream = (Interop.SpeechLib.SpStream)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("715D9C59-4442-11D2-9605-00C04F8EE628"))); ;
                // SAPI writes its output into _sapiStream in _audioFormat rather than to a device.
                // This is what lets the audio reach the streamer through NetSampleData.
                spStream.SetBaseStream(_sapiStream, ref fmtid, ref _audioFormat);
                (_spVoice as Interop.SpeechLib.ISpVoice).SetOutput(spStream, 0);

                // Built from the same format, so its sample count matches what SAPI writes: 2
                // bytes per sample here.
                _audioSamples = new NetSampleData(_audioFormat);

                AudioFormat = new NetNativeAudioFormat(_audioFormat);
            }

            /// <summary>
            /// Cancels the token given to DoLockedOperation before tearing anything down. It then
            /// disposes the stream, the owned streamer, the callback thread, the buffer and the
            /// SAPI voice. The callback thread's Dispose waits up to one second for a running
            /// utterance to end.
            /// </summary>
            public void Dispose()
            {
                _asyncLockCts.Cancel();

                _sapiStream?.Dispose();
                _sapiStream = null;

                // Only a streamer created by the factory is disposed; one supplied by a caller
                // stays the caller's.
                if (_audioStreamerOwnership)
                {
                    _audioStreamer?.Dispose();
                }
                _audioStreamer = null;

                _callbackThread?.Dispose();
                _callbackThread = null;

                _audioSamples?.Dispose();
                _audioSamples = null;

                Marshal.FinalReleaseComObject(_spVoice);
                _spVoice = null;
            }

            public TtsVoiceInfo Info { get; }

            public ITtsAudioFormat AudioFormat { get; }

            /// <summary>
            /// A value within 0.05 of the current rate is ignored, so at 0.5, setting 0.53 keeps
            /// 0.5. Larger changes are clamped to -1..1, so setting 3 gives 1.0. The new rate takes
            /// effect on the next Speak, through GetSapiRate.
            /// </summary>
            public float Rate
            {
                get
                {
                    return _externalRate;
                }
                set
                {
                    if (Math.Abs(_externalRate - value) > 0.05f)
                    {
                        _externalRate = value;
                        if (_externalRate < -1.0f) _externalRate = -1.0f;
                        if (_externalRate > 1.0f) _externalRate = 1.0f;
                    }
                }
            }

            public bool CanConfigurePitch { get => true; }

            public float Pitch
            {
                get
                {
                    return _externalPitch;
                }
                // Unlike Rate, every assignment is taken and clamped to -1..1. It is applied on
                // the next Speak as an embedded pitch tag.
                set
                {
                    _externalPitch = value;
                    if (_externalPitch < -1.0f) _externalPitch = -1.0f;
                    if (_externalPitch > 1.0f) _externalPitch = 1.0f;
                }
            }

            public float? Volume { get; set; }

            /// <summary>
            /// True from Prepare until the callback thread processes an End.
            /// </summary>
            public bool IsSpeaking { get => !_callbackThread.IsIdle; }

            public bool CanBoost { get => false; }

            public bool Boost { get; set; }


            /// <summary>
            /// Both Speak overloads and Halt only hand their work to DoLockedOperation on
            /// _asyncLock, with _asyncLockCts's token, and do not await the returned task.
            /// </summary>
            public void Speak(ISpeakable speakable, string playbackDeviceId, SpeechDelegate speechDelegate, object tag)
            {
                _asyncLock.DoLockedOperation(ct => SpeakAsyncLocked(speakable, playbackDeviceId, null, speechDelegate, tag), _asyncLockCts.Token).FireAndForget();
            }

            public void Speak(ISpeakable speakable, ITtsAudioStreamer streamer, SpeechDelegate speechDelegate, object tag)
            {
                _asyncLock.DoLockedOperation(ct => SpeakAsyncLocked(speakable, null, streamer, speechDelegate, tag), _asyncLockCts.Token).FireAndForget();
            }

            /// <summary>
            /// Returns true whether or not anything was speaking.
            /// </summary>
            public bool Halt()
            {
                _asyncLock.DoLockedOperation(ct => HaltAsyncLocked(), _asyncLockCts.Token).FireAndForget();
                return true;
            }

            public event EventHandler<Exception> SpeechError;

            /// <summary>
            /// Runs under _asyncLock. Any earlier utterance is halted first. Then the streamer,
            /// rate, pitch prefix, callback thread and buffers are prepared, and SAPI is started
            /// asynchronously so its events drive the rest. An exception is reported as Start,
            /// SpeechError, End, so the caller still sees a complete utterance.
            /// </summary>
            private async Task SpeakAsyncLocked(ISpeakable speakable, string playbackDeviceId, ITtsAudioStreamer streamer, SpeechDelegate speechDelegate, object tag)
            {
                // Empty or null text never reaches SAPI. The delegate gets Start then End directly
                // on this thread, and the callback thread stays idle.
                if (string.IsNullOrEmpty(speakable.Text))
                {
                    // Just emit a null operation...
                    speechDelegate?.Invoke(speakable, ReadTextEvent.Start, tag);
                    speechDelegate?.Invoke(speakable, ReadTextEvent.End, tag);
                    return;
                }

                try
                {
                    if (IsSpeaking)
                    {
                        // Aggressively stop the current speech... we emit no events
                        // because the all-done event will orphan the real speech request
                        await HaltAsyncLocked();
                    }

                    // Must precede Speak, because the SAPI input start event calls
                    // _audioStreamer.Stream.
                    await ConfigureAudioStreamer(playbackDeviceId, streamer);

                    // For example, a Rate of 0.25 gives a SAPI rate of 3 (see GetSapiRate).
                    _spVoice.Rate = GetSapiRate();

                    // Sapi5 does not correctly set the pitch using the Pitch property,
                    // use embedded directives instead to work around the problem.
                    var setPitch = $"<pitch absmiddle=\"{GetSapiPitch()}\"/>{Environment.NewLine}";
                    // The prefix length becomes the callback thread's content offset. With pitch 0
                    // and a two-character newline the prefix is 24 characters, so a word SAPI
                    // reports at offset 30 reaches the delegate at offset 6 of speakable.Text.
                    var textToRead = setPitch + speakable.Text;
                    // Throws if the callback thread is not idle, which lands in the catch below.
                    // It must run before SAPI starts, so that the first events find the new
                    // callback.
                    _callbackThread.Prepare(speakable, setPitch.Length, speechDelegate, tag);
                    // Both buffers are reset for each utterance. A previous Finish leaves the
                    // sample collection closed, so without Clear every new chunk would be dropped.
                    // TotalSamples would also keep counting from the old utterance and shift every
                    // word marker.
                    _sapiStream.Clear();
                    _audioSamples.Clear();
                    // The async flag makes the call return at once, and purge discards anything
                    // SAPI still has queued.
                    _spVoice.Speak(textToRead, Interop.SpeechLib.SpeechVoiceSpeakFlags.SVSFlagsAsync | Interop.SpeechLib.SpeechVoiceSpeakFlags.SVSFPurgeBeforeSpeak);
                }
                catch (Exception ex)
                {
                    // Start and End are posted through the callback thread, so the delegate gets
                    // them in order with any events already queued, and End returns the thread to
                    // idle.
                    _callbackThread.SpeechBegan();
                    SpeechError?.Invoke(this, ex);
                    _callbackThread.SpeechEnded();
                }
            }

            /// <summary>
            /// Returns at once when idle. Otherwise it stops SAPI, interrupts the sample buffer,
            /// and waits until an End has been processed. It completes only after something posts
            /// that End, such as the streamer's StreamComplete.
            /// </summary>
            private async Task HaltAsyncLocked()
            {
                if (_callbackThread.IsIdle)
                {
                    return;
                }

                try
                {
                    // Speaking null text with the purge flag stops and discards SAPI's current
                    // output.
                    _spVoice.Speak(null, Interop.SpeechLib.SpeechVoiceSpeakFlags.SVSFPurgeBeforeSpeak);

                    // Passing false marks the buffer force-complete, so TryGetData reports
                    // Interrupted instead of draining the queued audio.
                    _audioSamples.Finish(false);

                    await _callbackThread.IdleTask;
                }
                catch (Exception)
                {
                    // On failure, End is posted directly so the callback thread still returns to
                    // idle.
                    _callbackThread.SpeechEnded();
                }
            }

            /// <summary>
            /// A new streamer is needed when the device id changes (null and empty count as the
            /// same), when there is none yet, when a different streamer is supplied, or when none
            /// is supplied and the current one is a caller's. Otherwise the current one is reused.
            /// </summary>
            private async Task ConfigureAudioStreamer(string playbackDeviceId, ITtsAudioStreamer streamer)
            {
                // Revise our current audio streamer if needed...
                if (!(_playbackDeviceId ?? "").Equals(playbackDeviceId ?? "", StringComparison.Ordinal) ||
                    (_audioStreamer == null) ||
                    (streamer == null && !_audioStreamerOwnership) ||
                    (streamer != null && _audioStreamer != streamer))
                {
                    _playbackDeviceId = playbackDeviceId;
                    if (_audioStreamerOwnership)
                    {
                        _audioStreamer?.Dispose();
                    }
                    _audioStreamer = streamer ?? await CreateStreamerAsync(_playbackDeviceId);
                    // Ownership decides who disposes the streamer: it is true only when the
                    // streamer was made by the factory here.
                    _audioStreamerOwnership = (streamer == null);
                }
            }

            private Task<ITtsAudioStreamer> CreateStreamerAsync(string playbackDeviceId)
            {
                return _audioStreamerFactory.FactoryStreamer(playbackDeviceId, AudioFormat);
            }

            /// <summary>
            /// Runs when the streamer reaches a word marker. The tag is the NetMarkData attached in
            /// OnNotifySink, and the callback thread translates its raw SAPI offset later.
            /// </summary>
            private void OnStreamerTimelineNotify(object tag)
            {
                var markData = (NetMarkData)tag;
                _callbackThread.WillSpeakWord(markData.TextOffset, markData.TextLength);
            }

            /// <summary>
            /// Maps _externalRate linearly onto SAPI's rate and rounds away from zero. -0.5 gives 0
            /// - 10 × 0.5 = -5, 0.25 gives 2.5, which rounds to 3, and 0 gives DefaultRate.
            /// </summary>
            private int GetSapiRate()
            {
                var rate = (float)DefaultRate;
                if (_externalRate < 0.0f)
                {
                    rate = MedianRate - (float)LowRangeRate * Math.Abs(_externalRate);
                }
                else if (_externalRate > 0.0f)
                {
                    rate = MedianRate + (float)HighRangeRate * _externalRate;
                }
                return (int)Math.Round((double)rate, MidpointRounding.AwayFromZero);
            }

            /// <summary>
            /// Uses the same mapping for pitch: -1 gives -10, and 0.45 gives 4.5, which rounds to
            /// 5.
            /// </summary>
            private int GetSapiPitch()
            {
                var pitch = (float)DefaultPitch;
                if (_externalPitch < 0.0f)
                {
                    pitch = MedianPitch - (float)LowRangePitch * Math.Abs(_externalPitch);
                }
                else if (_externalPitch > 0.0f)
                {
                    pitch = MedianPitch + (float)HighRangePitch * _externalPitch;
                }
                return (int)Math.Round((double)pitch, MidpointRounding.AwayFromZero);
            }

            #region NetSapiNotifySink.ISink

            /// <summary>
            /// Called through NetSapiNotifySink. Drains SAPI's queued events one at a time until
            /// none is fetched. Any exception ends the drain silently.
            /// </summary>
            void NetSapiNotifySink.ISink.OnNotifySink()
            {
                try
                {
                    var spEventSource = _spVoice as Interop.SpeechLib.ISpEventSource;
                    if (spEventSource != null)
                    {
                        while (true)
                        {
                            spEventSource.GetEvents(1, out Interop.SpeechLib.SPEVENT SpeechEvent, out uint ulFetched);
                            if (ulFetched == 0)
                            {
                                break;
                            }

                            var eventEnum = (Interop.SpeechLib.SPEVENTENUM)SpeechEvent.eEventId;
                            if (eventEnum == Interop.SpeechLib.SPEVENTENUM.SPEI_START_INPUT_STREAM)
                            {
                                // Sapi doesn't emit a start time, and we ask for one... so we use this as close as we can get
                                _audioStreamer.Stream(this);
                                // Streaming is requested before Start is posted, so the delegate's
                                // Start follows the streamer's start request.
                                _callbackThread.SpeechBegan();
                            }
                            else if (eventEnum == Interop.SpeechLib.SPEVENTENUM.SPEI_END_INPUT_STREAM)
                            {
                                // Mark our sample stream as completed...
                                _audioSamples?.Finish(true);
                            }
                            else if (eventEnum == Interop.SpeechLib.SPEVENTENUM.SPEI_WORD_BOUNDARY)
                            {
                                if (_audioSamples != null)
                                {
                                    // Word markers are added only while SAPI is still writing.
                                    // After input end or Halt, no more audio will be added for
                                    // them to line up with.
                                    var completed = _audioSamples.IsAddingComplete;
                                    if (!completed)
                                    {
                                        NativeMethods.sapi_GetEventInfo(ref SpeechEvent, out int textOffset, out int textLength);
                                        var markData = new NetMarkData() { TextOffset = textOffset, TextLength = textLength };
                                        // The marker time is the amount of audio written so far.
                                        // For example, 4410 bytes at 2 bytes per sample is 2205
                                        // samples, which at 22050 per second gives 100 ms.
                                        var timeSpan = TimeSpan.FromMilliseconds((((float)_audioSamples?.TotalSamples) / ((float)_audioFormat.nSamplesPerSec)) * 1000.0f);
                                        _audioStreamer.AddTimelineMarker(timeSpan, OnStreamerTimelineNotify, markData);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            /// <summary>
            /// Carries one word's raw SAPI offset and length from the word boundary event to the
            /// timeline marker callback.
            /// </summary>
            private class NetMarkData
            {
                public int TextOffset { get; set; }
                public int TextLength { get; set; }

                public NetMarkData()
                {
                }
            }

            #endregion

            #region NetSapiStream.IDelegate

            /// <summary>
            /// Each chunk SAPI writes is queued for the streamer. After Finish or Dispose, the
            /// chunk is dropped.
            /// </summary>
            void NetSapiStream.IDelegate.DidWriteData(byte[] data)
            {
                _audioSamples?.TryAdd(data);
            }

            #endregion

            #region ITtsAudioStreamDelegate

            /// <summary>
            /// Pulled by the audio streamer. It returns Completed once the voice is disposed or the
            /// buffer is drained, Interrupted after Halt, and Success with null data when nothing
            /// is buffered yet.
            /// </summary>
            TtsAudioStreamStatus ITtsAudioStreamDelegate.TryGetData(out byte[] data)
            {
                data = null;
                if (_audioSamples == null)
                {
                    return TtsAudioStreamStatus.Completed;
                }

                var status = _audioSamples.TryTake(out data, out bool lastFrame);
                if (status != TtsAudioStreamStatus.Success)
                {
                    return status;
                }

                // There is a lot of zero-padding at the end of the stream... chop it off
                if (lastFrame && data != null && data.Length > 1)
                {
                    // Finds the index of the last non-zero byte, so [5,0,7,0,0] becomes [5,0,7].
                    // An all-zero frame gives -1 and is left as is.
                    var firstZeroByte = Array.FindLastIndex(data, b => b != 0);
                    if (firstZeroByte != -1)
                    {
                        Array.Resize(ref data, firstZeroByte + 1);
                    }
                }
                return TtsAudioStreamStatus.Success;
            }

            /// <summary>
            /// The streamer's end of playback posts End. That returns the callback thread to idle
            /// and releases HaltAsyncLocked's wait.
            /// </summary>
            void ITtsAudioStreamDelegate.StreamComplete()
            {
                if (_callbackThread == null)
                {
                    // Admittedly this happens when halted
                    return;
                }
                _callbackThread?.SpeechEnded();
            }

            #endregion

            #region NetNativeAudioFormat

            /// <summary>
            /// A read-only ITtsAudioFormat view of a WAVEFORMATEX. Encodings other than PCM and
            /// IEEE float report Unsupported.
            /// </summary>
            private class NetNativeAudioFormat : ITtsAudioFormat
            {
                public NetNativeAudioFormat(Interop.SpeechLib.WAVEFORMATEX nativeFormat)
                {
                    _nativeFormat = nativeFormat;
                }

                public int Channels { get => _nativeFormat.nChannels; }
                public int SampleRate { get => (int)_nativeFormat.nSamplesPerSec; }
                public int BitsPerSample { get => _nativeFormat.wBitsPerSample; }
                public TtsAudioEncoding AudioEncoding 
                {
                    get 
                    {
                        if (_nativeFormat.wFormatTag == WAVE_FORMAT_PCM)
                        {
                            return TtsAudioEncoding.Pcm;
                        }
                        if (_nativeFormat.wFormatTag == WAVE_FORMAT_IEEE_FLOAT)
                        {
                            return TtsAudioEncoding.FloatPcm;
                        }
                        return TtsAudioEncoding.Unsupported;
                    }
                }

                private readonly Interop.SpeechLib.WAVEFORMATEX _nativeFormat;
            }

            #endregion

            private enum SPEVENTLPARAMTYPE
            {
                SPET_LPARAM_IS_UNDEFINED = 0,
                SPET_LPARAM_IS_TOKEN = 1,
                SPET_LPARAM_IS_OBJECT = 2,
                SPET_LPARAM_IS_POINTER = 3,
                SPET_LPARAM_IS_STRING = 4,
            }

            private readonly ITtsAudioStreamerFactory _audioStreamerFactory;
            private readonly SemaphoreSlim _asyncLock;
            private readonly CancellationTokenSource _asyncLockCts;
            private Interop.SpeechLib.SpVoice _spVoice;
            private NetSapiNotifySink _spNotify;
            private NetSapiStream _sapiStream;
            /// <summary>
            /// Its contents are reset on every Speak through Clear. It is null after Dispose, which
            /// the SAPI and streamer callbacks check.
            /// </summary>
            private NetSampleData _audioSamples;
            private NetCallbackThread _callbackThread;
            /// <summary>
            /// The Rate setter keeps this in -1..1, and the Pitch setter does the same for
            /// _externalPitch.
            /// </summary>
            private float _externalRate;
            private string _playbackDeviceId;
            private ITtsAudioStreamer _audioStreamer;
            /// <summary>
            /// True when _audioStreamer came from the factory and therefore must be disposed here.
            /// </summary>
            private bool _audioStreamerOwnership;
            private Interop.SpeechLib.WAVEFORMATEX _audioFormat;
            private float _externalPitch;
        }
    }
}
