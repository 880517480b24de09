/*
 * Supplies the app's native TTS engine by choosing, on first use, between a .NET engine alone and
 * a composite of that engine plus an adapter-backed SAPI engine. The adapter engine is added only
 * when a 32-bit non-Microsoft SAPI voice is registered, or always when the process runs on Arm64.
 * Every public member forwards to that lazily built implementation. The composite merges voice
 * lists from its sources in order, skips equivalent duplicates, and sends voice creation back to
 * the source that listed the voice. The adapter engine converts voice info to and from the adapter
 * contract types and tracks remote voices by instance Guid. It receives read-text events only
 * while at least one voice exists and delivers them to the matching voice on the main thread.
 */
using Microsoft.Extensions.Logging;
using Snap.Windows.Adapter.Client;
using Snap.Core;
using Snap.Core.Ioc;
using Snap.Core.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Briteza.AudioOutputDevices;
using Briteza.Tts;
using Briteza.Tts.Net;
using Win32RegistryView = Microsoft.Win32.RegistryView;
using Win32RegistryHive = Microsoft.Win32.RegistryHive;
using Win32RegistryKey = Microsoft.Win32.RegistryKey;
using Win32RegistryValueKind = Microsoft.Win32.RegistryValueKind;


namespace Snap.Windows.WinUI.Common.ServiceImpl;


public class WinUiNativeEngine : INativeEngine
{
   #region Constants
   /// <summary>
   /// Read from HKLM in the 32-bit registry view, so a 64-bit process sees voices registered for
   /// 32-bit SAPI.
   /// </summary>
   private const string VoiceTokensKeyName = @"SOFTWARE\Microsoft\Speech\Voices\Tokens";
   private const string AttributesKeyName = "Attributes";
   private const string VendorValueName = "Vendor";
   private const string MicrosoftVendorValue = "Microsoft";
   #endregion

   private INativeEngine? _impl;
   /// <summary>
   /// The implementation is created on the first access of any engine member and reused afterwards,
   /// so the registry probe runs once per instance.
   /// </summary>
   private INativeEngine Impl => _impl ??= FactoryNativeEngine();



   #region ITtsEngine

   public TtsEngineInfo Info
      => Impl.Info;

   public bool CanUninstallVoice(TtsVoiceInfo voiceInfo)
      => Impl.CanUninstallVoice(voiceInfo);

   public ITtsVoice FactoryVoice(TtsVoiceInfo info)
      => Impl.FactoryVoice(info);

   public string? GetPreferredPreviewText(TtsVoiceInfo voiceInfo)
      => Impl.GetPreferredPreviewText(voiceInfo);

   public Task<IReadOnlyList<TtsVoiceInfo>> GetVoicesAsync(CancellationToken cancellationToken)
      => Impl.GetVoicesAsync(cancellationToken);

   public Task<TtsVoiceInfo?> InstallVoiceAsync(
      string voiceDataLocation,
      ITtsZipFileService zipFileService,
      ITtsOperationProgressCallback<bool> progressCallback,
      CancellationToken cancellationToken) => Impl.InstallVoiceAsync(voiceDataLocation, zipFileService, progressCallback, cancellationToken);

   public Task<bool> UninstallVoiceAsync(TtsVoiceInfo voiceInfo)
      => Impl.UninstallVoiceAsync(voiceInfo);
   #endregion

   #region Code

   /// <summary>
   /// The .NET engine is passed first, which makes it supply the composite's Info and means its
   /// voices win over equivalent adapter voices.
   /// </summary>
   private INativeEngine FactoryNativeEngine()
   {
      INativeEngine netEngine = new NetNativeEngine(CoreIoc.Provider.Resolve<ITtsAudioStreamerFactory>());
      if (!Are32BitNonMsSapiVoicesInstalled())
         return netEngine;

      INativeEngine adapterEngine = new AdapterNativeEngine();
      return new CompositeNativeEngine(netEngine, adapterEngine);
   }


   ///  <summary>
   ///    Determines whether the voices that come from non-Microsoft SAPI voices installed is installed.
   ///  </summary>
   private bool Are32BitNonMsSapiVoicesInstalled()
   {
      // On Arm64 the registry is not inspected and the adapter engine is always included.
      if (RuntimeInformation.ProcessArchitecture == Architecture.Arm64)
         return true;

      try
      {
         using var baseKey = Win32RegistryKey.OpenBaseKey(Win32RegistryHive.LocalMachine, Win32RegistryView.Registry32);
         using var voicesTokenKey = baseKey.OpenSubKey(VoiceTokensKeyName);
         if (voicesTokenKey == null)
            return false;

         // Returns true at the first token that is not a Microsoft voice. Example: tokens A
         // (Vendor "microsoft") and B (no Attributes subkey) give true at B, because B is not
         // proven to be Microsoft.
         var voiceKeyNames = voicesTokenKey.GetSubKeyNames();
         foreach (var voiceKeyName in voiceKeyNames)
         {
            using var voiceKey = voicesTokenKey.OpenSubKey(voiceKeyName);
            if (voiceKey == null)
               continue;

            if (IsMicrosoftVoice(voiceKey))
               continue;

            return true; // 32-bit installed voice of non-Microsoft OEM is installed
         }
      }
      catch (Exception ex)
      {
         // Any registry failure, such as denied access, is logged at information level and treated
         // as no such voices, so only the .NET engine is used.
         _logger.LogInformation(ex, "Error determining if 32-bit voices are installed:");
         return false;
      }

      return false;
   }

   private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<WinUiNativeEngine>>();

   /// <summary>
   /// Returns true only when an Attributes subkey holds a string Vendor equal to "Microsoft",
   /// ignoring case. A missing subkey, a missing value, or a non-string value kind all count as
   /// non-Microsoft.
   /// </summary>
   private static bool IsMicrosoftVoice(Win32RegistryKey voiceKey)
   {
      using var attributesKey = voiceKey.OpenSubKey(AttributesKeyName);
      if (attributesKey is null)
         return false;

      var vendor = attributesKey.GetValue(VendorValueName);
      var isVendorValue = vendor != null
                          && attributesKey.GetValueKind(VendorValueName) == Win32RegistryValueKind.String;
      if (!isVendorValue)
         return false;

      if (!string.Equals(vendor as string, MicrosoftVendorValue, StringComparison.OrdinalIgnoreCase))
         return false; // not an OEM voice

      return true;
   }

   #endregion

   /// <summary>
   /// Engine that merges several engines' voice lists. Installing, uninstalling and preview text
   /// are not offered through it.
   /// </summary>
   private class CompositeNativeEngine : INativeEngine
   {
      private readonly INativeEngine[] _sources;

      public CompositeNativeEngine(params INativeEngine[] sources)
         => _sources = sources;

      #region ITtsEngine

      /// <summary>
      /// Identity comes from the first source, so at least one source must be passed.
      /// </summary>
      public TtsEngineInfo Info
         => _sources[0].Info;

      public Task<TtsVoiceInfo?> InstallVoiceAsync(
         string voiceDataLocation,
         ITtsZipFileService zipFileService,
         ITtsOperationProgressCallback<bool> progressCallback,
         CancellationToken cancellationToken)
         => Task.FromResult<TtsVoiceInfo?>(null);

      public bool CanUninstallVoice(TtsVoiceInfo voiceInfo)
         => false;

      public Task<bool> UninstallVoiceAsync(TtsVoiceInfo voiceInfo)
         => Task.FromResult(false);

      public string GetPreferredPreviewText(TtsVoiceInfo voiceInfo)
         => "";

      /// <summary>
      /// Sources are queried one after another in array order. The caller's token is not forwarded,
      /// and each source is asked with CancellationToken.None.
      /// </summary>
      public async Task<IReadOnlyList<TtsVoiceInfo>> GetVoicesAsync(CancellationToken cancellationToken)
      {
         List<TtsVoiceInfo> voices = new List<TtsVoiceInfo>();
         foreach (var source in _sources)
            await TryAppendVoices(source, voices);

         return voices;
      }

      private static async Task TryAppendVoices(INativeEngine source, List<TtsVoiceInfo> collection)
      {
         IReadOnlyCollection<TtsVoiceInfo> voices;
         try
         {
            voices = await source.GetVoicesAsync(CancellationToken.None);
         }
         catch (Exception)
         {
            // A source that cannot list its voices adds none.
            return;
         }
         // The first source that returns voices into an empty list is added without any
         // equivalence check, including duplicates within its own list. If an earlier source threw
         // or listed nothing, the next source takes this path.
         if (collection.Count == 0)
         {
            collection.AddRange(voices.Select(v => new CompositeTtsVoiceInfo(source, v)));
         }
         else
         {
            List<TtsVoiceInfo> append = new List<TtsVoiceInfo>();
            foreach (var candidate in voices)
            {
               // Candidates are compared only with voices already in the list. Example: the first
               // source lists X and Y, and the second lists Y2 and Z with Y2 equivalent to Y. Only
               // Z is appended, wrapped with the second source.
               if (collection.Exists(v => v.IsEquivalent(candidate)))
                  continue;

               append.Add(candidate);
            }

            if (append.Count > 0)
            {
               collection.AddRange(append.Select(v => new CompositeTtsVoiceInfo(source, v)));
            }
         }
      }

      /// <summary>
      /// Copies the listed voice info and records which engine produced it, so FactoryVoice can
      /// route back to that engine.
      /// </summary>
      private class CompositeTtsVoiceInfo : TtsVoiceInfo
      {
         public CompositeTtsVoiceInfo(INativeEngine source, TtsVoiceInfo impl)
            : base(impl)
            => Source = source;

         public INativeEngine Source { get; }
      }

      /// <summary>
      /// Returns null for info that did not come from this composite's GetVoicesAsync. The wrapper
      /// itself is passed on to the source.
      /// </summary>
      public ITtsVoice? FactoryVoice(TtsVoiceInfo info)
      {
         if (info is not CompositeTtsVoiceInfo compInfo)
            return null;

         return compInfo.Source.FactoryVoice(info);
      }



      #endregion
   }


   /// <summary>
   /// Engine backed by the adapter service client. Each voice is a remote instance identified by
   /// the Guid the adapter returns.
   /// </summary>
   private class AdapterNativeEngine : INativeEngine
   {
      private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<AdapterNativeEngine>>();
      private readonly Snap.Windows.Adapter.Client.IAdapterServiceClient _adapter = CoreIoc.Provider.Resolve<Snap.Windows.Adapter.Client.IAdapterServiceClient>();
      private readonly IMainThreadAsyncDispatcher _dispatcher = CoreIoc.Provider.Resolve<IMainThreadAsyncDispatcher>();
      /// <summary>
      /// Maps adapter instance Guids to local voices. It is created on the first FactoryVoice and
      /// is used to route read-text events.
      /// </summary>
      private Dictionary<Guid, AdapterNativeVoice>? _voices;
      /// <summary>
      /// Static and resolved on first use, so it is shared by all adapter engines.
      /// </summary>
      private static IAudioOutputDeviceCollection? _audioOutputDeviceCollection;

      public AdapterNativeEngine()
      {
         // Fixed engine identity. Its Uid is stamped as EngineUid on every voice listed by
         // GetVoicesAsync.
         Info = new TtsEngineInfo
         {
            DisplayName = "Microsoft SAPI",
            Manufacturer = "Microsoft",
            Name = "SAPI",
            Version = "5.3",
            Uid = "68B4E729-264F-4E50-A25D-2A240E56A4A7",
         };
      }

      private static IAudioOutputDeviceCollection AudioOutputDeviceCollection => _audioOutputDeviceCollection ??= CoreIoc.Provider.Resolve<IAudioOutputDeviceCollection>();

      #region ITtsEngine
      public TtsEngineInfo Info { get; }

      public bool CanUninstallVoice(TtsVoiceInfo voiceInfo) => false;

      public ITtsVoice FactoryVoice(TtsVoiceInfo info)
      {
         _voices ??= new();

         Guid instanceId = _adapter.NativeTts_Engine_FactoryVoice(ToAdapterVoiceInfo(info));
         var unit = new AdapterNativeVoice(this, instanceId, info);

         _voices[instanceId] = unit;

         // Subscribes only when the first voice is registered, paired with the unsubscribe in
         // DisposeVoice when the map empties again. If the adapter returned an existing Guid, the
         // entry would be replaced, the count would not change, and no second subscription would
         // be made.
         if (_voices.Count == 1)
         {
            _adapter.NativeTts_Voice_ReadTextEvent += OnAdapterReadTextEvent;
         }

         return unit;
      }

      public string? GetPreferredPreviewText(TtsVoiceInfo voiceInfo) => null;

      public Task<IReadOnlyList<TtsVoiceInfo>> GetVoicesAsync(CancellationToken cancellationToken)
      {
         // The adapter call runs synchronously and its result is wrapped in a completed task. The
         // cancellation token is ignored.
         IEnumerable<Adapter.Contracts.Tts.AdapterTtsVoiceInfo> adapterVoices = _adapter.NativeTts_Engine_GetVoices();
      
         var proxies = adapterVoices.Select(v => ToTtsVoiceInfo(v, Info.Uid)).ToList();
         
         return Task.FromResult<IReadOnlyList<TtsVoiceInfo>>(proxies);
      }

      public Task<TtsVoiceInfo?> InstallVoiceAsync(string voiceDataLocation, ITtsZipFileService zipFileService,
                                                   ITtsOperationProgressCallback<bool> progressCallback,
                                                   CancellationToken cancellationToken)
      {
         return Task.FromResult<TtsVoiceInfo?>(null);
      }

      public Task<bool> UninstallVoiceAsync(TtsVoiceInfo voiceInfo)
      {
         return Task.FromResult(false);
      }

      #endregion

      #region Code

      /// <summary>
      /// Voices that are unknown or already removed are ignored, so a second Dispose does not reach
      /// the adapter again.
      /// </summary>
      private void DisposeVoice(AdapterNativeVoice voice)
      {
         if (_voices is null)
            return;

         if (!_voices.ContainsKey(voice.InstanceId))
            return;

         _voices.Remove(voice.InstanceId);
         _adapter.NativeTts_Voice_Dispose(voice.InstanceId);

         if (_voices.Count == 0)
         {
            _adapter.NativeTts_Voice_ReadTextEvent -= OnAdapterReadTextEvent;
         }
      }

      /// <summary>
      /// Item1 is the adapter instance Guid and Item2 the event. The lookup runs on the main
      /// thread, so a voice disposed before dispatch is skipped. The dispatch task is not awaited.
      /// </summary>
      private void OnAdapterReadTextEvent(object? sender, (Guid, Adapter.Contracts.Tts.AdapterReadTextEvent) args)
      {
         _dispatcher.ExecuteOnMainThreadAsync(() =>
         {
            if (_voices is null)
               return;

            if (!_voices.TryGetValue(args.Item1, out AdapterNativeVoice? ttsVoice))
               return;

            ttsVoice.OnReadTextEvent(ToTtsReadTextEvent(args.Item2));
         }, true).FireAndForget(_logger);
      }

      /// <summary>
      /// Halting exists only during the adapter halt call inside Halt.
      /// </summary>
      private enum State
      {
         Idle = 0,
         Halting = 1,
         Speaking = 2,
      }

      private class AdapterNativeVoice : ITtsVoice
      {
         private readonly AdapterNativeEngine _owner;

         public AdapterNativeVoice(AdapterNativeEngine owner, Guid instanceId, TtsVoiceInfo info)
         {
            _owner = owner;
            InstanceId = instanceId;
            Info = info;
         }

         public Guid InstanceId { get; }

         private SpeechCallback? _activeSpeech;

         /// <summary>
         /// Written by Speak, Halt, SpeakAsync and OnReadTextEvent. Volatile makes each read see
         /// the latest write.
         /// </summary>
         private volatile State _state = State.Idle;

         #region ITtsVoice

         public event EventHandler<Exception?> SpeechError { add { } remove { } }
         public void Dispose() => _owner.DisposeVoice(this);

         public TtsVoiceInfo Info { get; }

         public ITtsAudioFormat? AudioFormat { get; }

         public float Rate { get; set; }

         public bool CanConfigurePitch => true;

         public float Pitch { get; set; }

         public bool CanBoost => false;

         public bool Boost { get; set; }

         public float? Volume { get; set; }

         /// <summary>
         /// A voice counts as speaking while it is being halted as well as while it is speaking.
         /// </summary>
         public bool IsSpeaking => _state switch
         {
            State.Speaking => true,
            State.Halting => true,
            _ => false
         };

         public void Speak(ISpeakable speakable, ITtsAudioStreamer streamer, SpeechDelegate speechDelegate, object? tag)
         {
            throw new NotSupportedException("Piping ITtsAudioStreamer to adapter is not supported");
         }

         /// <summary>
         /// A call is dropped silently when the instance Guid is empty or the voice is not idle.
         /// The state is set to Speaking before the asynchronous work starts, so a second call made
         /// straight away is rejected.
         /// </summary>
         public void Speak(ISpeakable speakable, string? playbackDeviceId, SpeechDelegate speechDelegate, object? tag)
         {
            if (InstanceId == Guid.Empty)
               return;

            if (_state != State.Idle)
               return;

            _state = State.Speaking;

            SpeakAsync(speakable, playbackDeviceId, speechDelegate, tag).FireAndForget(_owner._logger);
         }

         /// <summary>
         /// Always returns true. The adapter is told to halt only while Speaking, and the state
         /// returns to Idle as soon as that call returns, without waiting for an End event.
         /// </summary>
         public bool Halt()
         {
            if (InstanceId == Guid.Empty)
               return true;

            if (_state != State.Speaking)
               return true;

            _state = State.Halting;

            Adapter.NativeTts_Voice_Halt(InstanceId);
            _state = State.Idle;
            return true;
         }

         /// <summary>
         /// Forwards the event to the callback of the most recent speech. An End trigger returns
         /// the voice to Idle, which lets the next Speak through.
         /// </summary>
         public void OnReadTextEvent(ReadTextEvent eevent)
         {
            _activeSpeech?.Invoke(eevent);
            if (eevent.Trigger == ReadTextTrigger.End)
               _state = State.Idle;
         }
         #endregion

         #region Code

         private IAdapterServiceClient Adapter => _owner._adapter;

         /// <summary>
         /// A requested device that is unknown or disconnected is replaced by an empty string. Null
         /// or empty device ids are passed on unchanged. A null Volume is sent as 1.
         /// </summary>
         private async Task SpeakAsync(ISpeakable speakable, string? playbackDeviceId, SpeechDelegate speechDelegate, object? tag)
         {
            if (!string.IsNullOrEmpty(playbackDeviceId))
            {
               var device = await AudioOutputDeviceCollection.TryGetDevice(playbackDeviceId);
               if (device is null || !device.IsConnected)
                  playbackDeviceId = "";
            }

            // The callback is stored before the adapter call, so events raised during the call
            // find it. On failure the state is reset to Idle so later Speak calls are not blocked,
            // and the exception is rethrown.
            _activeSpeech = new SpeechCallback(speakable, speechDelegate, tag);
            try
            {
               Adapter.NativeTts_Voice_Speak(InstanceId, Rate, Pitch, Volume.GetValueOrDefault(1), playbackDeviceId, speakable.Text);
            }
            catch
            {
               _state = State.Idle;
               throw;
            }
         }

         #endregion
      }

      /// <summary>
      /// Packs Key and Tag into a two-element Tag array, which ToTtsVoiceInfo unpacks by index. A
      /// Tag that is not a string becomes null through the as cast.
      /// </summary>
      private static Adapter.Contracts.Tts.AdapterTtsVoiceInfo ToAdapterVoiceInfo(TtsVoiceInfo info)
      {
         return new Adapter.Contracts.Tts.AdapterTtsVoiceInfo
         {
            DisplayName = info.DisplayName,
            Language = info.Language,
            Age = ToAdapterVoiceAge(info.Age),
            Gender = ToAdapterVoiceGender(info.Gender),
            Version = info.Version,
            Tag = [info.Key, (info.Tag as string)!]
         };
      }
      /// <summary>
      /// Expects at least two Tag elements, with index 0 as Key and index 1 as Tag. Every adapter
      /// voice is reported as high quality.
      /// </summary>
      private static TtsVoiceInfo ToTtsVoiceInfo(Adapter.Contracts.Tts.AdapterTtsVoiceInfo info, string engineUid)
      {
         return new TtsVoiceInfo()
         {
            EngineUid = engineUid,
            DisplayName = info.DisplayName,
            Key = info.Tag[0],
            Language = info.Language,
            Age = ToTtsVoiceAge(info.Age),
            Gender = ToTtsVoiceGender(info.Gender),
            Quality = VoiceQuality.High,
            Version = info.Version,
            Tag = info.Tag[1]
         };
      }

      /// <summary>
      /// Values outside the listed ages map to Senior.
      /// </summary>
      private static Adapter.Contracts.Tts.AdapterVoiceAge ToAdapterVoiceAge(VoiceAge age)
      {
         return age switch
         {
            VoiceAge.Unknown => Adapter.Contracts.Tts.AdapterVoiceAge.Unknown,
            VoiceAge.Child => Adapter.Contracts.Tts.AdapterVoiceAge.Child,
            VoiceAge.Teen => Adapter.Contracts.Tts.AdapterVoiceAge.Teen,
            VoiceAge.Adult => Adapter.Contracts.Tts.AdapterVoiceAge.Adult,
            VoiceAge.Senior => Adapter.Contracts.Tts.AdapterVoiceAge.Senior,
            _ => Adapter.Contracts.Tts.AdapterVoiceAge.Senior
         };
      }

      private static Adapter.Contracts.Tts.AdapterVoiceGender ToAdapterVoiceGender(VoiceGender gender)
      {
         return gender switch
         {
            VoiceGender.Male => Adapter.Contracts.Tts.AdapterVoiceGender.Male,
            VoiceGender.Female => Adapter.Contracts.Tts.AdapterVoiceGender.Female,
            _ => Adapter.Contracts.Tts.AdapterVoiceGender.Unknown
         };
      }

      private static VoiceAge ToTtsVoiceAge(Adapter.Contracts.Tts.AdapterVoiceAge age)
      {
         return age switch
         {
            Adapter.Contracts.Tts.AdapterVoiceAge.Unknown => VoiceAge.Unknown,
            Adapter.Contracts.Tts.AdapterVoiceAge.Child => VoiceAge.Child,
            Adapter.Contracts.Tts.AdapterVoiceAge.Teen => VoiceAge.Teen,
            Adapter.Contracts.Tts.AdapterVoiceAge.Adult => VoiceAge.Adult,
            Adapter.Contracts.Tts.AdapterVoiceAge.Senior => VoiceAge.Senior,
            _ => VoiceAge.Senior
         };
      }

      /// <summary>
      /// An unknown adapter gender is reported as Neutral.
      /// </summary>
      private static VoiceGender ToTtsVoiceGender(Adapter.Contracts.Tts.AdapterVoiceGender gender)
      {
         return gender switch
         {
            Adapter.Contracts.Tts.AdapterVoiceGender.Male => VoiceGender.Male,
            Adapter.Contracts.Tts.AdapterVoiceGender.Female => VoiceGender.Female,
            _ => VoiceGender.Neutral
         };
      }



      /// <summary>
      /// Start and End map to shared event instances, and Word keeps the text offset and length.
      /// Any other trigger is treated as End, which also returns the voice to Idle.
      /// </summary>
      private static ReadTextEvent ToTtsReadTextEvent(Adapter.Contracts.Tts.AdapterReadTextEvent rte)
      {
         return rte.Trigger switch
         {
            Adapter.Contracts.Tts.AdapterReadTextTrigger.Start => ReadTextEvent.Start,
            Adapter.Contracts.Tts.AdapterReadTextTrigger.End => ReadTextEvent.End,
            Adapter.Contracts.Tts.AdapterReadTextTrigger.Word => ReadTextEvent.WordEvent(rte.TextOffset, rte.TextLength),
            _ => ReadTextEvent.End
         };
      }
      #endregion
   }
}
