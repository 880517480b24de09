/*
 * Implements ITheVoiceKeeperEngine by forwarding every member to an inner engine that is created
 * on first use. On the first access to Impl, FactoryTheVoiceKeeperTts checks the process
 * architecture. On Arm64 it returns a stub that reports engine info but offers no voices.
 * Otherwise it builds TheVoiceKeeperEngine from a voice path provider, an IoC-resolved audio
 * streamer factory, a JSON metadata reader and an SDK-methods object whose models use a fixed PCM
 * format. The file also holds an Arm64 engine class with per-voice speaking state and adapter type
 * conversions; most of that class's engine operations throw PlatformNotSupportedException.
 */
using DranoRix.Windows;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Snap.Core.Utilities;
using Briteza.Tts;
using Briteza.Tts.TheVoiceKeeper;
using VoiceAge = Briteza.Tts.VoiceAge;
using VoiceGender = Briteza.Tts.VoiceGender;

namespace Snap.Windows.WinUI.Common.ServiceImpl;

public class WinUiTheVoiceKeeperEngine : ITheVoiceKeeperEngine
{
    /// <summary>
    /// Stays null until Impl is first read; nothing about the engine is resolved or constructed
    /// before then.
    /// </summary>
    private ITheVoiceKeeperEngine _impl;

    /// <summary>
    /// Creates the engine once and caches it, so every later forwarding call reuses the same inner
    /// instance and its state.
    /// </summary>
    private ITheVoiceKeeperEngine Impl => _impl ??= FactoryTheVoiceKeeperTts();

    /// <summary>
    /// Each forwarding member reads Impl through an ITtsEngine cast, so the first call to any of
    /// them triggers engine creation.
    /// </summary>
    public TtsEngineInfo Info => ((ITtsEngine)Impl).Info;

    public bool CanUninstallVoice(TtsVoiceInfo voiceInfo)
    {
        return ((ITtsEngine)Impl).CanUninstallVoice(voiceInfo);
    }

    public ITtsVoice FactoryVoice(TtsVoiceInfo info)
    {
        return ((ITtsEngine)Impl).FactoryVoice(info);
    }

    public string GetPreferredPreviewText(TtsVoiceInfo voiceInfo)
    {
        return ((ITtsEngine)Impl).GetPreferredPreviewText(voiceInfo);
    }

    public Task<IReadOnlyList<TtsVoiceInfo>> GetVoicesAsync(CancellationToken cancellationToken)
    {
        return ((ITtsEngine)Impl).GetVoicesAsync(cancellationToken);
    }

    public Task<TtsVoiceInfo> InstallVoiceAsync(string voiceDataLocation, ITtsZipFileService zipFileService, ITtsOperationProgressCallback<bool> progressCallback, CancellationToken cancellationToken)
    {
        return ((ITtsEngine)Impl).InstallVoiceAsync(voiceDataLocation, zipFileService, progressCallback, cancellationToken);
    }

    public Task<bool> UninstallVoiceAsync(TtsVoiceInfo voiceInfo)
    {
        return ((ITtsEngine)Impl).UninstallVoiceAsync(voiceInfo);
    }

    private static ITheVoiceKeeperEngine FactoryTheVoiceKeeperTts()
    {
        // Tests the architecture of the running process, not the machine, so an x64 process
        // running under emulation on Arm64 reports X64 and gets the full engine.
        if (RuntimeInformation.ProcessArchitecture == Architecture.Arm64)
        {
            return new TheVoiceKeeperEngineStub();
        }
        // The streamer factory is resolved from CoreIoc at this moment, so the container must
        // already be configured when Impl is first read.
        return new TheVoiceKeeperEngine(new Snap.Core.Tts.SnapTtsTheVoiceKeeperVoicePathProvider(), Snap.Core.Ioc.CoreIoc.Provider.Resolve<ITtsAudioStreamerFactory>(), new TheVoiceKeeperMetaInfoProvider(), new AlmaguTheVoiceKeeperTts());
    }

    /// <summary>
    /// Supplies voice metadata to the engine by reading a JSON file into a Metadata object.
    /// </summary>
    private class TheVoiceKeeperMetaInfoProvider : ITheVoiceKeeperMetadataProvider
    {
        private class Metadata : ITheVoiceKeeperMetadata
        {
            public string Language { get; set; }
            public string Version { get; set; }
            public string EngineVersion { get; set; }
            public string Name { get; set; }
            public string Age { get; set; }
            public string Locale { get; set; }
            public string Gender { get; set; }
        }

        /// <summary>
        /// Returns null when the file does not exist; malformed JSON makes JsonSerializer throw a
        /// JsonException out of this method.
        /// </summary>
        public ITheVoiceKeeperMetadata GetMetadata(string jsonFile)
        {
            if (!File.Exists(jsonFile))
            {
                return null;
            }

            using var metadataFileReader = File.OpenText(jsonFile);
            // Case-insensitive matching lets a key such as "language" or "LANGUAGE" fill the
            // Language property.
            Metadata metadata = JsonSerializer.Deserialize<Metadata>(metadataFileReader.ReadToEnd(), new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            });
            
            // When the file has no locale, Language is used instead; for example a file with only
            // "language": "en-US" gets Locale "en-US" before it is conformed.
            metadata.Locale ??= metadata.Language;
            // The conformed value replaces Locale, so callers only ever see the converted form.
            metadata.Locale = Briteza.LanguageModel.Core.LanguageUtilities.ConformToDotNet(metadata.Locale);
            return metadata;
        }
    }

    /// <summary>
    /// SDK-methods object given to the engine: Initialize, StopSynthesize, Dispose and FreeModel do
    /// nothing, and Version is a fixed string.
    /// </summary>
    private class AlmaguTheVoiceKeeperTts : ITheVoiceKeeperSdkMethods
    {
        public string Version { get; } = "0.0.0.0";

        /// <summary>
        /// Pairs a model path with its audio format; implementing ITtsAudioFormatProvider lets
        /// consumers query the format from the model object.
        /// </summary>
        private class TheVoiceKeeperSdkModel : ITheVoiceKeeperSdkModel, ITtsAudioFormatProvider
        {
            public ITtsAudioFormat AudioFormat { get; }

            public string ModelPath { get; }

            public TheVoiceKeeperSdkModel(string modelPath, uint channels, uint sampleRate, uint bitsPerSample)
            {
                ModelPath = modelPath;
                // The unsigned inputs are cast to int for the format object; the values passed by
                // LoadModel are small, so the casts keep their values.
                AudioFormat = new Snap.Core.Tts.AppTtsAudioFormat
                {
                    Channels = (int)channels,
                    SampleRate = (int)sampleRate,
                    BitsPerSample = (int)bitsPerSample,
                    AudioEncoding = TtsAudioEncoding.Pcm
                };
            }
        }

        public void Initialize(string enginePath, string cachePath, int maxCacheSize, string licenseKey)
        {
        }

        public ITheVoiceKeeperSdkModel LoadModel(string modelPath)
        {
            // Every model gets the same format: mono, 22050 Hz, 16-bit PCM, which is 22050 × 2 =
            // 44100 bytes of audio per second. The model file is not opened.
            return new TheVoiceKeeperSdkModel(modelPath, 1u, 22050u, 16u);
        }

        public Stream Synthesize(ITheVoiceKeeperSdkModel model, string text, float speed, float pitch)
        {
            // Ignores the model, text, speed and pitch and returns a new empty stream each time,
            // so a reader gets zero bytes.
            return new MemoryStream();
        }

        public void StopSynthesize()
        {
        }

        public void Dispose()
        {
        }

        public void FreeModel(ITheVoiceKeeperSdkModel model)
        {
        }
    }

    /// <summary>
    /// Engine used on Arm64 processes. It reports engine info, but lists no voices, creates a null
    /// voice, gives empty preview text, yields null on install and false on uninstall.
    /// </summary>
    private class TheVoiceKeeperEngineStub : ITheVoiceKeeperEngine
    {
        public TtsEngineInfo Info { get; }

        public TheVoiceKeeperEngineStub()
        {
            // Carries the same identity values as TheVoiceKeeperEngineArm64.Info, including the
            // Uid.
            Info = new TtsEngineInfo
            {
                DisplayName = "The Voice Keeper",
                Manufacturer = "Almagu",
                Name = "The Voice Keeper TTS",
                Version = "1.0",
                Uid = "3EDEDF15-9E97-40A2-8EDD-ED4F2C0305D2"
            };
        }

        public bool CanUninstallVoice(TtsVoiceInfo voiceInfo)
        {
            return false;
        }

        public ITtsVoice FactoryVoice(TtsVoiceInfo info)
        {
            return null;
        }

        public string GetPreferredPreviewText(TtsVoiceInfo voiceInfo)
        {
            return "";
        }

        public Task<IReadOnlyList<TtsVoiceInfo>> GetVoicesAsync(CancellationToken cancellationToken)
        {
            return Task.FromResult((IReadOnlyList<TtsVoiceInfo>)new List<TtsVoiceInfo>());
        }

        public Task<TtsVoiceInfo> InstallVoiceAsync(string voiceDataLocation, ITtsZipFileService zipFileService, ITtsOperationProgressCallback<bool> progressCallback, CancellationToken cancellationToken)
        {
            return Task.FromResult<TtsVoiceInfo>(null);
        }

        public Task<bool> UninstallVoiceAsync(TtsVoiceInfo voiceInfo)
        {
            return Task.FromResult(false);
        }
    }

    private class TheVoiceKeeperEngineArm64 : ITheVoiceKeeperEngine
    {
        /// <summary>
        /// Voice tracked by its owning engine through InstanceId, with a three-state speaking flag
        /// that Speak sets and OnReadTextEvent clears.
        /// </summary>
        private class TheVoiceKeeperVoiceArm64 : ITtsVoice, ITtsAudioFormatProvider
        {
            private enum State
            {
                Idle,
                Halting,
                Speaking
            }

            private readonly TheVoiceKeeperEngineArm64 _owner;

            private SpeechCallback _activeSpeech;

            /// <summary>
            /// Marked volatile because Speak and OnReadTextEvent, which arrives through the
            /// main-thread dispatcher, may read and write it on different threads.
            /// </summary>
            private volatile State _state;

            public Guid InstanceId { get; }

            public TtsVoiceInfo Info { get; }

            public ITtsAudioFormat AudioFormat { get; }

            public float Rate { get; set; }

            public bool CanConfigurePitch => false;

            public float Pitch { get; set; }

            public bool CanBoost => false;

            public bool Boost { get; set; }

            public float? Volume { get; set; }

            /// <summary>
            /// Halting still counts as speaking; only Idle reports false.
            /// </summary>
            public bool IsSpeaking
            {
                get
                {
                    return _state switch
                    {
                        State.Halting => true,
                        State.Speaking => true, 
                        _ => false,
                    };
                }
            }

            /// <summary>
            /// Both accessors ignore the handler, so subscribers never receive error callbacks from
            /// this voice.
            /// </summary>
            public event EventHandler<Exception> SpeechError
            {
                add
                {
                }
                remove
                {
                }
            }

            public TheVoiceKeeperVoiceArm64(TheVoiceKeeperEngineArm64 owner, Guid instanceId, TtsVoiceInfo info)
            {
                _owner = owner;
                InstanceId = instanceId;
                Info = info;
            }

            /// <summary>
            /// Disposal is handled by the owner, which removes this voice from its InstanceId map.
            /// </summary>
            public void Dispose()
            {
                _owner.DisposeVoice(this);
            }

            public void Speak(ISpeakable speakable, ITtsAudioStreamer streamer, SpeechDelegate speechDelegate, object tag)
            {
                // The streamer overload is not available for this voice; only the playback-device
                // overload starts speech.
                throw new System.PlatformNotSupportedException();
            }

            public void Speak(ISpeakable speakable, string playbackDeviceId, SpeechDelegate speechDelegate, object tag)
            {
                // A voice with an empty InstanceId cannot be matched to engine events, so the
                // request is dropped silently.
                if (InstanceId == Guid.Empty)
                {
                    return;
                }
                // Zero is State.Idle, so a call made while Speaking or Halting is dropped rather
                // than queued.
                if (_state != 0)
                {
                    return;
                }
                // The state is set before the async work starts, so a second Speak made right away
                // returns at the check above.
                _state = State.Speaking;
                // Speak does not wait for the task and returns before the device lookup; the state
                // stays Speaking until OnReadTextEvent receives an End event.
                SpeakAsync(speakable, playbackDeviceId, speechDelegate, tag).FireAndForget(null);
            }

            private async System.Threading.Tasks.Task SpeakAsync(ISpeakable speakable, string playbackDeviceId, SpeechDelegate speechDelegate, object tag)
            {
                // An empty device id skips the lookup; an id that is unknown or whose device is
                // disconnected is reset to "".
                if (!string.IsNullOrEmpty(playbackDeviceId))
                {
                    Briteza.AudioOutputDevices.IAudioOutputDevice device = await AudioOutputDeviceCollection.TryGetDevice(playbackDeviceId);
                    if (device == null || !device.IsConnected)
                    {
                        playbackDeviceId = "";
                    }
                }
                // Stored so that OnReadTextEvent can forward later progress events to the caller's
                // delegate and tag.
                _activeSpeech = new SpeechCallback(speakable, speechDelegate, tag);
                throw new System.PlatformNotSupportedException();
            }

            public bool Halt()
            {
                throw new System.PlatformNotSupportedException();
            }

            /// <summary>
            /// Every event is forwarded first; only End resets the state to Idle, while Start and
            /// Word leave it Speaking.
            /// </summary>
            public void OnReadTextEvent(ReadTextEvent eevent)
            {
                _activeSpeech?.Invoke(eevent);
                if (eevent.Trigger == ReadTextTrigger.End)
                {
                    _state = State.Idle;
                }
            }
        }

        /// <summary>
        /// Treats two adapter voice infos as equal when both DisplayName and Language match exactly
        /// with ordinal, case-sensitive comparison, so "en-US" and "en-us" differ.
        /// </summary>
        private class AdapterTtsVoiceInfoComparer : IEqualityComparer<Snap.Windows.Adapter.Contracts.Tts.AdapterTtsVoiceInfo>
        {
            public bool Equals(Snap.Windows.Adapter.Contracts.Tts.AdapterTtsVoiceInfo x, Snap.Windows.Adapter.Contracts.Tts.AdapterTtsVoiceInfo y)
            {
                if (x.DisplayName.Equals(y.DisplayName, StringComparison.Ordinal) && x.Language.Equals(y.Language, StringComparison.Ordinal))
                {
                    return true;
                }
                return false;
            }

            public int GetHashCode(Snap.Windows.Adapter.Contracts.Tts.AdapterTtsVoiceInfo obj)
            {
                return obj.GetHashCode();
            }
        }

        /// <summary>
        /// The logger and Dispatcher are resolved from CoreIoc when the engine is constructed, so
        /// the container must be ready by then.
        /// </summary>
        private readonly Microsoft.Extensions.Logging.ILogger _logger = Snap.Core.Ioc.CoreIoc.Provider.Resolve<Microsoft.Extensions.Logging.ILogger<TheVoiceKeeperEngineArm64>>();

        private readonly Snap.Core.IMainThreadAsyncDispatcher Dispatcher = Snap.Core.Ioc.CoreIoc.Provider.Resolve<Snap.Core.IMainThreadAsyncDispatcher>();

        /// <summary>
        /// Static cached values are shared by every instance of this engine and are computed on
        /// first access.
        /// </summary>
        private static string _voiceInstallPath;

        /// <summary>
        /// Maps InstanceId to voice so that adapter events tagged with a Guid can find their voice;
        /// it stays null until FactoryVoice first runs.
        /// </summary>
        private System.Collections.Generic.Dictionary<Guid, TheVoiceKeeperVoiceArm64> _voices;

        private static Briteza.AudioOutputDevices.IAudioOutputDeviceCollection _audioOutputDeviceCollection;

        private static AdapterTtsVoiceInfoComparer _voiceInfoComparer;

        public TtsEngineInfo Info { get; }

        /// <summary>
        /// Resolved once per process; later reads return the cached path.
        /// </summary>
        private static string VoiceInstallPath => _voiceInstallPath ?? (_voiceInstallPath = ComputeVoiceInstallPath());

        private static Briteza.AudioOutputDevices.IAudioOutputDeviceCollection AudioOutputDeviceCollection => _audioOutputDeviceCollection ?? (_audioOutputDeviceCollection = Snap.Core.Ioc.CoreIoc.Provider.Resolve<Briteza.AudioOutputDevices.IAudioOutputDeviceCollection>());

        private static AdapterTtsVoiceInfoComparer VoiceInfoComparer => _voiceInfoComparer ?? (_voiceInfoComparer = new AdapterTtsVoiceInfoComparer());

        public TheVoiceKeeperEngineArm64()
        {
            Info = new TtsEngineInfo
            {
                DisplayName = "The Voice Keeper",
                Manufacturer = "Almagu",
                Name = "The Voice Keeper TTS",
                Version = "1.0",
                Uid = "3EDEDF15-9E97-40A2-8EDD-ED4F2C0305D2"
            };
        }

        public bool CanUninstallVoice(TtsVoiceInfo voiceInfo)
        {
            throw new System.PlatformNotSupportedException();
        }

        public ITtsVoice FactoryVoice(TtsVoiceInfo info)
        {
            // The map is created before the throw, so after any FactoryVoice call _voices is
            // non-null.
            _voices ??= new Dictionary<Guid, TheVoiceKeeperVoiceArm64>();
            throw new System.PlatformNotSupportedException();
        }

        public string GetPreferredPreviewText(TtsVoiceInfo voiceInfo)
        {
            // Unlike the other members, this returns null instead of throwing.
            return null;
        }

        public Task<IReadOnlyList<TtsVoiceInfo>> GetVoicesAsync(CancellationToken cancellationToken)
        {
            throw new System.PlatformNotSupportedException();
        }

        public Task<TtsVoiceInfo> InstallVoiceAsync(string voiceDataLocation, ITtsZipFileService zipFileService, ITtsOperationProgressCallback<bool> progressCallback, CancellationToken cancellationToken)
        {
            throw new System.PlatformNotSupportedException();
        }

        public Task<bool> UninstallVoiceAsync(TtsVoiceInfo voiceInfo)
        {
            throw new System.PlatformNotSupportedException();
        }

        /// <summary>
        /// Returns silently when the map was never created or the voice is not in it, so disposing
        /// an unknown or already removed voice is a no-op.
        /// </summary>
        private void DisposeVoice(TheVoiceKeeperVoiceArm64 voice)
        {
            if (_voices == null)
            {
                return;
            }
            if (!_voices.ContainsKey(voice.InstanceId))
            {
                return;
            }
            _voices.Remove(voice.InstanceId);
            throw new System.PlatformNotSupportedException();
        }

        /// <summary>
        /// Adapter events arrive tagged with a voice Guid in Item1 and are handled on the main
        /// thread, where the map is read.
        /// </summary>
        private void OnAdapterReadTextEvent(object sender, (Guid, Snap.Windows.Adapter.Contracts.Tts.AdapterReadTextEvent) args)
        {
            // The handler is not awaited; failures of the dispatched work are passed to
            // FireAndForget together with _logger.
            Dispatcher.ExecuteOnMainThreadAsync(() =>
            {
                if (_voices == null)
                {
                    return;
                }
                // Events for a Guid with no registered voice are ignored.
                if (_voices.TryGetValue(args.Item1, out var value))
                {
                    value.OnReadTextEvent(ToTtsReadTextEvent(args.Item2));
                }
            }, true).FireAndForget(_logger);
        }

        private static string ComputeVoiceInstallPath()
        {
            // Uses the first path of type User; First throws InvalidOperationException when the
            // provider returns no such path.
            return new Snap.Core.Tts.SnapTtsTheVoiceKeeperVoicePathProvider().GetVoicePaths().First((p) => p.Type == VoicePathType.User).Path;
        }

        /// <summary>
        /// The Tag is passed on only if it is a string array; any other Tag value becomes null.
        /// </summary>
        private static Snap.Windows.Adapter.Contracts.Tts.AdapterTtsVoiceInfo ToAdapterVoiceInfo(TtsVoiceInfo info)
        {
            return new Snap.Windows.Adapter.Contracts.Tts.AdapterTtsVoiceInfo
            {
                DisplayName = info.DisplayName,
                Language = info.Language,
                Age = ToAdapterVoiceAge(info.Age),
                Gender = ToAdapterVoiceGender(info.Gender),
                Version = info.Version,
                Tag = info.Tag as string[]
            };
        }

        /// <summary>
        /// Anything not listed, including Thirties itself, maps to Thirties.
        /// </summary>
        private static Snap.Windows.Adapter.Contracts.Tts.AdapterVoiceAge ToAdapterVoiceAge(VoiceAge age)
        {
            switch (age)
            {
            case VoiceAge.Child:
                return Snap.Windows.Adapter.Contracts.Tts.AdapterVoiceAge.Child;
            case VoiceAge.Teen:
                return Snap.Windows.Adapter.Contracts.Tts.AdapterVoiceAge.Teen;
            case VoiceAge.Twenties:
                return Snap.Windows.Adapter.Contracts.Tts.AdapterVoiceAge.Twenties;
            case VoiceAge.SixtyPlus:
                return Snap.Windows.Adapter.Contracts.Tts.AdapterVoiceAge.SixtyPlus;
            default:
                return Snap.Windows.Adapter.Contracts.Tts.AdapterVoiceAge.Thirties;
            }
        }

        /// <summary>
        /// Any gender other than Female or Male maps to Unknown.
        /// </summary>
        private static Snap.Windows.Adapter.Contracts.Tts.AdapterVoiceGender ToAdapterVoiceGender(VoiceGender gender)
        {
            switch (gender)
            {
            case VoiceGender.Female:
                return Snap.Windows.Adapter.Contracts.Tts.AdapterVoiceGender.Female;
            case VoiceGender.Male:
                return Snap.Windows.Adapter.Contracts.Tts.AdapterVoiceGender.Male;
            default:
                return Snap.Windows.Adapter.Contracts.Tts.AdapterVoiceGender.Unknown;
            }
        }

        /// <summary>
        /// Every converted voice gets an empty Key and Natural quality. Only the first Tag element
        /// is kept, so Tag must be non-null with at least one element or the indexing throws.
        /// </summary>
        private static TtsVoiceInfo ToTtsVoiceInfo(Snap.Windows.Adapter.Contracts.Tts.AdapterTtsVoiceInfo info, string engineUid)
        {
            return new TtsVoiceInfo
            {
                EngineUid = engineUid,
                DisplayName = info.DisplayName,
                Key = "",
                Language = info.Language,
                Age = ToTtsVoiceAge(info.Age),
                Gender = ToTtsVoiceGender(info.Gender),
                Quality = VoiceQuality.Natural,
                Version = info.Version,
                Tag = info.Tag[0]
            };
        }

        /// <summary>
        /// Mirrors ToAdapterVoiceAge: any age not listed falls back to Thirties.
        /// </summary>
        private static VoiceAge ToTtsVoiceAge(Snap.Windows.Adapter.Contracts.Tts.AdapterVoiceAge age)
        {
            switch (age)
            {
            case Snap.Windows.Adapter.Contracts.Tts.AdapterVoiceAge.Child:
                return VoiceAge.Child;
            case Snap.Windows.Adapter.Contracts.Tts.AdapterVoiceAge.Teen:
                return VoiceAge.Teen;
            case Snap.Windows.Adapter.Contracts.Tts.AdapterVoiceAge.Twenties:
                return VoiceAge.Twenties;
            case Snap.Windows.Adapter.Contracts.Tts.AdapterVoiceAge.SixtyPlus:
                return VoiceAge.SixtyPlus;
            default:
                return VoiceAge.Thirties;
            }
        }

        /// <summary>
        /// Mirrors ToAdapterVoiceGender: any value other than Female or Male becomes Unknown.
        /// </summary>
        private static VoiceGender ToTtsVoiceGender(Snap.Windows.Adapter.Contracts.Tts.AdapterVoiceGender gender)
        {
            switch (gender)
            {
            case Snap.Windows.Adapter.Contracts.Tts.AdapterVoiceGender.Female:
                return VoiceGender.Female;
            case Snap.Windows.Adapter.Contracts.Tts.AdapterVoiceGender.Male:
                return VoiceGender.Male;
            default:
                return VoiceGender.Unknown;
            }
        }

        /// <summary>
        /// Unknown triggers are treated as word progress, using the event's offset and length, the
        /// same as Word.
        /// </summary>
        private static ReadTextEvent ToTtsReadTextEvent(Snap.Windows.Adapter.Contracts.Tts.AdapterReadTextEvent rte)
        {
            // Start and End become the shared ReadTextEvent instances; only word events carry the
            // offset and length.
            switch (rte.Trigger)
            {
            case Snap.Windows.Adapter.Contracts.Tts.AdapterReadTextTrigger.Start:
                return ReadTextEvent.Start;
            case Snap.Windows.Adapter.Contracts.Tts.AdapterReadTextTrigger.Word:
                return ReadTextEvent.WordEvent(rte.TextOffset, rte.TextLength);
            case Snap.Windows.Adapter.Contracts.Tts.AdapterReadTextTrigger.End:
                return ReadTextEvent.End;
            default:
                return ReadTextEvent.WordEvent(rte.TextOffset, rte.TextLength);
            }
        }
    }
}
