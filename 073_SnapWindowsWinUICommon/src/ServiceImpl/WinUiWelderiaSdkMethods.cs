/*
 * Wraps one SDK enumerator object, created in the constructor and shared by every call, for voice
 * discovery, metadata lookup, licensing and engine creation. Each metadata getter looks up the
 * voice detail again by uid and converts one field. LoadVoice produces a WelderiaSdkVoiceAdapter,
 * whose caller runs Synthesize and then polls TryGetAudioData. Meanwhile, the engine's listener
 * callback pushes audio bytes and word markers into a SpeechData buffer that the polling side
 * drains. Cancellation is checked both when polling and when the engine reports the end of the
 * text.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DranoRix.Windows;
using Snap.Core.Tts;
using Briteza.LanguageModel.Core;
using Briteza.Tts;
using Briteza.Tts.Welderia;
using ValueTuple = System.ValueTuple;
using VoiceAge = Briteza.Tts.VoiceAge;
using VoiceGender = Briteza.Tts.VoiceGender;

namespace Snap.Windows.WinUI.Common.ServiceImpl
{
    /// <summary>
    /// Adapts the Welderia SDK enumerator to IWelderiaSdkMethods and maps the caller's speed, pitch
    /// and volume onto the SDK's integer ranges.
    /// </summary>
    public class WinUiWelderiaSdkMethods : IWelderiaSdkMethods
    {
        /// <summary>
        /// Speed range is 25..200. MedianSpeed = 225 / 2 = 112 (integer division), so LowRangeSpeed
        /// is 87 and HighRangeSpeed is 88; an input of -1 reaches 25 and +1 reaches 200.
        /// </summary>
        private static readonly int MinSpeed = 25;
        private static readonly int MaxSpeed = 200;
        private static readonly int MedianSpeed = (MaxSpeed + MinSpeed) / 2;
        private static readonly int DefaultSpeed = 100;
        private static readonly int LowRangeSpeed = MedianSpeed - MinSpeed;
        private static readonly int HighRangeSpeed = MaxSpeed - MedianSpeed;

        /// <summary>
        /// Pitch maps onto voice shaping 70..140, with median 105 and both half-ranges 35, so -1
        /// gives 70 and +1 gives 140.
        /// </summary>
        private static readonly int MinVoiceShaping = 70;
        private static readonly int MaxVoiceShaping = 140;
        private static readonly int MedianVoiceShaping = (MaxVoiceShaping + MinVoiceShaping) / 2;
        private static readonly int DefaultVoiceShaping = 100;
        private static readonly int LowRangeVoiceShaping = MedianVoiceShaping - MinVoiceShaping;
        private static readonly int HighRangeVoiceShaping = MaxVoiceShaping - MedianVoiceShaping;

        /// <summary>
        /// Volume range is 0..200, with median and default both 100 and half-ranges of 100 each.
        /// </summary>
        private static readonly int MinVolume = 0;
        private static readonly int MaxVolume = 200;
        private static readonly int MedianVolume = (MaxVolume + MinVolume) / 2;
        private static readonly int DefaultVolume = MedianVolume;
        private static readonly int LowRangeVolume = MedianVolume - MinVolume;
        private static readonly int HighRangeVolume = MaxVolume - MedianVolume;

        private readonly ITtsEnumerator _ttsEnumerator;

        public WinUiWelderiaSdkMethods()
        {
            _ttsEnumerator = DranoRix.Windows.Sdk.Factory();
        }

        public string Version => _ttsEnumerator.GetSdkVersion();
        /// <summary>
        /// Merges the requested directory into the enumerator's data folders, rescans, and returns
        /// the voice list the enumerator now holds.
        /// </summary>
        public IEnumerable<string> EnumerateVoices(string directory)
        {
            // ToList finishes reading the current DataFolders through the lazy iterator before the
            // property is replaced.
            _ttsEnumerator.DataFolders = EnumerateTtsDataDirectories(directory).ToList();
            _ttsEnumerator.Enumerate();
            return _ttsEnumerator.Voices;
        }

        public VoiceAge GetVoiceAge(string uid)
        {
            // The four child-like SDK ages all become Child; anything not listed becomes Unknown.
            VoiceAge ToVoiceAge(DranoRix.Windows.VoiceAge source)
            {
                switch (source)
                {
                    case DranoRix.Windows.VoiceAge.Child:
                    case DranoRix.Windows.VoiceAge.Baby:
                    case DranoRix.Windows.VoiceAge.Toddler:
                    case DranoRix.Windows.VoiceAge.Child8:
                        return VoiceAge.Child;
                    case DranoRix.Windows.VoiceAge.Adolescent:
                        return VoiceAge.Teen;
                    case DranoRix.Windows.VoiceAge.Adult:
                        return VoiceAge.Adult;
                    case DranoRix.Windows.VoiceAge.Elderly:
                        return VoiceAge.Senior;
                    case DranoRix.Windows.VoiceAge.Unknown:
                    default:
                        return VoiceAge.Unknown;
                }
            }

            return ToVoiceAge(_ttsEnumerator.GetVoiceDetail(uid).VoiceAge);
        }

        public string GetVoiceDataLocation(string uid)
        {
            return _ttsEnumerator.GetVoiceDetail(uid).DataPath;
        }

        public string GetVoiceFriendlyName(string uid)
        {
            return _ttsEnumerator.GetVoiceDetail(uid).Speaker;
        }

        public VoiceGender GetVoiceGender(string uid)
        {
            // Only Female and Male keep their value; RobotMaleToFemale, Unknown and any other
            // value become Neutral.
            VoiceGender ToVoiceGender(DranoRix.Windows.VoiceGender source)
            {
                switch (source)
                {
                    case DranoRix.Windows.VoiceGender.Female:
                        return VoiceGender.Female;
                    case DranoRix.Windows.VoiceGender.Male:
                        return VoiceGender.Male;
                    case DranoRix.Windows.VoiceGender.RobotMaleToFemale:
                    case DranoRix.Windows.VoiceGender.Unknown:
                    default:
                        return VoiceGender.Neutral;
                }
            }

            return ToVoiceGender(_ttsEnumerator.GetVoiceDetail(uid).Gender);
        }

        public string GetVoiceLanguage(string uid)
        {
            return LanguageUtilities.ConformToDotNet(_ttsEnumerator.GetVoiceDetail(uid).IsoCode);
        }

        public string GetVoicePreviewText(string uid)
        {
            return _ttsEnumerator.GetVoiceDetail(uid).DemoText;
        }

        public VoiceQuality GetVoiceQuality(string uid)
        {
            // Buckets by sample rate with inclusive upper bounds: 8000 is Low, 16000 is Medium,
            // 22050 or 44000 is High, and 44100 or 48000 is Ultra.
            VoiceQuality ToVoiceQuality(int frequency)
            {
                if (frequency <= 8000)
                {
                    return VoiceQuality.Low;
                }
                if (frequency <= 16000)
                {
                    return VoiceQuality.Medium;
                }
                if (frequency <= 44000)
                {
                    return VoiceQuality.High;
                }

                return VoiceQuality.Ultra;
            }

            return ToVoiceQuality(_ttsEnumerator.GetVoiceDetail(uid).Frequency);
        }

        public string GetVoiceVersion(string uid)
        {
            return _ttsEnumerator.GetVoiceDetail(uid).DataVersion;
        }

        public void Initialize(uint userId, uint password, string license)
        {
            _ttsEnumerator.SetLicense(userId, password, license);
        }

        /// <summary>
        /// Returns an adapter that owns the loaded engine, or null for an empty uid or when both
        /// load attempts fail.
        /// </summary>
        public IWelderiaSdkVoice LoadVoice(string uid)
        {
            // A null or empty uid returns before any engine is created.
            if (string.IsNullOrEmpty(uid))
            {
                return null;
            }

            ITts impl = _ttsEnumerator.CreateEngine();
            LoadError loadError = impl.Load(uid);

            if (loadError == LoadError.Success)
            {
                return new WelderiaSdkVoiceAdapter(impl);
            }

            // If the first load fails, the license is reapplied from SnapWelderiaLicense and the
            // load is retried once on a fresh engine. A second failure returns null.
            _ttsEnumerator.SetLicense(
                SnapWelderiaLicense.Instance.UserId,
                SnapWelderiaLicense.Instance.Password,
                SnapWelderiaLicense.Instance.License);

            impl = _ttsEnumerator.CreateEngine();
            loadError = impl.Load(uid);

            if (loadError == LoadError.Success)
            {
                return new WelderiaSdkVoiceAdapter(impl);
            }

            return null;
        }

        /// <summary>
        /// Yields every existing folder in order, then appends directory only if no folder equals
        /// it exactly (ordinal, so case-sensitive). With folders X and Y and directory Y the result
        /// is X, Y; with directory Z it is X, Y, Z.
        /// </summary>
        private IEnumerable<string> EnumerateTtsDataDirectories(string directory)
        {
            bool containsDirectory = false;
            foreach (var folder in _ttsEnumerator.DataFolders)
            {
                yield return folder;
                if (containsDirectory == false && folder.Equals(directory, StringComparison.Ordinal))
                {
                    containsDirectory = true;
                }
            }

            if (containsDirectory == false)
            {
                yield return directory;
            }
        }

        /// <summary>
        /// Holds one engine and one SpeechData; the engine's listener is the producer and
        /// TryGetAudioData is the consumer. Synthesize clears the shared buffer, so starting a new
        /// synthesis discards anything not yet taken from the previous one.
        /// </summary>
        private class WelderiaSdkVoiceAdapter : IWelderiaSdkVoice
        {
            private ITts _impl;
            private SpeechData _speechData;
            private CancellationToken _synthesizeCt;

            public WelderiaSdkVoiceAdapter(ITts instance)
            {
                _impl = instance;
                _impl.AddListener(OnAudioBufferReceived);
                // Output is described as mono 16-bit PCM at the current voice's frequency, read
                // once here.
                AudioFormat = new AppTtsAudioFormat
                {
                    Channels = 1,
                    BitsPerSample = 16,
                    SampleRate = _impl.CurrentVoice.Frequency,
                    AudioEncoding = TtsAudioEncoding.Pcm
                };
                _speechData = new SpeechData();
            }

            public ITtsAudioFormat AudioFormat { get; }
            /// <summary>
            /// The listener is removed before the engine is disposed, and the buffer is released
            /// after both.
            /// </summary>
            public void Dispose()
            {
                if (_impl != null)
                {
                    _impl.RemoveListener(OnAudioBufferReceived);
                    _impl.Dispose();
                    _impl = null;
                }

                _speechData?.Dispose();
                _speechData = null;
            }
            /// <summary>
            /// Records the token, empties the buffer, converts speed, pitch and volume to SDK
            /// units, and starts speaking into the buffer without waiting. It returns true in every
            /// case, and the audio arrives later through OnAudioBufferReceived.
            /// </summary>
            public bool Synthesize(string text, float speed, float pitch, float volume, CancellationToken cancellationToken)
            {
                _synthesizeCt = cancellationToken;
                _speechData.Clear();
                _impl.Speed = ToSdkSpeed(speed);
                _impl.VoiceShaping = ToSdkVoiceShaping(pitch);
                _impl.Volume = ToSdkVolume(volume);
                _impl.SpeakToBufferAsync(text);
                return true;
            }

            /// <summary>
            /// Polled by the consumer: true means keep polling, even if data is null because no
            /// chunk has arrived yet, and false means the stream is over, cancelled or disposed.
            /// </summary>
            public bool TryGetAudioData(out byte[] data, out IReadOnlyList<ValueTuple<int, int, int>> markers)
            {
                data = null;
                markers = null;
                if (_speechData == null)
                {
                    return false;
                }

                // Cancellation is noticed only here and at the text-end event. The buffer is
                // force-finished before the engine is stopped, so this poll and every later one
                // returns false.
                if (_synthesizeCt.IsCancellationRequested)
                {
                    _speechData.Finish(false);
                    _impl.Stop();
                }

                return _speechData.TryTake(out data, out markers);
            }

            /// <summary>
            /// Ignores null args; audio and then markers from one callback are added in that order.
            /// </summary>
            private void OnAudioBufferReceived(object sender, ITtsAudioBufferEventArgs args)
            {
                if (args == null)
                {
                    return;
                }

                if (args.Buffer != null && args.Buffer.Length > 0)
                {
                    // Each element of the buffer is converted with BitConverter.GetBytes, in the
                    // machine's byte order, and the bytes are joined into one chunk per callback.
                    _speechData.TryAdd(args.Buffer.SelectMany(BitConverter.GetBytes).ToArray());
                }

                if (args.Events != null)
                {
                    var wordPositions = args.Events.OfType<ITtsWordPositionEventArgs>();
                    foreach (var wordPosition in wordPositions)
                    {
                        // Each word becomes a marker holding its sample position plus its
                        // character position and length in the text.
                        _speechData.TryAdd((int)wordPosition.SamplePosition, (wordPosition.Position, wordPosition.Length));
                    }

                    // At the end of the text, an uncancelled run finishes normally so queued
                    // chunks can still be taken. A cancelled run is force-finished, which stops
                    // the output at once.
                    var endArg = args.Events.OfType<ITtsTextEndEventArgs>().Any();
                    if (endArg)
                    {
                        _speechData.Finish(_synthesizeCt.IsCancellationRequested == false);
                    }
                }
            }

            /// <summary>
            /// Maps -1..1 around the median: 0 gives DefaultSpeed 100, -1 gives 112 - 87 = 25, 0.5
            /// gives 112 + 44 = 156, and 1 gives 200. Input is not clamped, so values outside -1..1
            /// land outside 25..200.
            /// </summary>
            private static int ToSdkSpeed(float speed)
            {
                int retValue = DefaultSpeed;
                if (speed < 0)
                {
                    retValue = MedianSpeed - (int)Math.Round(LowRangeSpeed * Math.Abs(speed));
                }
                else if (speed > 0)
                {
                    retValue = MedianSpeed + (int)Math.Round(HighRangeSpeed * speed);
                }

                return retValue;
            }

            /// <summary>
            /// Uses the same scheme for pitch: 0 gives 100, -0.5 gives 105 - 18 = 87, and 1 gives
            /// 140. Input is not clamped.
            /// </summary>
            private static int ToSdkVoiceShaping(float pitch)
            {
                int retValue = DefaultVoiceShaping;
                if (pitch < 0)
                {
                    retValue = MedianVoiceShaping - (int)Math.Round(LowRangeVoiceShaping * Math.Abs(pitch));
                }
                else if (pitch > 0)
                {
                    retValue = MedianVoiceShaping + (int)Math.Round(HighRangeVoiceShaping * pitch);
                }

                return retValue;
            }

            /// <summary>
            /// Unlike speed and pitch, volume is clamped to 0..2, with 1 as neutral. So 0 gives 0,
            /// 0.5 gives 100 - 50 = 50, 1 gives 100, 1.5 gives 150, and 3 is treated as 2, giving
            /// 200.
            /// </summary>
            private static int ToSdkVolume(float volume)
            {
                int retValue = DefaultVolume;
                volume = volume < 0 ? 0 : volume > 2 ? 2 : volume;
                if (volume < 1.0)
                {
                    retValue = MedianVolume - (int)Math.Round(LowRangeVolume * (1.0f - volume));
                }
                else if (volume > 1.0)
                {
                    retValue = MedianVolume + (int)Math.Round(HighRangeVolume * (volume - 1.0f));
                }

                return retValue;
            }

            /// <summary>
            /// Buffer shared between the engine callback and the polling consumer. Audio chunks go
            /// into a BlockingCollection and markers into a queue, with the lock covering every
            /// access except Dispose.
            /// </summary>
            private class SpeechData : IDisposable
            {
                private readonly object _lock;
                private ConcurrentQueue<Marker> _markers;
                private BlockingCollection<byte[]> _samples;
                /// <summary>
                /// Set only by Finish(false) and reset by Clear; once set, TryTake returns false
                /// even if chunks remain.
                /// </summary>
                private volatile bool _forceComplete;

                public SpeechData()
                {
                    _lock = new object();
                    Clear();
                }

                /// <summary>
                /// A disposed buffer counts as complete.
                /// </summary>
                public bool IsAddingComplete
                {
                    get
                    {
                        lock (_lock)
                        {
                            if (_samples == null)
                            {
                                return true;
                            }

                            return _samples.IsAddingCompleted;
                        }
                    }
                }

                public void Dispose()
                {
                    _samples?.Dispose();
                    _samples = null;
                }

                /// <summary>
                /// Replaces both collections instead of emptying them, which also undoes an earlier
                /// CompleteAdding.
                /// </summary>
                public void Clear()
                {
                    lock (_lock)
                    {
                        _samples = new BlockingCollection<byte[]>();
                        _markers = new ConcurrentQueue<Marker>();
                        _forceComplete = false;
                    }
                }

                /// <summary>
                /// Chunks arriving after Finish or Dispose are dropped silently instead of
                /// throwing.
                /// </summary>
                public void TryAdd(byte[] data)
                {
                    lock (_lock)
                    {
                        if (_samples == null)
                        {
                            return;
                        }

                        if (_samples.IsAddingCompleted)
                        {
                            return;
                        }

                        try
                        {
                            _samples.Add(data);
                        }
                        catch (InvalidOperationException)
                        {
                        }
                    }
                }

                /// <summary>
                /// Markers are refused once adding is complete, the same as audio chunks, even
                /// though they go to a separate queue.
                /// </summary>
                public void TryAdd(int sampleOffset, (int, int) characterRange)
                {
                    lock (_lock)
                    {
                        if (_samples == null)
                        {
                            return;
                        }

                        if (_samples.IsAddingCompleted)
                        {
                            return;
                        }

                        try
                        {
                            _markers.Enqueue(new Marker
                            {
                                SampleOffset = sampleOffset,
                                CharacterRange = characterRange
                            });
                        }
                        catch (InvalidOperationException)
                        {
                        }
                    }
                }

                /// <summary>
                /// Non-blocking take of at most one chunk plus all markers queued so far; markers
                /// stays null when none are waiting.
                /// </summary>
                public bool TryTake(out byte[] data, out IReadOnlyList<ValueTuple<int, int, int>> markers)
                {
                    lock (_lock)
                    {
                        data = null;
                        markers = null;
                        if (_samples == null)
                        {
                            return false;
                        }

                        if (_forceComplete)
                        {
                            return false;
                        }

                        // IsCompleted is true only after Finish and once every chunk has been
                        // taken, so a normal finish still lets the buffer drain.
                        if (_samples.IsCompleted)
                        {
                            return false;
                        }

                        // TryTake without a timeout returns at once; when no chunk is waiting,
                        // data stays null but the method still reports true.
                        var _ = _samples.TryTake(out data);
                        
                        if (_markers.Count > 0)
                        {
                            var m = new List<ValueTuple<int, int, int>>();
                            while (true)
                            {
                                if(_markers.TryDequeue(out var marker) == false)
                                {
                                    break;
                                }
                                m.Add((marker.SampleOffset, marker.CharacterRange.Item1, marker.CharacterRange.Item2));
                            }
                            markers = m;
                        }
                        return true;
                    }
                }

                /// <summary>
                /// Ends adding. With processAllSamples true, queued chunks stay takeable; with
                /// false, TryTake also fails immediately.
                /// </summary>
                public void Finish(bool processAllSamples)
                {
                    lock (_lock)
                    {
                        if (_samples == null)
                        {
                            return;
                        }

                        if (processAllSamples == false)
                        {
                            _forceComplete = true;
                        }

                        _samples.CompleteAdding();
                    }
                }

                private class Marker
                {
                    public int SampleOffset { get; set; }
                    public ValueTuple<int, int> CharacterRange { get; set; }
                }
            }
        }
    }
}
