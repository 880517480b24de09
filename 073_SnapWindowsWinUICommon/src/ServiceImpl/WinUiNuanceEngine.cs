using Microsoft.Extensions.Logging;
using Snap.Windows.Adapter.Client;
using Snap.Windows.Adapter.Contracts.Tts;
using Snap.Core;
using Snap.Core.Ioc;
using Snap.Core.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briteza.AudioOutputDevices;
using Briteza.Tts;
using Briteza.Tts.Nuance;


namespace Snap.Windows.WinUI.Common.ServiceImpl;


/// <summary>
/// The Nuance engine as the helper process runs it: voices are listed, made, spoken and
/// uninstalled there, and their read-text events come back by voice id.
/// </summary>
public class WinUiNuanceEngine : INuanceEngine
{
   private readonly ILogger _logger = CoreIoc.Provider.Resolve<ILogger<WinUiNuanceEngine>>();
   private readonly IAdapterServiceClient _adapter = CoreIoc.Provider.Resolve<IAdapterServiceClient>();
   private readonly IMainThreadAsyncDispatcher _dispatcher = CoreIoc.Provider.Resolve<IMainThreadAsyncDispatcher>();
   private Dictionary<Guid, AdapterNuanceVoice>? _voices;
   private IAudioOutputDeviceCollection? _audioOutputDeviceCollection;

   #region ITtsEngine

   /// <summary>
   /// The same identity as the engine inside the helper process, so stored voices match.
   /// </summary>
   public TtsEngineInfo Info { get; } = new TtsEngineInfo
   {
      DisplayName = "Nuance",
      Manufacturer = "Nuance",
      Name = "Nuance",
      Version = "3.5.0",
      Uid = "C4BB4E8D-2065-4AA5-9D6C-0215F186663E",
   };

   public Task<IReadOnlyList<TtsVoiceInfo>> GetVoicesAsync(CancellationToken cancellationToken)
   {
      var voices = _adapter.NuanceTts_Engine_GetVoices().Select(v => ToTtsVoiceInfo(v, Info.Uid)).ToList();
      return Task.FromResult<IReadOnlyList<TtsVoiceInfo>>(voices);
   }

   public ITtsVoice FactoryVoice(TtsVoiceInfo info)
   {
      _voices ??= new();

      Guid instanceId = _adapter.NuanceTts_Engine_FactoryVoice(ToAdapterVoiceInfo(info));
      var voice = new AdapterNuanceVoice(this, instanceId, info);
      _voices[instanceId] = voice;

      // One handler while any voice lives: added with the first voice, removed with the last.
      if (_voices.Count == 1)
         _adapter.NuanceTts_Voice_ReadTextEvent += OnAdapterReadTextEvent;

      return voice;
   }

   /// <summary>
   /// Voices are installed by the helper process's own tools, not from here.
   /// </summary>
   public Task<TtsVoiceInfo> InstallVoiceAsync(string voiceDataLocation, ITtsZipFileService zipFileService,
      ITtsOperationProgressCallback<bool> progressCallback, CancellationToken cancellationToken)
      => Task.FromResult<TtsVoiceInfo>(null);

   public bool CanUninstallVoice(TtsVoiceInfo voiceInfo)
      => _adapter.NuanceTts_Engine_CanUninstallVoice(ToAdapterVoiceInfo(voiceInfo));

   public Task<bool> UninstallVoiceAsync(TtsVoiceInfo voiceInfo)
      => Task.FromResult(_adapter.NuanceTts_Engine_UninstallVoice(ToAdapterVoiceInfo(voiceInfo)));

   public string GetPreferredPreviewText(TtsVoiceInfo voiceInfo) => string.Empty;

   #endregion

   #region Code

   private IAudioOutputDeviceCollection AudioOutputDeviceCollection
      => _audioOutputDeviceCollection ??= CoreIoc.Provider.Resolve<IAudioOutputDeviceCollection>();

   private void DisposeVoice(AdapterNuanceVoice voice)
   {
      // Unknown or already disposed voices are ignored, so the helper hears of each voice once.
      if (_voices is null || !_voices.Remove(voice.InstanceId))
         return;

      _adapter.NuanceTts_Voice_Dispose(voice.InstanceId);

      if (_voices.Count == 0)
         _adapter.NuanceTts_Voice_ReadTextEvent -= OnAdapterReadTextEvent;
   }

   private void OnAdapterReadTextEvent(object? sender, (Guid VoiceId, AdapterReadTextEvent Event) args)
   {
      // Handled on the main thread; events for voices disposed meanwhile are dropped.
      _dispatcher.ExecuteOnMainThreadAsync(() =>
      {
         if (_voices is not null && _voices.TryGetValue(args.VoiceId, out var voice))
            voice.OnReadTextEvent(ToTtsReadTextEvent(args.Event));
      }, true).FireAndForget(_logger);
   }

   /// <summary>
   /// The tag array is the voice's own data in the helper process and goes back unchanged.
   /// </summary>
   private static AdapterTtsVoiceInfo ToAdapterVoiceInfo(TtsVoiceInfo info)
   {
      return new AdapterTtsVoiceInfo
      {
         DisplayName = info.DisplayName,
         Language = info.Language,
         Age = info.Age switch
         {
            VoiceAge.Child => AdapterVoiceAge.Child,
            VoiceAge.Teen => AdapterVoiceAge.Teen,
            VoiceAge.Adult => AdapterVoiceAge.Adult,
            VoiceAge.Senior => AdapterVoiceAge.Senior,
            _ => AdapterVoiceAge.Unknown
         },
         Gender = info.Gender switch
         {
            VoiceGender.Male => AdapterVoiceGender.Male,
            VoiceGender.Female => AdapterVoiceGender.Female,
            _ => AdapterVoiceGender.Unknown
         },
         Version = info.Version,
         Tag = info.Tag as string[]
      };
   }

   /// <summary>
   /// The adapter form carries no key for these voices, so Key stays empty, as in the helper.
   /// </summary>
   private static TtsVoiceInfo ToTtsVoiceInfo(AdapterTtsVoiceInfo info, string engineUid)
   {
      return new TtsVoiceInfo
      {
         EngineUid = engineUid,
         DisplayName = info.DisplayName,
         Key = string.Empty,
         Language = info.Language,
         Age = info.Age switch
         {
            AdapterVoiceAge.Child => VoiceAge.Child,
            AdapterVoiceAge.Teen => VoiceAge.Teen,
            AdapterVoiceAge.Adult => VoiceAge.Adult,
            AdapterVoiceAge.Senior => VoiceAge.Senior,
            _ => VoiceAge.Unknown
         },
         Gender = info.Gender switch
         {
            AdapterVoiceGender.Male => VoiceGender.Male,
            AdapterVoiceGender.Female => VoiceGender.Female,
            _ => VoiceGender.Unknown
         },
         Quality = VoiceQuality.Normal,
         Version = info.Version,
         Tag = info.Tag
      };
   }

   private static ReadTextEvent ToTtsReadTextEvent(AdapterReadTextEvent rte)
   {
      return rte.Trigger switch
      {
         AdapterReadTextTrigger.Start => ReadTextEvent.Start,
         AdapterReadTextTrigger.Word => ReadTextEvent.WordEvent(rte.TextOffset, rte.TextLength),
         AdapterReadTextTrigger.Interrupted => ReadTextEvent.InterruptedEvent(rte.TextOffset),
         _ => ReadTextEvent.End
      };
   }

   #endregion

   private class AdapterNuanceVoice : ITtsVoice
   {
      private readonly WinUiNuanceEngine _owner;
      private SpeechCallback? _activeSpeech;
      private volatile bool _speaking;

      public AdapterNuanceVoice(WinUiNuanceEngine owner, Guid instanceId, TtsVoiceInfo info)
      {
         _owner = owner;
         InstanceId = instanceId;
         Info = info;
      }

      public Guid InstanceId { get; }

      #region ITtsVoice

      /// <summary>
      /// Errors stay in the helper process; handlers added here are never raised.
      /// </summary>
      public event EventHandler<Exception> SpeechError { add { } remove { } }

      public void Dispose() => _owner.DisposeVoice(this);

      public TtsVoiceInfo Info { get; }

      public ITtsAudioFormat AudioFormat => null;

      public float Rate { get; set; }

      public bool CanConfigurePitch => true;

      public float Pitch { get; set; }

      public bool CanBoost => false;

      public bool Boost { get; set; }

      public float? Volume { get; set; }

      public bool IsSpeaking => _speaking;

      /// <summary>
      /// Only the playback-device form can speak through the helper process.
      /// </summary>
      public void Speak(ISpeakable speakable, ITtsAudioStreamer streamer, SpeechDelegate speechDelegate, object tag)
         => throw new NotSupportedException("Piping ITtsAudioStreamer to adapter is not supported");

      public void Speak(ISpeakable speakable, string playbackDeviceId, SpeechDelegate speechDelegate, object tag)
      {
         // A voice the helper could not make never speaks; a Speak while speaking is dropped.
         if (InstanceId == Guid.Empty || _speaking)
            return;

         _speaking = true;
         SpeakAsync(speakable, playbackDeviceId, speechDelegate, tag).FireAndForget(_owner._logger);
      }

      public bool Halt()
      {
         if (InstanceId != Guid.Empty && _speaking)
         {
            _owner._adapter.NuanceTts_Voice_Halt(InstanceId);
            _speaking = false;
         }

         return true;
      }

      #endregion

      public void OnReadTextEvent(ReadTextEvent readTextEvent)
      {
         _activeSpeech?.Invoke(readTextEvent);
         if (readTextEvent.Trigger == ReadTextTrigger.End || readTextEvent.Trigger == ReadTextTrigger.Interrupted)
            _speaking = false;
      }

      private async Task SpeakAsync(ISpeakable speakable, string playbackDeviceId, SpeechDelegate speechDelegate, object tag)
      {
         // An unknown or disconnected device is replaced by the default one (an empty id).
         if (!string.IsNullOrEmpty(playbackDeviceId))
         {
            var device = await _owner.AudioOutputDeviceCollection.TryGetDevice(playbackDeviceId);
            if (device is null || !device.IsConnected)
               playbackDeviceId = "";
         }

         _activeSpeech = new SpeechCallback(speakable, speechDelegate, tag);
         _owner._adapter.NuanceTts_Voice_Speak(InstanceId, Rate, Pitch, Volume.GetValueOrDefault(1), playbackDeviceId, speakable.Text);
      }
   }
}
